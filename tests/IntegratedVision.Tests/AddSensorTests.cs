/*
 * Checks that the AddSensor dialog moves a sensor onto the PC network so that its camera's Connect
 * command becomes enabled. The finally block then puts back the sensor's original attributes and
 * waits for Connect to turn disabled again.
 */
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Environment;
using Xunit;

namespace IntegratedVision.Tests
{
    public class AddSensorTests
    {
        [Fact]
        public void AddSensorPutsASensorOnThePcNetworkAndItsCameraCanThenConnect()
        {
            const string mac = "00:d0:24:0a:10:02";
            TestHost.StartVision();
            TestHost.Run("select IRC5_1/VisionSystem/CAM2");
            Assert.Equal("disabled: The camera is not on the PC network.", TestHost.Run("click Connect"));
            // An edit that changes nothing only captures the sensor's element as it is now, so
            // that the finally block can put every attribute back.
            XElement before = TestHost.EditSensor(mac, e => { });
            try
            {
                // The dialog is closed inside the callback, so the status text has to be read
                // there and carried out in this variable.
                string status = null;
                TestHost.RunWithDialog("click AddSensor", d =>
                {
                    Assert.Contains(mac + " | is2000-0a1002 | 169.254.10.22 | 255.255.0.0 | Yes | IS2000M-130 | No", TestHost.Run("dialog"));
                    TestHost.Run("type mac " + mac);
                    TestHost.Run("press Use DHCP");
                    TestHost.Run("type ip 127.0.0.22");
                    TestHost.Run("type mask 255.255.255.0");
                    TestHost.Run("press Apply");
                    status = TestHost.Run("dialog");
                    TestHost.Run("press Close");
                });
                Assert.EndsWith("Settings applied: is2000-0a1002 at 127.0.0.22 (on the PC network).", status);
                TestHost.Pump(() => CommandBarButton.FromID("Connect").QueryEnabled());
            }
            finally
            {
                TestHost.EditSensor(mac, e => e.ReplaceAttributes(before.Attributes()));
                TestHost.Pump(() => !CommandBarButton.FromID("Connect").QueryEnabled());
            }
        }
    }
}
