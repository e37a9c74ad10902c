/*
 * Acts as the tool picker handed to the EasyBuilder controls: AddTool stores the chosen tool
 * manager, then raises BeginToolAdd with it, so SelectedManager is already set when subscribers
 * run.
 */
using System;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.EZBuilderView;

namespace IntegratedVision
{
  // This class implements the IToolTypeTreeControl for use with the ABB Robotstudio
  // Vision environment.
  internal class ToolSelectionTest : IToolTypeTreeControl
  {
    public event BeginToolAddEventHandler BeginToolAdd;
    public event EventHandler SelectedToolChanged;

    public EasyBuilderSystem EZSystem { get; set; }

    public IEasyBuilderToolMgr SelectedManager { get; private set; }

    public void AddTool(IEasyBuilderToolMgr tool)
    {
      SelectedManager = tool;
      FireBeginToolAdd();
    }

    private void FireBeginToolAdd()
    {
      // With no subscriber, the add request is dropped silently.
      if (BeginToolAdd != null)
        BeginToolAdd(this, new BeginToolAddArgs(SelectedManager));
    }
  }
}
