/*
 * Hosts a Cognex EasyBuilder display in a RobotStudio document window, one per camera identified
 * by sensor MAC address, and keeps the window caption showing camera name and active job or a
 * not-connected text. A static constructor hooks the global active-window change so
 * ActiveEasyBuilderDisplayChanged fires only when an EasyBuilder window becomes active. OnConnect
 * and OnDisconnect refresh the caption and add or remove the job-changed handler; closing the
 * window removes it as well. Static finders search open windows by MAC address or display
 * instance, and Shutdown closes all of them.
 */
namespace IntegratedVision {
  using System;
  using System.Linq;

  using Cognex.InSight;
  using Cognex.InSight.Controls.Display.EZBuilder;
  using Cognex.InSight.EZBuilderView;

  using Cognex.Explorer;
  using ABB.Robotics.RobotStudio.Environment;
  using ABB.Robotics.RobotStudio.Controllers;
  using System.Windows.Forms;

  internal class EasyBuilderDocumentWindow : DocumentWindow {

    internal static EasyBuilderDocumentWindow ActiveEasyBuilderDisplay { get { return ActiveDocumentWindow as EasyBuilderDocumentWindow; } }
    static EasyBuilderDocumentWindow() {
      ActiveDocumentWindowChanged += DocumentWindow_ActiveDocumentWindowChanged;
    }
    /// <summary>
    /// Tab visibility is first hidden by default, then only the Controller, RAPID and
    /// IntegratedVision tabs are turned back on for this window.
    /// </summary>
    internal EasyBuilderDocumentWindow(string sensorMacAddress, EasyBuilderDisplay ezbDisplay, string cameraName) : base(null, new DisplayControl(ezbDisplay), string.Empty) {
      SensorMacAddress = sensorMacAddress;
      EzbDisplay = ezbDisplay;
      CameraName = cameraName;
      UpdateCaption();
      this.Closed += EasyBuilderDocumentWindow_Closed;
      this.DefaultTabVisibility = false;
      this.SetTabVisibility("Controller", true);
      this.SetTabVisibility("RAPID", true);
      this.SetTabVisibility("ABB.Robotics.RobotStudio.IntegratedVision", true);
    }

    /// <summary>
    /// ConnectionState falls back to the enum default (zero) when any link from display to sensor
    /// is null, so a window without a live sensor reads as not connected.
    /// </summary>
    internal bool Connected { get { return ConnectionState != 0; } }
    internal CvsInSightState ConnectionState { get { return EzbDisplay?.EZSystem?.InSight?.State ?? default(CvsInSightState); } }
    internal string CameraName { get; private set; }
    internal EasyBuilderSystem EzbSystem { get { return EzbDisplay.EZSystem; } }
    internal EasyBuilderDisplay EzbDisplay { get; }
    /// <summary>
    /// One flag per tool gallery; SetToolGalleryUpdated and GetToolGalleryUpdated pick the inspect
    /// flag when their boolean is true and the locate flag otherwise.
    /// </summary>
    internal bool InspectGalleryUpdated { get; private set; }
    internal bool LocateGalleryUpdated { get; private set; }
    internal string SensorMacAddress { get; }

    private static void DocumentWindow_ActiveDocumentWindowChanged(object sender, EventArgs e) { if (ActiveDocumentWindow is EasyBuilderDocumentWindow) { RaiseActiveEasyBuilderDisplayChanged(); } }

    internal static event EventHandler ActiveEasyBuilderDisplayChanged;
    private static void RaiseActiveEasyBuilderDisplayChanged() {
      if (ActiveEasyBuilderDisplayChanged != null) { ActiveEasyBuilderDisplayChanged(null, EventArgs.Empty); }
    }

    public void SetToolGalleryUpdated(bool inspect, bool updated) {
      if (inspect) { InspectGalleryUpdated = updated; } else { LocateGalleryUpdated = updated; }
    }
    public bool GetToolGalleryUpdated(bool inspect) {
      return inspect ? InspectGalleryUpdated : LocateGalleryUpdated;

    }

    /// <summary>
    /// Drops the job handler so the EasyBuilder system's event no longer refers to this closed
    /// window.
    /// </summary>
    private void EasyBuilderDocumentWindow_Closed(object sender, EventArgs e) {
      UnSubscribeJobEvents();
      this.Closed -= EasyBuilderDocumentWindow_Closed;
    }

    // The window caption displays the connection status as well as the CameraName supplied by the user. We need to watch for connection and job changes so we can update it accordingly.
    internal void UpdateCaption() {
      // The caption starts as the not-connected text, and any exception while reading the job
      // leaves that text in place instead of failing.
      string captionText = Properties.Resources.NotConnected;
      try {
        if (Connected) {
          var jobFileName = EzbDisplay.Display.InSight.JobInfo.ActiveJobFile;
          if (string.IsNullOrEmpty(jobFileName)) { jobFileName = Properties.Resources.NoActiveJobFile; }
          // For example, camera "Cam1" with active job "part.job" gives the caption
          // "Cam1/part.job".
          captionText = string.Format("{0}/{1}", CameraName, jobFileName);
        }
      }
      catch (Cognex.InSight.CvsNotConnectedException) { }
      catch { /* Seen during debug only: "System.InvalidOperationException: 'The calling thread cannot access this object because a different thread owns it.'" - catch and ignore. */}
      this.Caption = captionText;
    }
    internal void SubscribeJobEvents() {
      if (EzbSystem != null) {
        EzbSystem.EasyBuilderJobChanged += EasyBuilderSystem_EasyBuilderJobChanged;
      }
    }
    internal void OnConnect() { this.UpdateCaption(); SubscribeJobEvents(); }
    internal void OnDisconnect() { this.UpdateCaption(); UnSubscribeJobEvents();}
    /// <summary>
    /// Removing a handler that was never added does nothing in C#, so this can run both on
    /// disconnect and again on close.
    /// </summary>
    internal void UnSubscribeJobEvents() {
      if (EzbSystem != null) {
        EzbSystem.EasyBuilderJobChanged -= EasyBuilderSystem_EasyBuilderJobChanged;
      }
    }
    private void EasyBuilderSystem_EasyBuilderJobChanged(object sender, EventArgs e) {
      UpdateCaption();
    }
    // Closes all EasyBuilder document windows.
    // Threading subtlety: because we're a DocumentWindow, it must close on the UI thread. No anonymous thread backgrounding allowed.
    internal static void Shutdown() {
      var edws = FindWindows();
      foreach (var edw in edws) { edw.Close(); }
    }

    internal void OnCameraRefreshed(ControllerCameraInfo cameraInfo) {
      // A null camera info keeps the previous name but still refreshes the caption.
      if (cameraInfo != null) { this.CameraName = cameraInfo.Name; }
      UpdateCaption();
    }

    internal static EasyBuilderDocumentWindow FindWindow(string sensorMacAddress) {
      // Returns the first match or null; windows of other types, or with a null MAC address, never
      // match.
      var win = UIEnvironment.Windows.FindWindows(w => { return (w as EasyBuilderDocumentWindow)?.SensorMacAddress?.Equals(sensorMacAddress) ?? false; });
      return win.Length > 0 ? win[0] as EasyBuilderDocumentWindow : null;
    }
    internal static EasyBuilderDocumentWindow FindWindow(EasyBuilderDisplay ezbDisplay) {
      var win = UIEnvironment.Windows.FindWindows(w => { var edw = w as EasyBuilderDocumentWindow; return edw != null && edw.EzbDisplay == ezbDisplay; });
      return win.Length > 0 ? win[0] as EasyBuilderDocumentWindow : null;
    }
    internal static EasyBuilderDocumentWindow[] FindWindows() {
      // ToArray takes a snapshot, so Shutdown can close windows while looping without walking the
      // live window list.
      return UIEnvironment.Windows.FindWindows(w => { return w is EasyBuilderDocumentWindow; }).Cast<EasyBuilderDocumentWindow>().ToArray();
    }
  }
}
