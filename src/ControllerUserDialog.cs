/*
 * Dialog that picks one of the user accounts stored on a camera sensor and writes that user's name
 * and password to the robot controller as the camera's credentials. The Load handler reads the
 * user list from the sensor of the EasyBuilder window matched by the camera's MAC address, and the
 * Format handler displays each user by name. Choosing an item enables OK. OK runs ApplyChanges,
 * which requires both the camera and the controller to be connected and closes the dialog only
 * when it succeeds.
 */
using ABBInternal.GUISupport;
using Cognex.InSight.Sensor;
using IntegratedVision.Properties;
using RobotStudio.Services.Rapid.Language;
using RobotStudio.Services.RobApi;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IntegratedVision
{
    /// <summary>
    /// Controller User Dialog
    /// </summary>
    public class ControllerUserDialog : Form
    {
        private IContainer components = null;
        private ComboBox comboBoxUsers;
        private Button buttonOK;
        private PictureBox pictureBoxWarning;

        internal ABB.Robotics.RobotStudio.Controllers.ControllerObjectReference CameraReference { get; private set; }
        internal ControllerCameraInfo Camera { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="camera"></param>
        public ControllerUserDialog(ABB.Robotics.RobotStudio.Controllers.ControllerObjectReference camera)
        {
            InitializeComponent();

            // Init runs before Load, which needs Camera for the MAC address lookup.
            Init(camera);
        }

        private void Init(ABB.Robotics.RobotStudio.Controllers.ControllerObjectReference cameraRef)
        {
            this.CameraReference = cameraRef;
            this.Camera = CameraManager.GetControllerCamera(cameraRef);
        }

        private void ControllerUserDialog_Load(object sender, EventArgs e)
        {
            pictureBoxWarning.Image = Images.Warning;

            var sensor = EasyBuilderDocumentWindow.FindWindow(Camera.MACAddress)?.EzbSystem?.InSight?.Sensor;
            // If there is no matching EasyBuilder window or sensor, the list stays empty and no
            // item is selected.
            if (sensor == null)
            {
                return;
            }

            foreach (object user in sensor.GetSettings().NetworkSettings.UserList)
            {
                comboBoxUsers.Items.Add(user);
            }

            // Selecting the first item fires SelectedIndexChanged, which enables OK.
            if (comboBoxUsers.Items.Count > 0)
            {
                comboBoxUsers.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Button click event, the default button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void buttonOK_Click(object sender, EventArgs e)
        {
            // Exceptions that ApplyChanges does not handle, such as a parse failure on the camera
            // index, are logged here rather than left to escape the async void handler.
            try
            {
                await Apply();
            }
            catch (Exception ex)
            {
                IntegratedVisionAddIn.LogMessage(Resources.ErrorUnexpected, ex);
            }
        }

        /// <summary>
        /// Sets the text of a user entry in the combo box
        /// </summary>
        private void comboBoxUsers_Format(object sender, ListControlConvertEventArgs e)
        {
            // Items are CvsUser objects from the sensor; the cast skips any other item type, which
            // keeps its default text.
            CvsUser user = e.ListItem as CvsUser;
            if (user != null)
            {
                e.Value = user.Name;
            }
        }

        private void comboBoxUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.buttonOK.Enabled = comboBoxUsers.SelectedItem != null;
        }

        /// <summary>
        /// Apply settings changes and close dialog if successful
        /// </summary>
        /// <returns></returns>
        private async Task Apply()
        {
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
            bool result = true;

            try
            {
                var newUser = comboBoxUsers.SelectedItem as CvsUser;
                // Having nothing selected counts as success, so the dialog closes with OK without
                // writing any credentials.
                if (newUser == null)
                {
                    return true;
                }

                // Both connections are checked before the write; the camera must be connected even
                // though only the controller is written.
                if (!CameraManager.IsConnected(Camera))
                {
                    CommonFunctions.ShowErrorMessage(Resources.ErrorFailedCameraDisconnected, this);
                    return false;
                }
                if (!CameraReference.RobControllerConnection.IsConnected)
                {
                    CommonFunctions.ShowErrorMessage(Resources.ErrorFailedControllerDisconnected, this);
                    return false;
                }

                // The camera index is parsed on every apply, and uint.Parse throws on text that is
                // not a non-negative integer.
                await CameraReference.RobControllerConnection.IntegratedVision
                    .SetCameraUserCredentials(uint.Parse(Camera.CameraIndex), newUser.Name, newUser.Password);
            }
            catch (RobApiException cmdEx)
            {
                // Codes the shared mapper does not know are only logged, so the user may see no
                // message while the dialog stays open.
                CommonFunctions.ShowErrorMessage(cmdEx, this);
                result = false;
            }
            return result;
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
        /// The combo box is a sorted DropDownList, so only listed users can be chosen, and typed
        /// text only autocompletes to them.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ControllerUserDialog));
            this.buttonOK = new Button();
            this.comboBoxUsers = new ComboBox();
            this.pictureBoxWarning = new PictureBox();
            Button buttonCancel = new Button();
            Label labelUser = new Label();
            Label labelRestartController = new Label();
            ((ISupportInitialize)(this.pictureBoxWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(buttonCancel, "buttonCancel");
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelUser
            // 
            resources.ApplyResources(labelUser, "labelUser");
            labelUser.Name = "labelUser";
            // 
            // labelRestartController
            // 
            resources.ApplyResources(labelRestartController, "labelRestartController");
            labelRestartController.Name = "labelRestartController";
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // comboBoxUsers
            // 
            resources.ApplyResources(this.comboBoxUsers, "comboBoxUsers");
            this.comboBoxUsers.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.comboBoxUsers.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.comboBoxUsers.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxUsers.FormattingEnabled = true;
            this.comboBoxUsers.Name = "comboBoxUsers";
            this.comboBoxUsers.Sorted = true;
            this.comboBoxUsers.SelectedIndexChanged += new EventHandler(this.comboBoxUsers_SelectedIndexChanged);
            this.comboBoxUsers.Format += new ListControlConvertEventHandler(this.comboBoxUsers_Format);
            // 
            // pictureBoxWarning
            // 
            resources.ApplyResources(this.pictureBoxWarning, "pictureBoxWarning");
            this.pictureBoxWarning.Name = "pictureBoxWarning";
            this.pictureBoxWarning.TabStop = false;
            // 
            // ControllerUserDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = buttonCancel;
            this.Controls.Add(labelRestartController);
            this.Controls.Add(this.pictureBoxWarning);
            this.Controls.Add(this.comboBoxUsers);
            this.Controls.Add(labelUser);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ControllerUserDialog";
            this.ShowIcon = false;
            this.Load += new EventHandler(this.ControllerUserDialog_Load);
            ((ISupportInitialize)(this.pictureBoxWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
