using Cognex.InSight.Controls.Authorization;
using System.Windows.Forms;

namespace IntegratedVision
{
    /// <summary>
    /// Handles login to a IntegratedVision instance using the Cognex.InSight.Controls.Authorization.SensorLogOnForm
    /// which is invoked with ShowDialog.
    /// </summary>
    class LogonSession
    {
        /// <summary>The Log-on Form</summary>
        private static SensorLogOnForm LogonForm { get; set; }

        /// <summary>Display panel to which the Log-on Form is bound.</summary>
        private static EasyBuilderDocumentWindow DisplayWindow { get; set; }

        /// <summary>Start Log-In Session</summary>
        internal static void Run(EasyBuilderDocumentWindow dw)
        {
            // The event handlers read these static fields, so they must be set before ShowDialog.
            // They are cleared once the dialog returns.
            DisplayWindow = dw;

            LogonForm = new SensorLogOnForm();
            LogonForm.OnLogOff += LogonForm_OnLogOff;
            LogonForm.OnLogOn += LogonForm_OnLogOn;

            // Blocks until a handler sets DialogResult or the user closes the form.
            LogonForm.ShowDialog(DisplayWindow.EzbDisplay);

            LogonForm.OnLogOff -= LogonForm_OnLogOff;
            LogonForm.OnLogOn -= LogonForm_OnLogOn;

            LogonForm.Dispose();
            LogonForm = null;
            DisplayWindow = null;
        }

        // [Log-On]
        private static void LogonForm_OnLogOn()
        {
            CameraManager.Explorer.SetUsernameAndPassword(LogonForm.UserName, LogonForm.Password, LogonForm.RememberPassword);
            CameraManager.Connect(DisplayWindow.SensorMacAddress);

            // Setting DialogResult closes the modal form and lets Run continue.
            LogonForm.DialogResult = DialogResult.OK;
        }

        // [Log-Off]
        private static void LogonForm_OnLogOff()
        {
            // Disconnects only when the window reports a connection.
            if (DisplayWindow.Connected) { CameraManager.Disconnect(DisplayWindow.EzbDisplay); }
            LogonForm.DialogResult = DialogResult.OK;
        }
    }
}
