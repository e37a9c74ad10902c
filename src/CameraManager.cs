using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.InSight;
using Cognex.InSight.EZBuilderView;
using Cognex.InSight.Net;
using Cognex.InSight.Sensor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IntegratedVision
{
    /// <summary>
    /// Keeps the camera side of Integrated Vision: the network monitor, the explorer, the
    /// controllers' cameras and one document window per camera that was connected.
    /// </summary>
    internal static class CameraManager
    {
        internal static ExplorerForm Explorer { get; private set; }

        /// <summary>True once the first discovery of the network and the controllers is done.</summary>
        internal static bool Initialized { get; private set; }

        /// <summary>Raised when another camera display becomes the one the Vision tab works on.</summary>
        internal static event EventHandler CurrentDisplayChanged;

        private static CvsNetworkMonitor NetworkMonitor { get; set; }

        private static DeviceHelper Devices { get; set; }

        /// <summary>The document window whose display the Vision tab's commands are bound to.</summary>
        private static EasyBuilderDocumentWindow CurrentWindow { get; set; }

        internal static async Task Initialize()
        {
            NetworkMonitor = new CvsNetworkMonitor();
            Explorer = new ExplorerForm(NetworkMonitor);
            // The explorer starts with the user of the options file.
            Explorer.SetUsernameAndPassword(Explorer.Options.StartupUserName,
                Explorer.Options.RememberLogonPassword ? Explorer.Options.StartupPassword2 : string.Empty,
                Explorer.Options.RememberLogonPassword);
            Devices = new DeviceHelper();
            EasyBuilderDocumentWindow.ActiveEasyBuilderDisplayChanged += EasyBuilderDocumentWindow_ActiveEasyBuilderDisplayChanged;
            NetworkMonitor.Start();

            await Task.WhenAll(Devices.Initialize(), NetworkMonitor.FirstDiscovery);
            Initialized = true;
        }

        /// <summary>Closes every camera window, which disconnects its camera.</summary>
        internal static void Shutdown()
        {
            EasyBuilderDocumentWindow.Shutdown();
            Devices?.Shutdown();
        }

        internal static void Dispose()
        {
            EasyBuilderDocumentWindow.ActiveEasyBuilderDisplayChanged -= EasyBuilderDocumentWindow_ActiveEasyBuilderDisplayChanged;
            NetworkMonitor?.Stop();
            Explorer?.Dispose();
            NetworkMonitor = null;
            Explorer = null;
            Devices = null;
            Initialized = false;
        }

        /// <summary>
        /// The camera of this controller node, matched by the URL that DeviceHelper gives it, or by
        /// the MAC at the end of the node's URL for a camera without a vision-system device.
        /// </summary>
        internal static ControllerCameraInfo GetControllerCamera(ControllerObjectReference cameraRef)
        {
            if (cameraRef == null || Devices == null)
            {
                return null;
            }

            List<ControllerCameraInfo> cameras = Devices.GetCameras(cameraRef.Root);
            return cameras.FirstOrDefault(c => c.Url == cameraRef.Url)
                ?? cameras.FirstOrDefault(c => cameraRef.Url == cameraRef.Root.Url + "/VISIONSYSTEM/" + c.MACAddress);
        }

        /// <summary>The sensor that the network monitor found with this camera's MAC, or null.</summary>
        internal static NetworkCameraInfo GetNetworkCamera(ControllerCameraInfo camera)
        {
            CvsHostSensor sensor = camera == null ? null : NetworkMonitor?.Hosts.FirstOrDefault(h => camera.EqualsSensor(h.MacAddress));
            return sensor == null ? null : new NetworkCameraInfo { Sensor = sensor };
        }

        internal static bool IsOnNetwork(ControllerCameraInfo camera) => GetNetworkCamera(camera) != null;

        internal static CvsHostType GetSensorType(ControllerCameraInfo camera) => GetNetworkCamera(camera)?.Sensor.HostType ?? default(CvsHostType);

        /// <summary>A sensor in fail-safe mode answers on the network but takes no connection.</summary>
        internal static bool CanConnect(ControllerCameraInfo camera) => GetNetworkCamera(camera)?.Sensor.InFailSafeMode == false;

        internal static bool IsConnected(ControllerCameraInfo camera) => EasyBuilderDocumentWindow.FindWindow(camera.MACAddress)?.Connected == true;

        /// <summary>Connects the camera; a refused logon opens the logon dialog.</summary>
        internal static void Connect(ControllerCameraInfo camera)
        {
            Connect(camera, true);
        }

        /// <summary>Connects (again) the camera with this MAC; a refused logon shows its error.</summary>
        internal static void Connect(string sensorMacAddress)
        {
            ControllerCameraInfo camera = Devices?.GetCamera(sensorMacAddress);
            if (camera != null)
            {
                Connect(camera, false);
            }
        }

        internal static void Disconnect(EasyBuilderDisplay display) => Disconnect(display, EasyBuilderDocumentWindow.FindWindow(display));

        /// <summary>The window is passed in when it is closing: the host has already taken it off its window list.</summary>
        private static void Disconnect(EasyBuilderDisplay display, EasyBuilderDocumentWindow window)
        {
            ResultMappingService.Instance.RemoveSystem(display.EZSystem);
            display.Disconnect();
            window?.OnDisconnect();
            if (window != null && window == CurrentWindow)
            {
                IntegratedVisionCommands.UnbindEasyBuilderDisplayActions((DisplayControl)window.Control);
                IntegratedVisionCommands.EasyBuilderControls.EZDisplay = null;
                CurrentWindow = null;
            }

            CurrentDisplayChanged?.Invoke(null, EventArgs.Empty);
        }

        internal static void LaunchLogonDialog(EasyBuilderDocumentWindow window)
        {
            LogonSession.Run(window);
        }

        internal static void LaunchAddSensorDialog()
        {
            using (AddSensorDialog dialog = new AddSensorDialog())
            {
                dialog.ShowDialog();
            }
        }

        private static void Connect(ControllerCameraInfo camera, bool logonOnRefusal)
        {
            NetworkCameraInfo networkCamera = GetNetworkCamera(camera);
            if (networkCamera == null)
            {
                return;
            }

            EasyBuilderDocumentWindow window = EasyBuilderDocumentWindow.FindWindow(camera.MACAddress) ?? CreateWindow(camera);
            camera.ConnectInProgress = true;
            try
            {
                if (window.Connected)
                {
                    Disconnect(window.EzbDisplay, window);
                }

                window.EzbDisplay.Connect(networkCamera.Sensor, Explorer.Username, Explorer.Password);
                ResultMappingService.Instance.AddSystem(window.EzbSystem);
                window.OnConnect();
                SetCurrentWindow(window);
            }
            catch (CvsInvalidLogonException) when (logonOnRefusal)
            {
                camera.ConnectInProgress = false;
                LaunchLogonDialog(window);
            }
            catch (CvsException ex)
            {
                CommonFunctions.ShowErrorMessage(ex, null);
            }
            finally
            {
                camera.ConnectInProgress = false;
            }
        }

        /// <summary>
        /// A new display gets the options that the add-in prepared for the library, and a document
        /// window captioned with the camera's name.
        /// </summary>
        private static EasyBuilderDocumentWindow CreateWindow(ControllerCameraInfo camera)
        {
            EasyBuilderDisplay display = new EasyBuilderDisplay();
            IntegratedVisionCommands.SetDefaultSensorOptions(display.SensorOptions);
            display.CalibrationManagerFilter = IntegratedVisionCommands.CalibrationManagerFilter;
            display.SnippetPath = IntegratedVisionCommands.SnippetPath;

            EasyBuilderDocumentWindow window = new EasyBuilderDocumentWindow(camera.MACAddress, display, camera.Name);
            window.Closed += EasyBuilderDocumentWindow_Closed;
            UIEnvironment.Windows.Add(window);
            return window;
        }

        private static void SetCurrentWindow(EasyBuilderDocumentWindow window)
        {
            if (CurrentWindow != null)
            {
                IntegratedVisionCommands.UnbindEasyBuilderDisplayActions((DisplayControl)CurrentWindow.Control);
            }

            CurrentWindow = window;
            IntegratedVisionCommands.EasyBuilderControls.EZDisplay = window.EzbDisplay;
            IntegratedVisionCommands.BindEasyBuilderDisplayActions((DisplayControl)window.Control);
            CurrentDisplayChanged?.Invoke(null, EventArgs.Empty);
        }

        private static void EasyBuilderDocumentWindow_ActiveEasyBuilderDisplayChanged(object sender, EventArgs e)
        {
            EasyBuilderDocumentWindow window = EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay;
            if (window != null && window != CurrentWindow && window.Connected)
            {
                SetCurrentWindow(window);
            }
        }

        private static void EasyBuilderDocumentWindow_Closed(object sender, EventArgs e)
        {
            EasyBuilderDocumentWindow window = (EasyBuilderDocumentWindow)sender;
            window.Closed -= EasyBuilderDocumentWindow_Closed;
            if (window.Connected)
            {
                Disconnect(window.EzbDisplay, window);
            }
        }
    }
}
