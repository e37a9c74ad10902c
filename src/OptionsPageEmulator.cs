using ABB.Robotics.RobotStudio.Environment;
using Cognex.Explorer.InSight;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace IntegratedVision
{
    /// <summary>
    /// Emulator Options Page.
    /// </summary>
    public class OptionsPageEmulator : UserControl, IOptionsPage
    {
        private IContainer components;
        private System.Windows.Forms.ComboBox cmbModels;
        private System.Windows.Forms.ComboBox cmbVersions;
        private System.Windows.Forms.Label labelVersion;

        /// <summary>Gets the first child control in the tab order of child controls.</summary>
        public Control PageControl
        {
            get { return (this); }
        }

        /// <summary>Has this Option Page been modified?</summary>
        public bool Modified { get; private set; }

        /// <summary>Gets the caption of Option Page.</summary>
        public string Caption { get; } = Properties.Resources.CameraEmulator;

        /// <summary>Option Page Description</summary>
        public string Description { get; } = Properties.Resources.CameraEmulator;

        /// <summary>Option Page Group</summary>
        public string GroupCaption { get; } = Properties.Resources.IntegratedVision;

        /// <summary>Id of the OptionPage.</summary>
        public string Id { get; } = "IVCameraEmulator";

        /// <summary>
        /// OptionPageEmulator Constructor
        /// </summary>
        public OptionsPageEmulator()
        {
            InitializeComponent(); Reset();
        }

        /// <summary>Applies the options on the control.</summary>
        public void Apply()
        {
            // Emulator Model
            if (cmbModels.SelectedIndex >= 0)
            {
                string model = (string)cmbModels.SelectedItem;
                // The list shows the Standard mode as "adv102", so the name is mapped back before
                // the enum lookup. If no value matches, FirstOrDefault yields the enum's default
                // value.
                if (model.Equals("adv102", StringComparison.OrdinalIgnoreCase)) { model = "Standard"; }

                InSightOptions.Options.EmulatorStartupMode =
                    typeof(EmulatorMode).GetEnumValues().OfType<EmulatorMode>()
                    .FirstOrDefault(m => m.ToString() == model);
                Modified = false;
            }

            // Emulator Version
            if (cmbVersions.SelectedIndex >= 0)
            {
                string version = (string)cmbVersions.SelectedItem;
                string path = Path.Combine(EmulatorServices.EmulatorPath, version);

                // Stores the full folder path built from the emulator root and the selected
                // version name.
                InSightOptions.Options.CustomEmulatorPath = path;
                Modified = false;
            }

            // Save the Options
            CameraManager.Explorer.SaveOptions();
        }

        /// <summary>Explicitly resets the Options Page.</summary>
        public void Reset()
        {
            // Reset(false) changes the combo selections, which fires combo_SelectedIndexChanged
            // and sets Modified. It is cleared again afterwards.
            Reset(false); Modified = false;
        }

        /// <summary>Sets the options on the control to defaults.</summary>
        public void SetDefault()
        {
            // Changing the selection sets Modified to true even when the model stays the same, so
            // it is recomputed here from the model and the version.
            string current = (string)cmbModels.SelectedItem, currentVersion = (string)cmbVersions.SelectedItem;
            Reset(true);
            Modified = (current != (string)cmbModels.SelectedItem) || (currentVersion != (string)cmbVersions.SelectedItem);  // Check a change
        }

        /// <summary>Has this Option Page errors?</summary>
        public bool HasErrors()
        {
            return false;
        }

        // Reset Option Page
        private void Reset(bool setDefault)
        {
            try
            {
                // Camera Emulator Model
                cmbModels.SelectedIndex = -1;
                cmbModels.Items.Clear();
                // Standard is listed under the name "adv102", and Apply maps it back.
                foreach (string model in typeof(EmulatorMode).GetEnumNames())
                {
                    cmbModels.Items.Add(model.Equals("Standard", StringComparison.OrdinalIgnoreCase) ? "adv102" : model);
                }

                EmulatorMode mode = setDefault ? EmulatorMode.Standard : InSightOptions.Options.EmulatorStartupMode;
                string emulatorModel = mode.ToString();
                if (emulatorModel.Equals("Standard", StringComparison.OrdinalIgnoreCase)) { emulatorModel = "adv102"; }

                cmbModels.SelectedItem = emulatorModel;

                // Camera Emulator Versions
                string emulatorVersion = setDefault ? EmulatorServices.GetLatestVersionFolder() :
                    (cmbVersions.SelectedIndex >= 0) ? (string)cmbVersions.SelectedItem : GetEmulatorVersion(mode);

                // The current version selection is read above, before this Clear drops it, so a
                // later Reset keeps the version the user picked.
                cmbVersions.Items.Clear();
                var folders = EmulatorServices.GetInstalledVersionFolders().ToList();
                // Reverse natural order puts the newest version first in the list.
                folders.Sort(ABB.Robotics.RobotStudio.UI.UIServices.ReverseNaturalOrderSorter);
                cmbVersions.Items.AddRange(folders.ToArray());

                // Falls back to the latest installed version when the wanted folder is not
                // installed.
                if (!cmbVersions.Items.Contains(emulatorVersion))
                {
                    emulatorVersion = EmulatorServices.GetLatestVersionFolder();
                }

                cmbVersions.SelectedItem = emulatorVersion;
            }
            catch { }
        }

        // Check the Version Folder Path
        private string GetEmulatorVersion(EmulatorMode mode)
        {
            string path = InSightOptions.Options.GetEmulatorPath(mode);

            // Check the current emulator path - if the exe is not found, use the latest installed version instead
            if (!File.Exists(Path.Combine(path, EmulatorServices.EmulatorExecutable)))
            {
                return EmulatorServices.GetLatestVersionFolder();
            }

            // Only the last folder name is returned, because cmbVersions lists folder names, not
            // paths.
            return new DirectoryInfo(path).Name;    // Return the subdirectory name
        }

        // Combo Box - Set Modified = true
        private void combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also fires when Reset changes the selection in code.
            Modified = true;
        }

        /// <summary>Cleans up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OptionsPageEmulator));
            labelVersion = new System.Windows.Forms.Label();
            cmbModels = new System.Windows.Forms.ComboBox();
            cmbVersions = new System.Windows.Forms.ComboBox();
            System.Windows.Forms.Label cameraModel = new System.Windows.Forms.Label();
            SuspendLayout();

            // cameraModel
            resources.ApplyResources(cameraModel, "cameraModel");
            cameraModel.Name = "cameraModel";

            // labelVersion
            resources.ApplyResources(labelVersion, "labelVersion");
            labelVersion.Name = "labelVersion";

            // cmbModels
            resources.ApplyResources(cmbModels, "cmbModels");
            cmbModels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbModels.Name = "cmbModels";
            cmbModels.SelectedIndexChanged += combo_SelectedIndexChanged;

            // cmbVersions
            resources.ApplyResources(cmbVersions, "cmbVersions");
            cmbVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbVersions.Name = "cmbVersions";
            cmbVersions.SelectedIndexChanged += combo_SelectedIndexChanged;

            // OptionsPageEmulator
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(cmbVersions);
            Controls.Add(labelVersion);
            Controls.Add(cmbModels);
            Controls.Add(cameraModel);
            Name = "OptionsPageEmulator";
            ResumeLayout(false);
        }
    }
}
