/*
 * Checks starting and closing Integrated Vision inside RobotStudio: command states, windows, the
 * ribbon tab, the camera emulator process and the options file that Close writes. Logger messages
 * that mention the emulator are collected to count how often emulator handling logs per start and
 * per close. Both tests start and close Vision once first, so they begin from a closed state with
 * options loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.Explorer.InSight;
using Cognex.InSight.Controls.Display.EZBuilder;
using RobotStudio.API.Internal;
using Xunit;

namespace IntegratedVision.Tests
{
    public class StartTests
    {
        [Fact]
        public void VisionOpensIntegratedVisionAndCloseShutsItDownAgain()
        {
            TestHost.StartVision();
            TestHost.Run("click Close");
            var vision = CommandBarButton.FromID("IntegratedVision");
            var close = CommandBarButton.FromID("Close");

            string options = Path.Combine(ApiConfiguration.LocalAppDataDirectory, "Options.xml");
            var emulatorLog = new List<string>();
            // The match ignores case. The handler is removed in the finally block so it does not
            // outlive the test.
            Action<LogMessage> record = m => { if (m.Text.IndexOf("emulator", StringComparison.OrdinalIgnoreCase) >= 0) emulatorLog.Add(m.Text); };
            Logger.MessageAdded += record;
            try
            {
                // The second start must work as the first, and its Close must run once.
                for (int start = 0; start < 2; start++)
                {
                    emulatorLog.Clear();
                    TestHost.StartVision();
                    // While Vision is open, its own button is disabled and Close is enabled; after
                    // Close this flips.
                    Assert.False(vision.QueryEnabled());
                    Assert.True(close.QueryEnabled());
                    string windows = TestHost.Run("windows");
                    Assert.Contains("Context: Context - ", windows);
                    Assert.Contains("Results: Results", windows);
                    Assert.NotNull(UIEnvironment.RibbonTabs["ABB.Robotics.RobotStudio.IntegratedVision"]);
                    // EasyBuilder is told to load extra add-ins from the folder of the Integrated
                    // Vision add-in assembly.
                    Assert.Equal(Path.GetDirectoryName(typeof(IntegratedVisionAddIn).Assembly.Location), EasyBuilderSystem.AdditionalAddInLocation);

                    // One emulator is found or started, logged, and kept over the next timer ticks.
                    TestHost.Pump(EmulatorServices.IsEmulatorStarted);
                    Process emulator = EmulatorServices.CameraEmulator;
                    var watch = Stopwatch.StartNew();
                    // Pumps for a fixed 2.5 s. Afterwards the same Process object and a single log
                    // line show that the emulator was neither replaced nor started again.
                    TestHost.Pump(() => watch.ElapsedMilliseconds > 2500);
                    Assert.Same(emulator, EmulatorServices.CameraEmulator);
                    Assert.Single(emulatorLog);

                    // Deleting the options file first proves that Close writes it anew, which the
                    // end of the loop checks.
                    File.Delete(options);
                    emulatorLog.Clear();
                    Assert.Equal("done", TestHost.Run("click Close"));

                    Assert.True(vision.QueryEnabled());
                    Assert.False(close.QueryEnabled());
                    Assert.DoesNotContain("Context", TestHost.Run("windows"));
                    Assert.Null(UIEnvironment.RibbonTabs["ABB.Robotics.RobotStudio.IntegratedVision"]);
                    // Close must log exactly one emulator message, and the emulator process must
                    // then exit.
                    Assert.Single(emulatorLog);
                    TestHost.Pump(() => emulator.HasExited);
                    Assert.Contains("IntegratedVision.RecentLocationTools", File.ReadAllText(options));
                }
            }
            finally
            {
                Logger.MessageAdded -= record;
            }
        }

        [Fact]
        public void TheEmulatorThatVisionStartedIsKeptWhileAnotherRunsInTheSession()
        {
            TestHost.StartVision();
            TestHost.Run("click Close");
            // The emulator executable from the configured path, which the first start and close
            // loaded.
            string exe = Path.Combine(InSightOptions.Options.CustomEmulatorPath, EmulatorServices.EmulatorExecutable);
            Process ours = null;
            // A second emulator, started outside Vision and killed in the finally block.
            using (Process other = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false }))
            {
                try
                {
                    EmulatorServices.StartEmulator();
                    ours = EmulatorServices.CameraEmulator;
                    // The other emulator must have the lower id and be listed first, so Vision
                    // really has an earlier emulator to choose instead of its own.
                    Assert.True(other.Id < ours.Id, "listed first");
                    TestHost.StartVision();
                    var watch = Stopwatch.StartNew();
                    TestHost.Pump(() => watch.ElapsedMilliseconds > 2500);
                    // After 2.5 s of pumping, Vision must still track the emulator it started, not
                    // the other one.
                    Assert.Same(ours, EmulatorServices.CameraEmulator);
                }
                finally
                {
                    other.Kill();
                    TestHost.Run("click Close");
                    // Ours is killed only if Close left it running.
                    if (ours != null && !ours.HasExited)
                    {
                        ours.Kill();
                    }
                }
            }
        }
    }
}
