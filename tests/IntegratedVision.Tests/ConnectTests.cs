/*
 * Tests connecting to PartCam from the controller tree. It covers opening and reusing the camera's
 * document window, the reason Connect gives when it is disabled, logging on as another user, and
 * restarting the camera. The tests select a tree node, issue commands through TestHost and find
 * the window by the sensor's MAC address. Each test closes the window or resets the camera,
 * explorer or sensor state it changed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.InSight;
using Xunit;

namespace IntegratedVision.Tests
{
    public class ConnectTests
    {
        private const string PartCamMac = "00:d0:24:0a:10:01";

        [Fact]
        public void ConnectOpensTheCameraWindowAndDisconnectOrClosingItEndsTheConnection()
        {
            TestHost.StartVision();
            TestHost.Run("select IRC5_1/VisionSystem/CAM1");
            // The "menu" output begins with the default command and then the Connect entry.
            Assert.StartsWith("default: Connect: Connect\n  Connect: Connect", TestHost.Run("menu"));
            int changes = 0;
            EventHandler count = (s, e) => changes++;
            // Counts CurrentDisplayChanged: connect, disconnect, connect and close each raise it
            // once, which gives the 4 checked below.
            CameraManager.CurrentDisplayChanged += count;
            try
            {
                Assert.Equal("done", TestHost.Run("click Connect"));
                var window = EasyBuilderDocumentWindow.FindWindow(PartCamMac);
                Assert.Equal("PartCam/parts.job", window.Caption);
                Assert.Same(window, DocumentWindow.ActiveDocumentWindow);
                Assert.Same(window.EzbDisplay, IntegratedVisionCommands.EasyBuilderControls.EZDisplay);

                Assert.Equal("done", TestHost.Run("click Disconnect"));
                // After a disconnect the window stays open with the caption "Not connected", and
                // the shared controls lose their display.
                Assert.Equal("Not connected", window.Caption);
                Assert.Null(IntegratedVisionCommands.EasyBuilderControls.EZDisplay);

                Assert.Equal("done", TestHost.Run("click Connect"));
                // Reconnecting reuses the window found by MAC address rather than opening a second
                // one.
                Assert.Same(window, EasyBuilderDocumentWindow.FindWindow(PartCamMac));
                window.Close();
                Assert.False(window.Connected);
                Assert.Null(IntegratedVisionCommands.EasyBuilderControls.EZDisplay);
                Assert.Equal(4, changes);
            }
            finally
            {
                CameraManager.CurrentDisplayChanged -= count;
            }
        }

        [Fact]
        public void ConnectIsDisabledWithTheReasonThatHolds()
        {
            TestHost.StartVision();
            TestHost.Run("select IRC5_1/VisionSystem");
            Assert.Equal("disabled: Available only for cameras.", TestHost.Run("click Connect"));
            TestHost.Run("select IRC5_1/VisionSystem/CAM2");
            Assert.Equal("disabled: The camera is not on the PC network.", TestHost.Run("click Connect"));

            TestHost.Run("select IRC5_1/VisionSystem/CAM1");
            ControllerCameraInfo camera = CameraManager.GetControllerCamera(ControllerManager.FindObject("IRC5_1/VisionSystem/CAM1"));
            // Setting ConnectInProgress by hand brings up the in-progress reason; once it is
            // cleared Connect runs, and a second click reports that the camera is already
            // connected.
            camera.ConnectInProgress = true;
            Assert.Equal("disabled: A connection to the camera is in progress.", TestHost.Run("click Connect"));
            camera.ConnectInProgress = false;
            Assert.Equal("done", TestHost.Run("click Connect"));
            Assert.Equal("disabled: The camera is already connected.", TestHost.Run("click Connect"));
            // Closes the window so that the fail-safe check below starts from a disconnected
            // camera.
            EasyBuilderDocumentWindow.FindWindow(PartCamMac).Close();

            // A sensor in fail-safe mode answers on the network but takes no connection.
            XElement before = TestHost.EditSensor(PartCamMac, e => e.SetAttributeValue("failSafe", "true"));
            try
            {
                // Pumps until CanConnect turns false, so the disabled reason reflects the
                // fail-safe change and not the earlier state.
                TestHost.Pump(() => !CameraManager.CanConnect(camera));
                Assert.Equal("disabled: The camera cannot be connected.", TestHost.Run("click Connect"));
            }
            finally
            {
                TestHost.EditSensor(PartCamMac, e => e.ReplaceAttributes(before.Attributes()));
                TestHost.Pump(() => CameraManager.CanConnect(camera));
            }
        }

        [Fact]
        public void CameraLogonReconnectsAsTheUserGivenAndAWrongPasswordShowsTheLogonError()
        {
            TestHost.StartVision();
            TestHost.Run("select IRC5_1/VisionSystem/CAM1");
            TestHost.Run("click Connect");
            var window = EasyBuilderDocumentWindow.FindWindow(PartCamMac);
            ExplorerForm explorer = CameraManager.Explorer;
            (string user, string password, bool remember) = (explorer.Username, explorer.Password, explorer.RememberPassword);
            try
            {
                TestHost.Messages.Clear();
                // A wrong password shows the logon error and leaves the window not connected.
                TestHost.RunWithDialog("click CameraLogon", d => LogOn("operator", "wrong"));
                Assert.Equal(new[] { "The user name or password is not valid for this camera." }, TestHost.Messages);
                Assert.Equal("Not connected", window.Caption);

                TestHost.RunWithDialog("click CameraLogon", d => LogOn("operator", "op123"));
                Assert.Equal("operator", window.EzbSystem.InSight.UserName);
                Assert.Equal("PartCam/parts.job", window.Caption);

                // Log Off ends the connection.
                TestHost.RunWithDialog("click CameraLogon", d => TestHost.Run("press Log Off"));
                Assert.False(window.Connected);
            }
            finally
            {
                explorer.SetUsernameAndPassword(user, password, remember);
                window.Close();
            }
        }

        [Fact]
        public void CameraRestartAfterYesTakesTheCameraOfflineAndBack()
        {
            TestHost.StartVision();
            TestHost.Run("select IRC5_1/VisionSystem/CAM1");
            TestHost.Run("click Connect");
            var window = EasyBuilderDocumentWindow.FindWindow(PartCamMac);
            var states = new List<CvsInSightState>();
            EventHandler record = (s, e) => states.Add(((CvsInSight)s).State);
            window.EzbSystem.InSight.StateChanged += record;
            try
            {
                // Answer is the reply given to the confirmation; with No the restart does nothing,
                // so no state change is recorded.
                TestHost.Answer = DialogResult.No;
                Assert.Equal("done", TestHost.Run("click CameraRestart"));
                Assert.Empty(states);

                TestHost.Answer = DialogResult.Yes;
                Assert.Equal("done", TestHost.Run("click CameraRestart"));
                // With Yes the camera goes NotConnected and then Offline, and the caption shows
                // host and job again.
                Assert.Equal(new List<CvsInSightState> { CvsInSightState.NotConnected, CvsInSightState.Offline }, states);
                Assert.Equal("PartCam/parts.job", window.Caption);
            }
            finally
            {
                TestHost.Answer = DialogResult.Yes;
                // The handler is removed before the window closes, so later state changes do not
                // land in this list.
                window.EzbSystem.InSight.StateChanged -= record;
                window.Close();
            }
        }

        /// <summary>
        /// Fills in user and password in the open logon dialog and presses Log On.
        /// </summary>
        private static void LogOn(string user, string password)
        {
            TestHost.Run("type user " + user);
            TestHost.Run("type password " + password);
            TestHost.Run("press Log On");
        }
    }
}
