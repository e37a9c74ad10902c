#region/* RobotStudio Using */

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
#endregion

using Cognex.InSight;
using Cognex.InSight.EZBuilderView;
using Cognex.InSight.EZBuilderView.ContextPane;
using Cognex.InSight.Controls.Display;
using Cognex.InSight.Controls.Display.EZBuilder;

namespace IntegratedVision
{
  // This class provides the necessary implementation to make the Locate Part and
  // Inspect Part galleries work within the ABB RobotStudio environment
  internal class ToolGallerySupport
  {
    #region Properties --------------------------------------------------

    static List<string> RecentLocationTools { get; } // List of recently used class names.
      = new List<string>();

    static List<string> RecentInspectionTools { get; } // List of recently used class names.
      = new List<string>();

    static ToolSelectionTest ToolSelection { get; set; }
    #endregion

    /// <summary>
    /// Must run before the galleries are opened: it creates the palette and loads the recent tool
    /// lists that the build step reads.
    /// </summary>
    public static void Initialize()
    {
      ToolSelection = new ToolSelectionTest();

      // initialize recent tool options and lists
      InitializeOptions();

      // Hook up the locate part gallery events
      var locateGallery = CommandBarGalleryPopup.FromID("LocatePartGallery");
      locateGallery.ShowDisabledItems = false;
      // Manual mode keeps the host from changing the gallery's enabled state, so this code
      // controls it.
      locateGallery.Enabled = CommandBarPopupEnableMode.Manual; // Stop RobotStudio from updating
      locateGallery.UpdateContent += LocatePartGallerySupport_UpdateContent;
      locateGallery.TrackCommandBarControl += ToolGallerySupport_TrackCommandBarControl;

      // Hook up inspect part gallery events
      var inspectGallery = CommandBarGalleryPopup.FromID("InspectPartGallery");
      inspectGallery.ShowDisabledItems = false;
      inspectGallery.Enabled = CommandBarPopupEnableMode.Manual; // Stop RobotStudio from updating
      inspectGallery.UpdateContent += InspectPartGallerySupport_UpdateContent;
      inspectGallery.TrackCommandBarControl += ToolGallerySupport_TrackCommandBarControl;

      CameraManager.CurrentDisplayChanged += new EventHandler(CameraManager_CurrentDisplayChanged);
    }


    private static void ToolGallerySupport_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
    {
      // With no active display this counts as not connected. Other states, such as offline, leave
      // the disabled reason unset.
      CvsInSightState state = EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay?.ConnectionState ?? CvsInSightState.NotConnected;

      switch (state)
      {
        case CvsInSightState.NotConnected:
          e.DisabledReason = IntegratedVision.Properties.Resources.ReasonNoCamera;
          break;
        case CvsInSightState.Online:
          e.DisabledReason = IntegratedVision.Properties.Resources.ReasonOnlyProgramMode;
          break;
      }
    }

    /// <summary>
    /// Setting the flag false and then true marks the gallery dirty, which forces the next open to
    /// rebuild it for the new camera.
    /// </summary>
    private static void CameraManager_CurrentDisplayChanged(object sender, EventArgs e)
    {
      IntegratedVisionCommands.EasyBuilderControls.ToolTreePalette = ToolSelection;
      // invalidate the gallery

      if (EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay == null)
        return;

      // Rebuild the gallery on camera change
      EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay.SetToolGalleryUpdated(false, false);
      // The first argument is passed as the inspection flag, so this call marks only the
      // inspection gallery.
      EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay.SetToolGalleryUpdated(true, false);
    }

    private static void InspectPartGallerySupport_UpdateContent(object sender, EventArgs e)
    {
      BuildToolGallery((CommandBarGalleryPopup)sender, true);
    }

    private static void LocatePartGallerySupport_UpdateContent(object sender, EventArgs e)
    {
      BuildToolGallery((CommandBarGalleryPopup)sender, false);
    }

    /// <summary>
    /// Rebuilds only when the display reports the gallery as stale; otherwise it just refreshes the
    /// enabled state, allowing tools only while the camera is offline.
    /// </summary>
    private static void BuildToolGallery(CommandBarGalleryPopup toolGallery, bool inspection)
    {
      // Bail out if there isn't a valid camera connection
      EasyBuilderDocumentWindow window = EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay;
      if (window == null || !window.Connected)
      {
        toolGallery.GalleryControls.Clear();
        return;
      }


      // Fix an issue in Vision Pro 8.2 where the gallery doesn't
      // get rebuilt when anything changes since there is no way
      // to detect the recent tool list change. This hack is not
      // enough for 8.3 case 16534.
      if (!window.GetToolGalleryUpdated(inspection))
      {
        toolGallery.GalleryControls.Clear();
      }

      foreach (CommandBarButton btn in toolGallery.GalleryControls.OfType<CommandBarButton>())
        btn.DefaultEnabled = window.ConnectionState == CvsInSightState.Offline;

      if (window.GetToolGalleryUpdated(inspection))
        return; // Nothing to do if the gallery's already updated

      // Otherwise clear it out and rebuild it
      toolGallery.GalleryControls.Clear();
      toolGallery.GalleryTextPosition = GalleryTextPosition.Beneath;
      toolGallery.GalleryItemSize = new Size(310, 90);
      toolGallery.NumberOfColumns = 2;
      // Populate the gallery
      var toolSystem = window.EzbSystem;
      // Sorting on Groups[0] throws for a manager with no groups, even though the insert below
      // allows for an empty group.
      var managers =
        toolSystem.ToolManagers.Where(t => t.Enabled).OrderBy(x => x.Groups[0]).ToList();
      if (inspection)
        managers = managers.Where(x => x.IsInspectTool).ToList();
      else
        managers = managers.Where(x => x.IsLocateTool).ToList();

      // Adds one header per distinct group. Each button is inserted directly after its header, so
      // within a group the buttons end up in reverse order of the managers.
      foreach (string headerName in managers.SelectMany(t => t.Groups).Where(n =>
        toolGallery.GalleryControls.FirstOrDefault(y => y.Caption == n) == null))
        toolGallery.GalleryControls.Add(new CommandBarHeader(headerName));

      var recentButtons = new List<CommandBarButton>();
      foreach (var ezMgr in managers)
      {
        var btn = new CommandBarButton(null, ezMgr.Name);
        btn.Image = ezMgr.GetBitmap(false);
        btn.HelpText = ezMgr.Description;
        btn.Tag = ezMgr;
        btn.DefaultEnabled = window.ConnectionState == CvsInSightState.Offline;
        btn.ExecuteCommand += btn_ExecuteCommand;
        var groupName = (ezMgr.Groups.Length == 0) ? string.Empty : ezMgr.Groups[0];
        // First throws when no header carries this caption, for example when the group name is
        // empty.
        var header = toolGallery.GalleryControls.First(y => y.Caption == groupName);
        var index = toolGallery.GalleryControls.IndexOf(header) + 1;
        toolGallery.GalleryControls.Insert(index, btn);

        // add to recent items if needed
        if (ToolIsInRecentList(ezMgr, inspection))
          recentButtons.Add(btn);
      }

      // Update category help strings
      foreach (var cat in toolSystem.ToolCategories)
      {
        var header = toolGallery.GalleryControls.FirstOrDefault(y => y.Caption == cat.CategoryName);
        if (header != null)
          header.HelpText = cat.Description;
      }

      // add any recent tools to the recent tools list
      foreach(var btn in recentButtons)
        AddRecentTool(btn);

      // A build that leaves the gallery empty is not marked updated, so it is retried on the next
      // open.
      window.SetToolGalleryUpdated(inspection, (toolGallery.GalleryControls.Count > 0));
    }

    /// <summary>
    /// Subscribes for one notification that tool add or edit has finished, then starts the add
    /// through the palette.
    /// </summary>
    private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      IntegratedVisionCommands.EasyBuilderControls.ContextPane.State = EasyBuilderState.ToolEdit;

      CommandBarButton button = (CommandBarButton)sender;
      var ezMgr = (Cognex.InSight.Controls.Display.EZBuilder.IEasyBuilderToolMgr)button.Tag;

      ((Cognex.InSight.EZBuilderView.ContextPane.ContextPane)IntegratedVisionCommands.EasyBuilderControls.ContextPane).ToolAddEditComplete += ContextPane_ToolAddEditComplete;
      ToolSelection.AddTool(ezMgr);

      AddRecentTool(button);
    }

    /// <summary>
    /// Unsubscribes itself so each gallery click restores the palette exactly once.
    /// </summary>
    private static void ContextPane_ToolAddEditComplete(object sender, EventArgs e)
    {
      var cp = (Cognex.InSight.EZBuilderView.ContextPane.ContextPane)sender;
      cp.ToolAddEditComplete -= ContextPane_ToolAddEditComplete;
      IntegratedVisionCommands.EasyBuilderControls.ToolTreePalette = ToolSelection;
    }

    /// <summary>
    /// Saves the recent lists before clearing them; if the order were reversed, empty lists would
    /// be stored.
    /// </summary>
    internal static void Shutdown()
    {
      ToolSelection = null;
      var locateGallery = CommandBarGalleryPopup.FromID("LocatePartGallery");
      locateGallery.UpdateContent -= LocatePartGallerySupport_UpdateContent;
      locateGallery.TrackCommandBarControl -= ToolGallerySupport_TrackCommandBarControl;
      var inspectGallery = CommandBarGalleryPopup.FromID("InspectPartGallery");
      inspectGallery.UpdateContent -= InspectPartGallerySupport_UpdateContent;
      inspectGallery.TrackCommandBarControl -= ToolGallerySupport_TrackCommandBarControl;

      CameraManager.CurrentDisplayChanged -= new EventHandler(CameraManager_CurrentDisplayChanged);

      // Save the Recent Tools list to the user's local configuration
      ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "IntegratedVision.RecentInspectionTools", RecentInspectionTools.ToArray());
      ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "IntegratedVision.RecentLocationTools", RecentLocationTools.ToArray());

      RecentInspectionTools.Clear();
      RecentLocationTools.Clear();
    }


    // Adds a button to the Recent Tools header in the Gallery
    private static void AddRecentTool(CommandBarButton btn)
    {
      var ezMgr = (Cognex.InSight.Controls.Display.EZBuilder.IEasyBuilderToolMgr)btn.Tag;
      var gallery = (ezMgr.IsInspectTool) ? UIEnvironment.CommandBarControls["InspectPartGallery"] as CommandBarGalleryPopup
                    : (ezMgr.IsLocateTool) ? UIEnvironment.CommandBarControls["LocatePartGallery"] as CommandBarGalleryPopup
                    : null;

      if (gallery == null)
        return; // do nothing if unable to get the gallery

      var recentTools = (ezMgr.IsInspectTool) ? RecentInspectionTools : RecentLocationTools;

      // Insert the Recent Tools header at the top if it's not there already
      var header = gallery.GalleryControls.OfType<CommandBarHeader>().FirstOrDefault(gc => gc.Caption == IntegratedVision.Properties.Resources.GalleryRecent);

      if (header == null)
      {
        header = new CommandBarHeader(IntegratedVision.Properties.Resources.GalleryRecent);
        // The header sits at index 0 and the newest tool at index 1, so the most recent tool is
        // shown first.
        gallery.GalleryControls.Insert(0, header);
      }

      // Insert the tool at the top
      gallery.GalleryControls.Insert(1, btn);

      // Update the recent items list
      // Tools are remembered by the runtime type name of their manager. A tool that is already
      // listed keeps its place. With cRecentItems = 2, a third new name drops the oldest one at
      // index 2.
      var name = ezMgr.GetType().Name;
      if (!recentTools.Contains(name))
        recentTools.Insert(0, name);
      if (recentTools.Count > cRecentItems)
        recentTools.RemoveAt(cRecentItems);

      // Delete the item from the galery list if it already exists
      for (int j = gallery.GalleryControls.Count(), i = cRecentItems; i < j; i++)
        if (gallery.GalleryControls[i] is CommandBarHeader)
          break;
        else if (gallery.GalleryControls[i] == btn || i > cRecentItems)
        {
          gallery.GalleryControls.Remove(gallery.GalleryControls[i]);
          break;
        }
    }

    /// <summary>
    /// The maximum number of remembered tools per list, which is also the scan start index above.
    /// </summary>
    private const int cRecentItems = 2;

    // Initializes the gallery's Recent Tools option from the user's local configuration
    static void InitializeOptions()
    {
      // The defaults apply only when the user has no saved value yet.
      ABB.Robotics.RobotStudio.Options.SetDefaultValue("RobotStudio", "IntegratedVision.RecentInspectionTools",
        new String[] { "MeasureDistance", "MeasureBrightness" } );
      ABB.Robotics.RobotStudio.Options.SetDefaultValue("RobotStudio", "IntegratedVision.RecentLocationTools",
        new String[] { "PatMaxSinglePatternLocation", "BlobLocation" });

      // AddRange appends to the list, so a second call without Shutdown would duplicate entries.
      RecentInspectionTools.AddRange((string[])ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "IntegratedVision.RecentInspectionTools"));
      RecentLocationTools.AddRange((string[])ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "IntegratedVision.RecentLocationTools"));
    }

    /// <summary>
    /// The inspection flag chooses the list; the type name matching is the same as in
    /// AddRecentTool.
    /// </summary>
    static bool ToolIsInRecentList(Cognex.InSight.Controls.Display.EZBuilder.IEasyBuilderToolMgr tool, bool inspection)
    {
      var recentTools = (inspection) ? RecentInspectionTools : RecentLocationTools;

      var type = tool.GetType();
      return recentTools.Contains(type.Name);
    }
  }
}
