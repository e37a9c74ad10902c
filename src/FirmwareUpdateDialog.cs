/*
 * Finds one camera on the network by its MAC address, lists the firmware files it could be updated
 * to, and installs the chosen one. Loading the form creates the firmware service and a discovery
 * listener, then sends an announce. The first discovery packet that matches the camera sets Device
 * and starts FindFirmwares, which scans the firmware folder, asks the service which files suit the
 * device and fills the combo box. The Update button then passes that model back to the service.
 * Both long operations share _cancelOperation and the Working flag, and every control change goes
 * through UpdateControls or UpdateProgress, which move themselves onto the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cognex.Cnx.Net.Implementation;
using Cognex.Explorer;
using Cognex.InSight.FirmwareUpdate;
using IntegratedVision.Properties;
using ABBInternal.GUISupport;

namespace IntegratedVision {

    public class FirmwareUpdateDialog : Form {

        #region Properties

        /// <summary>
        /// Token source for whichever scan or update is running; null means nothing is running or
        /// the form has closed, and the async methods check for null after each await to notice a
        /// close.
        /// </summary>
        CancellationTokenSource _cancelOperation;
        IContainer components;
        Button btnUpdateCancel;
        Button btnClose;
        Label LabelEditVersion;
        ProgressBar progressBar;
        Label labelStatus;
        Label labelEditModel;
        PictureBox pictureBoxWarning;
        TextBox textBoxPassword;
        TextBox textBoxUser;
        ComboBox comboVersions;
        Button btnRefreshVersions;

        /// <summary>
        /// Discovery listener created in Load and disposed in FormClosed; RefreshFirmwares calls
        /// it, so it must exist before the first refresh.
        /// </summary>
        CnxCogNamerListener CogNamer { get; set; }

        /// <summary>
        /// Discovered device that matches Camera; while it is non-null, further discovery packets
        /// are ignored, and RefreshFirmwares clears it to allow a new match.
        /// </summary>
        CnxCogNamerDevice Device { get; set; }

        IFirmwareUpdateService FWService { get; set; }

        ControllerCameraInfo Camera { get; }

        /// <summary>
        /// Result of the last device/firmware comparison; the update sends it to the service, and
        /// it is null whenever no installable file was found.
        /// </summary>
        FirmwareUpdateModel CurrentFUPModel { get; set; }

        /// <summary>
        /// True while a refresh or update is in progress, so a combo selection change does not
        /// reset the busy controls to the Normal state.
        /// </summary>
        bool Working { get; set; }

        /// <summary>
        /// Represent the status of the dialog.
        /// </summary>
        enum State { Cancelling, Fail, Init, Normal, Refreshing, Updating }

        /// <summary>
        /// Delegate for invoking UpdateControls on the UI thread.
        /// </summary>
        delegate void UpdateControlsCallback(State guiState, string customInfoText = null);

        /// <summary>
        /// Delegate for invoking UpdateProgress on the UI thread.
        /// </summary>
        delegate void UpdateProgressCallback(int percent, string status = null);

        /// <summary>
        /// Delegate for invoking FindFirmwares on the UI thread.
        /// </summary>
        delegate Task FindFirmwaresCallback(CnxCogNamerDevice device);

        #endregion

        #region Constructor

        /// <summary>
        /// The camera is only stored here; all network and service work starts in the Load handler.
        /// </summary>
        public FirmwareUpdateDialog(ControllerCameraInfo camera) {

            InitializeComponent();
            Camera = camera;
        }
        #endregion

        #region Control Event Handlers

        /// <summary>
        /// Click on the 'RefreshVersion' button.
        /// </summary>
        void btnRefreshVersions_Click(object sender, EventArgs e) {

            RefreshFirmwares();
        }

        /// <summary>
        /// Function to provide a more useful, human-readable description of the firmware
        /// files bound to the versions ComboBox.
        /// </summary>
        void comboVersions_Format(object sender, ListControlConvertEventArgs e) {

            // Shows each FirmwareFileModel by its Name instead of its ToString output.
            var f = e.ListItem as FirmwareFileModel;
            e.Value = f.Name;
        }

        /// <summary>
        /// Updates the Update button and Firmware list based on the combo box selection.
        /// </summary>
        void comboVersions_SelectedIndexChanged(object sender, EventArgs e) {

            // Keeps the model's chosen file in step with the combo box, because the model, not the
            // combo box, is what the update sends.
            if (CurrentFUPModel != null) {
                CurrentFUPModel.SelectedFirmwareFile = comboVersions.SelectedItem as FirmwareFileModel;
            }

            if (Working == false) {
                UpdateControls(State.Normal);
            }
        }

        /// <summary>
        /// Update/Cancel button event for Update/Cancel button.
        /// </summary>
        async void btnUpdateCancel_Click(object sender, EventArgs e) {

            // Working is set first so that selection events raised during the update do not
            // re-enable the buttons.
            Working = true;
            _cancelOperation = new CancellationTokenSource();
            UpdateControls(State.Updating);

            var state = State.Normal;
            var message = Resources.FirmwareUpdateFinished;

            try {

                // Progress<T> posts each report to the context it was created on, so the service's
                // per-sensor progress reaches the bar from the UI thread.
                var progressHandler = new Progress<SensorModel>(sensor => {
                    UpdateProgress(sensor.UpdateProgress, sensor.UpdateStatus);
                });

                var tasks = FWService.UpdateFirmware(new[] { CurrentFUPModel }, progressHandler, _cancelOperation.Token,
                    textBoxUser.Text, textBoxPassword.Text, verifyUpdate: false, restoreDhcp: false).ToList();

                // Waits for the tasks one at a time as they finish; if several report an error,
                // the message of the last one to finish is shown.
                while (tasks.Any()) {

                    var current = await Task.WhenAny(tasks);
                    tasks.Remove(current);

                    if (current.Result.Error != null) {

                        message = current.Result.ErrorMessage;
                    }
                }
            
            } catch (Exception ex) {

                IntegratedVisionAddIn.LogMessage(Resources.ErrorUnexpected, ex);
                state = State.Fail;
                message = Resources.ErrorFailedToUpdateDevice;
            }

            // FormClosed disposes and nulls the token source, so a null here after the awaits
            // means the controls may already be gone and must not be touched.
            if (_cancelOperation == null) {
                // Form is closing.
                return;
            }

            // A cancelled run reports cancellation unless an exception already marked it as
            // failed.
            if (_cancelOperation.IsCancellationRequested && state != State.Fail) {
                message = Resources.OperationCancelled;
            }

            DisposeCancel();
            UpdateControls(state, message);
            Working = false;
        }

        #endregion

        #region Form Event Handlers

        /// <summary>
        /// Disposes of the CnxCogNamerListener and FirmwareUpdateService reference when the form is closed.
        /// </summary>
        void FirmwareUpdateDialog_FormClosed(object sender, FormClosedEventArgs e) {

            // Disposing the listener and the service here means no discovery or firmware work can
            // start after the form has closed.
            CogNamer.Dispose();
            CogNamer = null;

            FWService.Dispose();
            FWService = null;

            // Nulling the token source also tells any async method still awaiting that the form is
            // gone.
            DisposeCancel();
        }

        /// <summary>
        /// Initializes virtually everything.
        /// </summary>
        void FirmwareUpdateDialog_Load(object sender, EventArgs e) {

            // Add sensor name if exists
            if (!String.IsNullOrEmpty(Camera.Name)) {

                // Example: a camera named "Cam1" shows the title "<title> - Cam1".
                Text += " - " + Camera.Name;
            }

            labelEditModel.Text = Camera.CameraModel;
            LabelEditVersion.Text = Camera.FirmwareVersion;

            // Initialize controls: firmware list and warning image
            UpdateControls(State.Init);

            // Init disables Update and Refresh until discovery and the scan have finished.
            pictureBoxWarning.Image = Images.Warning;

            // Set username
            textBoxUser.Text = ExplorerOptions.Options.StartupUserName;


            // The service must exist before the listener starts raising packets, because a
            // matching packet leads straight into FindFirmwares, which uses it.
            FWService = FirmwareServices.CreateFirmwareUpdateService();

            CogNamer = new CnxCogNamerListener();
            CogNamer.PacketReceived += CogNamer_PacketReceived;

            // Runs last because it calls CogNamer.Refresh and so needs the listener created above.
            RefreshFirmwares();
        }

        /// <summary>
        /// Handles discovery of devices on the network to search for the target camera and available
        /// firmware updates once display.
        /// </summary>
        async void CogNamer_PacketReceived(object sender, CnxCogNamerPacketEventArgs e) {

            // Several packets can arrive for one announce; only the first match triggers a scan.
            if (Device != null) {
                // We have already previously found our cameras so do nothing
                return;
            }

            // Devices are matched by MAC address, not by host name or IP.
            if (Camera.EqualsSensor(e.Device.MacAddress)) {
                // Matches our Vision Camera

                UpdateControls(State.Refreshing);

                Device = e.Device;

                try {

                    await FindFirmwares(Device);

                } catch {

                    // Any failure while scanning or comparing is shown as a failed read instead of
                    // leaving the dialog in the Refreshing state.
                    UpdateControls(State.Fail, Resources.ErrorFailedToReadFirmwares);
                }
            }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Safe to call more than once: after the first call the field is null and later calls
        /// return at once.
        /// </summary>
        void DisposeCancel() {

            if (_cancelOperation == null) {
                return;
            }

            _cancelOperation.Dispose();
            _cancelOperation = null;
        }

        /// <summary>
        /// Scan folder for available firmwares. Add these to ComboBox and match with target firmware.
        /// </summary>
        async Task FindFirmwares(CnxCogNamerDevice device) {

            // Invoke blocks the caller until the UI thread has run this method again with the same
            // device, which then does the real work.
            if (InvokeRequired) {

                FindFirmwaresCallback d = new FindFirmwaresCallback(FindFirmwares);
                Invoke(d, new object[] { device });
                return;

            }

            if (device == null) {

                return;
            }

            comboVersions.Items.Clear();
            CurrentFUPModel = null;

            // The bar runs from 0 to 200: the folder scan reports 0–100 and the device comparison
            // is shifted by 100, so comparison progress 40 shows as 140.
            var progressMax = 100;
            var totProgressMax = progressMax * 2;

            try {

                // A fresh token source for this scan; the finally block disposes it, and a close
                // of the form nulls it.
                _cancelOperation = new CancellationTokenSource();

                // Construct virtual device for the purposes of scanning for firmware in our special folder
                SensorModel selectedSensor = new SensorModel {

                    HostName = device.HostName,
                    Version = device.Version,
                    IPAddress = device.IPAddress,
                    MacAddress = device.MacAddress,
                    MacAddressLong = device.MacAddressLong,
                    InFailSafeMode = GetInFailSafeMode(device),
                    HwType = (UInt32)GetHardwareType(device),
                    IsEmulator = IsEmulator(device),
                    IsImprovedEncryptionSupported = IsImprovedEncryptionSupported(device.Version),
                };

                // The scan reports a double percentage, which is rounded to an int for the bar,
                // for example 37.6 becomes 38.
                var progressHandler = new Progress<double>(percent => {

                    var adjPercent = Convert.ToInt32(percent);
                    UpdateProgress(adjPercent);

                });

                // Scan folder looking for possible summit firmware files
                var fileList = await FWService.GetAllFirmwareFiles(FirmwareServices.FirmwarePath, progressHandler, _cancelOperation.Token);

                // A null token source means the form closed during the scan, which is treated the
                // same as a cancellation.
                if (_cancelOperation?.IsCancellationRequested ?? true) {

                    return;
                }

                var compareProgressHandler = new Progress<SensorModel>(sensor => {

                    // An empty status is turned into null so UpdateProgress keeps the previous
                    // label text.
                    var status = string.IsNullOrEmpty(sensor.UpdateStatus) ? null : sensor.UpdateStatus;
                    UpdateProgress(progressMax + sensor.UpdateProgress, status);
                });

                // Compare device against list of firmware versions    
                var taskList = FWService.GetDeviceFirmware(new[] { selectedSensor },
                    compareProgressHandler, _cancelOperation.Token, fileList, textBoxUser.Text, textBoxPassword.Text).ToList();

                while (taskList.Any()) {

                    var current = await Task.WhenAny(taskList);
                    taskList.Remove(current);

                    CurrentFUPModel = current.Result;

                    // A model carrying an error ends the loop and drops any remaining tasks;
                    // without a selected file it ends in the no-match path below.
                    if (CurrentFUPModel.Error != null) {
                        taskList.Clear();
                        break;
                    }

                    // The newest file is chosen by Version comparison, not by text: of 1.3 and
                    // 1.10, Aggregate keeps 1.10. The Count check keeps Aggregate away from an
                    // empty list, where it would throw.
                    if (CurrentFUPModel.Sensor.UpgradeSupported == true && CurrentFUPModel.AvailableFirmwareFiles.Count > 0) {

                        // Grab most recent version by default
                        current.Result.SelectedFirmwareFile = CurrentFUPModel.AvailableFirmwareFiles
                            .Aggregate((agg, next) => next.Version > agg.Version ? next : agg);
                    }
                }

                // Checked again because the comparison tasks may have ended through cancellation
                // or a close of the form.
                if (_cancelOperation?.IsCancellationRequested ?? true) {

                    CurrentFUPModel = null;
                    return;
                }

                // Cleared before filling the combo box so that the selection change below runs
                // UpdateControls(Normal) and enables Update when the file differs from the
                // camera's version.
                Working = false;

                if (CurrentFUPModel != null && CurrentFUPModel.SelectedFirmwareFile != null) {

                    // Add found firmwares to combo box, and select the most recent one
                    comboVersions.Items.AddRange(CurrentFUPModel.AvailableFirmwareFiles.ToArray());
                    // Setting the selection raises SelectedIndexChanged, which copies the file
                    // back into CurrentFUPModel.
                    comboVersions.SelectedItem = CurrentFUPModel.SelectedFirmwareFile;
                    return;
                }

                // Nulling the model here also makes the finally block keep the no-match message.
                CurrentFUPModel = null;

                // If target version was not found
                labelStatus.Text = Resources.FirmwareNoMatch;
            }

            finally {

                // Fills the bar, with Maximum 200 set by the Refreshing state, whether the scan
                // succeeded, failed or returned early.
                progressBar.Value = totProgressMax;

                DisposeCancel();

                // A scan that found nothing to install keeps its message; a found one clears it.
                UpdateControls(State.Normal, CurrentFUPModel == null ? null : String.Empty);
            }
        }

        /// <summary>
        /// Clears input; updates GUI, sends announce
        /// </summary>
        void RefreshFirmwares() {

            // Clearing the model and Device first means a refresh can never reuse the previous
            // device or file list.
            CurrentFUPModel = null;

            Working = true;
            UpdateControls(State.Refreshing);

            Device = null;
            // Answers to this announce arrive through CogNamer_PacketReceived, which starts the
            // new scan.
            CogNamer.Refresh();
        }

        /// <summary>
        /// Normal / Busy GUI settings
        /// </summary>
        /// <param name="newGuiState">New state of the dialog</param>
        void UpdateControls(State newGuiState, string customInfoText = null) {

            // Invoke blocks the calling thread until the UI thread has applied the new state.
            if (InvokeRequired) {

                UpdateControlsCallback d = new UpdateControlsCallback(UpdateControls);
                Invoke(d, new object[] { newGuiState, customInfoText });
                return;
            }

            switch (newGuiState) {

                case State.Cancelling: {

                    // Cancelling disables all three buttons until the running operation finishes.
                    labelStatus.Text = customInfoText ?? Resources.FirmwareUpdateCancelling;
                    btnUpdateCancel.Text = Resources.ControlTextCancel;
                    btnUpdateCancel.Enabled = false;
                    btnRefreshVersions.Enabled = false;
                    btnClose.Enabled = false;
                    break;
                }
                case State.Init: {

                    labelStatus.Text = customInfoText ?? String.Empty;
                    btnUpdateCancel.Text = Resources.ControlTextUpdate;
                    btnUpdateCancel.Enabled = false;
                    btnRefreshVersions.Enabled = false;
                    btnClose.Enabled = true;
                    break;
                }
                case State.Fail:
                    // Fall through
                case State.Normal: {

                    // Update is enabled only when a file is selected and its version differs from
                    // the camera's current version.
                    var selected = comboVersions.SelectedItem as FirmwareFileModel;
                    var fileFound = false;

                    if (selected != null) {
                        
                        // If the camera's version parses as a System.Version, versions are
                        // compared as numbers, otherwise as strings: camera 5.1.0 against file
                        // 5.1.0 disables Update, against 5.2.0 enables it.
                        if (System.Version.TryParse(Camera.FirmwareVersion, out Version v)) {
                            fileFound = (v != selected.Version);

                        } else {
                            fileFound = (selected.VersionString != Camera.FirmwareVersion);
                        }
                    }	

                    // With no custom text the current status stays, so a message set just before,
                    // such as a no-match text, is kept.
                    labelStatus.Text = customInfoText ?? labelStatus.Text;
                    btnUpdateCancel.Text = Resources.ControlTextUpdate;
                    btnUpdateCancel.Enabled = fileFound;
                    btnRefreshVersions.Enabled = true;
                    btnClose.Enabled = true;
                    textBoxUser.Enabled = textBoxPassword.Enabled = comboVersions.Enabled = true;
                    break;
                }
                case State.Refreshing: {

                    UpdateProgress(0, customInfoText ?? Resources.FirmwareFindingFirmwares);
                    // The refresh bar spans two phases of 0–100 each, as used by FindFirmwares.
                    progressBar.Maximum = 200;
                    btnUpdateCancel.Enabled = false;
                    btnRefreshVersions.Enabled = false;
                    // The camera may never answer the announce, so the dialog can still be closed.
                    btnClose.Enabled = true;
                    textBoxUser.Enabled = textBoxPassword.Enabled = comboVersions.Enabled = false;
                    break;
                }
                case State.Updating: {

                    UpdateProgress(0, customInfoText ?? Resources.FirmwareUpdateStarting);
                    // An update reports a single 0–100 range.
                    progressBar.Maximum = 100;
                    btnUpdateCancel.Enabled = false;
                    btnRefreshVersions.Enabled = false;
                    btnClose.Enabled = false;
                    textBoxUser.Enabled = textBoxPassword.Enabled = comboVersions.Enabled = false;
                    break;
                }
                default: {

                    btnClose.Enabled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Update progress bar; display optional status text.
        /// </summary>
        void UpdateProgress(int percent, string status = null) {

            if (InvokeRequired) {

                UpdateProgressCallback d = new UpdateProgressCallback(UpdateProgress);
                Invoke(d, new object[] { percent, status });
                return;

            }
            // ProgressBar throws ArgumentOutOfRangeException for a value outside Minimum..Maximum,
            // so callers must stay within the range the current state set.
            progressBar.Value = percent;
            if (status != null) {

                labelStatus.Text = status;
            }
        }
        #endregion

        #region Static Utility Functions

        /// <summary>
        /// Determine whether the version supports improved encryption.
        /// </summary>
        public static bool IsImprovedEncryptionSupported(Version v) {
            // HotFix 45 - 4.8.120-13006-R (FeatureRelease_4_8) and later support improved encryption
            return v > new Version(4, 8, 120, 0);
        }

        /// <summary>
        /// Determine if the CogNamer device an emulator.
        /// </summary>
        public static bool IsEmulator(CnxCogNamerDevice d) {
            // device type 0x00000200
            return ((int)d.Type & 0xFF00) == 0x200;
        }

        /// <summary>
        /// Get the hardware type of the CogNamer device.
        /// </summary>
        public static int GetHardwareType(CnxCogNamerDevice d) {
            // A device without the attribute reports hardware type 0.
            var hwType = 0;
            var data = d.GetDeviceSpecificAttribute((int)CnxCogNamer.DeviceSpecificAttributeValue.HwType);
            if (data != null) {
                hwType = ToInt(data);
            }
            return hwType;
        }

        /// <summary>
        /// Determine whether the CogNamer device has entered failsafe mode.
        /// </summary>
        public static bool GetInFailSafeMode(CnxCogNamerDevice d) {
            var data = d.GetDeviceSpecificAttribute((int)CnxCogNamer.DeviceSpecificAttributeValue.InFailSafeMode);
            // The attribute counts only if it has at most four bytes and decodes to exactly 1; for
            // example, the single byte 0x01 gives true, while a missing attribute gives false.
            return data != null && data.Length <= 4 && ToInt(data) == 1;
        }

        /// <summary>
        /// Only the first variable-length integer in the array is decoded and any trailing bytes
        /// are ignored; an empty array makes ReadByte throw EndOfStreamException.
        /// </summary>
        static int ToInt(byte[] data) {

            using (var ms = new MemoryStream(data)) {

                using (var br = new BinaryReader(ms)) {

                    return ReadVarInt(br);
                }
            }
        }

        /// <summary>
        /// Decodes seven bits per byte, lowest group first, and stops at the first byte with the
        /// high bit clear. Example: bytes 0x96 0x01 give 0x16 | (0x01 &lt;&lt; 7) = 22 + 128 = 150.
        /// </summary>
        internal static int ReadVarInt(BinaryReader br) {

            int varInt = 0;
            int bitsRead = 0;
            byte b;
            do {
                b = br.ReadByte();
                varInt |= (b & 0x7F) << bitsRead;
                bitsRead += 7;
            }
            while ((b & 0x80) != 0);

            return varInt;
        }

        #endregion

        #region Designer
        /// <summary>
        /// Disposes the designer's components container before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing) {

            if (disposing && components != null) {

                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the click, selection, format, load and close handlers. With the control box turned
        /// off, the Close button, which returns DialogResult.OK and is also the accept button, is
        /// the only way to close the dialog.
        /// </summary>
        private void InitializeComponent() {

            System.Windows.Forms.Label labelUpdateVersionLabel;
            System.Windows.Forms.Label labelModelLabel;
            System.Windows.Forms.Label labelUpdateWarning;
            System.Windows.Forms.Label labelUser;
            System.Windows.Forms.Label labelPassword;
            System.Windows.Forms.Label labelAvailVersion;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpdateDialog));
            this.btnUpdateCancel = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.LabelEditVersion = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelEditModel = new System.Windows.Forms.Label();
            this.pictureBoxWarning = new System.Windows.Forms.PictureBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.comboVersions = new System.Windows.Forms.ComboBox();
            this.btnRefreshVersions = new System.Windows.Forms.Button();
            labelUpdateVersionLabel = new System.Windows.Forms.Label();
            labelModelLabel = new System.Windows.Forms.Label();
            labelUpdateWarning = new System.Windows.Forms.Label();
            labelUser = new System.Windows.Forms.Label();
            labelPassword = new System.Windows.Forms.Label();
            labelAvailVersion = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // labelUpdateVersionLabel
            // 
            resources.ApplyResources(labelUpdateVersionLabel, "labelCurrentVersion");
            labelUpdateVersionLabel.Name = "labelCurrentVersion";
            // 
            // labelModelLabel
            // 
            resources.ApplyResources(labelModelLabel, "labelCameraModel");
            labelModelLabel.Name = "labelCameraModel";
            // 
            // labelUpdateWarning
            // 
            resources.ApplyResources(labelUpdateWarning, "labelUpdateWarning");
            labelUpdateWarning.Name = "labelUpdateWarning";
            // 
            // labelUser
            // 
            resources.ApplyResources(labelUser, "labelUser");
            labelUser.Name = "labelUser";
            // 
            // labelPassword
            // 
            resources.ApplyResources(labelPassword, "labelPassword");
            labelPassword.Name = "labelPassword";
            // 
            // labelAvailVersion
            // 
            resources.ApplyResources(labelAvailVersion, "labelNewVersion");
            labelAvailVersion.Name = "labelNewVersion";
            // 
            // btnUpdateCancel
            // 
            resources.ApplyResources(this.btnUpdateCancel, "btnUpdateCancel");
            this.btnUpdateCancel.Name = "btnUpdateCancel";
            this.btnUpdateCancel.UseVisualStyleBackColor = true;
            this.btnUpdateCancel.Click += new System.EventHandler(this.btnUpdateCancel_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // LabelEditVersion
            // 
            resources.ApplyResources(this.LabelEditVersion, "LabelEditVersion");
            this.LabelEditVersion.Name = "LabelEditVersion";
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // labelEditModel
            // 
            resources.ApplyResources(this.labelEditModel, "labelEditModel");
            this.labelEditModel.Name = "labelEditModel";
            // 
            // pictureBoxWarning
            // 
            resources.ApplyResources(this.pictureBoxWarning, "pictureBoxWarning");
            this.pictureBoxWarning.Name = "pictureBoxWarning";
            this.pictureBoxWarning.TabStop = false;
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // textBoxUser
            // 
            resources.ApplyResources(this.textBoxUser, "textBoxUser");
            this.textBoxUser.Name = "textBoxUser";
            // 
            // comboVersions
            // 
            resources.ApplyResources(this.comboVersions, "comboVersions");
            this.comboVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboVersions.FormattingEnabled = true;
            this.comboVersions.Name = "comboVersions";
            this.comboVersions.SelectedIndexChanged += new System.EventHandler(this.comboVersions_SelectedIndexChanged);
            this.comboVersions.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.comboVersions_Format);
            // 
            // btnRefreshVersions
            // 
            resources.ApplyResources(this.btnRefreshVersions, "btnRefreshVersions");
            this.btnRefreshVersions.Name = "btnRefreshVersions";
            this.btnRefreshVersions.UseVisualStyleBackColor = true;
            this.btnRefreshVersions.Click += new System.EventHandler(this.btnRefreshVersions_Click);
            // 
            // FirmwareUpdateDialog
            // 
            this.AcceptButton = this.btnClose;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.btnRefreshVersions);
            this.Controls.Add(labelAvailVersion);
            this.Controls.Add(this.comboVersions);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(labelPassword);
            this.Controls.Add(labelUser);
            this.Controls.Add(labelUpdateWarning);
            this.Controls.Add(this.pictureBoxWarning);
            this.Controls.Add(this.labelEditModel);
            this.Controls.Add(labelModelLabel);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.LabelEditVersion);
            this.Controls.Add(labelUpdateVersionLabel);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnUpdateCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareUpdateDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FirmwareUpdateDialog_FormClosed);
            this.Load += new System.EventHandler(this.FirmwareUpdateDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
