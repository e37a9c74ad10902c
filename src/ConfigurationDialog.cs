/*
 * Dialog that renames an Integrated Vision camera on the robot controller and, when the host-name
 * box is checked, also writes the new name as the sensor's network host name. The constructor
 * resolves the controller camera from its reference and records its name and index. The Load
 * handler fills the text box, and each edit re-validates it so OK is enabled only for a valid,
 * changed name. Clicking OK runs ApplyChanges, which checks both connections, updates the sensor
 * through an open EasyBuilder window if there is one, and then sets the name on the controller,
 * closing the dialog only on success.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Controllers;
using ABBInternal.GUISupport;
using Cognex.InSight;
using IntegratedVision.Properties;
using RobotStudio.Services.Rapid.Language;
using RobotStudio.Services.RobApi;

namespace IntegratedVision
{
    /// <summary>
    /// Dialog that configures the Camera Name and Host Name
    /// Camera is identified by a controller camera reference
    /// </summary>
    public class ConfigurationDialog : Form
    {
        /// <summary>
        /// struct for initial form state
        /// </summary>
        private struct OriginalInfo
        {
            /// <summary>
            /// Name as read when the dialog opens, with null turned into an empty string;
            /// HasValidChanges and ApplyChanges compare the text box against it.
            /// </summary>
            public string CameraName;
            /// <summary>
            /// Controller-side index that addresses the camera in SetCameraName; it is parsed once
            /// in Init and not re-read from Camera.
            /// </summary>
            public uint CameraIndex;
        };

        // Form state
        private OriginalInfo original;

        /// <summary>
        /// Designer container that stays null unless components are added to it, which is why
        /// Dispose checks it.
        /// </summary>
        private IContainer components = null;
        private TextBox txtCameraName;
        private Button btnOK;
        private CheckBox checkBoxHostName;
        private PictureBox pictureBoxWarning;

        /// <summary>
        /// Get the references of controller camera
        /// </summary>
        public ControllerObjectReference CameraReference { get; private set; }

        /// <summary>
        /// Get the controller camera of reference
        /// </summary>
        public ControllerCameraInfo Camera { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="camera"></param>
        public ConfigurationDialog(ControllerObjectReference camera)
        {
            InitializeComponent();

            // Init must run after InitializeComponent and before Load, because the Load handler
            // reads Camera and original, which Init fills.
            Init(camera);
        }

        /// <summary>
        /// Button click event, the default button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOK_Click(object sender, EventArgs e)
        {
            // An exception escaping an async void handler is rethrown on the UI context, so
            // anything ApplyChanges does not handle itself is logged here instead.
            try
            {
                await Apply();
            }
            catch (Exception ex)
            {
                IntegratedVisionAddIn.LogMessage(Resources.ErrorUnexpected, ex);
            }
        }

        private void ConfigurationDialog_Load(object sender, EventArgs e)
        {
            pictureBoxWarning.Image = Images.Warning;

            // An emulator never gets its host name synced: the box is unchecked as well as
            // hidden, so ApplyChanges only renames the camera on the controller.
            if (CameraManager.GetSensorType(Camera) == Cognex.InSight.Sensor.CvsHostType.Emulator)
            {
                this.checkBoxHostName.Checked = false;
                this.checkBoxHostName.Enabled = false;
                this.checkBoxHostName.Visible = false;
            }

            // Example: an unnamed camera with host name "IS1" opens with "IS1" selected, which
            // already differs from the empty original, so OK is enabled at once if that name is
            // valid.
            if (string.IsNullOrEmpty(original.CameraName))
            {
                // No camera name e.g. default name, use host name for new camera name
                this.txtCameraName.Text = Camera.HostName;
                this.txtCameraName.SelectAll();
            }
            else
            {
                // Use current camera name, can change only host name
                this.txtCameraName.Text = original.CameraName;
            }

            // Evaluated after the box is filled so that the initial OK state matches the name
            // actually shown.
            btnOK.Enabled = HasValidChanges();
        }

        private void txt_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = HasValidChanges();
        }

        private void Init(ControllerObjectReference cameraRef)
        {
            CameraReference = cameraRef;
            Camera = CameraManager.GetControllerCamera(cameraRef);

            original.CameraName = Camera.Name ?? string.Empty; //Can be null
            // uint.Parse throws when the index text is not a non-negative integer, and that
            // exception leaves the constructor.
            original.CameraIndex = uint.Parse(Camera.CameraIndex);
        }

        /// <summary>
        /// Apply settings changes and close dialog if successful
        /// </summary>
        /// <returns></returns>
        private async Task Apply()
        {
            // On failure the dialog stays open with the user's text intact, so the user can retry
            // or cancel; errors are reported inside ApplyChanges.
            if (await ApplyChanges())
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Applies settings changes
        /// </summary>
        /// <returns>true if successful</returns>
        private async Task<bool> ApplyChanges()
        {
            // Starts true, so an unchanged name, which needs no work, counts as success.
            bool result = true;

            try
            {
                // Apply name changes
                // Host name requires camera to be connected
                bool isSyncHostName = checkBoxHostName.Checked;
                string newName = this.txtCameraName.Text;
                if (newName != original.CameraName)
                {
                    // Both connection checks come before any write, so a failed check changes
                    // nothing on either side; the camera only has to be connected when the host
                    // name is to be synced.
                    if (isSyncHostName && !CameraManager.IsConnected(Camera))
                    {
                        CommonFunctions.ShowErrorMessage(Resources.ErrorFailedCameraDisconnected, this);
                        return false;
                    }
                    if (!CameraReference.RobControllerConnection.IsConnected)
                    {
                        CommonFunctions.ShowErrorMessage(Resources.ErrorFailedControllerDisconnected, this);
                        return false;
                    }

                    // Connected online can sync Camera name and Sensor name + Host name
                    try
                    {
                        // Sensor Host Name can change the camera name through discovery messages
                        if (isSyncHostName && newName != Camera.HostName)
                        {
                            // The sensor is reached through the EasyBuilder window matched by MAC
                            // address; if no such window is open, the host name is left as it is
                            // and only the controller name is set.
                            EasyBuilderDocumentWindow ezbWin = EasyBuilderDocumentWindow.FindWindow(Camera.MACAddress);
                            var sensor = ezbWin?.EzbSystem?.InSight?.Sensor;
                            if (sensor != null)
                            {
                                Cognex.InSight.Sensor.CvsSettings settings = sensor.GetSettings();
                                settings.NetworkSettings.HostName = newName;
                                sensor.SetSettings(settings);
                                ezbWin.EzbSystem.InSight.ResetSystem(false);
                            }
                        }
                    }
                    catch (CvsException cvsEx)
                    {
                        // A sensor error sets the result to false but does not return, so
                        // execution continues to the controller rename below.
                        CommonFunctions.ShowErrorMessage(cvsEx, this);
                        result = false;
                    }

                    await CameraReference.RobControllerConnection.IntegratedVision
                        .SetCameraName(original.CameraIndex, newName);
                }
            }
            catch (RobApiException robEx)
            {
                // SYS_CTRL_E_FAIL has its message shown here directly; other codes go through the
                // shared mapper, which only logs the codes it does not map.
                if(robEx.RobHResult == RobHResult.SYS_CTRL_E_FAIL)
                {
                    CommonFunctions.ShowErrorMessage(Resources.SYS_CTRL_E_FAIL, this);
                }
                else
                {
                    CommonFunctions.ShowErrorMessage(robEx, this);
                }
                result = false;
            }
            return result;
        }

        private bool HasValidChanges()
        {
            // All three conditions must hold: a valid RAPID name, a valid host name, and a change
            // from the original. The host-name check applies even when the sync box is unchecked.
            // Example: original "Cam1" with text "Cam1" returns false even though both checks
            // pass.
            if (!RapidLanguageUtils.IsValidRapidName(txtCameraName.Text))
                return false; // Invalid RAPID string

            if (!Cognex.InSight.Sensor.CvsHost.IsValidHostName(txtCameraName.Text, false))
                return false; //Invalid Host name

            return (txtCameraName.Text != original.CameraName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: OK is the AcceptButton, so Enter runs btnOK_Click, while Cancel carries
        /// DialogResult.Cancel and closes without applying anything; the host-name box starts
        /// checked.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurationDialog));
            this.btnOK = new Button();
            this.txtCameraName = new TextBox();
            this.checkBoxHostName = new CheckBox();
            this.pictureBoxWarning = new PictureBox();
            Button btnCancel = new Button();
            Label labelCameraName = new Label();
            Label labelRestartController = new Label();
            ((ISupportInitialize)(this.pictureBoxWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // labelCameraName
            // 
            resources.ApplyResources(labelCameraName, "labelCameraName");
            labelCameraName.Name = "labelCameraName";
            // 
            // labelRestartController
            // 
            resources.ApplyResources(labelRestartController, "labelRestartController");
            labelRestartController.Name = "labelRestartController";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // txtCameraName
            // 
            resources.ApplyResources(this.txtCameraName, "txtCameraName");
            this.txtCameraName.Name = "txtCameraName";
            this.txtCameraName.TextChanged += new EventHandler(this.txt_TextChanged);
            // 
            // checkBoxHostName
            // 
            resources.ApplyResources(this.checkBoxHostName, "checkBoxHostName");
            this.checkBoxHostName.Checked = true;
            this.checkBoxHostName.CheckState = CheckState.Checked;
            this.checkBoxHostName.Name = "checkBoxHostName";
            this.checkBoxHostName.UseVisualStyleBackColor = true;
            // 
            // pictureBoxWarning
            // 
            resources.ApplyResources(this.pictureBoxWarning, "pictureBoxWarning");
            this.pictureBoxWarning.Name = "pictureBoxWarning";
            this.pictureBoxWarning.TabStop = false;
            // 
            // ConfigurationDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.Controls.Add(labelRestartController);
            this.Controls.Add(this.pictureBoxWarning);
            this.Controls.Add(this.checkBoxHostName);
            this.Controls.Add(labelCameraName);
            this.Controls.Add(this.txtCameraName);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationDialog";
            this.ShowIcon = false;
            this.Load += new EventHandler(this.ConfigurationDialog_Load);
            ((ISupportInitialize)(this.pictureBoxWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
