/*
 * Supplies the edit control for each EasyBuilder state: result mapping and display-and-record get
 * their own controls, and every other state comes from the base factory, falling back to the
 * Simple state's control, with some help topics redirected.
 */
using Cognex.InSight.EZBuilderView.Controls;
using Cognex.InSight.EZBuilderView.ContextPane;
using Cognex.InSight.EZBuilderView;

namespace IntegratedVision
{
  internal class RobotStudioControlFactory : WindowsControlFactory
  {
    public override IEasyBuilderStateControl GetStateEditControl(EasyBuilderState state)
    {
      IEasyBuilderStateControl control;
      switch (state)
      {
        case EasyBuilderState.ResultMapping:
          return new ResultMappingContextControl();
        case EasyBuilderState.DisplayAndRecord:
          return new DisplayAndRecord();
        default:
          control = base.GetStateEditControl(state) ?? 
            base.GetStateEditControl(EasyBuilderState.Simple);

          // we want something a bit better targeted towards Robotstudio
          if (string.Compare(control.DynamicHelpTopic, "Connect_Home.htm") == 0)
            control.DynamicHelpTopic = "ABB_GetConnected_Home.htm";
          else if (control is BaseCalibrationControl)
            control.DynamicHelpTopic = "Image_Calibration.htm";

          return control;
      }
    }

    public override bool SupportsStateEditControl(EasyBuilderState state)
    {
      // These two states are answered here because GetStateEditControl builds their controls
      // itself, so support does not depend on the base factory.
      if (state == EasyBuilderState.ResultMapping ||
          state == EasyBuilderState.DisplayAndRecord)
        return true;

      return base.SupportsStateEditControl(state);
    }
  }
}
