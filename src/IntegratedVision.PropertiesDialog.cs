/*
 * Shows a read-only dialog listing the settings and status of one camera on a controller. The
 * constructor looks up the camera from the controller reference and then adds one list row per
 * property through AddProperty. Raw values can be swapped for localized display text through small
 * lookup maps, and empty values get a fallback text. If no camera is found, the dialog keeps its
 * designer title and shows an empty list.
 */
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Controllers;

namespace IntegratedVision {
    
    public class PropertiesDialog : System.Windows.Forms.Form {
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// InitializeComponent must run first, because the label and list view that are filled
        /// below are created there.
        /// </summary>
        public PropertiesDialog(ControllerObjectReference cameraRef) {
            InitializeComponent();
            ControllerCameraInfo camera = CameraManager.GetControllerCamera(cameraRef);
            if (camera == null) {
                return;
            }
            // The camera name is added to the window title only when it has text, so an unnamed
            // camera keeps the plain title.
            if (!string.IsNullOrEmpty(camera.Name)) {
                this.Text = this.Text + " - " + camera.Name;
            }
            lblCamera.Text = camera.ControllerDeviceName;
            
            // An empty name shows as "not configured" instead of the generic empty text. A null
            // name is mapped too, because AddProperty looks up null as the empty key.
            Dictionary<string, string> nameValues = new Dictionary<string, string>() {
                [string.Empty] = Properties.Resources.PropNotConfigured
            };
            AddProperty(Properties.Resources.PropName, camera.Name, nameValues);
            // Properties added without a map fall back to the generic empty text when they are
            // null or empty, and otherwise show the raw string.
            AddProperty(Properties.Resources.PropCameraIndex, camera.CameraIndex);
            AddProperty(Properties.Resources.PropIPAddress, camera.IPAddress);
            AddProperty(Properties.Resources.PropSubnetMask, camera.SubnetMask);
            AddProperty(Properties.Resources.PropPhysicalAddress, camera.MACAddress);
            
            // DHCP arrives as the text "0" or "1". Any other non-empty value is shown unchanged.
            Dictionary<string, string> dhcpValues = new Dictionary<string, string>() {
                ["0"] = Properties.Resources.PropDisabled,
                ["1"] = Properties.Resources.PropEnabled
            };
            // This title is a literal rather than a resource string, so it is not localized.
            AddProperty("DHCP", camera.DHCPEnabled, dhcpValues);
            AddProperty(Properties.Resources.PropModel, camera.CameraModel);
            AddProperty(Properties.Resources.PropSerialNumber, camera.SerialNumber);
            AddProperty(Properties.Resources.PropFWVersion, camera.FirmwareVersion);
            AddProperty(Properties.Resources.PropCommTimeout, camera.CommunicationTimeout);
            
            // Status codes "0" to "4" map to localized states. An unknown code such as "7" is
            // shown as the raw "7".
            Dictionary<string, string> statusValues = new Dictionary<string, string>() {
                ["0"] = Properties.Resources.PropStatusUnknown,
                ["1"] = Properties.Resources.PropStatusDisconnected,
                ["2"] = Properties.Resources.PropStatusStandby,
                ["3"] = Properties.Resources.PropStatusRunning,
                ["4"] = Properties.Resources.PropStatusUnconfigured
            };
            AddProperty(Properties.Resources.PropStatus, camera.Status, statusValues);
        }
        
        /// <summary>
        /// The default map only covers the empty key, so its result matches the null-or-empty
        /// fallback in the three-argument overload.
        /// </summary>
        private void AddProperty(string title, string value) {
            Dictionary<string, string> displayValues = new Dictionary<string, string>() {
                [string.Empty] = Properties.Resources.PropEmpty
            };
            AddProperty(title, value, displayValues);
        }
        
        /// <summary>
        /// A null value is looked up as the empty key. A value found in the map is replaced by its
        /// display text. If it is not found and is null or empty, the generic empty text is used;
        /// otherwise the raw value is shown. For example, status "3" with the status map shows the
        /// running text.
        /// </summary>
        private void AddProperty(string title, string value, IReadOnlyDictionary<string, string> displayValues) {
            string key = value ?? string.Empty;
            if (displayValues != null && displayValues.ContainsKey(key)) {
                value = displayValues[key];
            } else if (string.IsNullOrEmpty(value)) {
                value = Properties.Resources.PropEmpty;
            }
            // Each call appends one row with the title in the first column and the value in the
            // second, so the order of calls sets the row order.
            lstProperties.Items.Add(new System.Windows.Forms.ListViewItem(new string[] { title, value }));
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // Designer components are disposed only on an explicit Dispose, not during
            // finalization.
            if ((disposing && (components != null))) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Windows Form Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.Windows.Forms.Button btnClose;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertiesDialog));
            this.lblCamera = new System.Windows.Forms.Label();
            this.lstProperties = new System.Windows.Forms.ListView();
            this.colProperty = new System.Windows.Forms.ColumnHeader();
            this.colValue = new System.Windows.Forms.ColumnHeader();
            btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            resources.ApplyResources(btnClose, "btnClose");
            btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnClose.Name = "btnClose";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // lblCamera
            // 
            resources.ApplyResources(this.lblCamera, "lblCamera");
            this.lblCamera.Name = "lblCamera";
            // 
            // lstProperties
            // 
            resources.ApplyResources(this.lstProperties, "lstProperties");
            this.lstProperties.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                    this.colProperty,
                    this.colValue});
            this.lstProperties.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstProperties.Name = "lstProperties";
            this.lstProperties.UseCompatibleStateImageBehavior = false;
            this.lstProperties.View = System.Windows.Forms.View.Details;
            // 
            // colProperty
            // 
            resources.ApplyResources(this.colProperty, "colProperty");
            // 
            // colValue
            // 
            resources.ApplyResources(this.colValue, "colValue");
            // 
            // PropertiesDialog
            // 
            this.AcceptButton = btnClose;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = btnClose;
            this.Controls.Add(this.lstProperties);
            this.Controls.Add(this.lblCamera);
            this.Controls.Add(btnClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertiesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
        
        #endregion
        private System.Windows.Forms.Label lblCamera;
        private System.Windows.Forms.ListView lstProperties;
        private System.Windows.Forms.ColumnHeader colProperty;
        private System.Windows.Forms.ColumnHeader colValue;
    }
}
