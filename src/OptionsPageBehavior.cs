/*
 * Options page that lets the user turn the immediate-feedback setting on or off and tracks whether
 * the page has unsaved changes. Reset(false) loads the stored values and records them as
 * originals, and Modified is true whenever a checkbox differs from those originals. Apply writes
 * the checkbox values into the feedback command, the RobotStudio options and ExplorerOptions, then
 * makes them the new originals. SetDefault loads default values without changing the originals, so
 * the page counts as modified until it is applied or reset.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.Explorer;
using IntegratedVision.Properties;

namespace IntegratedVision {
    public class OptionsPageBehavior : UserControl, IOptionsPage {

        IContainer components;
        CheckBox checkBoxImmediateFeedback;
        CheckBox checkBoxRememberPassword;

        #region Properties

        /// <summary>
        /// Recomputed by CheckModified after every checkbox change, Apply, Reset and SetDefault.
        /// </summary>
        public bool Modified { get; private set; }

        public bool HasErrors() {
            return false;
        }

        public Control PageControl { get { return this; } }

        #endregion

        /// <summary>
        /// Values last loaded or applied; Modified compares the checkboxes against these.
        /// </summary>
        bool OriginalFeedback { get; set; }
        bool OriginalPassword { get; set; }

        public string Caption { get; } = Resources.Behavior;

        public string Description { get; } = Resources.Behavior;

        /// <summary>
        /// Determines where in the 'Options' tree this page will appear.
        /// </summary>
        public string GroupCaption { get; } = Resources.IntegratedVision;

        public string Id { get; } = "IVBehavior";

        #region Constructor

        public OptionsPageBehavior() {

            InitializeComponent();
            Reset(false);

            // The remember-password box is hidden and disabled, so the user cannot change it; its
            // value is still loaded, applied and compared.
            checkBoxRememberPassword.Visible = checkBoxRememberPassword.Enabled = false;

        }

        #endregion        

        #region Control Events

        public void Apply() {

            OriginalFeedback = checkBoxImmediateFeedback.Checked;
            OriginalPassword = checkBoxRememberPassword.Checked;

            // Apply immediately
            IntegratedVisionCommands.EasyBuilderControls.ContextPane.ShowImmediateFeedback.Activated = OriginalFeedback;
            // The feedback value is stored in the RobotStudio options as well as applied to the
            // command, so Reset later reads it back from there.
            ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "IntegratedVision.ShowImmediateFeedback", OriginalFeedback);
            ExplorerOptions.Options.RememberLogonPassword = OriginalPassword;
            CheckModified();
        }

        public void Reset() {

            Reset(false);
            CheckModified();
        }

        public void SetDefault() {

            Reset(true);
            CheckModified();
        }

        void CheckModified() {

            Modified = (OriginalFeedback != checkBoxImmediateFeedback.Checked || OriginalPassword != checkBoxRememberPassword.Checked);
        }

        /// <summary>
        /// With setDefault true, the feedback default comes from the RobotStudio options and
        /// remember-password defaults to false; the originals stay untouched, so CheckModified
        /// reports the change.
        /// </summary>
        void Reset(bool setDefault) {

            var feedback = (setDefault ? (bool)ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "IntegratedVision.ShowImmediateFeedback") : (bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "IntegratedVision.ShowImmediateFeedback"));
            checkBoxImmediateFeedback.Checked = feedback;

            var rememberPassword = (setDefault ? false : ExplorerOptions.Options.RememberLogonPassword);
            checkBoxRememberPassword.Checked = rememberPassword;

            if (setDefault == false) {

                OriginalFeedback = feedback;
                OriginalPassword = rememberPassword;
            }
        }

        /// <summary>
        /// Shared by both checkboxes, so any toggle updates Modified at once.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, EventArgs e) {

            CheckModified();
        }
        
        #endregion

        #region Designer
        protected override void Dispose(bool disposing) {

            if (disposing && components != null) {

                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsPageBehavior));
            this.checkBoxImmediateFeedback = new System.Windows.Forms.CheckBox();
            this.checkBoxRememberPassword = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBoxImmediateFeedback
            // 
            resources.ApplyResources(this.checkBoxImmediateFeedback, "checkBoxImmediateFeedback");
            this.checkBoxImmediateFeedback.Name = "checkBoxImmediateFeedback";
            this.checkBoxImmediateFeedback.UseVisualStyleBackColor = true;
            this.checkBoxImmediateFeedback.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxRememberPassword
            // 
            resources.ApplyResources(this.checkBoxRememberPassword, "checkBoxRememberPassword");
            this.checkBoxRememberPassword.Name = "checkBoxRememberPassword";
            this.checkBoxRememberPassword.UseVisualStyleBackColor = true;
            this.checkBoxRememberPassword.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // OptionsPageBehavior
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxRememberPassword);
            this.Controls.Add(this.checkBoxImmediateFeedback);
            this.Name = "OptionsPageBehavior";
            this.ResumeLayout(false);
        }
        #endregion

    }
}
