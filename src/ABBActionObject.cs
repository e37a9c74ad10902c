using Cognex.InSight;
using Cognex.InSight.Controls;
using Cognex.InSight.EZBuilderView;
using Cognex.InSight.EZBuilderView.Controls;
using Cognex.InSight.EZBuilderView.ContextPane;
using Cognex.InSight.Controls.Display;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.Controls.Display.Origin;
using Cognex.InSight.Extensibility;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;

namespace IntegratedVision
{
  #region ABBActionObject Class
  // This class provides an implemention of Cognex.InSight.ICvsActionObject
  // suitable for use in the ABB RobotStudio environment
  internal abstract class ABBActionObject : ICvsActionObject, IDisposable
  {
    /// <summary>
    /// The action currently bound to this object; null before Bind and after Unbind, so code that
    /// reaches through it must allow for that.
    /// </summary>
    protected CvsAction BoundAction { get; set; }
    /// <summary>
    /// Records the binding flags before handing this object to the action, because the action's
    /// Bind may read BindToEnabled and BindToEvent straight away.
    /// </summary>
    protected void Bind(CvsAction action, bool bindToEnabled, bool bindToEvent)
    {
      BoundAction = action;
      BindToEnabled = bindToEnabled;
      BindToEvent = bindToEvent;

      // ActionObject's Bind hooks up to the action's CheckedNotificationEvent
      // and AvailableNotificationEvents, so there is no need to set up any
      // event handlers.
      BoundAction.Bind(this);
    }

    /// <summary>
    /// Safe to call more than once: the null check makes a second call, including one from Dispose,
    /// a no-op.
    /// </summary>
    public virtual void Unbind()
    {
      if (BoundAction != null)
      {
        BoundAction.Unbind(this);
        BoundAction = null;
      }
    }

    /// <summary>
    /// BeforeActivate always runs ahead of Activate. A CvsException is shown to the user; any other
    /// exception is swallowed so a failing handler cannot escape into the host's command dispatch.
    /// </summary>
    protected virtual void FireActivate(object sender)
    {
      try
      {
        if (BeforeActivate != null)
          BeforeActivate(sender, EventArgs.Empty);
        if (Activate != null)
          Activate(sender, EventArgs.Empty);
      }
      catch (CvsException e)
      {
        CommonFunctions.ShowErrorMessage(e, null);
      }
      catch(Exception)
      { // Eat it
      }
    }

    // Required members of ICvsActionObject
    public event EventHandler Activate;
    public event EventHandler BeforeActivate;
    public bool BindToEnabled { get; private set; }
    public bool BindToEvent { get; private set; }
    public object Tag { get; set; }
    public abstract string MenuText { get; set; }
    public abstract string ContextMenuText { get; set; }
    public abstract string ToolTipText { get; set; }
    public abstract bool CheckedStatus { get; set; }
    public abstract Image Image { get; set; }
    public abstract Size IconSize { get; }
    public abstract bool Enabled { get; set; }
    public int ImageIndex { get; set; }
    /// <summary>
    /// Always reports visible and ignores writes, so the action cannot hide the host button.
    /// </summary>
    public bool Visible
    {
      get { return true; }
      set { }
    }

    //-------------------------------------------------------#
    #region IDisposable Members
    public void Dispose()
    {
      // Disposing only unbinds; the image and the button itself are left alone.
      Unbind();
    }
    #endregion
    //-------------------------------------------------------#

    #region ICvsActionObject Members
    /// <summary>
    /// Gets a value indicating whether this object respects the
    /// CvsActionObject's CheckedStatus setting.
    /// </summary>
    public bool NewCheckedStatus { get; } = true;

    #endregion

  }
  #endregion

  #region CommandBarActionObject Class
  // This class is an implementation of the ICvsActionObject for use with
  // the ABB RobotStudio CommandBar
  internal class CommandBarActionObject : ABBActionObject
  {
    /// <summary>
    /// The host button that every text, image, checked and enabled member reads and writes through.
    /// </summary>
    private CommandBarButton CmdButton { get; }

    /// <summary>
    /// Binds both the enabled state and the execute event by default.
    /// </summary>
    internal CommandBarActionObject(CommandBarButton button, CvsAction action)
                               : this(button, action, true, true)
    {
    }

    internal CommandBarActionObject(CommandBarButton button, CvsAction action,
                                    bool bindToEnabled, bool bindToEvent)
    {
      CmdButton = button;
      Bind(action, bindToEnabled, bindToEvent);

      // setup the commandbar buttons event handler for later use if needed
      if (bindToEvent)
      {
        // attach to the event
        CmdButton.ExecuteCommand += new ExecuteCommandEventHandler(CmdButton_ExecuteCommand);
      }
    }

    /// <summary>
    /// Raised by the host when the button is pressed; only hooked when bindToEvent was true.
    /// </summary>
    private void CmdButton_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      // fire off the event
      FireActivate(sender);
    }

    /// <summary>
    /// Removing a handler that was never added is harmless, so this is correct whether or not
    /// bindToEvent was set. The button is left disabled once unbound.
    /// </summary>
    public override void Unbind()
    {
      base.Unbind();

      // detach from the event
      CmdButton.ExecuteCommand -= new ExecuteCommandEventHandler(CmdButton_ExecuteCommand);
      CmdButton.DefaultEnabled = false;
    }

    #region ICvsActionObject Members
    public override string MenuText
    {
      get { return CmdButton.Caption; }
      set { CmdButton.Caption = value; }
    }

    /// <summary>
    /// The context menu shares the button caption, and a null or empty value is ignored so it
    /// cannot blank out the caption set through MenuText.
    /// </summary>
    public override string ContextMenuText
    {
      get { return CmdButton.Caption; }
      set
      {
        if (string.IsNullOrEmpty(value))
          return;

        CmdButton.Caption = value;
      }
    }

    public override string ToolTipText
    {
      get { return CmdButton.HelpText; }
      set { CmdButton.HelpText = value; }
    }
    public override bool CheckedStatus
    {
      get { return CmdButton.DefaultChecked; }
      set { CmdButton.DefaultChecked = value; }
    }

    public override Image Image
    {
      get { return CmdButton.Image; }
      set { CmdButton.Image = value; }
    }
    /// <summary>
    /// Throws if no image has been assigned to the button yet.
    /// </summary>
    public override Size IconSize
    {
      get { return CmdButton.Image.Size; }
    }

    public override bool Enabled
    {
      get { return CmdButton.DefaultEnabled; }
      set { CmdButton.DefaultEnabled = value; }
    }
    #endregion
  }
  #endregion

  #region CommandBarActionObjectNoToggle Class
  // This class is an implementation of the ICvsActionObject for use with
  // the ABB RobotStudio CommandBar with no toggling on the button
  internal class CommandBarActionObjectNoToggle : CommandBarActionObject
  {
    // This flag is set when a command completes and cleared around 1 sec later
    public static bool CommandRaised { get; private set; } = false;
    object theLock = new object();

    /// <summary>
    /// Unchecks the button once through the base setter, since the override below discards every
    /// write. Every instance adds a handler to the one shared static timer until it is unbound.
    /// </summary>
    internal CommandBarActionObjectNoToggle(ABB.Robotics.RobotStudio.Environment.CommandBarButton button, CvsAction action, bool bindToEnabled, bool bindToEvent) : base(button, action, bindToEnabled, bindToEvent)
    {
      base.CheckedStatus = false;
      StateTimer.Elapsed += new ElapsedEventHandler(StateTimer_Elapsed);
    }

    public override void Unbind()
    {
      base.Unbind();
      StateTimer.Elapsed -= new ElapsedEventHandler(StateTimer_Elapsed);
    }

    // Make sure that this always returns false. The state tracking code
    // below depends on this behavior.
    public override bool CheckedStatus
    {
      get { return base.CheckedStatus; }
      set { /* Intentional NoOp */ }
    }

    /// <summary>
    /// Stops the shared timer first so a pending tick cannot clear CommandRaised while this command
    /// is still running.
    /// </summary>
    protected override void FireActivate(object sender)
    {
      StateTimer.Stop();
      lock(theLock)
      {
        // When a toggle action that is not yet active is pressed while the camera is online, it is
        // fired twice; the second call is meant to restore run mode after the first has changed
        // state.
        bool wasRunMode = false;
        var toggle = BoundAction as CvsActionToggle;
        if (toggle != null && !toggle.Activated && EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay != null)
          wasRunMode = EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay.EzbSystem.InSight.State == CvsInSightState.Online;

        // Fire once like normal
        base.FireActivate(sender);

        // Fire again only if in run mode previously
        if (wasRunMode)
          base.FireActivate(sender);

        // Set the flag on after the commands have completed to prevent
        // toolbar button toggling. This is done because we're shoehorning
        // this gateway behavior into a Toolbutton rather than managing
        // a custom ribbon control for the Vision toolbar.
        CommandRaised = true;
        // Restarts the one-second window, so CommandRaised stays set until about one second after
        // the last command on any button.
        StateTimer.Start();
      }
    }

    /*
        All button commands in RobotStudio that cause a toolbox button
        to toggle are handled in the command gateway (RibbonActionObserver::PreCommand)
        Since we're shoehorning the button behavior into RobotStudio
        and don't have a custom ribbon management control we instead
        stop the button controls from toggling by setting global flag
        to indicate that a button is pressed and then clearing that flag
        when the command has processed.

        RobotStudio calls the CommandGateway a bazillion times and causes
        the toolbar buttons to appear down - this causes them to cycle
        on and off rapidly because of the way ABBActionObject controls
        the checked state.. it rapidly becomes unpresable -  This code
        should take care of some of that problem.
    */
    // Timer used to track completion of vision commands to
    // prevent toolbar button toggling
    static System.Timers.Timer StateTimer { get; } = new System.Timers.Timer(1.0 * 1000);

    /// <summary>
    /// Timers.Timer raises Elapsed on a thread-pool thread. Each instance locks its own object, so
    /// the lock does not serialise instances against one another.
    /// </summary>
    void StateTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      StateTimer.Stop();
      lock(theLock)
      {
        CommandRaised = false;
      }
    }
  }
  #endregion
}
