// Stand-in for the vision library: the editor's display, its palettes (results, tools, I/O, help) and the editor as a whole.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cognex.Explorer.InSight.JobView;
using Cognex.InSight.Controls;
using Cognex.InSight.Controls.Display;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.EZBuilderView.ContextPane;
using Cognex.InSight.EZBuilderView.Controls;
using Cognex.InSight.EZBuilderView.Validation;
using Cognex.InSight.Net;
using PaneControl = Cognex.InSight.EZBuilderView.ContextPane.ContextPane;

namespace Cognex.InSight.EZBuilderView
{
    /// <summary>The application steps of the editor, each with its own control in the context pane.</summary>
    public enum EasyBuilderState
    {
        GetStarted,
        SetUpImage,
        Locate,
        Inspection,
        ToolEdit,
        SetUpDiscreteInputs,
        SetUpDiscreteOutputs,
        SetUpCommunication,
        ResultMapping,
        RunMyJob,
        SaveMyJob,
        DisplayAndRecord,
        Simple,
    }

    /// <summary>The factory whose state controls the context pane shows.</summary>
    public static class EasyBuilderControlFactory
    {
        public static WindowsControlFactory Factory { get; set; }
    }

    /// <summary>Settings of the host program the editor runs in.</summary>
    public static class AbbRobotStudioMode
    {
        /// <summary>The folder of the help topics.</summary>
        public static string HelpFolder { get; private set; }

        public static void InitializeAbbMode(string addInFolder, string helpRelPath)
        {
            HelpFolder = Path.Combine(addInFolder, helpRelPath.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>
    /// One sensor's editor display: its EasyBuilderSystem, the image display with its commands
    /// and the filmstrip. Connect logs on to the sensor and loads its job.
    /// </summary>
    public class EasyBuilderDisplay : Control
    {
        private readonly FilmstripControl filmstrip;

        public EasyBuilderDisplay()
        {
            EZSystem = new EasyBuilderSystem();
            Display = new CvsInSightDisplay { Dock = DockStyle.Fill };
            EZSystem.Display = Display;
            filmstrip = new FilmstripControl { Dock = DockStyle.Bottom, Height = 72, Visible = false };
            Controls.Add(Display);
            Controls.Add(filmstrip);
            ViewFilmstrip = new CvsActionToggle(null);
            ViewFilmstrip.ActivatedChanged += (s, e) => filmstrip.Visible = ViewFilmstrip.Activated;
            Display.Edit.AvailabilityChanged += (s, e) => ViewFilmstrip.Enabled = Display.Edit.CameraConnected;
            ViewFilmstrip.Enabled = false;
            Display.ImageAcquired += Display_ImageAcquired;
            Display.JobFileChanged += (s, e) => EZSystem.OnJobChanged();
            Display.ToolDoubleClicked += tool => AddEditToolControl?.EditTool(EZSystem.GetTool(tool));
        }

        public EasyBuilderSystem EZSystem { get; }

        public CvsInSightDisplay Display { get; }

        public CvsActionToggle ViewFilmstrip { get; }

        /// <summary>The step control through which a tool double-clicked in the display is edited.</summary>
        public IAddEditToolControl AddEditToolControl { get; set; }

        public JobViewSensorOptions SensorOptions { get; } = new JobViewSensorOptions();

        public ICalibrationManagerFilter CalibrationManagerFilter
        {
            get { return EZSystem.CalibrationFilter; }
            set { EZSystem.CalibrationFilter = value; }
        }

        public string SnippetPath { get; set; }

        /// <summary>
        /// Logs on to the sensor and loads its job (program mode). Throws the library's exceptions.
        /// The system has an InSight only while connected (the display keeps its own).
        /// </summary>
        public void Connect(CvsHostSensor host, string user, string password)
        {
            if (EZSystem.InSight == null)
            {
                var inSight = new CvsInSight();
                EZSystem.InSight = inSight;
                Display.InSight = inSight;
            }
            try
            {
                EZSystem.InSight.Connect(host, user, password);
            }
            catch (CvsException)
            {
                EZSystem.InSight = null;
                throw;
            }
        }

        public void Disconnect()
        {
            Display.SetLive(false);
            EZSystem.InSight?.Disconnect();
            EZSystem.InSight = null;
        }

        private void Display_ImageAcquired(object sender, EventArgs e)
        {
            Display.Recorder.Record(Display.Image, SensorOptions.Recorder.RecordFolder);
            filmstrip.Add(Display.Image);
        }
    }

    /// <summary>
    /// The editor as a whole: the context pane, the palettes and the display being edited, with
    /// cut, copy, paste and delete of the selected tool.
    /// </summary>
    public class EasyBuilderControls
    {
        private readonly PaneControl pane = new PaneControl();
        private readonly ResultsView results;
        private CvsJobTool clipboard;

        public EasyBuilderControls()
        {
            HelpPalette = new HelpPalette(pane);
            results = new ResultsView(pane);
            IOPalette = new ListBox { IntegralHeight = false };
            ((ListBox)IOPalette).Items.AddRange(Enumerable.Range(0, 8).Select(i => (object)("Input " + i))
                .Concat(Enumerable.Range(0, 8).Select(i => (object)("Output " + i))).ToArray());
            pane.StateChanged += (s, e) => HelpPalette.UpdateHelpTopic();
        }

        public IContextPane ContextPane => pane;

        public HelpPalette HelpPalette { get; }

        public Control ResultsPalette => results;

        public Control IOPalette { get; }

        public IToolTypeTreeControl ToolTreePalette
        {
            get { return pane.ToolPalette; }
            set { pane.ToolPalette = value; }
        }

        /// <summary>The display being edited; setting it rebinds the context pane and the palettes.</summary>
        public EasyBuilderDisplay EZDisplay
        {
            get
            {
                return pane.EZDisplay;
            }
            set
            {
                pane.EZDisplay = value;
                results.EZSystem = value?.EZSystem;
                HelpPalette.UpdateHelpTopic();
            }
        }

        public bool CopyEnabled => Editable && pane.SelectedTool != null && EZDisplay.EZSystem.Job.Tools.Contains(pane.SelectedTool.JobTool);

        public bool CutEnabled => CopyEnabled;

        public bool DeleteEnabled => CopyEnabled;

        public bool PasteEnabled => Editable && clipboard != null;

        private bool Editable => EZDisplay?.EZSystem.InSight?.State == CvsInSightState.Offline;

        public void Copy()
        {
            if (CopyEnabled)
            {
                clipboard = EasyBuilderSystem.CopyTool(pane.SelectedTool.JobTool, pane.SelectedTool.Name);
            }
        }

        public void Delete()
        {
            if (DeleteEnabled)
            {
                EasyBuilderTool tool = pane.SelectedTool;
                pane.SelectedTool = null;
                EZDisplay.EZSystem.RemoveTool(tool);
            }
        }

        public void Cut()
        {
            if (CutEnabled)
            {
                Copy();
                Delete();
            }
        }

        public void Paste()
        {
            if (PasteEnabled)
            {
                pane.SelectedTool = EZDisplay.EZSystem.InsertCopy(clipboard, ToolNameValidator.BaseName(clipboard.Name));
            }
        }
    }

    /// <summary>Shows the help topic of the context pane's current step.</summary>
    public class HelpPalette : TextBox
    {
        private readonly PaneControl pane;

        internal HelpPalette(PaneControl pane)
        {
            this.pane = pane;
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
            UpdateHelpTopic();
        }

        /// <summary>The topic shown last.</summary>
        public string HelpTopic { get; private set; }

        public void UpdateHelpTopic()
        {
            HelpTopic = pane.CurrentStateControl?.DynamicHelpTopic;
            string file = HelpTopic == null || AbbRobotStudioMode.HelpFolder == null ? null : Path.Combine(AbbRobotStudioMode.HelpFolder, HelpTopic);
            Text = "Help topic: " + HelpTopic + Environment.NewLine + (file != null && File.Exists(file) ? File.ReadAllText(file) : "(no help file installed)");
        }
    }

    /// <summary>Lists the job's tools with their result tags; selecting a tool selects it in the editor.</summary>
    internal class ResultsView : TreeView
    {
        private readonly PaneControl pane;
        private EasyBuilderSystem system;
        private bool filling;

        internal ResultsView(PaneControl pane)
        {
            this.pane = pane;
            HideSelection = false;
            pane.SelectedToolChanged += (s, e) => SelectTool();
        }

        internal EasyBuilderSystem EZSystem
        {
            get
            {
                return system;
            }
            set
            {
                EasyBuilderSystem.Follow(ref system, value, System_Changed, false);
                Fill();
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (!filling)
            {
                TreeNode node = e.Node.Parent ?? e.Node;
                pane.SelectedTool = node.Tag as EasyBuilderTool;
            }
        }

        private void System_Changed(object sender, EventArgs e) => Fill();

        private void Fill()
        {
            filling = true;
            BeginUpdate();
            Nodes.Clear();
            foreach (EasyBuilderTool tool in system?.Tools ?? Enumerable.Empty<EasyBuilderTool>())
            {
                TreeNode node = Nodes.Add(tool.Name);
                node.Tag = tool;
                foreach (CvsResultTag tag in tool.JobTool.Results)
                {
                    node.Nodes.Add(tag.Name + " = " + string.Join("; ", tag.Values));
                }
            }
            ExpandAll();
            EndUpdate();
            filling = false;
            SelectTool();
        }

        private void SelectTool()
        {
            filling = true;
            SelectedNode = Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag == pane.SelectedTool);
            filling = false;
        }
    }

    /// <summary>The tool kinds by category; a double click adds a tool of that kind.</summary>
    public class ToolTypeTree : TreeView, IToolTypeTreeControl
    {
        private EasyBuilderSystem system;

        public event BeginToolAddEventHandler BeginToolAdd;

        public EasyBuilderSystem EZSystem
        {
            get
            {
                return system;
            }
            set
            {
                system = value;
                Nodes.Clear();
                foreach (ToolCategory category in system?.ToolCategories ?? Enumerable.Empty<ToolCategory>())
                {
                    TreeNode node = Nodes.Add(category.CategoryName);
                    node.ToolTipText = category.Description;
                    foreach (IEasyBuilderToolMgr manager in system.ToolManagers.Where(m => m.Groups.Contains(category.CategoryName)))
                    {
                        node.Nodes.Add(new TreeNode(manager.Name) { Tag = manager, ToolTipText = manager.Description });
                    }
                }
                ExpandAll();
            }
        }

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseDoubleClick(e);
            if (e.Node.Tag is IEasyBuilderToolMgr manager && manager.Enabled)
            {
                BeginToolAdd?.Invoke(this, new BeginToolAddArgs(manager));
            }
        }
    }
}
