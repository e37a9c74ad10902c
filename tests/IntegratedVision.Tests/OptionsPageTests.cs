/*
 * Checks the Behavior and Camera Emulator options pages through the IOptionsPage contract. Reset
 * loads the stored values into the controls, SetDefault fills in defaults and marks the page
 * modified, and Apply writes the values and clears Modified. Each test restarts Vision to prove
 * the applied value survives. It then applies defaults again so later tests start from them.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.Explorer;
using Cognex.Explorer.InSight;
using Xunit;

namespace IntegratedVision.Tests
{
    public class OptionsPageTests
    {
        /// <summary>
        /// Single throws if the page id is missing or registered twice.
        /// </summary>
        private static IOptionsPage Page(string id) => UIEnvironment.ApplicationMenu.OptionsPages.Single(p => p.Id == id);

        /// <summary>
        /// Closing Vision and starting it again makes the pages reload, so a value can only come
        /// back from where Apply stored it.
        /// </summary>
        private static void Restart()
        {
            TestHost.Run("click Close");
            TestHost.StartVision();
        }

        [Fact]
        public void BehaviorPageAppliesImmediateFeedbackAndKeepsItAcrossARestart()
        {
            TestHost.StartVision();
            // Set to true first so the test can see SetDefault and Apply clear it.
            ExplorerOptions.Options.RememberLogonPassword = true;
            IOptionsPage page = Page("IVBehavior");
            page.Reset();
            var box = TestHost.Find<CheckBox>(page.PageControl, "checkBoxImmediateFeedback");

            // Defaults clear the hidden remember-password box too; Apply writes both.
            page.SetDefault();
            Assert.False(box.Checked);
            Assert.True(page.Modified);
            box.Checked = true;
            page.Apply();
            Assert.False(page.Modified);
            Assert.False(ExplorerOptions.Options.RememberLogonPassword);
            Assert.True(IntegratedVisionCommands.EasyBuilderControls.ContextPane.ShowImmediateFeedback.Activated);
            box.Checked = false;
            Assert.True(page.Modified);
            // Reset goes back to the last applied value, true, not to the default.
            page.Reset();
            Assert.True(box.Checked);
            Assert.False(page.Modified);

            Restart();
            page = Page("IVBehavior");
            box = TestHost.Find<CheckBox>(page.PageControl, "checkBoxImmediateFeedback");
            Assert.True(box.Checked);
            // Applying defaults again leaves the command deactivated for later tests.
            page.SetDefault();
            page.Apply();
            Assert.False(IntegratedVisionCommands.EasyBuilderControls.ContextPane.ShowImmediateFeedback.Activated);
        }

        [Fact]
        public void EmulatorPageSetsTheModelAndVersionTheNextEmulatorStartsWith()
        {
            TestHost.StartVision();
            IOptionsPage page = Page("IVCameraEmulator");
            page.Reset();
            var models = TestHost.Find<ComboBox>(page.PageControl, "cmbModels");
            var versions = TestHost.Find<ComboBox>(page.PageControl, "cmbVersions");
            // Versions are listed newest first.
            Assert.Equal(new[] { "adv102", "IS2000M", "IS5705", "IS7802M", "IS8505" }, models.Items.Cast<string>());
            Assert.Equal(new[] { "6.4.0", "6.3.0" }, versions.Items.Cast<string>());

            models.SelectedItem = "IS7802M";
            versions.SelectedItem = "6.3.0";
            page.Apply();
            Assert.False(page.Modified);
            // Apply must write to the options file under the app data folder.
            Assert.StartsWith(CommonFunctions.AppDataPath, SystemOptions.OptionsFileName);
            Assert.Contains("EmulatorStartupMode=\"IS7802M\"", File.ReadAllText(SystemOptions.OptionsFileName));

            Restart();
            TestHost.Pump(EmulatorServices.IsEmulatorStarted);
            // On Linux, /proc/<pid>/cmdline holds the arguments separated by NUL characters;
            // replacing them with spaces gives one searchable line.
            string commandLine = File.ReadAllText($"/proc/{EmulatorServices.CameraEmulator.Id}/cmdline").Replace('\0', ' ');
            Assert.Contains(Path.Combine("Emulator", "6.3.0", "In-Sight.exe") + " -hide -model:IS7802M", commandLine);

            page = Page("IVCameraEmulator");
            // Defaults are Standard mode and the newest emulator, 6.4.0; the final restart makes
            // the running emulator match them.
            page.SetDefault();
            Assert.True(page.Modified);
            page.Apply();
            Assert.Equal(EmulatorMode.Standard, InSightOptions.Options.EmulatorStartupMode);
            Assert.EndsWith("6.4.0", InSightOptions.Options.CustomEmulatorPath);
            Restart();
        }
    }
}
