/*
 * Hooks the Integrated Vision command button once per process and starts or stops the vision
 * tooling from the Vision and Close buttons. AddinMain creates the single instance, and its
 * constructor hooks the Vision button. Pressing Vision starts CameraManager initialization,
 * initializes the commands and hooks the Close button, then marks the add-in initialized once the
 * camera task completes. The Initialized flag enables Vision only while not initialized and Close
 * only while initialized. Log messages go to the RobotStudio logger under the Integrated Vision
 * category.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio;
using System.Diagnostics;
using System;

namespace IntegratedVision
{
    public class IntegratedVisionAddIn : IDisposable 
    {
        /// <summary>
        /// Set once by AddinMain; any later call sees it and returns.
        /// </summary>
        private static IntegratedVisionAddIn TheInstance { get; set; }

        private CommandBarButton VisionButton { get; }

        private bool Initialized { get; set; }

        private static string GuiCategory { get; } = "Integrated Vision";

        public static TraceSwitch TraceSwitch { get; } = new TraceSwitch("IntegratedVision", "General traces error from the integratedVision AddIn");

        /// <summary>
        /// Logs an exception entry under the add-in's category.
        /// </summary>
        public static void LogMessage(string message, Exception e)
        {
            Logger.AddMessage(new ExceptionLogMessage(message, GuiCategory, e));
        }

        /// <summary>
        /// Plain text messages default to Information severity.
        /// </summary>
        public static void LogMessage(string message, bool bringToFront = false) => LogMessage(message, LogMessageSeverity.Information, bringToFront);

        public static void LogMessage(string message, LogMessageSeverity severity, bool bringToFront = false)
        {
            Logger.AddMessage(new LogMessage(message, GuiCategory, severity), bringToFront);
        }

        /// <summary>
        /// The finalizer calls Dispose, which unhooks the Vision button and suppresses any further
        /// finalization.
        /// </summary>
        ~IntegratedVisionAddIn() => Dispose();

        public void Dispose()
        {
            VisionButton.ExecuteCommand -= VisionButton_ExecuteCommand;
            VisionButton.UpdateCommandUI -= VisionButton_UpdateCommand;
            GC.SuppressFinalize(this);
        }

        private IntegratedVisionAddIn()
        {
            VisionButton = CommandBarButton.FromID("IntegratedVision");
            VisionButton.ExecuteCommand += VisionButton_ExecuteCommand;
            VisionButton.UpdateCommandUI += VisionButton_UpdateCommand;
        }

        private void closebutton_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            IntegratedVisionCommands.Shutdown();
            CameraManager.Dispose();
            // Clearing the flag re-enables Vision and disables Close through the two
            // UpdateCommandUI handlers.
            Initialized = false;
        }

        private void closebutton_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Initialized;
        }

        private async void VisionButton_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            try
            {
                // Camera initialization is started first but awaited only after the commands and
                // Close handlers are set up, so those steps run while the cameras load.
                var initTask = CameraManager.Initialize();
                IntegratedVisionCommands.Initialize();
                var closebutton = CommandBarButton.FromID("Close");
                // Removed first, so that a second Vision start does not run Close twice.
                closebutton.UpdateCommandUI -= closebutton_UpdateCommandUI;
                closebutton.ExecuteCommand -= closebutton_ExecuteCommand;
                closebutton.UpdateCommandUI += closebutton_UpdateCommandUI;
                closebutton.ExecuteCommand += closebutton_ExecuteCommand;

                await initTask;

                // Reached only if initialization succeeded; on failure the error is logged and
                // Vision stays enabled for another try.
                Initialized = true;
            }
            catch (Exception ex)
            {
                LogMessage(Properties.Resources.ErrorInitWindows, ex);
            }
        }

        private void VisionButton_UpdateCommand(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = !Initialized;
        }

        public static void AddinMain()
        {
            // Repeated calls keep the first instance, so the Vision button is hooked only once.
            if (TheInstance != null)
            {
                return;
            }

            TheInstance = new IntegratedVisionAddIn();
        }
    }
}
