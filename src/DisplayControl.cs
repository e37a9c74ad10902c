/*
 * Wraps a given EasyBuilderDisplay in a user control. The display fills displayPanel, and a
 * vertical command bar of named buttons fills buttonPanel. The right-click menu gains zoom items.
 * The rotate button's icon follows the image orientation through an event. The record button's
 * icon is refreshed by a one-second timer, so while recording it alternates between two images.
 * All of this wiring happens only in the constructor that takes a display, and Dispose takes it
 * apart again.
 */
using Cognex.InSight.EZBuilderView;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using IntegratedVision.Properties;
namespace IntegratedVision
{
    /// <summary>
    /// Camera Display Control Class.
    /// This class uses the given EasyBuilderDisplay to build a display panel and a control panel.
    /// </summary>
    public class DisplayControl : UserControl
    {
        /// <summary>
        /// Owns the image lists and the timer, which InitializeComponent creates with it; Dispose
        /// frees them through this container only when disposing is true.
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.Panel displayPanel;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.ImageList imgRotate;
        private System.Windows.Forms.ImageList imgRecord;
        /// <summary>
        /// Ticks every 1000 ms once started by the display constructor, and each tick refreshes the
        /// record button icon.
        /// </summary>
        private System.Windows.Forms.Timer timerGUI;

        /// <summary>EasyBuilderDisplay which is used to build a display panel and a control panel.</summary>
        internal EasyBuilderDisplay EzbDisplay { get; private set; }

        /// <summary>Control Button Panel</summary>
        private ToolBarControl TbControl { get; set; }
        /// <summary>Rotation Button</summary>
        private CommandBarButton BtnRotateImage { get; }
        /// <summary>Recording Button</summary>
        private CommandBarButton BtnRecording { get; }

        /// <summary>Indicate whether Recording Button have to change images. (0 / 1)</summary>
        public int RecordImageIndex { get; private set; }

        /// <summary>Mouse Context Menu</summary>
        private ContextMenuStrip MenuStrip { get; }

        /// <summary>
        /// A constructor without arguments.
        /// </summary>
        public DisplayControl()
        {
            InitializeComponent();
        }

        /// <summary>Cleans up unmanaged resources.</summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; False to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Free up EasyBuilderDisplay.
            if (EzbDisplay != null)
            {
                // base.Dispose disposes the controls still in the child collections, so removing
                // the display first keeps the instance that was passed in from being disposed
                // along with this control.
                displayPanel.Controls.Remove(EzbDisplay);
                // The display can outlive this control, so its events must not keep calling
                // handlers on a disposed instance.
                EzbDisplay.Display.ImageOrientationChanged -= InSightDisplay_ImageOrientationChanged;
                EzbDisplay.Display.MouseDown -= InSightDisplay_MouseDown;
                // The menu may be the display's own, so the zoom items and their handler leave it;
                // it is another managed object, which the finalizer leaves alone.
                if (disposing)
                {
                    MenuStrip.ItemClicked -= MenuStrip_ItemClicked;
                    MenuStrip.Items.RemoveByKey("ZoomIn");
                    MenuStrip.Items.RemoveByKey("ZoomOut");
                }
                EzbDisplay = null;
            }

            // Free up ControlBarPanel.
            buttonPanel.Controls.Remove(TbControl);
            TbControl = null;

            if (disposing)
            {
                components?.Dispose();
            }

            // Runs last, after the display and toolbar have been detached from the panels.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Constructor with EasyBuilderDisplay instance as an argument.
        /// The given EasyBuilderDisplay is used to build a display panel and a control panel.
        /// </summary>
        /// <param name="ezbDisplay">EasyBuilderDisplay used to build the display.</param>
        public DisplayControl(EasyBuilderDisplay ezbDisplay)
            : this()
        {
            // this() has already run InitializeComponent, so displayPanel, buttonPanel, the image
            // lists and the timer exist before they are used here.
            EzbDisplay = ezbDisplay;
            displayPanel.Controls.Add(EzbDisplay);
            EzbDisplay.Dock = DockStyle.Fill;

            // Set buttons.
            TbControl = new ToolBarControl
            {
                Width = buttonPanel.Width,
                Height = buttonPanel.Height,
                Dock = DockStyle.Left,
                Horizontal = false,
            };
            // Buttons are added by command ID, and their order here is the order on the vertical
            // bar, grouped by the separators.
            TbControl.CommandBar.Controls.Add("AcceptChanges");
            TbControl.CommandBar.Controls.Add("CancelChanges");
            TbControl.CommandBar.Controls.Add(new CommandBarSeparator());
            TbControl.CommandBar.Controls.Add("ZoomIn");
            TbControl.CommandBar.Controls.Add("ZoomOut");
            TbControl.CommandBar.Controls.Add("ZoomToFit");
            TbControl.CommandBar.Controls.Add("ZoomToFill");
            TbControl.CommandBar.Controls.Add(new CommandBarSeparator());
            TbControl.CommandBar.Controls.Add("RotateImage");
            TbControl.CommandBar.Controls.Add("ShowSelectedToolGraphicsOnly");
            TbControl.CommandBar.Controls.Add(new CommandBarSeparator());
            TbControl.CommandBar.Controls.Add("Record");
            TbControl.CommandBar.Controls.Add("FilmStrip");
            TbControl.CommandBar.Controls.Add(new CommandBarSeparator());
            TbControl.CommandBar.Controls.Add("DependencyLevelsIncrease");
            TbControl.CommandBar.Controls.Add("DependencyLevelsDecrease");
            TbControl.CommandBar.Controls.Add("DependencyLevelsReset");
            TbControl.CommandBar.Controls.Add("DependencyErrorsOnly");
            // Both buttons are looked up by the same IDs used above, and SetIcon switches on those
            // IDs to choose an image list index.
            BtnRotateImage = (CommandBarButton)TbControl.CommandBar.Controls["RotateImage"];
            BtnRecording = (CommandBarButton)TbControl.CommandBar.Controls["Record"];
            // The rotate icon matches the current orientation immediately, while the record icon
            // is first set on the first timer tick, up to a second later.
            SetIcon(BtnRotateImage, imgRotate);
            buttonPanel.Controls.Add(TbControl);
            // The timer starts only after EzbDisplay and BtnRecording are set, because its tick
            // handler dereferences both.
            timerGUI.Start();

            // Set Event-Handlers
            EzbDisplay.Display.ImageOrientationChanged += InSightDisplay_ImageOrientationChanged;
            EzbDisplay.Display.MouseDown += InSightDisplay_MouseDown;
            // Reusing the display's own menu keeps any items it already has and adds the zoom
            // entries beside them.
            MenuStrip = (EzbDisplay.Display.ContextMenuStrip != null) ? EzbDisplay.Display.ContextMenuStrip : new ContextMenuStrip();
            // The Name key set here is what Dispose passes to RemoveByKey to take the item out
            // again.
            MenuStrip.Items.Add((CommandBarButton.FromID("ZoomIn")).Caption, IntegratedVision.Properties.Resources.ZoomIn).Name = "ZoomIn";
            MenuStrip.Items.Add((CommandBarButton.FromID("ZoomOut")).Caption, IntegratedVision.Properties.Resources.ZoomOut).Name = "ZoomOut";
            MenuStrip.ItemClicked += MenuStrip_ItemClicked;
        }

        // Mouse Right Click
        private void InSightDisplay_MouseDown(object sender, MouseEventArgs e)
        {
            // Don't do anything if it's in Tool setting
            if (EzbDisplay.Display.ShowGrid) { return; }

            // Mouse Right Click
            if (e.Button == MouseButtons.Right)
            {
                // This is reached only when the grid is hidden, and the menu opens at the click
                // point relative to the display control.
                MenuStrip.Show(sender as Cognex.InSight.Controls.Display.CvsInSightDisplay, e.Location);
            }
        }

        // Rotate Image (Display Function)
        private void InSightDisplay_ImageOrientationChanged(object sender, EventArgs e)
        {
            SetIcon(BtnRotateImage, imgRotate);
        }

        // Mouse Context Menu - ItemClicked
        private void MenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Items are matched by the same command captions they were created with, so any other
            // item on a shared menu falls through both branches.
            if (e.ClickedItem.Text == (CommandBarButton.FromID("ZoomIn")).Caption)
            {
                EzbDisplay.Display.Edit.ZoomImageIn.Execute();
            }
            else if (e.ClickedItem.Text == (CommandBarButton.FromID("ZoomOut")).Caption)
            {
                EzbDisplay.Display.Edit.ZoomImageOut.Execute();
            }
        }

        // Timer Tick (for the Recording Button image)
        private void timerGUI_Tick(object sender, EventArgs e)
        {
            SetIcon(BtnRecording, imgRecord);
        }

        // Update button icon.
        private void SetIcon(CommandBarButton button, ImageList images)
        {
            int idx;
            // An unknown button ID returns early and leaves the button's image unchanged.
            switch (button.Id)
            {
                case "RotateImage":
                    // Each orientation maps to an index in imgRotate; for example Rotate270Degree
                    // gives 1, which is "RotateImage1.png". Any other orientation returns without
                    // changing the icon.
                    switch (EzbDisplay.Display.ImageOrientation)
                    {
                        case Cognex.InSight.CvsImageOrientation.Normal: // 0
                            idx = 0;
                            break;
                        case Cognex.InSight.CvsImageOrientation.Rotate270Degree:
                            idx = 1;
                            break;
                        case Cognex.InSight.CvsImageOrientation.Rotate180Degree:
                            idx = 2;
                            break;
                        case Cognex.InSight.CvsImageOrientation.Rotate90Degree:
                            idx = 3;
                            break;
                        default:
                            return;
                    }
                    break;

                case "Record":
                    // While recording, the index alternates on each tick: 0 becomes 1, then 1
                    // becomes 0, so the icon switches between Record.png and RecordStar.png once a
                    // second. When recording is not active, the index is 0 on every tick.
                    idx = RecordImageIndex = (EzbDisplay.Display.Recorder.RecordActive && RecordImageIndex != 1) ? 1 : 0;
                    break;

                default:
                    return;
            }

            // idx is at most 3 for imgRotate and at most 1 for imgRecord, which fits the four and
            // two images keyed in InitializeComponent.
            button.Image = images.Images[idx];
        }

        /// <summary>
        /// Both image lists are loaded from the resource stream, and SetIcon relies on their index
        /// order.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DisplayControl));
            displayPanel = new System.Windows.Forms.Panel();
            buttonPanel = new System.Windows.Forms.Panel();
            imgRotate = new System.Windows.Forms.ImageList(components);
            imgRecord = new System.Windows.Forms.ImageList(components);
            timerGUI = new System.Windows.Forms.Timer(components);
            SuspendLayout();

            // displayPanel
            resources.ApplyResources(displayPanel, "displayPanel");
            displayPanel.Name = "displayPanel";

            // buttonPanel
            resources.ApplyResources(buttonPanel, "buttonPanel");
            buttonPanel.Name = "buttonPanel";

            // imgRotate
            imgRotate.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgRotate.ImageStream");
            imgRotate.TransparentColor = System.Drawing.Color.Transparent;
            imgRotate.Images.SetKeyName(0, "RotateImage.png");
            imgRotate.Images.SetKeyName(1, "RotateImage1.png");
            imgRotate.Images.SetKeyName(2, "RotateImage2.png");
            imgRotate.Images.SetKeyName(3, "RotateImage3.png");

            // imgRecord
            imgRecord.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgRecord.ImageStream");
            imgRecord.TransparentColor = System.Drawing.Color.Transparent;
            imgRecord.Images.SetKeyName(0, "Record.png");
            imgRecord.Images.SetKeyName(1, "RecordStar.png");

            // timerGUI
            timerGUI.Interval = 1000;
            timerGUI.Tick += timerGUI_Tick;

            // DisplayControl
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(buttonPanel);
            Controls.Add(displayPanel);
            Name = "DisplayControl";
            ResumeLayout(false);
        }
    }
}
