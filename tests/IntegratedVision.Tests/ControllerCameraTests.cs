/*
 * Tests how controller cameras are read: the CameraProperties dialog and RefreshCameras against
 * the shared station file, then, in small stations of their own, which controllers list cameras
 * and how each camera's device data is filled in or left as not retrieved. SetCameraAttribute
 * edits one camera attribute in a station file. WithStation writes a station built from the
 * Controller and Camera string helpers and loads it into a fresh DeviceHelper. Afterwards it
 * always shuts that helper down and loads the shared station again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using IntegratedVision.Properties;
using Xunit;

namespace IntegratedVision.Tests
{
    public class ControllerCameraTests
    {
        private const string PartCamMac = "00:d0:24:0a:10:01";

        private static void SetCameraAttribute(string file, string controller, int index, string name, string value)
        {
            XDocument doc = XDocument.Load(file);
            // Single throws when the controller name or the camera index matches none or more than
            // one element; the document is saved only after the attribute is set.
            doc.Root.Elements("controller").Single(c => (string)c.Attribute("name") == controller)
                .Elements("camera").Single(c => (int)c.Attribute("index") == index).SetAttributeValue(name, value);
            doc.Save(file);
        }

        [Fact]
        public void PropertiesShowsTheControllersCameraAndRefreshCamerasReadsTheStationFileAgain()
        {
            TestHost.ConnectPartCam();
            try
            {
                var rows = new Dictionary<string, string>();
                TestHost.RunWithDialog("click CameraProperties", d =>
                {
                    foreach (ListViewItem item in TestHost.Find<ListView>(d, "lstProperties").Items)
                    {
                        // Maps the first column of each row, the property name, to the second, its
                        // value.
                        rows[item.SubItems[0].Text] = item.SubItems[1].Text;
                    }
                    d.Close();
                });
                // Values are picked in the order of the keys; "DHCP" is the only key written as
                // text, not taken from a resource, and a missing key throws.
                Assert.Equal(new[] { "PartCam", "1", "127.0.0.21", PartCamMac, "Disabled", "IS7802M", "1A7802M001", "6.1.0", "30", "Running" },
                    new[] { Resources.PropName, Resources.PropCameraIndex, Resources.PropIPAddress, Resources.PropPhysicalAddress, "DHCP",
                        Resources.PropModel, Resources.PropSerialNumber, Resources.PropFWVersion, Resources.PropCommTimeout, Resources.PropStatus }.Select(k => rows[k]));

                TestHost.Run("select IRC5_1/VisionSystem");
                // With the vision system node selected, CameraProperties is disabled with the
                // reason that only cameras have properties.
                Assert.Equal("disabled: " + Resources.ReasonOnlyCameras, TestHost.Run("click CameraProperties"));

                SetCameraAttribute(TestHost.StationFile, "IRC5_1", 1, "name", "PartCamRenamed");
                // RefreshCameras reads the edited station file again, so both the camera's name
                // and the open window's caption follow the rename.
                Assert.Equal("done", TestHost.Run("click RefreshCameras"));
                Assert.Equal("PartCamRenamed", CameraManager.GetControllerCamera(ControllerManager.FindObject("IRC5_1/VisionSystem/CAM1")).Name);
                Assert.Contains(": PartCamRenamed/parts.job", TestHost.Run("windows"));
            }
            finally
            {
                // Writes the name back and refreshes again; the assertion after the finally block
                // confirms that the rename was undone.
                SetCameraAttribute(TestHost.StationFile, "IRC5_1", 1, "name", "PartCam");
                TestHost.Run("select IRC5_1/VisionSystem");
                TestHost.Run("click RefreshCameras");
                EasyBuilderDocumentWindow.FindWindow(PartCamMac)?.Close();
            }

            Assert.Equal("PartCam", CameraManager.GetControllerCamera(ControllerManager.FindObject("IRC5_1/VisionSystem/CAM1")).Name);
        }

        /// <summary>Loads a station of these controllers only into a DeviceHelper of its own, then the shared station again.</summary>
        private static void WithStation(string controllers, Action<DeviceHelper, string> act)
        {
            string file = Path.Combine(TestHost.Folder, "controller-camera-rules.xml");
            // Rewrites the file on every call, wrapping the controller elements in one station
            // root.
            File.WriteAllText(file, "<station>" + controllers + "</station>");
            var helper = new DeviceHelper();
            try
            {
                Station.Load(file);
                // Initialize is waited on before the action, so the helper has read the loaded
                // station when the cameras are listed.
                helper.Initialize().Wait();
                act(helper, file);
            }
            finally
            {
                helper.Shutdown();
                // Runs after Shutdown, even when the action fails, so later tests get the shared
                // station back.
                Station.Load(TestHost.StationFile);
            }
        }

        private static List<ControllerCameraInfo> Cameras(DeviceHelper helper, string controller) =>
            helper.GetCameras(ControllerManager.ControllerReferences.Single(c => c.Name == controller));

        /// <summary>
        /// Each controller gets a new systemId, its url equal to its name, empty grants, and the
        /// given attributes inserted as they are.
        /// </summary>
        private static string Controller(string name, string attributes, string cameras) =>
            $"<controller name='{name}' systemId='{Guid.NewGuid()}' url='{name}' {attributes} grants=''>{cameras}</controller>";

        /// <summary>
        /// The camera's name is C followed by its index; device holds the extra device attributes,
        /// or is empty when there are none.
        /// </summary>
        private static string Camera(int index, string mac, string device) =>
            $"<camera index='{index}' name='C{index}' mac='{mac}' status='3' {device} />";

        [Fact]
        public void ControllersWithoutTheOptionOrNotConnectedListNoCamerasUntilTheyAreConnected()
        {
            string camera = Camera(1, "00:d0:24:0b:00:01", "device='CAM1' model='IS7802M' serial='S1' firmware='6.1.0' timeout='30'");
            // The same camera element sits under both controllers, one without the option and one
            // offline.
            WithStation(Controller("NoOption", "connected='true' visionOption='false'", camera) + Controller("Offline", "connected='false' visionOption='true'", camera),
                (helper, file) =>
                {
                    Assert.Empty(Cameras(helper, "NoOption"));
                    Assert.Empty(Cameras(helper, "Offline"));

                    // Only the Offline controller has connected='false', so after reloading it
                    // lists its one camera, while NoOption still lists none.
                    File.WriteAllText(file, File.ReadAllText(file).Replace("connected='false'", "connected='true'"));
                    Station.Load(file);
                    Assert.Equal("IS7802M", Assert.Single(Cameras(helper, "Offline")).CameraModel);
                });
        }

        [Fact]
        public void ADeviceWhoseMacMatchesNoCameraIsSkippedAndAFailingDeviceKeepsTheOthers()
        {
            var logged = new List<string>();
            Action<LogMessage> log = m => logged.Add(m.Text);
            Logger.MessageAdded += log;
            try
            {
                // Trace: camera 1's deviceMac matches no camera, so all its device fields read
                // PropNotRetreived; camera 2 has no serial, so only that field is missing; camera
                // 3 is complete; camera 4 has no device attributes at all.
                WithStation(Controller("Devices", "connected='true' visionOption='true'",
                    Camera(1, "00:d0:24:0b:00:11", "device='CAM1' deviceMac='00:d0:24:0b:00:99' model='IS7802M' serial='S1' firmware='6.1.0' timeout='30'")
                    + Camera(2, "00:d0:24:0b:00:12", "device='CAM2' model='IS2000M-130' firmware='6.0.2' timeout='20'")
                    + Camera(3, "00:d0:24:0b:00:13", "device='CAM3' model='IS8505' serial='S3' firmware='6.2.0' timeout='40'")
                    + Camera(4, "00:d0:24:0b:00:14", string.Empty)),
                    (helper, file) =>
                    {
                        List<ControllerCameraInfo> cameras = Cameras(helper, "Devices");
                        Assert.Equal(new[] { "C1", "C2", "C3", "C4" }, cameras.Select(c => c.Name));
                        Assert.Equal(new[] { Resources.PropNotRetreived, "CAM2", "CAM3", Resources.PropNotRetreived }, cameras.Select(c => c.ControllerDeviceName));
                        Assert.Equal(new[] { Resources.PropNotRetreived, "IS2000M-130", "IS8505", Resources.PropNotRetreived }, cameras.Select(c => c.CameraModel));
                        Assert.Equal(new[] { Resources.PropNotRetreived, Resources.PropNotRetreived, "S3", Resources.PropNotRetreived }, cameras.Select(c => c.SerialNumber));
                        // The URL is built from the controller name, VISIONSYSTEM and the device
                        // name.
                        Assert.Equal("Devices/VISIONSYSTEM/CAM3", cameras[2].Url);
                    });
            }
            finally
            {
                Logger.MessageAdded -= log;
            }

            // The failing camera logs ErrorFailedCameraInfo, while the other cameras are still
            // listed.
            Assert.Contains(logged, t => t.Contains(Resources.ErrorFailedCameraInfo));
        }
    }
}
