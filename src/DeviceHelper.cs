/*
 * Keeps a map from each controller's system id to the cameras that controller reports, and keeps
 * it current as controllers are added or removed, connect or disconnect, or report refreshed
 * cameras. Initialize hooks the controller manager's add and remove events and then loads every
 * controller already known; each added controller also gets connection-state and cameras-refreshed
 * handlers. Every refresh stores the result of GetControllerCameras, which reads the camera list
 * and then fills in details from the controller's vision system device tree. After refreshes from
 * connection changes, cameras-refreshed events or the public refresh, UpdateWindows gives each
 * open EasyBuilder document window the camera matching its sensor MAC address.
 */
using ABB.Robotics.RobotStudio.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;
using IntegratedVision.Properties;

namespace IntegratedVision
{
    internal class DeviceHelper
    {
        /// <summary>
        /// A snapshot of the controller references at the time of the call; controllers added later
        /// are not in the returned list.
        /// </summary>
        internal List<ControllerObjectReference> AllControllers => ControllerManager.ControllerReferences.ToList();

        /// <summary>
        /// Searches every controller's list in dictionary order and returns the first camera whose
        /// MAC matches, or null when none does; if two controllers report the same MAC, that order
        /// decides which one is returned.
        /// </summary>
        public ControllerCameraInfo GetCamera(string sensorMacAddress) 
            => ControllerToCamerasMap.Values
                                     .SelectMany(camList => camList)
                                     .FirstOrDefault(cam => cam.EqualsSensor(sensorMacAddress));

        public List<ControllerCameraInfo> GetCameras(ControllerObjectReference controller)
        {
            // Returns the list held in the map, not a copy; a later refresh stores a new list
            // instead of changing this one. A null or unknown controller gives a new empty list.
            if (null == controller || !ControllerToCamerasMap.TryGetValue(controller.SystemId, out var cameraInfos))
            {
                cameraInfos = new List<ControllerCameraInfo>();
            }

            return cameraInfos;
        }

        internal Task Initialize()
        {
            // Handlers are attached before the existing controllers are loaded, so controllers
            // added from this point on are handled by the event.
            ControllerManager.ControllerAdded += ControllerManager_ControllerAdded;
            ControllerManager.ControllerRemoved += ControllerManager_ControllerRemoved;
            // The returned task completes once every controller known at this moment has been
            // registered and refreshed.
            return AddControllers(AllControllers);
        }

        internal async Task RefreshControllerCameras()
        {
            // Refreshes all controllers concurrently and pushes the results to open windows only
            // after every refresh has finished.
            await Task.WhenAll(AllControllers.Select(RefreshControllerCameras).ToList());
            
            UpdateWindows();
        }

        internal void Shutdown()
        {
            // Only the manager-level events are removed; handlers on individual controllers and
            // the contents of the map stay as they are.
            ControllerManager.ControllerAdded -= ControllerManager_ControllerAdded;
            ControllerManager.ControllerRemoved -= ControllerManager_ControllerRemoved;
        }

        /// <summary>
        /// async void event handler: any exception from registering or refreshing the new
        /// controller is swallowed here so it does not reach the event source.
        /// </summary>
        private async void ControllerManager_ControllerAdded(object sender, ControllerReferenceChangedEventArgs e)
        {
            try
            {
                await AddController(e.Controller);
            }
            catch
            {}
        }

        private void ControllerManager_ControllerRemoved(object sender, ControllerReferenceChangedEventArgs e)
        {
            RemoveController(e.Controller);
        }

        private async void Controller_ConnectionStateChanged(object sender, EventArgs e)
        {
            var controllerConnection = (RobControllerConnection)sender;
            // The event only supplies the connection, so the controller reference is looked up
            // again by system id.
            var controller = ControllerManager.ControllerReferences[controllerConnection.ControllerInfo.SystemId];

            // If the reference is gone, the map is left unchanged but windows are still updated.
            if (controller != null)
            {
                if (controller.RobControllerConnection.IsConnected)
                {
                    try
                    {
                        await RefreshControllerCameras(controller);
                    }
                    catch
                    {}
                }
                else
                {
                    // A disconnected controller's cameras are dropped, so GetCamera no longer
                    // finds them and the affected windows receive null.
                    RemoveControllerCameras(controller);
                }
            }

            UpdateWindows();
        }

        private Task AddControllers(IEnumerable<ControllerObjectReference> controllers) 
            => Task.WhenAll(controllers.Select(AddController).ToList());

        private Task AddController(ControllerObjectReference controller) 
        {
            // Both per-controller handlers are attached before the first refresh, so a connection
            // change during that refresh still triggers a handler.
            controller.RobControllerConnection.ConnectionStateChanged += Controller_ConnectionStateChanged;
            controller.RobControllerConnection.IntegratedVision.CamerasRefreshed += IntegratedVision_CamerasRefreshed;
            return RefreshControllerCameras(controller);
        }

        private void RemoveController(ControllerObjectReference controller)
        {
            controller.RobControllerConnection.IntegratedVision.CamerasRefreshed -= IntegratedVision_CamerasRefreshed;
            controller.RobControllerConnection.ConnectionStateChanged -= Controller_ConnectionStateChanged;
            // Detaches in the reverse order of AddController and then drops the controller's
            // cameras from the map; windows are not updated here.
            RemoveControllerCameras(controller);
        }

        private void UpdateWindows()
        {
            var documentWindows = EasyBuilderDocumentWindow.FindWindows();
            foreach (var window in documentWindows)
            {
                // GetCamera returns null when no controller reports the window's sensor, so a
                // window whose camera is no longer reported receives null.
                window.OnCameraRefreshed(GetCamera(window.SensorMacAddress));
            }
        }

        private async void IntegratedVision_CamerasRefreshed(object sender, EventArgs e)
        {
            var connection = (RobControllerConnection)sender;
            var controller = ControllerManager.ControllerReferences[connection.ControllerInfo.SystemId];

            // Any exception from the refresh is swallowed so that UpdateWindows below still runs.
            try
            {
                await RefreshControllerCameras(controller);
            }
            catch
            {}

            UpdateWindows();
        }

        private async Task RefreshControllerCameras(ControllerObjectReference controller)
        {
            // The whole list is built before it is stored, replacing any earlier list for this
            // controller; a disconnected controller or one without the option stores an empty list
            // rather than removing the entry.
            ControllerToCamerasMap[controller.SystemId] = await GetControllerCameras(controller);
        }

        private void RemoveControllerCameras(ControllerObjectReference controller)
        {
            ControllerToCamerasMap.Remove(controller.SystemId);
        }

        private static async Task<List<ControllerCameraInfo>> GetControllerCameras(ControllerObjectReference controller)
        {
            var cameraInfos = new List<ControllerCameraInfo>();
            var conn = controller?.RobControllerConnection;

            // A missing or disconnected connection gives an empty list without any call to the
            // controller.
            if (conn == null || !conn.IsConnected) { return cameraInfos; }
            try
            {
                var hasIntegratedVision = await conn.IntegratedVision.IsOptionPresent();

                // A controller without the Integrated Vision option reports no cameras.
                if (!hasIntegratedVision) { return cameraInfos; }

                var cameraSettings = await conn.IntegratedVision.GetCameras();

                foreach (var item in cameraSettings)
                {
                    // Values come from the camera's current settings; DHCPEnabled becomes "1" or
                    // "0", and Status becomes the enum's numeric value, so a status with value 2
                    // becomes "2". Fields available only from the device tree start as the
                    // PropNotRetreived resource text and keep it if no device matches.
                    var cameraInfo = new ControllerCameraInfo
                    {
                        CameraIndex = item.CameraIndex.ToString(),
                        DefaultGateway = item.CurrentSettings.DefaultGateway,
                        DHCPEnabled = item.CurrentSettings.DHCPEnabled ? "1" : "0",
                        DomainName = item.CurrentSettings.DNSSuffix,
                        DnsServer = item.CurrentSettings.DNSServer,
                        HostName = item.CurrentSettings.HostName,
                        IPAddress = item.CurrentSettings.IPAddress,
                        MACAddress = item.MacAddress,
                        Name = item.CurrentSettings.Name,
                        Status = ((int)item.Status).ToString(),
                        SubnetMask = item.CurrentSettings.SubnetMask,
                        CameraModel = Properties.Resources.PropNotRetreived,
                        CommunicationTimeout = Properties.Resources.PropNotRetreived,
                        ControllerDeviceName = Properties.Resources.PropNotRetreived,
                        FirmwareVersion = Properties.Resources.PropNotRetreived,
                        SerialNumber = Properties.Resources.PropNotRetreived,
                        Url = Properties.Resources.PropNotRetreived
                    };

                    cameraInfos.Add(cameraInfo);
                }

                // A missing device path yields no children, because GetChildren turns a
                // RobApiException into an empty sequence, and the placeholder texts then remain.
                var visionSystemDevices = await GetChildren(conn, "DEVICES/HW_DEVICES/CONTROLLER/VISION_SYSTEM");

                foreach (var cameraDevice in visionSystemDevices)
                {
                    try
                    {
                        // Each device's properties sit under PROPERTY_ followed by the device
                        // name, so for a device named CAM1 the MAC is read from
                        // ...PROPERTY_CAM1_MAC_ADDRESS.
                        var urlPrefix = "DEVICES/HW_DEVICES/CONTROLLER/VISION_SYSTEM/PROPERTY_" + cameraDevice.Name;
                        var macAddress = await conn.RobData.TryGetValue(urlPrefix + "_MAC_ADDRESS");

                        //
                        //  Find the ControllerCameraInfo instance that was retrieved from the system using the macAddress
                        //  obtained from the system device.  This assumes that there is a physical relationship between the
                        //  vision system devices and the Cognex cameras.  This assumption at some point may need to be
                        //  validated in some way.
                        //

                        var cameraInfo = cameraInfos.FirstOrDefault(c => string.Compare(c.MACAddress, macAddress) == 0);

                        // This match is an exact, case-sensitive comparison with no dash
                        // conversion, unlike EqualsSensor; a device with no matching camera is
                        // skipped.
                        if (null == cameraInfo)
                        {
                            continue;
                        }

                        cameraInfo.ControllerDeviceName = cameraDevice.Name;
                        // For example, a device named CAM1 gives the controller's URL followed by
                        // /VISIONSYSTEM/CAM1.
                        cameraInfo.Url = controller.Url + "/VISIONSYSTEM/" + cameraDevice.Name;
                        cameraInfo.CameraModel = await conn.RobData.TryGetValue(urlPrefix + "_CAMERA_MODEL");
                        cameraInfo.CommunicationTimeout = await conn.RobData.TryGetValue(urlPrefix + "_COMMUNICATION_TIMEOUT");
                        cameraInfo.FirmwareVersion = await conn.RobData.TryGetValue(urlPrefix + "_FW_VERSION");
                        cameraInfo.SerialNumber = await conn.RobData.TryGetValue(urlPrefix + "_SERIAL_NUMBER");
                    }
                    catch (Exception exConvert)
                    {
                        // A failure on one device is logged, the loop moves on to the next device,
                        // and any fields already filled in are kept.
                        IntegratedVisionAddIn.LogMessage(Properties.Resources.ErrorFailedCameraInfo, exConvert);
                    }
                }
            }
            catch (RobApiException exRobApi)
            {
                // Errors outside the per-device loop end the read, but the cameras gathered so far
                // are still returned below.
                IntegratedVisionAddIn.LogMessage(Properties.Resources.ErrorFailedCameraInfo, exRobApi);
            }
            catch (Exception ex)
            {
                IntegratedVisionAddIn.LogMessage(Properties.Resources.ErrorFailedCameraInfo, ex);
            }

            return cameraInfos;
        }

        private static async Task<IEnumerable<RobObjectInfo>> GetChildren(RobControllerConnection conn, string url)
        {
            IEnumerable<RobObjectInfo> children;

            try
            {
                children = await conn.TryGetChildren(url);
            }
            catch (RobApiException)
            {
                // Only RobApiException is turned into an empty sequence; any other exception
                // reaches the caller.
                children = Enumerable.Empty<RobObjectInfo>();
            }

            return children;
        }

        /// <summary>
        /// Keyed by controller system id; each value is the camera list stored by that controller's
        /// last refresh.
        /// </summary>
        public Dictionary<Guid, List<ControllerCameraInfo>> ControllerToCamerasMap { get; } = new Dictionary<Guid, List<ControllerCameraInfo>>();
    }
}
