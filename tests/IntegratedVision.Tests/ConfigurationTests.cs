/*
 * Exercises the Configuration and ControllerUser dialogs for PartCam: renaming the camera on the
 * controller and the sensor's host name, picking the controller user, checking names, and
 * reporting errors while the dialog stays open. Each test runs inside WithPartCamConnected. Its
 * finally block closes the camera window and writes back the camera name, empty credentials and
 * the sensor's network settings, then refreshes the camera list, so that renames and user changes
 * do not leak into other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using Cognex.InSight.Net;
using IntegratedVision.Properties;
using Xunit;

namespace IntegratedVision.Tests
{
    public class ConfigurationTests
    {
        private const string PartCamMac = "00:d0:24:0a:10:01";

        /// <summary>
        /// Finds the IRC5_1 controller again on every read and returns the integrated vision
        /// service of its connection.
        /// </summary>
        private static RobotStudio.Services.RobApi.IntegratedVisionService Vision => ControllerManager.FindObject("IRC5_1").RobControllerConnection.IntegratedVision;

        /// <summary>Runs the body with PartCam (IRC5_1/VisionSystem/CAM1) selected and connected; closes its window and restores its names after.</summary>
        private static void WithPartCamConnected(Action body)
        {
            TestHost.ConnectPartCam();
            try
            {
                body();
            }
            finally
            {
                EasyBuilderDocumentWindow.FindWindow(PartCamMac)?.Close();
                // Each service call is waited on, so the restore has finished before the camera
                // list is refreshed and the next test starts.
                Vision.SetCameraName(1, "PartCam").Wait();
                Vision.SetCameraUserCredentials(1, string.Empty, string.Empty).Wait();
                Vision.OnCamerasRefreshed();
                // The network settings are applied again as well, because renaming with the
                // host-name box checked also changes the sensor's host name.
                SensorNetwork.ApplySettings(PartCamMac, "PartCam", "127.0.0.21", "255.255.255.0", false);
            }
        }

        [Fact]
        public void ConfigureRenamesTheCameraOnTheControllerAndTheSensorsHostName()
        {
            WithPartCamConnected(() =>
            {
                string shown = null, properties = null;
                TestHost.RunWithDialog("click Configuration", d =>
                {
                    // Records the name box and the host-name box as "name (x)" or "name ( )", read
                    // before the name is changed.
                    shown = TestHost.Find<TextBox>(d, "txtCameraName").Text + (TestHost.Find<CheckBox>(d, "checkBoxHostName").Checked ? " (x)" : " ( )");
                    TestHost.Find<TextBox>(d, "txtCameraName").Text = "PartCamNew";
                    TestHost.Find<Button>(d, "btnOK").PerformClick();
                });
                // Only the title of the properties dialog is kept, to check that it ends with the
                // new name.
                TestHost.RunWithDialog("click CameraProperties", d => { properties = d.Text; d.Close(); });

                Assert.Equal("PartCam (x)", shown);
                Assert.Equal("PartCamNew", SensorNetwork.AllSensors.Single(s => s.MacAddress == PartCamMac).HostName);
                Assert.Contains("name=\"PartCamNew\"", File.ReadAllText(TestHost.StationFile));
                Assert.EndsWith(" - PartCamNew", properties);
                Assert.Contains(": PartCamNew/parts.job", TestHost.Run("windows"));
            });
        }

        [Fact]
        public void ControllerUserListsTheSensorsUsersAndSetsTheChosenOneOnTheController()
        {
            WithPartCamConnected(() =>
            {
                List<string> users = null;
                TestHost.RunWithDialog("click ControllerUser", d =>
                {
                    var combo = TestHost.Find<ComboBox>(d, "comboBoxUsers");
                    // GetItemText gives each item's displayed text, so the list holds what the
                    // user sees.
                    users = combo.Items.Cast<object>().Select(combo.GetItemText).ToList();
                    combo.SelectedIndex = users.IndexOf("operator");
                    TestHost.Find<Button>(d, "buttonOK").PerformClick();
                });

                Assert.Equal(new[] { "admin", "operator" }, users);
                // CameraIndex 1 is CAM1. The chosen user ends up on the controller's camera and,
                // together with password op123, in the station file.
                Assert.Equal("operator", Vision.GetCameras().Result.Single(c => c.CameraIndex == 1).User);
                Assert.Contains("user=\"operator\" password=\"op123\"", File.ReadAllText(TestHost.StationFile));
            });
        }

        [Fact]
        public void ControllerUserShowsThatTheCameraIsNotConnectedAndStaysOpen()
        {
            string seen = null;
            WithPartCamConnected(() => TestHost.RunWithDialog("click ControllerUser", d =>
            {
                TestHost.Run("click Disconnect");
                // Messages shown before the click are skipped, so the result holds only what the
                // OK click reported, followed by the dialog result.
                int count = TestHost.Messages.Count;
                TestHost.Find<Button>(d, "buttonOK").PerformClick();
                seen = string.Join("|", TestHost.Messages.Skip(count)) + " " + d.DialogResult;
                d.Close();
            }));

            // DialogResult.None shows that the OK click, after the failure, left the dialog open.
            Assert.Equal(Resources.ErrorFailedCameraDisconnected + " " + DialogResult.None, seen);
        }

        [Fact]
        public void OkIsEnabledOnlyForAChangedNameThatIsBothARapidNameAndAHostName()
        {
            WithPartCamConnected(() =>
            {
                var enabled = new List<bool>();
                TestHost.RunWithDialog("click Configuration", d =>
                {
                    // Trace: "1abc" starts with a digit, "my cam" has a space, "Cam_x" has an
                    // underscore, which host names do not allow, and "PartCam" is unchanged, so
                    // only "PartCam2" enables OK.
                    foreach (string name in new[] { "1abc", "my cam", "Cam_x", "PartCam", "PartCam2" })
                    {
                        TestHost.Find<TextBox>(d, "txtCameraName").Text = name;
                        enabled.Add(TestHost.Find<Button>(d, "btnOK").Enabled);
                    }
                    d.Close();
                });

                Assert.Equal(new[] { false, false, false, false, true }, enabled);
            });
        }

        [Fact]
        public void ErrorsOfTheControllerAndMissingConnectionsAreShownAndKeepTheDialogOpen()
        {
            // The controller's connected attribute in the station file is switched to false and
            // back to stand for a controller that has gone offline.
            string station = TestHost.StationFile, connected = "url=\"IRC5_1\" connected=\"true\"", disconnected = "url=\"IRC5_1\" connected=\"false\"";
            var seen = new List<string>();
            WithPartCamConnected(() => TestHost.RunWithDialog("click Configuration", d =>
            {
                var name = TestHost.Find<TextBox>(d, "txtCameraName");
                var hostName = TestHost.Find<CheckBox>(d, "checkBoxHostName");
                void Ok()
                {
                    int count = TestHost.Messages.Count;
                    TestHost.Find<Button>(d, "btnOK").PerformClick();
                    seen.Add(string.Join("|", TestHost.Messages.Skip(count)) + (d.Visible ? " (open)" : " (closed)"));
                }

                // Three OK attempts, each expecting one message with the dialog still open:
                // SpareCam hits the name-exists error; the host-name rename fails after the camera
                // disconnects; the rename fails again after the controller is reloaded as
                // disconnected.
                hostName.Checked = false;
                name.Text = "SpareCam";
                Ok();
                hostName.Checked = true;
                name.Text = "PartCam3";
                TestHost.Run("click Disconnect");
                Ok();
                hostName.Checked = false;
                File.WriteAllText(station, File.ReadAllText(station).Replace(connected, disconnected));
                Station.Load(station);
                try
                {
                    Ok();
                }
                finally
                {
                    // Marks the controller as connected again and reloads it before closing, so
                    // other tests see a connected controller even if the click fails.
                    File.WriteAllText(station, File.ReadAllText(station).Replace(disconnected, connected));
                    Station.Load(station);
                    d.Close();
                }
            }));

            Assert.Equal(new[] { Resources.SYS_CTRL_E_CFG_NAME_EXIST, Resources.ErrorFailedCameraDisconnected, Resources.ErrorFailedControllerDisconnected }
                .Select(m => m + " (open)"), seen);
            // None of the failed attempts wrote PartCam3 into the station.
            Assert.DoesNotContain("PartCam3", File.ReadAllText(station));
        }
    }
}
