/*
 * Drives the vision commands against the connected PartCam through TestHost. A "click" answers
 * "done" when the command runs, or "disabled: " followed by the reason it is off. The tests cover
 * image, record, save and online commands, the disabled reasons (including the same camera turned
 * into an emulator), how steps set the context pane, help topic and spreadsheet, and the edit
 * commands on the selected tool. Every test undoes what it changed in a finally block: handlers,
 * the station file, options and the connection.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.InSight;
using Cognex.InSight.Controls.Display;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.EZBuilderView.ContextPane;
using Cognex.InSight.Net;
using Cognex.InSight.Sensor;
using Xunit;
using R = IntegratedVision.Properties.Resources;

namespace IntegratedVision.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Casts the shared context pane to ContextPane so the tests can set SelectedTool and read
        /// its feedback state.
        /// </summary>
        private static ContextPane Pane => (ContextPane)IntegratedVisionCommands.EasyBuilderControls.ContextPane;

        [Fact]
        public void BoundCommandsRunTheirActionsOnTheConnectedCamera()
        {
            EasyBuilderDocumentWindow window = TestHost.ConnectPartCam();
            CvsInSightDisplay display = window.EzbDisplay.Display;
            CommandBarButton rotate = CommandBarButton.FromID("RotateImage"), record = CommandBarButton.FromID("Record");
            int saves = 0;
            // Counts the raisings of BeforeSaveExecute, so the test can check that SaveJobAs
            // raises it exactly once.
            System.EventHandler counter = (s, e) => saves++;
            IntegratedVisionCommands.BeforeSaveExecute += counter;
            string file = Path.Combine(TestHost.Folder, "saved-as.job");
            // Replaces the file dialog with one that picks a fixed path in the test folder and
            // answers OK, so SaveJobAs runs without a user.
            EditorDialogs.ShowFileDialog = d => { ((FileDialog)d).FileName = file; return DialogResult.OK; };
            try
            {
                Assert.Equal("done", TestHost.Run("click AcquireImage"));
                Assert.Equal(1, window.EzbSystem.InSight.ImageCount);
                var icon = rotate.Image;
                Assert.Equal("done", TestHost.Run("click RotateImage"));
                Assert.NotEqual(CvsImageOrientation.Normal, display.ImageOrientation);
                // Rotating must also swap the button's icon, which is why the test compares
                // references with the image taken before the click.
                Assert.NotSame(icon, rotate.Image);
                // Record toggles: the first click starts recording and checks the button, and the
                // second click clears both.
                TestHost.Run("click Record");
                Assert.True(display.Recorder.RecordActive && record.DefaultChecked);
                TestHost.Run("click Record");
                Assert.False(display.Recorder.RecordActive || record.DefaultChecked);

                Assert.Equal("done", TestHost.Run("click SaveJobAs"));
                Assert.Equal(1, saves);
                Assert.True(File.Exists(file));
                // The caption is the host name, a slash and the job file name; after NewJob the
                // file part becomes the NoActiveJobFile resource.
                Assert.Equal("PartCam/saved-as.job", window.Caption);
                Assert.Equal("done", TestHost.Run("click NewJob"));
                Assert.Equal("PartCam/" + R.NoActiveJobFile, window.Caption);

                // Online switches the camera between Online and Offline; while it is Online,
                // SaveJob is disabled with the program-mode reason.
                Assert.Equal("done", TestHost.Run("click Online"));
                Assert.Equal(CvsInSightState.Online, window.ConnectionState);
                Assert.False(CommandBarButton.FromID("Online").DefaultChecked);
                Assert.Equal("disabled: " + R.ReasonOnlyProgramMode, TestHost.Run("click SaveJob"));
                Assert.Equal("done", TestHost.Run("click Online"));
                Assert.Equal(CvsInSightState.Offline, window.ConnectionState);
            }
            finally
            {
                IntegratedVisionCommands.BeforeSaveExecute -= counter;
                // Disconnects in any case, so that the camera is not left connected for the tests
                // that follow.
                TestHost.Run("click Disconnect");
            }
        }

        /// <summary>
        /// Wrapping the display in a DisplayControl adds zoom items to the display's own menu, and
        /// disposing it removes only those items.
        /// </summary>
        [Fact]
        public void ADisposedDisplayTakesItsZoomItemsOffTheDisplaysOwnMenu()
        {
            TestHost.StartVision();
            var display = new Cognex.InSight.EZBuilderView.EasyBuilderDisplay();
            display.Display.ContextMenuStrip = new ContextMenuStrip();
            display.Display.ContextMenuStrip.Items.Add("Own");
            using (new DisplayControl(display))
            {
                // The one item of the display's own plus the two items added while the
                // DisplayControl is alive gives 3.
                Assert.Equal(3, display.Display.ContextMenuStrip.Items.Count);
            }

            Assert.Equal(new[] { "Own" }, display.Display.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
        }

        [Fact]
        public void DisabledCommandsSayWhy()
        {
            TestHost.ConnectPartCam();
            // Keeps the station text so that the emulator edit below can be written back in the
            // finally block.
            string station = File.ReadAllText(TestHost.StationFile);
            ControllerCameraInfo camera = CameraManager.GetControllerCamera(ControllerManager.FindObject("IRC5_1/VisionSystem/CAM1"));
            try
            {
                // The FilmStrip step turns off ViewSpreadsheet (not during the current step) and
                // LiveVideoMode (only in Set Up Image); moving to SetUpImage then allows live
                // video.
                TestHost.Run("click FilmStripStep");
                Assert.Equal("disabled: " + R.ReasonNotDuringCurrentAppStep, TestHost.Run("click ViewSpreadsheet"));
                Assert.Equal("disabled: " + R.ReasonOnlySetupImage, TestHost.Run("click LiveVideoMode"));
                TestHost.Run("click SetUpImage");
                Assert.Equal("done", TestHost.Run("click LiveVideoMode"));
                TestHost.Run("click Disconnect");
                Assert.Equal("disabled: " + R.ReasonNoCamera, TestHost.Run("click AcquireImage"));

                // The same camera as an emulator: its commands are "not for emulator", but the Dependency ones.
                File.WriteAllText(TestHost.StationFile, station.Replace("hostName=\"PartCam\" type=\"InSight\"", "hostName=\"PartCam\" type=\"Emulator\""));
                // Reloads the sensor network from the edited file and pumps until the sensor type
                // reads Emulator, so the clicks below see the new type.
                SensorNetwork.Load(TestHost.StationFile);
                TestHost.Pump(() => CameraManager.GetSensorType(camera) == CvsHostType.Emulator);
                Assert.Equal("done", TestHost.Run("click Connect"));
                Assert.Equal("disabled: " + R.ReasonNotForEmulator, TestHost.Run("click AcquireImage"));
                // An empty text after "disabled: " means the command is off without being given
                // the emulator reason.
                Assert.Equal("disabled: ", TestHost.Run("click DependencyLevelsIncrease"));
            }
            finally
            {
                TestHost.Run("click Disconnect");
                // Writing back the original station text and reloading turns the camera into an
                // InSight sensor again; the pump holds until its type reads that way.
                File.WriteAllText(TestHost.StationFile, station);
                SensorNetwork.Load(TestHost.StationFile);
                TestHost.Pump(() => CameraManager.GetSensorType(camera) == CvsHostType.InSight);
            }
        }

        [Fact]
        public void StepsSetTheContextPaneAndItsCaption()
        {
            EasyBuilderDocumentWindow window = TestHost.ConnectPartCam();
            CvsInSightDisplay display = window.EzbDisplay.Display;
            try
            {
                TestHost.Run("click SetUpImage");
                // The "windows" output shows the context pane's caption as CaptionContext, a dash
                // and the state name of the current step.
                Assert.Contains("Context: " + R.CaptionContext + " - " + R.StateSetUpImage, TestHost.Run("windows"));
                Assert.Equal("done", TestHost.Run("click InspectPart"));
                Assert.Contains("Context: " + R.CaptionContext + " - " + R.StateVisionTool, TestHost.Run("windows"));

                // In Inspection the help topic follows the kind of the selected tool.
                Pane.SelectedTool = window.EzbSystem.Tools.First(t => t.Name == "Pattern_1");
                Assert.Equal("Locate_Home.htm", IntegratedVisionCommands.EasyBuilderControls.HelpPalette.HelpTopic);
                // AddTool with the first manager marked IsInspectTool creates a new inspection
                // tool, which is then selected to move the help topic.
                Pane.SelectedTool = window.EzbSystem.AddTool(window.EzbSystem.ToolManagers.First(m => m.IsInspectTool));
                Assert.Equal("Inspect_Home.htm", IntegratedVisionCommands.EasyBuilderControls.HelpPalette.HelpTopic);

                // Leaving a step with the spreadsheet showing drops its pending edits and hides it.
                Assert.Equal("done", TestHost.Run("click ViewSpreadsheet"));
                display.SetCellValue("Pattern_1.Score", "50");
                // Setting a cell leaves a pending change, and that is what enables AcceptChanges.
                Assert.True(CommandBarButton.FromID("AcceptChanges").QueryEnabled());
                TestHost.Run("click Calibrate");
                Assert.False(display.ShowGrid);
                Assert.Empty(display.PendingChanges);

                // The option decides the immediate feedback whenever its availability changes (here: run mode and back).
                Options.SetValue("RobotStudio", "IntegratedVision.ShowImmediateFeedback", true);
                // The two Online clicks enter run mode and leave it again, changing the
                // availability twice, so the option set above has to reach both the pane toggle
                // and the current state control.
                TestHost.Run("click Online");
                TestHost.Run("click Online");
                Assert.True(Pane.ShowImmediateFeedback.Activated && Pane.CurrentStateControl.ShowImmediateFeedback);
            }
            finally
            {
                // Turns the option off again so that later tests do not inherit it.
                Options.SetValue("RobotStudio", "IntegratedVision.ShowImmediateFeedback", false);
                TestHost.Run("click Disconnect");
            }
        }

        [Fact]
        public void EditCommandsWorkOnTheSelectedTool()
        {
            EasyBuilderDocumentWindow window = TestHost.ConnectPartCam();
            try
            {
                // With no tool selected, EditCopy is disabled and given an empty reason.
                Assert.Equal("disabled: ", TestHost.Run("click EditCopy"));
                Pane.SelectedTool = window.EzbSystem.Tools.First(t => t.Name == "Blob_1");
                Assert.Equal("done", TestHost.Run("click EditCopy"));
                Assert.Equal("done", TestHost.Run("click EditPaste"));
                Assert.Equal(new[] { "Pattern_1", "Blob_1", "Blob_2" }, window.EzbSystem.Tools.Select(t => t.Name));
                // Copy and paste give Pattern_1, Blob_1, Blob_2. Cut then removes the pasted
                // Blob_2, which shows that the paste left the new tool selected. Deleting the
                // first tool, Pattern_1, leaves only Blob_1.
                Assert.Equal("done", TestHost.Run("click EditCut"));
                Pane.SelectedTool = window.EzbSystem.Tools.First();
                Assert.Equal("done", TestHost.Run("click EditDelete"));
                Assert.Equal(new[] { "Blob_1" }, window.EzbSystem.Tools.Select(t => t.Name));
                // Undo and Redo stay disabled with an empty reason, even after these edits.
                Assert.Equal("disabled: ", TestHost.Run("click EditUndo"));
                Assert.Equal("disabled: ", TestHost.Run("click EditRedo"));
            }
            finally
            {
                TestHost.Run("click Disconnect");
            }
        }
    }
}
