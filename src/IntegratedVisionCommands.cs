/*
 * Hooks the vision add-in into the RobotStudio shell. Initialize registers options, command bar
 * controls, the vision ribbon tab, the EasyBuilder tool windows and the camera and bridge
 * context-menu entries, and Shutdown, run on UIEnvironment.Exited, takes them down again. Ribbon
 * commands are served in two ways. Camera and edit ids get this class's UpdateCommandUI,
 * ExecuteCommand and TrackCommandBarControl handlers. EasyBuilder ids are wrapped around CvsAction
 * objects, and the wrappers are kept per id in RsCmdToEzbAction. The shared state is
 * EasyBuilderControls, RsCmdToEzbAction, EzToolWindows and OptionsPages, and Initialize must run
 * before the other methods, since most of them dereference EasyBuilderControls without a null
 * check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using Cognex.Explorer;
using Cognex.Explorer.InSight.JobView;
using Cognex.InSight;
using Cognex.InSight.Controls;
using Cognex.InSight.Controls.Display;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.Explorer.InSight;
using Cognex.InSight.EZBuilderView;
using Cognex.InSight.EZBuilderView.ContextPane;
using Cognex.InSight.EZBuilderView.Controls;
using Cognex.InSight.EZBuilderView.Validation;
using Cognex.InSight.Sensor;
using Cognex.InSight.Web.WebDisplay.WebDisplayHelper;
using IntegratedVision.Properties;

namespace IntegratedVision
{
  /// <summary>
  /// Integrated Vision class to store command values and corresponding event handlers.
  /// </summary>
  public static class IntegratedVisionCommands
  {
    #region Private constants

    /// <summary>
    /// Each id here is passed to CommandBarButton.FromID, so it must equal the id of a command bar
    /// control that is registered when Initialize loads the command bar controls; renaming a value
    /// here alone breaks that lookup.
    /// </summary>
    private const string kNewJobCommandId = "NewJob";
    private const string kOpenJobCommandId = "LoadJob";
    private const string kSaveJobCommandId = "SaveJob";
    private const string kSaveJobAsCommandId = "SaveJobAs";
    private const string kOpenImageCommandId = "LoadImage";
    private const string kSaveImageAsCommandId = "SaveImageAs";
    private const string kLiveAcquireCommandId = "LiveVideoMode";
    private const string kManualAcquireCommandId = "AcquireImage";
    private const string kFilmstripCommandId = "FilmStrip";
    private const string kRecordCommandId = "Record";
    private const string kAcceptChangesCommandId = "AcceptChanges";
    private const string kCancelChangesCommandId = "CancelChanges";
    private const string kZoomInCommandId = "ZoomIn";
    private const string kZoomOutCommandId = "ZoomOut";
    private const string kZoomToFitCommandId = "ZoomToFit";
    private const string kZoomToFillCommandId = "ZoomToFill";
    private const string kRotateImageCommandId = "RotateImage";
    /// <summary>
    /// The dependency ids share the "Dependency" prefix, and ezcmd_TrackCommandBarControl tests
    /// that prefix to exempt them from the emulator disabled reason, so the prefix matters as well
    /// as the exact value.
    /// </summary>
    private const string kShowDependencyLevelsIncreaseCommandId = "DependencyLevelsIncrease";
    private const string kShowDependencyLevelsDecreaseCommandId = "DependencyLevelsDecrease";
    private const string kShowDependencyLevelsResetCommandId = "DependencyLevelsReset";
    private const string kShowDependencyErrorsOnlyCommandId = "DependencyErrorsOnly";
    private const string kShowSelectedToolGraphicsOnlyCommandId = "ShowSelectedToolGraphicsOnly";
    private const string kFilmstripStepCommandId = "FilmStripStep";
    private const string kSoftOnlineCommandId = "Online";
    private const string kUnprotectSpreadsheetCommandId = "UnprotectSpreadsheet";
    private const string kNetworkSettingsCommandId = "NetworkSettings";
    private const string kDateTimeCommandId = "DateTime";
    private const string kImageSettingsCommandId = "ImageSettings";
    private const string kUserListCommandId = "UserList";
    private const string kJobSizeCommandId = "JobSize";
    private const string kViewSpreadsheetCommandId = "ViewSpreadsheet";

    /// <summary>
    /// These application-step ids are bound in SubscribeCommands to context pane step actions and
    /// tracked for disabled reasons; unlike the display ids, they stay bound from Initialize until
    /// Shutdown rather than per display.
    /// </summary>
    private const string kEbSetUpImageCommandId = "SetUpImage";
    private const string kEbCalibrateCommandId = "Calibrate";
    private const string kEbInspectPartCommandId = "InspectPart";
    private const string kEbInputsCommandId = "Inputs";
    private const string kEbOutputsCommandId = "Outputs";
    private const string kEbRunJobCommandId = "RunJob";
    private const string kEbMapResultsCommandId = "MapResults";

    /// <summary>
    /// These camera and controller ids are served by the cmd_ handlers, which read the single
    /// object selected in the controller browser to decide on enabling, execution and the disabled
    /// reason.
    /// </summary>
    private const string kFirmwareUpdateCommandId = "FirmwareUpdate";
    private const string kConfigureCommandId = "Configuration";
    private const string kCameraPropertiesCommandId = "CameraProperties";
    /// <summary>
    /// This holds the same string as kCameraPropertiesCommandId, so both names resolve to one
    /// button; the context menu code uses this name and the handler switches use the other.
    /// </summary>
    private const string kPropertiesCommandId = "CameraProperties";
    private const string kCameraRestartCommandId = "CameraRestart";
    private const string kConnectCommandId = "Connect";
    private const string kDisconnectCommandId = "Disconnect";
    private const string kAddSensorCommandId = "AddSensor";
    private const string kRefreshCamerasCommandId = "RefreshCameras";
    private const string kControllerUserCommandId = "ControllerUser";
    private const string kCameraLogonCommandId = "CameraLogon";
    private const string kCameraAdvancedPopupCommandId = "CameraAdvancedPopup";

    /// <summary>
    /// The edit ids are subscribed in BindEasyBuilderDisplayActions and released in
    /// UnbindEasyBuilderDisplayActions; their enabled state and execution forward straight to
    /// EasyBuilderControls.
    /// </summary>
    private const string kEditCutCommandId = "EditCut";
    private const string kEditCopyCommandId = "EditCopy";
    private const string kEditPasteCommandId = "EditPaste";
    private const string kEditDeleteCommandId = "EditDelete";
    private const string kEditRedoCommandId = "EditRedo";
    private const string kEditUndoCommandId = "EditUndo";

    #endregion


    #region Public static events

    /// <summary>
    /// Before execute event for the Save job command.
    /// </summary>
    public static event EventHandler BeforeSaveExecute;

    #endregion


    #region Public static properties

    /// <summary>
    /// Initialize assigns a new CalibrationFilter here, and it stays null until then.
    /// </summary>
    internal static ICalibrationManagerFilter CalibrationManagerFilter { get; set; }

    #endregion


    #region Internal static properties

    /// <summary>
    /// Gets the <see cref="Cognex.InSight.EZBuilderView.EasyBuilderControls"/>.
    /// </summary>
    /// <value>The <see cref="Cognex.InSight.EZBuilderView.EasyBuilderControls"/>.</value>
    internal static EasyBuilderControls EasyBuilderControls { get; private set; }

    /// <summary>
    /// Gets the file path where snippets are stored.
    /// </summary>
    /// <value>The file path where snippets are stored.</value>
    internal static string SnippetPath
    {
      // The getter resolves a "Snippets" folder beside the executing assembly on every read; when
      // that folder does not exist it returns string.Empty instead of a path, so callers must test
      // for an empty result.
      get
      {
        string snippetsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Snippets"); 
        return Directory.Exists(snippetsPath) ? snippetsPath : string.Empty;
      }
    }

    #endregion


    #region Public static methods

    /// <summary>
    /// Initializes Integrated Vision.
    /// </summary>
    public static void Initialize()
    {
      // This registers a default of false before anything reads the option, so
      // UpdateShowImmediateFeedbackActualState, which unboxes the stored value to bool, has a
      // value to read from the start.
      ABB.Robotics.RobotStudio.Options.SetDefaultValue("RobotStudio", "IntegratedVision.ShowImmediateFeedback", false);

      Trace.TraceInformation("Application.StartupPath = \"{0}\"", System.Windows.Forms.Application.StartupPath);

      // The add-in's own folder is used three times: for mode initialization, as the extra
      // EasyBuilder add-in location and as the folder searched for the add-in list file.
      string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      AbbRobotStudioMode.InitializeAbbMode(location, @"Help\Content");

      // Command bar controls are loaded before anything calls CommandBarButton.FromID, because
      // every later binding, subscription and context-menu entry looks its button up by id.
      EmulatorServices.Initialize();
      CommandLoader.LoadCommandBarControls("CommandBarControls.xml", @"IntegratedVision.CommandImages");
      CommandLoader.LoadHelpTexts("ControlHelpTexts.xml");

      // The options pages are created and added here, and their instances are kept in OptionsPages
      // so that ShutdownOptions can remove exactly the same objects.
      InitializeOptions();
      ToolGallerySupport.Initialize();

      // The control factory is set before EasyBuilderControls is constructed further down.
      EasyBuilderControlFactory.Factory = new RobotStudioControlFactory();

      // Part of notification regarding Vision Tools search follows
      EasyBuilderSystem.AdditionalAddInLocation = location;
      Trace.TraceInformation("EasyBuilderSystem.AdditionalAddInLocation = \"{0}\"", location);
      // The add-in list file is expected directly in the add-in folder; it is read only for trace
      // output, and the assemblies it names are not loaded here.
      string searchedFile = Path.Combine(EasyBuilderSystem.AdditionalAddInLocation, EzAddinFileName);
      if (File.Exists(searchedFile))
      {
        Trace.TraceInformation("According to {0}, the following assemblies was searched for Vision Tools.", searchedFile);
        // Each line of the file is traced as it stands, with no parsing or filtering, including
        // blank lines.
        List<string> allAssemblies = new List<string>(File.ReadAllLines(searchedFile));
        allAssemblies.ForEach(l => Trace.TraceInformation(l));
      }
      else
      {
        // A missing list file is only traced as an error, and initialization carries on.
        Trace.TraceError("{0} not found.", searchedFile);
      }

      CalibrationManagerFilter = new CalibrationFilter();

      // This single EasyBuilderControls instance is shared by every handler and binding in the
      // class; its ContextPane and palettes feed the tool windows and the application-step actions
      // below.
      EasyBuilderControls = new EasyBuilderControls();

      // When the immediate-feedback control's enabled state changes, the stored option is applied
      // again to its Activated flag.
      EasyBuilderControls.ContextPane.ShowImmediateFeedback.EnabledChanged += ShowImmediateFeedback_EnabledChanged;

      EasyBuilderControls.ContextPane.SelectedToolChanged += ContextPane_SelectedToolChanged;

      ReadOnlyCollection<RibbonTab> ribbonTabCollection;
      ReadOnlyCollection<RibbonContextTabGroup> contextualTabGroupCollection;
      // Only the first ribbon tab from the loaded collection is used; the contextual tab groups
      // that are loaded with it are not added anywhere.
      CommandLoader.LoadRibbonTabs("Ribbon.xml", out ribbonTabCollection, out contextualTabGroupCollection);

      UIEnvironment.RibbonTabs.Add(ribbonTabCollection[0]);
      UIEnvironment.Windows["ControllerBrowser"].SetTabVisibility(ribbonTabCollection[0], true);

      // The tool windows are created after EasyBuilderControls exists, because their palettes come
      // from it, and after the ribbon tab is added, because EnsureEzToolWindow indexes RibbonTabs
      // by VisionTabId.
      InitializeEzWindows();

      // SubscribeCommands binds step actions through EasyBuilderControls.ContextPane, so it must
      // follow the construction above; tracking then attaches disabled-reason handlers, including
      // for display ids not yet bound to any display.
      SubscribeCommands();
      TrackEasyBuilderCommands();

      // Adding Controller device controls to the Navigation Pane
      CommandBarContextPopup cameraContextMenu = UIEnvironment.GetContextMenu(ControllerObjectSelectionTypes.FromControllerObjectType(ControllerObjectType.Camera));
      // Connect is made the camera menu's default button, and the order of the Add calls below
      // sets the menu order, with separators splitting connection, configuration and the advanced
      // popup.
      cameraContextMenu.DefaultButton = (CommandBarButton)CommandBarButton.FromID(kConnectCommandId);
      cameraContextMenu.Controls.Add(CommandBarButton.FromID(kConnectCommandId));
      cameraContextMenu.Controls.Add(CommandBarButton.FromID(kDisconnectCommandId));
      cameraContextMenu.Controls.Add(new CommandBarSeparator());
      cameraContextMenu.Controls.Add(CommandBarButton.FromID(kConfigureCommandId));
      cameraContextMenu.Controls.Add(CommandBarButton.FromID(kCameraRestartCommandId));
      cameraContextMenu.Controls.Add(CommandBarButton.FromID(kPropertiesCommandId));
      cameraContextMenu.Controls.Add(new CommandBarSeparator());
      cameraContextMenu.Controls.Add(CommandBarPopup.FromID(kCameraAdvancedPopupCommandId));

      CommandBarContextPopup bridgeContextMenu = UIEnvironment.GetContextMenu(ControllerObjectSelectionTypes.FromControllerObjectType(ControllerObjectType.Bridge));
      // The bridge object's context menu gets only the refresh command, which is also its default
      // button.
      bridgeContextMenu.DefaultButton = (CommandBarButton)CommandBarButton.FromID(kRefreshCamerasCommandId);
      bridgeContextMenu.Controls.Add(CommandBarButton.FromID(kRefreshCamerasCommandId));

      // set the active tab last so all windows that are motion aware can update their UI
      UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs[VisionTabId];

      // Cleaning up and remember shutdown settings
      UIEnvironment.Exited += UIEnvironment_Exited;
    }

    #endregion


    #region Private static event handlers

    /// <summary>
    /// This handler only acts in the Inspection state with a selected tool. It points the current
    /// step's dynamic help at the locate page when the tool's manager reports IsLocateTool, and at
    /// the inspect page otherwise, then asks the help palette to reload.
    /// </summary>
    private static void ContextPane_SelectedToolChanged(object sender, EventArgs e)
    {
      ContextPane contextPane = sender as ContextPane;
      EasyBuilderTool selectedTool = contextPane?.SelectedTool;
      if (selectedTool == null)
      {
        return;
      }

      // In any other state the help topic is left to whatever set it, and nothing changes.
      if (contextPane.State != EasyBuilderState.Inspection)
      {
        return;
      }

      IEasyBuilderStateControl editStep = contextPane.CurrentStateControl;
      // A tool with a null Manager yields null here, which does not equal true, so it gets the
      // inspect topic; for example a tool without a manager shows Inspect_Home.htm.
      if (selectedTool.Manager?.IsLocateTool == true)
      {
        editStep.DynamicHelpTopic = "Locate_Home.htm";
      }
      else
      {
        editStep.DynamicHelpTopic = "Inspect_Home.htm";
      }

      EasyBuilderControls?.HelpPalette?.UpdateHelpTopic();
    }

    /// <summary>
    /// This only defers to UpdateShowImmediateFeedbackActualState, so the stored option decides the
    /// Activated flag after every enable change.
    /// </summary>
    private static void ShowImmediateFeedback_EnabledChanged(object sender, EventArgs e)
    {
      UpdateShowImmediateFeedbackActualState();
    }

    /// <summary>
    /// Before the context pane leaves for any state other than GetStarted, this closes the
    /// spreadsheet grid if it is shown. Pending edits are cancelled first, then ShowGrid is
    /// executed to toggle the grid off. Any exception is caught and dropped.
    /// </summary>
    private static void ContextPane_StateChanging(object sender, EventArgs eventArgs)
    {
      try
      {
        // Arguments of another type give null here, and the handler does nothing.
        EasyBuilderStateChangeEventArgs e = eventArgs as EasyBuilderStateChangeEventArgs;
        if (e == null)
        {
          return;
        }

        if (e.NewState == EasyBuilderState.GetStarted)
        {
          // Don't worry about the Get Started state
          return;
        }

        // Find the edit display - not the image/video display
        CvsInSightDisplayEdit edit = EasyBuilderControls.EZDisplay.Display.Edit;
        // If the grid is not active there is nothing to close, so the cancel and toggle below run
        // only while the spreadsheet view is open.
        if (edit.ShowGrid.Activated == false)
        {
          return;
        }

        // CancelChanges runs before the grid is toggled, so any spreadsheet edits that were not
        // accepted are discarded instead of being left pending when the view closes.
        edit.CancelChanges.Execute();
        edit.ShowGrid.Execute();
      }
      catch
      {
      }
    }

    /// <summary>
    /// After a state change, the context window's caption is rebuilt to name the new state and that
    /// window is activated. In Inspection, the pane's current state control is handed to the
    /// display as its add/edit tool control.
    /// </summary>
    private static void ContextPane_StateChanged(object sender, EventArgs e)
    {
      try
      {
        Window[] windows = UIEnvironment.Windows.FindWindows<ToolWindow>(EzToolWindowId.Context);
        // The caption and activation are applied only when exactly one context tool window is
        // found; with none or several, this part is skipped.
        ToolWindow contextWindow = windows.Length == 1 ? windows[0] as ToolWindow : null;
        if (contextWindow != null)
        {
          contextWindow.Caption = GenerateContextCaption();
          Window.ActiveWindow = contextWindow;
        }

        IContextPane contextPane = EasyBuilderControls.ContextPane;
        if (contextPane.State == EasyBuilderState.Inspection)
        {
          // The as cast gives null when the current state control does not implement
          // IAddEditToolControl, and that null is assigned to the display.
          EasyBuilderControls.EZDisplay.AddEditToolControl = contextPane.CurrentStateControl as IAddEditToolControl;
        }
      }
      catch (Exception)
      {
      }
    }

    #endregion


    #region Internal static methods

    /// <summary>
    /// This ties the command ids to one display control's actions and to the shared context pane's
    /// actions. Every call appends new wrappers through AddAction, so calling it twice without
    /// UnbindEasyBuilderDisplayActions leaves two wrappers per id and two state-change
    /// subscriptions.
    /// </summary>
    internal static void BindEasyBuilderDisplayActions(DisplayControl control)
    {
      EasyBuilderDisplay ebDisplay = control.EzbDisplay;
      CvsInSightDisplayEdit display = ebDisplay.Display.Edit;
      IContextPane contextPane = EasyBuilderControls.ContextPane;

      // Paired ids get two wrappers with the two flags set opposite ways: the display action takes
      // (true, false) and the context pane action takes (false, true).
      BindEasyBuilderAction(kNewJobCommandId, display.NewJob, true, false);
      BindEasyBuilderAction(kNewJobCommandId, contextPane.NewJob, false, true);
      BindEasyBuilderAction(kOpenJobCommandId, display.OpenJob, true, false);
      BindEasyBuilderAction(kOpenJobCommandId, contextPane.OpenJob, false, true);
      BindEasyBuilderAction(kSaveJobCommandId, display.SaveJob, true, false);
      // The before-save hook is attached only to the context pane wrapper of Save and Save As, so
      // BeforeSaveExecute is raised from that wrapper and not from the display wrapper.
      BindEasyBuilderAction(kSaveJobCommandId, contextPane.SaveJob, false, true, BeforeSaveHandler);
      BindEasyBuilderAction(kSaveJobAsCommandId, display.SaveJobAs, true, false);
      BindEasyBuilderAction(kSaveJobAsCommandId, contextPane.SaveJobAs, false, true, BeforeSaveHandler);
      BindEasyBuilderAction(kOpenImageCommandId, display.OpenImage);
      BindEasyBuilderAction(kSaveImageAsCommandId, display.SaveImageAs);
      BindEasyBuilderAction(kLiveAcquireCommandId, contextPane.LiveAcquire);
      BindEasyBuilderAction(kManualAcquireCommandId, display.ManualAcquire);
      BindEasyBuilderAction(kFilmstripCommandId, ebDisplay.ViewFilmstrip);
      BindEasyBuilderAction(kRecordCommandId, display.Record);
      BindEasyBuilderAction(kAcceptChangesCommandId, display.AcceptChanges);
      BindEasyBuilderAction(kCancelChangesCommandId, display.CancelChanges);
      BindEasyBuilderAction(kZoomInCommandId, display.ZoomImageIn);
      BindEasyBuilderAction(kZoomOutCommandId, display.ZoomImageOut);
      BindEasyBuilderAction(kZoomToFitCommandId, display.ZoomImageToFit);
      BindEasyBuilderAction(kZoomToFillCommandId, display.ZoomImageToFill);
      BindEasyBuilderAction(kRotateImageCommandId, display.NextImageOrientation);
      BindEasyBuilderAction(kShowDependencyLevelsIncreaseCommandId, display.ShowDependencyLevelsIncrease);
      BindEasyBuilderAction(kShowDependencyLevelsDecreaseCommandId, display.ShowDependencyLevelsDecrease);
      BindEasyBuilderAction(kShowDependencyLevelsResetCommandId, display.ShowDependencyLevelsReset);
      BindEasyBuilderAction(kShowDependencyErrorsOnlyCommandId, display.ShowDependencyErrorsOnly);
      BindEasyBuilderAction(kShowSelectedToolGraphicsOnlyCommandId, contextPane.ShowSelectedToolGraphicsOnly);
      BindEasyBuilderAction(kFilmstripStepCommandId, contextPane.FilmstripAppStep);
      // Online uses the no-toggle wrapper type for both its display and its context pane action,
      // unlike the other paired commands.
      BindEasyBuilderActionToggleInactive(kSoftOnlineCommandId, display.SoftOnline, true, false);
      BindEasyBuilderActionToggleInactive(kSoftOnlineCommandId, contextPane.SoftOnline, false, true);
      // The unprotect spreadsheet button is bound to the display's ProtectJob action.
      BindEasyBuilderAction(kUnprotectSpreadsheetCommandId, display.ProtectJob);
      BindEasyBuilderAction(kNetworkSettingsCommandId, display.EditNetworkSettings);
      BindEasyBuilderAction(kDateTimeCommandId, display.EditDateTimeSettings);
      BindEasyBuilderAction(kImageSettingsCommandId, display.EditImageSettings);
      BindEasyBuilderAction(kUserListCommandId, display.EditUserAccessSettings);
      BindEasyBuilderAction(kJobSizeCommandId, contextPane.EditJobSizeSettings);
      // BeforeViewSpreadsheet is hooked in as the before-activate handler, so it runs before the
      // ShowGrid action each time the button fires.
      BindEasyBuilderAction(kViewSpreadsheetCommandId, display.ShowGrid, BeforeViewSpreadsheet);

      // The edit commands use the shared cmd_ handlers and are subscribed per display, together
      // with the display actions.
      SubscribeCommand(kEditCutCommandId);
      SubscribeCommand(kEditCopyCommandId);
      SubscribeCommand(kEditPasteCommandId);
      SubscribeCommand(kEditDeleteCommandId);
      SubscribeCommand(kEditRedoCommandId);
      SubscribeCommand(kEditUndoCommandId);

      // These state handlers are attached here and detached in UnbindEasyBuilderDisplayActions, so
      // they exist only while a display is bound.
      contextPane.StateChanging += ContextPane_StateChanging;
      contextPane.StateChanged += ContextPane_StateChanged;
    }

    /// <summary>
    /// This only attaches the disabled-reason handler to every display command id. It is called
    /// once through TrackEasyBuilderCommands during Initialize, not per display.
    /// </summary>
    private static void TrackEasyBuilderDisplayCommands()
    {
      TrackCommand(kNewJobCommandId);
      TrackCommand(kOpenJobCommandId);
      TrackCommand(kSaveJobCommandId);
      TrackCommand(kSaveJobAsCommandId);
      TrackCommand(kOpenImageCommandId);
      TrackCommand(kSaveImageAsCommandId);
      TrackCommand(kLiveAcquireCommandId);
      TrackCommand(kManualAcquireCommandId);
      TrackCommand(kFilmstripCommandId);
      TrackCommand(kRecordCommandId);
      TrackCommand(kAcceptChangesCommandId);
      TrackCommand(kCancelChangesCommandId);
      TrackCommand(kZoomInCommandId);
      TrackCommand(kZoomOutCommandId);
      TrackCommand(kZoomToFitCommandId);
      TrackCommand(kZoomToFillCommandId);
      TrackCommand(kRotateImageCommandId);
      TrackCommand(kShowDependencyLevelsIncreaseCommandId);
      TrackCommand(kShowDependencyLevelsDecreaseCommandId);
      TrackCommand(kShowDependencyLevelsResetCommandId);
      TrackCommand(kShowDependencyErrorsOnlyCommandId);
      TrackCommand(kShowSelectedToolGraphicsOnlyCommandId);
      TrackCommand(kFilmstripStepCommandId);
      TrackCommand(kSoftOnlineCommandId);
      TrackCommand(kUnprotectSpreadsheetCommandId);
      TrackCommand(kNetworkSettingsCommandId);
      TrackCommand(kDateTimeCommandId);
      TrackCommand(kImageSettingsCommandId);
      TrackCommand(kUserListCommandId);
      TrackCommand(kJobSizeCommandId);
      TrackCommand(kViewSpreadsheetCommandId);
    }

    /// <summary>
    /// This disposes every wrapper stored for each display id and detaches the edit and state
    /// handlers. The control argument is not read, and the id list must mirror
    /// BindEasyBuilderDisplayActions, because an id left out here would keep its wrappers alive.
    /// </summary>
    internal static void UnbindEasyBuilderDisplayActions(DisplayControl control)
    {
      UnbindEasyBuilderAction(kNewJobCommandId);
      UnbindEasyBuilderAction(kOpenJobCommandId);
      UnbindEasyBuilderAction(kSaveJobCommandId);
      UnbindEasyBuilderAction(kSaveJobAsCommandId);
      UnbindEasyBuilderAction(kOpenImageCommandId);
      UnbindEasyBuilderAction(kSaveImageAsCommandId);
      UnbindEasyBuilderAction(kLiveAcquireCommandId);
      UnbindEasyBuilderAction(kManualAcquireCommandId);
      UnbindEasyBuilderAction(kFilmstripCommandId);
      UnbindEasyBuilderAction(kRecordCommandId);
      UnbindEasyBuilderAction(kAcceptChangesCommandId);
      UnbindEasyBuilderAction(kCancelChangesCommandId);
      UnbindEasyBuilderAction(kZoomInCommandId);
      UnbindEasyBuilderAction(kZoomOutCommandId);
      UnbindEasyBuilderAction(kZoomToFillCommandId);
      UnbindEasyBuilderAction(kZoomToFitCommandId);
      UnbindEasyBuilderAction(kRotateImageCommandId);
      UnbindEasyBuilderAction(kShowDependencyLevelsIncreaseCommandId);
      UnbindEasyBuilderAction(kShowDependencyLevelsDecreaseCommandId);
      UnbindEasyBuilderAction(kShowDependencyLevelsResetCommandId);
      UnbindEasyBuilderAction(kShowDependencyErrorsOnlyCommandId);
      UnbindEasyBuilderAction(kShowSelectedToolGraphicsOnlyCommandId);
      UnbindEasyBuilderAction(kFilmstripStepCommandId);
      UnbindEasyBuilderAction(kSoftOnlineCommandId);
      UnbindEasyBuilderAction(kUnprotectSpreadsheetCommandId);
      UnbindEasyBuilderAction(kNetworkSettingsCommandId);
      UnbindEasyBuilderAction(kDateTimeCommandId);
      UnbindEasyBuilderAction(kImageSettingsCommandId);
      UnbindEasyBuilderAction(kUserListCommandId);
      UnbindEasyBuilderAction(kJobSizeCommandId);
      UnbindEasyBuilderAction(kViewSpreadsheetCommandId);

      UnsubscribeCommand(kEditCutCommandId);
      UnsubscribeCommand(kEditCopyCommandId);
      UnsubscribeCommand(kEditPasteCommandId);
      UnsubscribeCommand(kEditDeleteCommandId);
      UnsubscribeCommand(kEditRedoCommandId);
      UnsubscribeCommand(kEditUndoCommandId);

      // The handlers are removed from the same shared context pane they were added to, since the
      // pane comes from EasyBuilderControls and not from the display.
      IContextPane contextPane = EasyBuilderControls.ContextPane;
      contextPane.StateChanging -= ContextPane_StateChanging;
      contextPane.StateChanged -= ContextPane_StateChanged;
    }

    /// <summary>
    /// This is the counterpart of TrackEasyBuilderDisplayCommands and is reached only through
    /// UnTrackEasyBuilderCommands during Shutdown.
    /// </summary>
    private static void UnTrackEasyBuilderDisplayCommands()
    {
      UnTrackCommand(kNewJobCommandId);
      UnTrackCommand(kOpenJobCommandId);
      UnTrackCommand(kSaveJobCommandId);
      UnTrackCommand(kSaveJobAsCommandId);
      UnTrackCommand(kOpenImageCommandId);
      UnTrackCommand(kSaveImageAsCommandId);
      UnTrackCommand(kLiveAcquireCommandId);
      UnTrackCommand(kManualAcquireCommandId);
      UnTrackCommand(kFilmstripCommandId);
      UnTrackCommand(kRecordCommandId);
      UnTrackCommand(kAcceptChangesCommandId);
      UnTrackCommand(kCancelChangesCommandId);
      UnTrackCommand(kZoomInCommandId);
      UnTrackCommand(kZoomOutCommandId);
      UnTrackCommand(kZoomToFitCommandId);
      UnTrackCommand(kZoomToFillCommandId);
      UnTrackCommand(kRotateImageCommandId);
      UnTrackCommand(kShowDependencyLevelsIncreaseCommandId);
      UnTrackCommand(kShowDependencyLevelsDecreaseCommandId);
      UnTrackCommand(kShowDependencyLevelsResetCommandId);
      UnTrackCommand(kShowDependencyErrorsOnlyCommandId);
      UnTrackCommand(kShowSelectedToolGraphicsOnlyCommandId);
      UnTrackCommand(kFilmstripStepCommandId);
      UnTrackCommand(kSoftOnlineCommandId);
      UnTrackCommand(kUnprotectSpreadsheetCommandId);
      UnTrackCommand(kNetworkSettingsCommandId);
      UnTrackCommand(kDateTimeCommandId);
      UnTrackCommand(kImageSettingsCommandId);
      UnTrackCommand(kUserListCommandId);
      UnTrackCommand(kJobSizeCommandId);
      UnTrackCommand(kViewSpreadsheetCommandId);
    }

    #endregion


    #region Private static methods

    /// <summary>
    /// This returns the tool window with the given id, creating it if needed. A new window is
    /// visible only on the vision tab, and it is tabbed into dockWindow when one is given,
    /// otherwise docked with dockStyle. An existing window keeps its place and just receives the
    /// new palette.
    /// </summary>
    private static ToolWindow EnsureEzToolWindow(EzToolWindowId id, string caption, Control palette, DockStyle dockStyle, ToolWindow dockWindow)
    {
      Window[] windows = UIEnvironment.Windows.FindWindows<ToolWindow>(id);
      // When several windows share the id, the first one found is reused.
      ToolWindow window = windows.Any() ? windows[0] as ToolWindow : null;
      if (window == null)
      {
        window = new ToolWindow(id, palette, caption);
        window.DefaultTabVisibility = false;
        window.SetTabVisibility(UIEnvironment.RibbonTabs[VisionTabId], true);
        if (dockWindow != null)
        {
          // After adding a tabbed window, the window manager is told its size changed, as the
          // comment below marks a workaround.
          UIEnvironment.Windows.AddTabbed(window, dockWindow);

          // workaround
          ABBInternal.EnvironmentAPI.Setup.WindowManager.WindowSizeChanged(window);
        }
        else
        {
          // The dockStyle argument matters only on this path; when a dockWindow is given it is
          // ignored.
          UIEnvironment.Windows.AddDocked(window, dockStyle);
        }

        // Only windows created here are recorded, so CloseWindows closes exactly the windows this
        // class added.
        EzToolWindows.Add(window);
      }
      else
      {
        // A reused window's control is replaced, while its caption and docking stay as they were.
        window.Control = palette;
      }

      return window;
    }

    /// <summary>
    /// This overload uses the two-argument wrapper constructor, leaving the enabled and event flags
    /// to that type's defaults.
    /// </summary>
    private static void BindEasyBuilderAction(string commandId, CvsAction action, EventHandler BeforeExecuteHandler = null)
    {
      ABBActionObject actionObject = new CommandBarActionObject(CommandBarButton.FromID(commandId), action);
      AddAction(commandId, actionObject, BeforeExecuteHandler);
    }

    private static void BindEasyBuilderAction(string commandId, CvsAction action, bool bindToEnabled, bool bindToEvent, EventHandler BeforeExecuteHandler = null)
    {
      ABBActionObject actionObject = new CommandBarActionObject(CommandBarButton.FromID(commandId), action, bindToEnabled, bindToEvent);
      AddAction(commandId, actionObject, BeforeExecuteHandler);
    }

    private static void BindEasyBuilderActionToggleInactive(string commandId, CvsAction action, bool bindToEnabled, bool bindToEvent, EventHandler BeforeExecuteHandler = null)
    {
      ABBActionObject actionObject = new CommandBarActionObjectNoToggle(CommandBarButton.FromID(commandId), action, bindToEnabled, bindToEvent);
      AddAction(commandId, actionObject, BeforeExecuteHandler);
    }

    /// <summary>
    /// This appends the wrapper to the list for the id, creating the list on first use. Duplicates
    /// are allowed, so one id can hold a display wrapper and a context pane wrapper. The optional
    /// handler is attached to the wrapper's BeforeActivate event.
    /// </summary>
    private static void AddAction(string commandId, ABBActionObject actionObject, EventHandler BeforeExecuteHandler)
    {
      if (!RsCmdToEzbAction.ContainsKey(commandId))
      {
        RsCmdToEzbAction.Add(commandId, new List<ABBActionObject>());
      }

      RsCmdToEzbAction[commandId].Add(actionObject);

      if (BeforeExecuteHandler != null)
      {
        actionObject.BeforeActivate += BeforeExecuteHandler;
      }
    }

    private static void UnbindEasyBuilderAction(string commandId)
    {
      RemoveAction(commandId);
    }

    /// <summary>
    /// This disposes every wrapper of the id and empties its list while keeping the key, so a later
    /// AddAction reuses the same list; an id that was never bound is ignored.
    /// </summary>
    private static void RemoveAction(string commandId)
    {
      if (RsCmdToEzbAction.TryGetValue(commandId, out List<ABBActionObject> actionList))
      {
        foreach (ABBActionObject actionObject in actionList)
        {
          actionObject.Dispose();
        }

        RsCmdToEzbAction[commandId].Clear();
      }
    }

    /// <summary>
    /// Each call adds the handler again, so tracking an id twice would make
    /// ezcmd_TrackCommandBarControl run twice per query until it is untracked twice.
    /// </summary>
    private static void TrackCommand(string commandId)
    {
      CommandBarButton.FromID(commandId).TrackCommandBarControl += ezcmd_TrackCommandBarControl;
    }

    private static void UnTrackCommand(string commandId)
    {
      CommandBarButton.FromID(commandId).TrackCommandBarControl -= ezcmd_TrackCommandBarControl;
    }

    /// <summary>
    /// This sets a disabled reason only for EasyBuilder commands that are already disabled, judged
    /// from the active document display. With no active display the state stays Disconnected, and a
    /// display with no InSight object also reports no camera.
    /// </summary>
    private static void ezcmd_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
    {
      if (e.Enabled == true)
      {
        return;
      }

      CvsInSightState connectionState = CvsInSightState.Disconnected;
      bool isEmulator = false;

      if (EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay != null)
      {
        EasyBuilderSystem ebSystem = EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay.EzbSystem;
        CvsInSight cvsInSight = ebSystem?.InSight;

        if (cvsInSight == null)
        {
          e.DisabledReason = Resources.ReasonNoCamera;
          return;
        }

        connectionState = EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay.ConnectionState;
        isEmulator = cvsInSight.Sensor.SystemType == CvsHostType.Emulator;
      }

      // When Connected, ViewSpreadsheet always gets the app-step reason. On an emulator, any id
      // not starting with "Dependency" gets the emulator reason; for example, a disabled ZoomIn
      // gets it, while DependencyLevelsReset gets no reason. On a real camera, LiveVideoMode
      // outside SetUpImage gets the set-up-image reason. States without a case here set no reason.
      switch (connectionState)
      {
        case CvsInSightState.Connected:
          if (e.Id == kViewSpreadsheetCommandId)
          {
            e.DisabledReason = Resources.ReasonNotDuringCurrentAppStep;
            return;
          }

          if (isEmulator)
          {
            if (!e.Id.StartsWith("Dependency"))
            {
              e.DisabledReason = Resources.ReasonNotForEmulator;
              return;
            }
          }
          else if (e.Id == kLiveAcquireCommandId && EasyBuilderControls.ContextPane.State != EasyBuilderState.SetUpImage)
          {
            e.DisabledReason = Resources.ReasonOnlySetupImage;
            return;
          }
          break;
        case CvsInSightState.Disconnected:
          e.DisabledReason = Resources.ReasonNoCamera;
          return;
        case CvsInSightState.OnlineMode:
          e.DisabledReason = Resources.ReasonOnlyProgramMode;
          return;
      }
    }

    /// <summary>
    /// The camera commands get the three cmd_ handlers, and the seven application-step ids are
    /// bound to the context pane's step actions, which exist from Initialize on, independently of
    /// any display.
    /// </summary>
    private static void SubscribeCommands()
    {
      SubscribeCommand(kFirmwareUpdateCommandId);
      SubscribeCommand(kConfigureCommandId);
      SubscribeCommand(kCameraPropertiesCommandId);
      SubscribeCommand(kCameraRestartCommandId);
      SubscribeCommand(kConnectCommandId);
      SubscribeCommand(kDisconnectCommandId);
      SubscribeCommand(kAddSensorCommandId);
      SubscribeCommand(kRefreshCamerasCommandId);
      SubscribeCommand(kControllerUserCommandId);
      SubscribeCommand(kCameraLogonCommandId);

      BindEasyBuilderAction(kEbSetUpImageCommandId, EasyBuilderControls.ContextPane.SetUpImageAppStep);
      // The Calibrate id drives the locate-part step and the MapResults id drives the
      // communication step, so the id strings do not match the step names one to one.
      BindEasyBuilderAction(kEbCalibrateCommandId, EasyBuilderControls.ContextPane.LocatePartAppStep);
      BindEasyBuilderAction(kEbInspectPartCommandId, EasyBuilderControls.ContextPane.InspectPartAppStep);
      BindEasyBuilderAction(kEbInputsCommandId, EasyBuilderControls.ContextPane.InputsAppStep);
      BindEasyBuilderAction(kEbOutputsCommandId, EasyBuilderControls.ContextPane.OutputsAppStep);
      BindEasyBuilderAction(kEbRunJobCommandId, EasyBuilderControls.ContextPane.RunJobAppStep);
      BindEasyBuilderAction(kEbMapResultsCommandId, EasyBuilderControls.ContextPane.CommunicationAppStep);
    }

    private static void TrackEasyBuilderCommands()
    {
      TrackCommand(kEbSetUpImageCommandId);
      TrackCommand(kEbCalibrateCommandId);
      TrackCommand(kEbInspectPartCommandId);
      TrackCommand(kEbInputsCommandId);
      TrackCommand(kEbOutputsCommandId);
      TrackCommand(kEbRunJobCommandId);
      TrackCommand(kEbMapResultsCommandId);

      TrackEasyBuilderDisplayCommands();
    }

    /// <summary>
    /// This undoes SubscribeCommands for the camera and step ids; the edit ids are not touched
    /// here, since they are released by UnbindEasyBuilderDisplayActions.
    /// </summary>
    private static void UnsubscribeCommands()
    {
      UnsubscribeCommand(kFirmwareUpdateCommandId);
      UnsubscribeCommand(kConfigureCommandId);
      UnsubscribeCommand(kCameraRestartCommandId);
      UnsubscribeCommand(kCameraPropertiesCommandId);
      UnsubscribeCommand(kConnectCommandId);
      UnsubscribeCommand(kDisconnectCommandId);
      UnsubscribeCommand(kAddSensorCommandId);
      UnsubscribeCommand(kRefreshCamerasCommandId);
      UnsubscribeCommand(kControllerUserCommandId);
      UnsubscribeCommand(kCameraLogonCommandId);

      UnbindEasyBuilderAction(kEbSetUpImageCommandId);
      UnbindEasyBuilderAction(kEbCalibrateCommandId);
      UnbindEasyBuilderAction(kEbInspectPartCommandId);
      UnbindEasyBuilderAction(kEbInputsCommandId);
      UnbindEasyBuilderAction(kEbOutputsCommandId);
      UnbindEasyBuilderAction(kEbRunJobCommandId);
      UnbindEasyBuilderAction(kEbMapResultsCommandId);
    }

    private static void UnTrackEasyBuilderCommands()
    {
      UnTrackCommand(kEbSetUpImageCommandId);
      UnTrackCommand(kEbCalibrateCommandId);
      UnTrackCommand(kEbInspectPartCommandId);
      UnTrackCommand(kEbInputsCommandId);
      UnTrackCommand(kEbOutputsCommandId);
      UnTrackCommand(kEbRunJobCommandId);
      UnTrackCommand(kEbMapResultsCommandId);

      UnTrackEasyBuilderDisplayCommands();
    }

    /// <summary>
    /// All three shared handlers go on the button, and each one switches on e.Id, so a newly
    /// subscribed id also needs cases in those switches or it stays disabled and does nothing.
    /// </summary>
    private static void SubscribeCommand(string id)
    {
      CommandBarButton button = CommandBarButton.FromID(id);
      button.UpdateCommandUI += cmd_UpdateCommandUI;
      button.ExecuteCommand += cmd_ExecuteCommand;
      button.TrackCommandBarControl += cmd_TrackCommandBarControl;
    }

    private static void UnsubscribeCommand(string id)
    {
      CommandBarButton button = CommandBarButton.FromID(id);
      button.UpdateCommandUI -= cmd_UpdateCommandUI;
      button.ExecuteCommand -= cmd_ExecuteCommand;
      button.TrackCommandBarControl -= cmd_TrackCommandBarControl;
    }

    /// <summary>
    /// Each page is recorded in OptionsPages before it is added to the application menu, so
    /// ShutdownOptions can remove the same instances.
    /// </summary>
    private static void InitializeOptions()
    {
      OptionsPages.Add(new OptionsPageBehavior());
      OptionsPages.Add(new OptionsPageEmulator());

      foreach (IOptionsPage optionsPage in OptionsPages)
      {
        UIEnvironment.ApplicationMenu.OptionsPages.Add(optionsPage);
      }
    }

    /// <summary>
    /// Pages are removed by the same references that were added, and then the list is emptied so
    /// another InitializeOptions starts fresh.
    /// </summary>
    private static void ShutdownOptions()
    {
      // Clear out Options
      foreach (IOptionsPage optionsPage in OptionsPages)
      {
        UIEnvironment.ApplicationMenu.OptionsPages.Remove(optionsPage);
      }

      OptionsPages.Clear();
    }

    /// <summary>
    /// Results is docked on the right first and serves as the tab host for Tools, IO and Help, so
    /// it must be created before them. Context is tabbed with the shell's Output window, and if
    /// that lookup is not a ToolWindow the context window is docked on the right instead.
    /// </summary>
    private static void InitializeEzWindows()
    {
      ToolWindow resultsWindow = EnsureEzToolWindow(EzToolWindowId.Results, Resources.CaptionResults, EasyBuilderControls.ResultsPalette, DockStyle.Right, null);

      // The Tools window is created only when the tool tree palette exists, so there may be four
      // or five vision tool windows.
      if (EasyBuilderControls.ToolTreePalette != null)
      {
        EnsureEzToolWindow(EzToolWindowId.Tools, Resources.CaptionTools, (Control)EasyBuilderControls.ToolTreePalette, DockStyle.Right, resultsWindow);
      }
      EnsureEzToolWindow(EzToolWindowId.IO, Resources.CaptionIO, EasyBuilderControls.IOPalette, DockStyle.Right, resultsWindow);
      EnsureEzToolWindow(EzToolWindowId.Help, Resources.CaptionHelp, EasyBuilderControls.HelpPalette, DockStyle.Right, resultsWindow);
      EnsureEzToolWindow(EzToolWindowId.Context, GenerateContextCaption(), (Control)EasyBuilderControls.ContextPane, DockStyle.Right, UIEnvironment.Windows["Output"] as ToolWindow);
    }

    /// <summary>
    /// Each recorded window is hidden, and it is closed only if the shell still lists it. The list
    /// is then emptied, so a later EnsureEzToolWindow finds no stale reference and creates a new
    /// window.
    /// </summary>
    private static void CloseWindows()
    {
      foreach (Window window in EzToolWindows)
      {
        window.Visible = false;
        if (UIEnvironment.Windows.Contains(window))
        {
          window.Close();
        }
      }

      EzToolWindows.Clear();
    }

    /// <summary>
    /// This forwards the wrapper's before-activate event to the public BeforeSaveExecute event with
    /// the same sender and arguments, doing nothing when no one subscribes.
    /// </summary>
    private static void BeforeSaveHandler(object sender, EventArgs e)
    {
      BeforeSaveExecute?.Invoke(sender, e);
    }

    /// <summary>
    /// Before ShowGrid runs, if the grid is not yet active, the accept and cancel actions are
    /// un-suppressed. A null anywhere in the chain makes the test true through ?? true, so the
    /// method returns without changes.
    /// </summary>
    private static void BeforeViewSpreadsheet(object sender, EventArgs e)
    {
      CvsInSightDisplayEdit edit = EasyBuilderControls?.EZDisplay?.Display?.Edit;
      if (edit?.ShowGrid?.Activated ?? true)
      {
        return;
      }

      edit.AcceptChanges.Suppressed = false;
      edit.CancelChanges.Suppressed = false;
    }

    /// <summary>
    /// Every query starts disabled, and ids without a case stay disabled. The camera is resolved
    /// only when the single selection is a camera reference. For example, Connect is enabled only
    /// for a camera that is not connected, is on the network, can connect and has no connection in
    /// progress.
    /// </summary>
    private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      e.Enabled = false;

      ControllerCameraInfo camera = null;
      ControllerObjectReference cameraRef = SelectedObjects.SingleSelectedObject as ControllerObjectReference;
      if (cameraRef?.ObjectType == ControllerObjectType.Camera)
      {
        camera = CameraManager.GetControllerCamera(cameraRef);
      }

      switch (e.Id)
      {
        case kDisconnectCommandId:
          e.Enabled = camera != null && CameraManager.IsConnected(camera);
          break;

        case kConnectCommandId:
          e.Enabled = camera != null && CameraManager.IsConnected(camera) == false && CameraManager.IsOnNetwork(camera) && CameraManager.CanConnect(camera) && camera.ConnectInProgress == false;
          break;

        case kFirmwareUpdateCommandId:
          e.Enabled = camera != null && CameraManager.GetNetworkCamera(camera) != null && CameraManager.GetSensorType(camera) != CvsHostType.Emulator && CameraManager.IsOnNetwork(camera);
          break;

        case kConfigureCommandId:
          // Configure and ControllerUser run the same availability check against the camera's root
          // controller connection, after the camera is found and connected; the reason string is
          // discarded here and reported by cmd_TrackCommandBarControl instead.
          e.Enabled = camera != null && CameraManager.IsConnected(camera) && RobotStudio.UI.Controller.ControllerCommandHelper.CheckCtrlAvailability(cameraRef.Root.RobControllerConnection, "UAS_CFG_WRITE", true, false, true, out _, false, true);
          break;

        case kCameraPropertiesCommandId:
          e.Enabled = camera != null;
          break;

        case kCameraRestartCommandId:
          // Restart runs the availability check with a null permission string, so it depends on
          // the controller connection's general availability and not on one named right.
          e.Enabled = camera != null && CameraManager.IsConnected(camera) && RobotStudio.UI.Controller.ControllerCommandHelper.CheckCtrlAvailability(cameraRef.Root.RobControllerConnection, (string)null, true, false, true, out _, false, true);
          break;

        case kAddSensorCommandId:
          // AddSensor does not depend on the selection at all, only on the camera manager having
          // been initialized.
          e.Enabled = CameraManager.Initialized;
          break;

        case kRefreshCamerasCommandId:
          // Refresh is enabled for a selected bridge, and the camera lookup above plays no part in
          // it.
          e.Enabled = cameraRef?.ObjectType == ControllerObjectType.Bridge;
          break;

        case kControllerUserCommandId:
          e.Enabled = camera != null && CameraManager.IsConnected(camera) && RobotStudio.UI.Controller.ControllerCommandHelper.CheckCtrlAvailability(cameraRef.Root.RobControllerConnection, "UAS_CFG_WRITE", true, false, true, out _, false, true);
          break;

        case kCameraLogonCommandId:
          {
            // Logon is enabled only when a document window exists for the selected camera's MAC
            // address, which is the same lookup the execute handler uses.
            EasyBuilderDocumentWindow ebWindow = camera != null ? EasyBuilderDocumentWindow.FindWindow(camera.MACAddress) : null;
            e.Enabled = ebWindow != null;
          }

          break;

        case kEditDeleteCommandId:
          // The edit commands follow EasyBuilderControls' flags whatever the selection is; undo
          // and redo have no case, so they stay disabled.
          e.Enabled = EasyBuilderControls.DeleteEnabled;
          break;

        case kEditCutCommandId:
          e.Enabled = EasyBuilderControls.CutEnabled;
          break;

        case kEditCopyCommandId:
          e.Enabled = EasyBuilderControls.CopyEnabled;
          break;

        case kEditPasteCommandId:
          e.Enabled = EasyBuilderControls.PasteEnabled;
          break;
      }
    }

    /// <summary>
    /// This handler is async void only so it can await the bridge refresh; it returns to the shell
    /// at that await. Each case checks its own preconditions again instead of relying on the
    /// enabled state computed in cmd_UpdateCommandUI.
    /// </summary>
    private static async void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      ControllerCameraInfo camera = null;
      ControllerObjectReference cameraRef = SelectedObjects.SingleSelectedObject as ControllerObjectReference;
      if (cameraRef?.ObjectType == ControllerObjectType.Camera)
      {
        camera = CameraManager.GetControllerCamera(cameraRef);
      }

      switch (e.Id)
      {
        case kControllerUserCommandId:
          if (camera != null)
          {
            ExecuteControllerUser(cameraRef);
          }

          break;
        case kCameraLogonCommandId:
          {
            EasyBuilderDocumentWindow ebWindow = camera != null ? EasyBuilderDocumentWindow.FindWindow(camera.MACAddress) : null;
            if (ebWindow != null)
            {
              CameraManager.LaunchLogonDialog(ebWindow);
            }
          }

          break;

        case kEditDeleteCommandId: // Delete
          EasyBuilderControls.Delete();
          break;

        case kEditCutCommandId: // Cut
          EasyBuilderControls.Cut();
          break;

        case kEditCopyCommandId: // Copy
          EasyBuilderControls.Copy();
          break;

        case kEditPasteCommandId: // Paste
          EasyBuilderControls.Paste();
          break;

        case kDisconnectCommandId: // Disconnect
          ExecuteDisconnectCamera(camera);
          break;

        case kConnectCommandId: // Connect
          if (camera != null)
          {
            // The vision ribbon tab is activated before the connection starts.
            UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs[VisionTabId];
            CameraManager.Connect(camera);
          }

          break;

        case kFirmwareUpdateCommandId:
          {
            // Firmware update is skipped for a missing camera, a camera with no network entry, or
            // an emulator. If the camera is connected or connecting, the user must confirm, and
            // any answer but Yes aborts. Otherwise the camera is disconnected, then the modal
            // update dialog opens.
            if (camera == null || CameraManager.GetNetworkCamera(camera) == null || CameraManager.GetSensorType(camera) == CvsHostType.Emulator)
            {
              break;
            }

            if (CameraManager.IsConnected(camera) || camera.ConnectInProgress)
            {
              if (CommonFunctions.ShowMessage(Resources.QuestionOpFailDisconnectCamera, null, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
              {
                break;
              }

              ExecuteDisconnectCamera(camera);
            }

            ExecuteFirmwareUpdate(camera);
            break;
          }

        case kConfigureCommandId:
          if (camera == null)
          {
            break;
          }

          ExecuteConfigure(cameraRef);
          break;

        case kCameraPropertiesCommandId:
          if (camera == null)
          {
            break;
          }

          ExecuteProperties(cameraRef);
          break;

        case kCameraRestartCommandId:
          if (camera == null)
          {
            break;
          }

          ExecuteRestartCamera(camera);
          break;

        case kAddSensorCommandId:
          CameraManager.LaunchAddSensorDialog();
          break;

        case kRefreshCamerasCommandId:
          // Only a bridge selection is refreshed; for any other selection the command does
          // nothing.
          if (cameraRef == null || cameraRef.ObjectType != ControllerObjectType.Bridge)
          {
            break;
          }

          try
          {
            // OnCamerasRefreshed is raised only after the awaited refresh completes, and an
            // exception from either call is caught and dropped.
            await cameraRef.RobControllerConnection.IntegratedVision.RefreshCameras();
            cameraRef.RobControllerConnection.IntegratedVision.OnCamerasRefreshed();
          }
          catch { }

          break;
      }
    }

    /// <summary>
    /// This disconnects through the document window found by the camera's MAC address. Nothing
    /// happens when the camera is null, is not connected, or has no such window.
    /// </summary>
    private static void ExecuteDisconnectCamera(ControllerCameraInfo camera)
    {
      if (camera != null && CameraManager.IsConnected(camera))
      {
        EasyBuilderDocumentWindow ebWindow = EasyBuilderDocumentWindow.FindWindow(camera.MACAddress);
        if (ebWindow != null)
        {
          CameraManager.Disconnect(ebWindow.EzbDisplay);
        }
      }
    }

    /// <summary>
    /// The restart asks for confirmation, and any result other than No counts as consent. The reset
    /// runs only when a document window, its system, an InSight object and a sensor are all found.
    /// A CvsException is shown to the user, and other exceptions propagate.
    /// </summary>
    private static void ExecuteRestartCamera(ControllerCameraInfo camera)
    {
      bool answer = CommonFunctions.ShowMessage(Resources.QuestionRestartCamera, null, MessageBoxButtons.YesNo, MessageBoxIcon.None) != DialogResult.No;
      if (!answer)
      {
        return;
      }
      try
      {
        CvsInSight inSight = EasyBuilderDocumentWindow.FindWindow(camera.MACAddress)?.EzbSystem?.InSight;
        if (inSight?.Sensor != null)
        {
          inSight.ResetSystem(false);
        }
      }
      catch (Cognex.InSight.CvsException exception)
      {
        CommonFunctions.ShowErrorMessage(exception, null);
      }
    }

    /// <summary>
    /// The dialog is shown modally and disposed by the using block when it closes; the same pattern
    /// is used by the configure, controller user and properties dialogs.
    /// </summary>
    private static void ExecuteFirmwareUpdate(ControllerCameraInfo camera)
    {
      using (FirmwareUpdateDialog dialog = new FirmwareUpdateDialog(camera))
      {
        dialog.ShowDialog();
      }
    }

    private static void ExecuteConfigure(ControllerObjectReference cameraRef)
    {
      using (ConfigurationDialog configurationDialog = new ConfigurationDialog(cameraRef))
      {
        configurationDialog.ShowDialog();
      }
    }

    private static void ExecuteControllerUser(ControllerObjectReference cameraRef)
    {
      using (ControllerUserDialog dialog = new ControllerUserDialog(cameraRef))
      {
        dialog.ShowDialog();
      }
    }

    /// <summary>
    /// OnCamerasRefreshed is raised on the camera's controller connection before the properties
    /// dialog opens; a null reference returns without doing either.
    /// </summary>
    private static void ExecuteProperties(ControllerObjectReference cameraRef)
    {
      if (cameraRef == null)
      {
        return;
      }

      cameraRef.RobControllerConnection.IntegratedVision.OnCamerasRefreshed();
      using (PropertiesDialog dialog = new PropertiesDialog(cameraRef))
      {
        dialog.ShowDialog();
      }
    }

    /// <summary>
    /// For disabled camera commands, this fills in the reason shown to the user. The checks mirror
    /// the conditions in cmd_UpdateCommandUI and their order, so the first unmet condition is the
    /// one reported. Enabled commands and ids without a case are left untouched.
    /// </summary>
    private static void cmd_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
    {
      switch (e.Id)
      {
        case kConnectCommandId:
          {
            if (e.Enabled)
            {
              break;
            }

            ControllerCameraInfo camera;
            ControllerObjectReference cameraRef = SelectedObjects.SingleSelectedObject as ControllerObjectReference;
            if (cameraRef != null && cameraRef.ObjectType == ControllerObjectType.Camera)
            {
              // When the camera cannot be resolved, Connect is left disabled with no reason;
              // otherwise a connected camera reports already connected before any network check.
              camera = CameraManager.GetControllerCamera(cameraRef);
              if (camera == null)
              {
                break;
              }

              if (CameraManager.IsConnected(camera))
              {
                e.DisabledReason = Resources.ReasonAlreadyConnected;
                break;
              }

              if (CameraManager.IsOnNetwork(camera) == false)
              {
                e.DisabledReason = Resources.ReasonNotOnPCNetwork;
                break;
              }

              if (CameraManager.CanConnect(camera) == false)
              {
                e.DisabledReason = Resources.ReasonCannotConnect;
                break;
              }

              if (camera.ConnectInProgress)
              {
                e.DisabledReason = Resources.ReasonConnectionInProgress;
                break;
              }
            }
            else
            {
              e.DisabledReason = Resources.ReasonOnlyCameras;
            }

            break;
          }

        case kFirmwareUpdateCommandId:
          {
            if (e.Enabled)
            {
              break;
            }

            ControllerCameraInfo camera;
            ControllerObjectReference cameraRef = SelectedObjects.SingleSelectedObject as ControllerObjectReference;
            if (cameraRef != null && cameraRef.ObjectType == ControllerObjectType.Camera)
            {
              camera = CameraManager.GetControllerCamera(cameraRef);
              // For firmware update, an emulator is reported ahead of a missing network
              // connection; a camera that passes both checks gets no reason.
              if (CameraManager.GetSensorType(camera) == CvsHostType.Emulator)
              {
                e.DisabledReason = Resources.ReasonNotForEmulator;
              }
              else if (CameraManager.IsOnNetwork(camera) == false)
              {
                e.DisabledReason = Resources.ReasonNotOnPCNetwork;
              }
            }
            else
            {
              e.DisabledReason = Resources.ReasonOnlyCameras;
            }

            break;
          }

        case kConfigureCommandId:
          {
            if (e.Enabled)
            {
              break;
            }

            ControllerObjectReference cameraRef = SelectedObjects.SingleSelectedObject as ControllerObjectReference;
            if (cameraRef != null && cameraRef.ObjectType == ControllerObjectType.Camera)
            {
              ControllerCameraInfo camera = CameraManager.GetControllerCamera(cameraRef);
              // For a camera that is not connected the no-camera reason is used; a connected
              // camera goes on to the controller availability check, whose own reason text is
              // passed through.
              if (camera != null && CameraManager.IsConnected(camera) == false)
              {
                e.DisabledReason = Resources.ReasonNoCamera;
                break;
              }

              if (RobotStudio.UI.Controller.ControllerCommandHelper.CheckCtrlAvailability(cameraRef.Root.RobControllerConnection, "UAS_CFG_WRITE", true, false, true, out string reason, false, true) == false)
              {
                e.DisabledReason = reason;
                break;
              }
            }
            else
            {
              e.DisabledReason = Resources.ReasonOnlyCameras;
            }

            break;
          }

        case kCameraPropertiesCommandId:
          {
            if (e.Enabled)
            {
              break;
            }

            // Properties is disabled only when no camera is resolved, so any disabled case reports
            // the cameras-only reason without further checks.
            e.DisabledReason = Resources.ReasonOnlyCameras;
            break;
          }

        case kCameraRestartCommandId:
          {
            if (e.Enabled)
            {
              break;
            }

            ControllerObjectReference cameraRef = SelectedObjects.SingleSelectedObject as ControllerObjectReference;
            if (cameraRef != null && cameraRef.ObjectType == ControllerObjectType.Camera)
            {
              ControllerCameraInfo camera = CameraManager.GetControllerCamera(cameraRef);
              if (camera == null || CameraManager.IsConnected(camera) == false)
              {
                e.DisabledReason = Resources.ReasonNoCamera;
                break;
              }

              if (RobotStudio.UI.Controller.ControllerCommandHelper.CheckCtrlAvailability(cameraRef.Root.RobControllerConnection, (string)null, true, true, true, out string reason, false, true) == false)
              {
                e.DisabledReason = reason;
                break;
              }
            }
            else
            {
              e.DisabledReason = Resources.ReasonOnlyCameras;
            }

            break;
          }

        case kAddSensorCommandId:
          if (!e.Enabled)
          {
            // AddSensor is disabled only before the camera manager is initialized, which this
            // reports as the component not being ready.
            e.DisabledReason = Resources.ReasonComponentNotReady;
          }

          break;

        case kControllerUserCommandId:
          if (!e.Enabled)
          {
            ControllerObjectReference cameraRef = SelectedObjects.SingleSelectedObject as ControllerObjectReference;
            if (cameraRef != null && cameraRef.ObjectType == ControllerObjectType.Camera)
            {
              ControllerCameraInfo camera = CameraManager.GetControllerCamera(cameraRef);
              if (camera != null && CameraManager.IsConnected(camera) == false)
              {
                e.DisabledReason = Resources.ReasonNoCamera;
                break;
              }

              if (RobotStudio.UI.Controller.ControllerCommandHelper.CheckCtrlAvailability(cameraRef.Root.RobControllerConnection, "UAS_CFG_WRITE", true, false, true, out string reason, false, true) == false)
              {
                e.DisabledReason = reason;
                break;
              }
            }
            else
            {
              e.DisabledReason = Resources.ReasonOnlyCameras;
            }
          }

          break;
      }
    }

    /// <summary>
    /// The shell's Exited event is the only trigger shown for Shutdown, and Initialize registers
    /// this handler as its last step.
    /// </summary>
    private static void UIEnvironment_Exited(object sender, EventArgs e)
    {
      Shutdown();
    }

    /// <summary>
    /// This detaches the exit handler first, so leaving runs shutdown once through this path. It
    /// then releases commands and tracking, shuts down services and options, removes the ribbon
    /// tab, closes the active tool control and the windows, and takes the menu entries off;
    /// emulator services are shut down last.
    /// </summary>
    internal static void Shutdown()
    {
      UIEnvironment.Exited -= UIEnvironment_Exited;
      UnsubscribeCommands();
      UnTrackEasyBuilderCommands();

      ResultMappingService.Instance.Shutdown();
      CameraManager.Shutdown();
      ToolGallerySupport.Shutdown();

      // Remove From Options
      ShutdownOptions();

      // The tab is removed by looking it up through VisionTabId, the same key that
      // EnsureEzToolWindow and Initialize use.
      UIEnvironment.RibbonTabs.Remove(UIEnvironment.RibbonTabs[VisionTabId]);
      ToolControlServices.CloseActiveToolControl();
      CloseWindows();

      // Remove the Camera Command Buttons from the Navigation Pane
      CommandBarPopup contextMenu = UIEnvironment.GetContextMenu(ControllerObjectSelectionTypes.FromControllerObjectType(ControllerObjectType.Camera));
      // The menu entries are removed by looking them up by id again, as they were added; the
      // separators added in Initialize are not among the controls removed.
      contextMenu.Controls.Remove(CommandBarButton.FromID(kConnectCommandId));
      contextMenu.Controls.Remove(CommandBarButton.FromID(kDisconnectCommandId));
      contextMenu.Controls.Remove(CommandBarButton.FromID(kConfigureCommandId));
      contextMenu.Controls.Remove(CommandBarButton.FromID(kPropertiesCommandId));
      contextMenu.Controls.Remove(CommandBarButton.FromID(kCameraRestartCommandId));
      contextMenu.Controls.Remove(CommandBarPopup.FromID(kCameraAdvancedPopupCommandId));
      CommandBarPopup bridgeContextMenu = UIEnvironment.GetContextMenu(ControllerObjectSelectionTypes.FromControllerObjectType(ControllerObjectType.Bridge));
      bridgeContextMenu.Controls.Remove(CommandBarButton.FromID(kRefreshCamerasCommandId));

      EmulatorServices.Shutdown();
    }

    /// <summary>
    /// Filmstrip images are saved under "Sensor Images" in the application data path, and playback
    /// is pointed at the recorder's folder so it reads the images the recorder writes.
    /// </summary>
    internal static void SetDefaultSensorOptions(JobViewSensorOptions options)
    {
      options.Filmstrip.SavePath = Path.Combine(CommonFunctions.AppDataPath, "Sensor Images");
      options.Recorder.PlaybackFolder = options.Recorder.RecordFolder;
    }

    /// <summary>
    /// The context window caption is built as "&lt;context caption&gt; - &lt;state caption&gt;".
    /// Locate and Inspection share the vision tool caption, and states with no case fall back to
    /// the enum name; for example, SetUpImage gives the context caption followed by the
    /// set-up-image state text.
    /// </summary>
    private static string GenerateContextCaption()
    {
      EasyBuilderState state = EasyBuilderControls.ContextPane.State;

      string stateCaption;

      switch (state)
      {
        case EasyBuilderState.DisplayAndRecord:
          stateCaption = Resources.StateDisplayAndRecord;
          break;
        case EasyBuilderState.Locate:
          stateCaption = Resources.StateVisionTool;
          break;
        case EasyBuilderState.GetStarted:
          stateCaption = Resources.StateGetStarted;
          break;
        case EasyBuilderState.Inspection:
          stateCaption = Resources.StateVisionTool;
          break;
        case EasyBuilderState.RunMyJob:
          stateCaption = Resources.StateRunMyJob;
          break;
        case EasyBuilderState.SaveMyJob:
          stateCaption = Resources.StateSaveMyJob;
          break;
        case EasyBuilderState.SetUpCommunication:
          stateCaption = Resources.StateSetUpCommunication;
          break;
        case EasyBuilderState.SetUpDiscreteInputs:
          stateCaption = Resources.StateSetUpDiscreteInputs;
          break;
        case EasyBuilderState.SetUpDiscreteOutputs:
          stateCaption = Resources.StateSetUpDiscreteOutputs;
          break;
        case EasyBuilderState.SetUpImage:
          stateCaption = Resources.StateSetUpImage;
          break;
        default:
          stateCaption = state.ToString();
          break;
      }

      return $"{Resources.CaptionContext} - {stateCaption}";
    }

    /// <summary>
    /// The stored option, not the control's own state, decides Activated, so the flag is reapplied
    /// from the option whenever the control's enabled state changes.
    /// </summary>
    private static void UpdateShowImmediateFeedbackActualState()
    {
      bool menuValue = (bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "IntegratedVision.ShowImmediateFeedback");
      EasyBuilderControls.ContextPane.ShowImmediateFeedback.Activated = menuValue;
    }

    #endregion


    #region Private static properties

    /// <summary>
    /// This is the key for looking up the vision ribbon tab when activating it, scoping tool window
    /// visibility and removing it in Shutdown.
    /// </summary>
    private static string VisionTabId { get; } = "ABB.Robotics.RobotStudio.IntegratedVision";

    /// <summary>
    /// It maps each command id to the wrappers bound for it; AddAction fills it, RemoveAction
    /// disposes and empties the lists, and keys are never removed.
    /// </summary>
    private static Dictionary<string, List<ABBActionObject>> RsCmdToEzbAction { get; } = new Dictionary<string, List<ABBActionObject>>();

    /// <summary>
    /// This holds only the tool windows created by EnsureEzToolWindow, for CloseWindows to hide and
    /// close.
    /// </summary>
    private static List<Window> EzToolWindows { get; } = new List<Window>();

    /// <summary>
    /// This is the file name joined to the add-in location in Initialize for the trace of searched
    /// assemblies.
    /// </summary>
    private static string EzAddinFileName { get; } = "Cognex.ezaddin";

    #endregion

    #region Private enumerations
    /// <summary>
    /// The values are passed both to the ToolWindow constructor and to FindWindows, so each one
    /// identifies its window across EnsureEzToolWindow calls and the caption refresh in
    /// ContextPane_StateChanged.
    /// </summary>
    private enum EzToolWindowId
    {
      Context = 0,
      Help,
      IO,
      Results,
      Tools,
    }

    #endregion

    /// <summary>
    /// This is filled by InitializeOptions and emptied by ShutdownOptions, so it holds the pages
    /// currently added to the application menu.
    /// </summary>
    private static List<IOptionsPage> OptionsPages { get; } = new List<IOptionsPage>();
  }
}
