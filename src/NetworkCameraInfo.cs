using Cognex.InSight.Net;

namespace IntegratedVision
{
  // This is a bucket class for holding information about a camera during
  // the course of the DefineCamera dialog.
  class NetworkCameraInfo
 {
    /// <summary>
    /// Keeps the discovered sensor while the dialog runs.
    /// </summary>
    public CvsHostSensor Sensor { get; set; } // Contains name, serial number, and address
 }
}
