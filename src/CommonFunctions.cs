using ABB.Robotics.RobotStudio;
using ABBInternal.GUISupport;
using Cognex.Explorer.InSight;
using Cognex.InSight;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.NativeMode;
using IntegratedVision.Properties;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace IntegratedVision
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Default emulator model to use when creating new camera emulators.
        /// NOTE: Please verify that this model exists in the File Version camera emulator list.
        /// </summary>
        public const EmulatorMode DEFAULT_EMULATOR_MODEL = EmulatorMode.IS7802M;

        /// <summary>
        /// Default folder name used in Record and Playback of Explorer.
        /// </summary>
        public const string DEFAULT_RECORD_FOLDER = "RecordPlayback";

        private static string _appDataPath;

        /// <summary>
        /// Returns the local application data path for the IntegratedVision AddInIn.
        /// </summary>
        /// <returns></returns>
        internal static string AppDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(_appDataPath))
                {
                    _appDataPath = Path.Combine(ApiConfiguration.LocalAppDataDirectory, nameof(IntegratedVision));
                }

                return _appDataPath;
            }
        }

        internal static DialogResult ShowMessage(string message, Control owner,
            MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon = MessageBoxIcon.None)
        {
            return ShellTaskDialog.ShowMessage(message, owner == null ? Resources.IntegratedVision : owner.Text, messageBoxButtons, messageBoxIcon);
        }

        internal static DialogResult ShowHideableMessage(string message, Control owner,
            MessageBoxButtons messageBoxButtons, string messageId, MessageBoxIcon messageBoxIcon = MessageBoxIcon.None)
        {
            return ShellTaskDialog.ShowHideableMessage(message, owner == null ? Resources.IntegratedVision : owner.Text, messageBoxButtons, messageId, messageBoxIcon);
        }

        internal static DialogResult ShowErrorMessage(string message, Control owner)
        {
            return ShowMessage(message, owner, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        internal static void ShowErrorMessage(RobApiException robEx, Control owner)
        {
            string error;

            switch (robEx.RobHResult)
            {
                case RobHResult.SYS_CTRL_E_REMOTE_CLIENT_FORBIDDEN:
                    error = Resources.NetworkProblem;
                    break;
                case RobHResult.SYS_CTRL_E_INVALIDARG:
                    error = Resources.SYS_CTRL_E_INVALIDARG;
                    break;
                case RobHResult.SYS_CTRL_E_FAIL:
                    error = Resources.SYS_CTRL_E_FAIL;
                    break;
                case RobHResult.SYS_CTRL_E_ALREADY_EXISTS:
                    error = Resources.SYS_CTRL_E_ALREADY_EXISTS;
                    break;
                case RobHResult.SYS_CTRL_E_DEVICE_BUSY:
                    error = Resources.SYS_CTRL_E_DEVICE_BUSY;
                    break;
                case RobHResult.SYS_CTRL_E_CFG_NAME_EXIST:
                    error = Resources.SYS_CTRL_E_CFG_NAME_EXIST;
                    break;
                default:
                    IntegratedVisionAddIn.LogMessage(Resources.ErrorUnexpected, robEx);
                    return;
            }

            ShowErrorMessage(error, owner);
        }

        internal static void ShowErrorMessage(CvsException cvsEx, Control owner)
        {
            string message;

            switch (cvsEx)
            {
                case CvsExpressionException _:
                    message = Resources.CvsExpressionException;
                    break;
                case CvsFileNotFoundException _:
                    message = Resources.CvsFileNotFoundException;
                    break;
                case CvsFileOperationFailedException _:
                    message = Resources.CvsFileOperationFailedException;
                    break;
                case CvsInSightLockedException _:
                    message = Resources.CvsInSightLockedException;
                    break;
                case CvsInvalidLogonException _:
                    message = Resources.CvsInvalidLogonException;
                    break;
                case CvsLiveAcquisitionException _:
                    message = Resources.CvsLiveAcquisitionException;
                    break;
                case CvsNativeModeResponseException _:
                    message = Resources.CvsNativeModeResponseException;
                    break;
                case CvsNativeModeTimeoutException _:
                    message = Resources.CvsNativeModeTimeoutException;
                    break;
                case CvsNetworkException _:
                    message = Resources.CvsNetworkException;
                    break;
                case CvsNotConnectedException _:
                    message = Resources.CvsNotConnectedException;
                    break;
                case CvsNotEnoughCellsException _:
                    message = Resources.CvsNotEnoughCellsException;
                    break;
                case CvsNotOfflineException _:
                    message = Resources.CvsNotOfflineException;
                    break;
                case CvsSensorAlreadyConnectedException _:
                    message = Resources.CvsSensorAlreadyConnectedException;
                    break;
                default:
                    IntegratedVisionAddIn.LogMessage(Resources.ErrorUnexpected, cvsEx); //Unexpected exception
                    return;
            }

            ShowErrorMessage(message, owner);
        }

        internal static void DebugLogMsg(string message, string detailedText = null, LogMessageSeverity msgSeverity = LogMessageSeverity.Warning)
        {
#if DEBUG
            Debug.Print($"{message} - {detailedText ?? string.Empty}");
#endif
        }
    }
}
