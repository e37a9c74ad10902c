/*
 * Exercises the firmware update dialog and its helpers against the simulated sensor network that
 * TestHost starts. PartCam is the one camera whose firmware is really changed. The end-to-end test
 * drives the dialog through TestHost commands and uses Pump to wait for scans and updates. It
 * reads the result both from the sensor and from the controller's camera list, and its finally
 * block reinstalls 6.1.0 so later tests find the same station. The other tests call the dialog's
 * static parsing and version checks directly, on devices built by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Controllers;
using Cognex.Cnx.Net.Implementation;
using Cognex.InSight.Net;
using IntegratedVision.Properties;
using Xunit;

namespace IntegratedVision.Tests
{
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// MAC of the sensor that every test here looks up or edits; PartCamFirmware, Device and
        /// Install all match on it.
        /// </summary>
        private const string PartCamMac = "00:d0:24:0a:10:01";

        /// <summary>
        /// xUnit builds a new instance for each test, so Vision is started before every test in
        /// this class.
        /// </summary>
        public FirmwareUpdateTests()
        {
            TestHost.StartVision();
        }

        /// <summary>
        /// Firmware as the sensor itself reports it, not as the controller's camera list shows it;
        /// Single throws unless exactly one sensor has this MAC.
        /// </summary>
        private static string PartCamFirmware => SensorNetwork.AllSensors.Single(s => s.MacAddress == PartCamMac).FirmwareVersion;

        [Fact]
        public void FirmwareUpdateInstallsTheNewestFileAndRefreshCamerasShowsIt()
        {
            // Everything after the update changes shared state, so the finally block restores
            // 6.1.0 even when an assertion fails midway.
            try
            {
                TestHost.Run("select IRC5_1/VisionSystem/CAM1");
                TestHost.RunWithDialog("click FirmwareUpdate", dialog =>
                {
                    var update = TestHost.Find<Button>(dialog, "btnUpdateCancel");
                    var close = TestHost.Find<Button>(dialog, "btnClose");
                    var status = TestHost.Find<Label>(dialog, "labelStatus");
                    // Pump processes messages until the refresh button is enabled, which these
                    // tests use as the sign that the scan has finished before labels are read.
                    TestHost.Pump(() => TestHost.Find<Button>(dialog, "btnRefreshVersions").Enabled);
                    Assert.Equal("6.1.0", TestHost.Find<Label>(dialog, "LabelEditVersion").Text);
                    // The combo starts on the newest file for the model; it differs from the
                    // installed 6.1.0, so Update is enabled.
                    Assert.Equal("IS7802M 6.2.0", TestHost.Find<ComboBox>(dialog, "comboVersions").Text);
                    Assert.True(update.Enabled);
                    // Typing the installed version disables Update; typing 6.2.0 back enables it
                    // again for the real runs.
                    TestHost.Run("type comboVersions IS7802M 6.1.0");
                    Assert.False(update.Enabled);
                    TestHost.Run("type comboVersions IS7802M 6.2.0");

                    // First run with a wrong password: the button still reports pressed, but the
                    // run ends without the finished status and the sensor keeps 6.1.0.
                    TestHost.Run("type textBoxPassword wrong");
                    Assert.Equal("pressed", TestHost.Run("press Update"));
                    // Close becomes enabled again when an update run ends, whether it succeeded or
                    // not.
                    TestHost.Pump(() => close.Enabled);
                    Assert.NotEqual(Resources.FirmwareUpdateFinished, status.Text);
                    Assert.Equal("6.1.0", PartCamFirmware);

                    // Second run with the password box cleared must end with the finished status.
                    TestHost.Run("type textBoxPassword ");
                    TestHost.Run("press Update");
                    TestHost.Pump(() => close.Enabled);
                    Assert.Equal(Resources.FirmwareUpdateFinished, status.Text);
                    TestHost.Run("press Close");
                });
                // Checked after the dialog has closed, first on the sensor and then through the
                // controller's camera list, which only changes after a refresh.
                Assert.Equal("6.2.0", PartCamFirmware);
                RefreshCamerasUntilCam1Shows("6.2.0");
            }
            finally
            {
                // Reinstalls through the update service, not the dialog, so restoring does not
                // depend on the dialog code under test.
                Install(PartCamMac, "6.1.0");
                RefreshCamerasUntilCam1Shows("6.1.0");
            }
        }

        [Fact]
        public void FirmwareUpdateIsOnlyForCamerasOnThePcNetwork()
        {
            TestHost.Run("select IRC5_1/VisionSystem");
            // Run returns "disabled: " plus the reason instead of opening the dialog. The
            // VisionSystem node is not a camera, and CAM2 is a camera but not on the PC network.
            Assert.Equal("disabled: " + Resources.ReasonOnlyCameras, TestHost.Run("click FirmwareUpdate"));
            TestHost.Run("select IRC5_1/VisionSystem/CAM2");
            Assert.Equal("disabled: " + Resources.ReasonNotOnPCNetwork, TestHost.Run("click FirmwareUpdate"));
        }

        [Fact]
        public void UpdateIsEnabledOnlyForAVersionOtherThanTheInstalledOne()
        {
            // The loop below mutates this same object, relying on the dialog reading its
            // FirmwareVersion when the selection changes.
            var camera = new ControllerCameraInfo { MACAddress = PartCamMac, CameraModel = "IS7802M", FirmwareVersion = "6.1.0" };
            using (var dialog = new FirmwareUpdateDialog(camera))
            {
                dialog.Show();
                var combo = TestHost.Find<ComboBox>(dialog, "comboVersions");
                TestHost.Pump(() => TestHost.Find<Button>(dialog, "btnRefreshVersions").Enabled);
                // The last entry is the 6.2.0 file, so only an installed string exactly equal to
                // it disables Update. "6.2", a newer 7.0.0 and a suffixed "6.2.0-beta" all enable
                // it.
                foreach (var (installed, enabled) in new[] { ("6.2.0", false), ("6.2", true), ("7.0.0", true), ("6.2.0-beta", true) })
                {
                    camera.FirmwareVersion = installed;
                    // Clearing the selection first makes the reassignment a real change, so the
                    // combo raises its selection event even if the last index was already
                    // selected.
                    combo.SelectedIndex = -1;
                    combo.SelectedIndex = combo.Items.Count - 1;
                    Assert.True(enabled == TestHost.Find<Button>(dialog, "btnUpdateCancel").Enabled, installed);
                }
                dialog.Close();
            }
        }

        [Fact]
        public void AScanWithNoFittingFileSaysSoAndACameraThatNeverAnswersCanStillBeClosed()
        {
            // EditSensor returns the sensor's element as it was before the edit; the finally block
            // puts those attributes back so other tests see the original hardware type.
            XElement before = TestHost.EditSensor(PartCamMac, e => e.SetAttributeValue("hwType", "5705"));
            try
            {
                // With the sensor's hwType changed, no shipped file fits, and the status label
                // says so once the scan ends.
                using (var dialog = new FirmwareUpdateDialog(new ControllerCameraInfo { MACAddress = PartCamMac, CameraModel = "IS5705", FirmwareVersion = "6.1.0" }))
                {
                    dialog.Show();
                    TestHost.Pump(() => TestHost.Find<Button>(dialog, "btnRefreshVersions").Enabled);
                    Assert.Equal(Resources.FirmwareNoMatch, TestHost.Find<Label>(dialog, "labelStatus").Text);
                    dialog.Close();
                }
            }
            finally
            {
                TestHost.EditSensor(PartCamMac, e => e.ReplaceAttributes(before.Attributes()));
            }

            // A MAC address other than PartCam's. There is no event to wait for, so the test pumps
            // for a fixed 500 ms and then requires Close to be usable.
            using (var dialog = new FirmwareUpdateDialog(new ControllerCameraInfo { MACAddress = "00:d0:24:0a:ff:ff", CameraModel = "IS7802M", FirmwareVersion = "6.1.0" }))
            {
                dialog.Show();
                var watch = System.Diagnostics.Stopwatch.StartNew();
                TestHost.Pump(() => watch.ElapsedMilliseconds > 500);
                Assert.True(TestHost.Find<Button>(dialog, "btnClose").Enabled);
                dialog.Close();
            }
        }

        [Fact]
        public void ReadVarIntReadsSevenBitsPerByteLowestFirstUpToTheFirstByteWithoutHighBit()
        {
            // Local helper that feeds the bytes through a BinaryReader over a MemoryStream.
            int Read(params byte[] data) => FirmwareUpdateDialog.ReadVarInt(new BinaryReader(new MemoryStream(data)));
            Assert.Equal(127, Read(0x7F));
            // 0x96 carries 0x16 = 22 plus the continue bit; 0x01 adds 1 << 7 = 128, giving 150.
            // The trailing 0xFF is never read.
            Assert.Equal(150, Read(0x96, 0x01, 0xFF));
            // Four bytes of 7 ones plus the low 4 bits of 0x0F fill all 32 bits, which as an int
            // is -1.
            Assert.Equal(-1, Read(0xFF, 0xFF, 0xFF, 0xFF, 0x0F));
            Assert.Throws<EndOfStreamException>(() => Read());
            // A byte with its high bit set promises another byte, so a stream ending there throws
            // just as an empty stream does.
            Assert.Throws<EndOfStreamException>(() => Read(0x80));
        }

        [Fact]
        public void DeviceAttributesTellFailSafeModeAndEmulator()
        {
            // Only the {0x01, 0x00} attribute counts as fail-safe. A single 0x00, the longer
            // five-byte form and an absent attribute all read as not in fail-safe mode.
            Assert.True(FirmwareUpdateDialog.GetInFailSafeMode(Device(0x0101, new byte[] { 0x01, 0x00 })));
            Assert.False(FirmwareUpdateDialog.GetInFailSafeMode(Device(0x0101, new byte[] { 0x00 })));
            Assert.False(FirmwareUpdateDialog.GetInFailSafeMode(Device(0x0101, new byte[] { 0x81, 0x80, 0x80, 0x80, 0x00 })));
            Assert.False(FirmwareUpdateDialog.GetInFailSafeMode(Device(0x0101, null)));

            // IsEmulator is decided from the type code alone: 0x0201 and 0x0200 are expected to be
            // emulators, 0x0101 and 0x1201 not.
            Assert.True(FirmwareUpdateDialog.IsEmulator(Device(0x0201, null)));
            Assert.True(FirmwareUpdateDialog.IsEmulator(Device(0x0200, null)));
            Assert.False(FirmwareUpdateDialog.IsEmulator(Device(0x0101, null)));
            Assert.False(FirmwareUpdateDialog.IsEmulator(Device(0x1201, null)));
        }

        [Theory]
        [InlineData("4.8.120.0", false)]
        [InlineData("4.8.120", false)]
        [InlineData("4.8.120.1", true)]
        [InlineData("4.9", true)]
        public void ImprovedEncryptionIsSupportedAfterHotFix45(string version, bool expected)
        {
            Assert.Equal(expected, FirmwareUpdateDialog.IsImprovedEncryptionSupported(new Version(version)));
        }

        /// <summary>A device as PartCam answers, with another type code and fail-safe attribute (null: not reported).</summary>
        private static CnxCogNamerDevice Device(int type, byte[] failSafe)
        {
            // The constructor and fields are not public, so the device is created and edited by
            // reflection; the PartCam sensor passed in supplies the rest of its answers.
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var sensor = SensorNetwork.AllSensors.Single(s => s.MacAddress == PartCamMac);
            var device = (CnxCogNamerDevice)Activator.CreateInstance(typeof(CnxCogNamerDevice), flags, null, new object[] { sensor }, null);
            typeof(CnxCogNamerDevice).GetField("<Type>k__BackingField", flags).SetValue(device, type);
            var attributes = (Dictionary<int, byte[]>)typeof(CnxCogNamerDevice).GetField("attributes", flags).GetValue(device);
            // The sensor's own fail-safe entry is removed first, so null really means the
            // attribute is not reported.
            attributes.Remove((int)CnxCogNamer.DeviceSpecificAttributeValue.InFailSafeMode);
            if (failSafe != null)
            {
                attributes[(int)CnxCogNamer.DeviceSpecificAttributeValue.InFailSafeMode] = failSafe;
            }

            return device;
        }

        /// <summary>Installs a shipped firmware file through the update service (puts the shared station back).</summary>
        private static void Install(string mac, string version)
        {
            using (var service = FirmwareServices.CreateFirmwareUpdateService())
            {
                // Lists every shipped firmware file; the file with the requested version supplies
                // the hardware type, so the sensor model matches that file.
                var files = service.GetAllFirmwareFiles(FirmwareServices.FirmwarePath, null, CancellationToken.None).Result;
                var sensor = new Cognex.InSight.FirmwareUpdate.SensorModel { MacAddress = mac, HwType = files.Single(f => f.VersionString == version).HwType };
                // Reads the device's current firmware and the files that fit it; Single requires
                // exactly one device in the answer.
                var model = service.GetDeviceFirmware(new[] { sensor }, null, CancellationToken.None, files, "admin", "").Single().Result;
                model.SelectedFirmwareFile = model.AvailableFirmwareFiles.Single(f => f.VersionString == version);
                // Error is null on success, so the test fails here if the restore did not install.
                Assert.Null(service.UpdateFirmware(new[] { model }, null, CancellationToken.None, "admin", "", false, false).Single().Result.Error);
            }
        }

        private static void RefreshCamerasUntilCam1Shows(string version)
        {
            TestHost.Run("select IRC5_1/VisionSystem");
            TestHost.Run("click RefreshCameras");
            // The ?. keeps the predicate false while CAM1 is not listed yet, so Pump keeps waiting
            // instead of throwing.
            TestHost.Pump(() => CameraManager.GetControllerCamera(ControllerManager.FindObject("IRC5_1/VisionSystem/CAM1"))?.FirmwareVersion == version);
        }
    }
}
