// Stand-in for the vision library: the editor's context pane, which walks the application steps and shows each step's control.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cognex.InSight.Controls.Display;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.EZBuilderView.Controls;

namespace Cognex.InSight.EZBuilderView.ContextPane
{
    public class EasyBuilderStateChangeEventArgs : EventArgs
    {
        public EasyBuilderStateChangeEventArgs(EasyBuilderState newState)
        {
            NewState = newState;
        }

        public EasyBuilderState NewState { get; }
    }

    /// <summary>A step control through which tools are added or edited.</summary>
    public interface IAddEditToolControl
    {
        void EditTool(EasyBuilderTool tool);
    }

    /// <summary>The control that the context pane shows for one application step.</summary>
    public interface IEasyBuilderStateControl
    {
        event EventHandler SelectedToolChanged;

        bool Visible { get; set; }

        bool Enabled { get; set; }

        /// <summary>True while the pane shows the control.</summary>
        bool Active { get; set; }

        string DynamicHelpTopic { get; set; }

        EasyBuilderSystem EZSystem { get; set; }

        EasyBuilderTool SelectedTool { get; set; }

        bool ShowImmediateFeedback { get; set; }

        bool SelectedToolGraphicsOnly { get; set; }
    }

    public interface IContextPane
    {
        event EventHandler<EasyBuilderStateChangeEventArgs> StateChanging;

        event EventHandler<EasyBuilderStateChangeEventArgs> StateChanged;

        event EventHandler SelectedToolChanged;

        EasyBuilderState State { get; set; }

        IEasyBuilderStateControl CurrentStateControl { get; }

        CvsActionToggle ShowImmediateFeedback { get; }

        CvsAction NewJob { get; }
        CvsAction OpenJob { get; }
        CvsAction SaveJob { get; }
        CvsAction SaveJobAs { get; }
        CvsActionToggle LiveAcquire { get; }
        CvsActionToggle ShowSelectedToolGraphicsOnly { get; }
        CvsAction SoftOnline { get; }
        CvsAction EditJobSizeSettings { get; }
        CvsAction SetUpImageAppStep { get; }
        CvsAction LocatePartAppStep { get; }
        CvsAction InspectPartAppStep { get; }
        CvsAction InputsAppStep { get; }
        CvsAction OutputsAppStep { get; }
        CvsAction RunJobAppStep { get; }
        CvsAction CommunicationAppStep { get; }
        CvsAction FilmstripAppStep { get; }
    }

    /// <summary>A control with a selected tool: a new selection calls OnSelectedToolChanged, then raises SelectedToolChanged.</summary>
    public class SelectedToolControl : UserControl
    {
        private EasyBuilderTool selectedTool;

        public event EventHandler SelectedToolChanged;

        public EasyBuilderTool SelectedTool
        {
            get
            {
                return selectedTool;
            }
            set
            {
                if (selectedTool == value)
                {
                    return;
                }
                selectedTool = value;
                OnSelectedToolChanged();
                SelectedToolChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSelectedToolChanged()
        {
        }
    }

    /// <summary>
    /// Walks the application steps: each state shows the control that
    /// EasyBuilderControlFactory.Factory gives for it. Its commands act on the display set in
    /// EZDisplay; a tool kind picked in the tool palette is added to that display's job.
    /// </summary>
    public class ContextPane : SelectedToolControl, IContextPane
    {
        private readonly Label title;
        private readonly Panel host;
        private readonly ToolTypeTree defaultPalette = new ToolTypeTree();
        private EasyBuilderState state = EasyBuilderState.GetStarted;
        private EasyBuilderState toolEditReturn = EasyBuilderState.GetStarted;
        private EasyBuilderDisplay display;
        private IToolTypeTreeControl palette;

        public ContextPane()
        {
            title = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(Font, FontStyle.Bold) };
            host = new Panel { Dock = DockStyle.Fill };
            Controls.Add(host);
            Controls.Add(title);
            NewJob = new CvsAction(() => Edit.NewJob.Execute());
            OpenJob = new CvsAction(() => Edit.OpenJob.Execute());
            SaveJob = new CvsAction(() => Edit.SaveJob.Execute());
            SaveJobAs = new CvsAction(() => Edit.SaveJobAs.Execute());
            SoftOnline = new CvsAction(() => Edit.SoftOnline.Execute());
            EditJobSizeSettings = new CvsAction(() => Edit.EditJobSize());
            LiveAcquire = new CvsActionToggle(null);
            LiveAcquire.ActivatedChanged += (s, e) => display?.Display.SetLive(LiveAcquire.Activated);
            ShowSelectedToolGraphicsOnly = new CvsActionToggle(null);
            ShowSelectedToolGraphicsOnly.ActivatedChanged += (s, e) => ApplySelection();
            ShowImmediateFeedback = new CvsActionToggle(null);
            ShowImmediateFeedback.ActivatedChanged += (s, e) =>
            {
                if (CurrentStateControl != null)
                {
                    CurrentStateControl.ShowImmediateFeedback = ShowImmediateFeedback.Activated;
                }
            };
            SetUpImageAppStep = StepAction(EasyBuilderState.SetUpImage);
            LocatePartAppStep = StepAction(EasyBuilderState.Locate);
            InspectPartAppStep = StepAction(EasyBuilderState.Inspection);
            InputsAppStep = StepAction(EasyBuilderState.SetUpDiscreteInputs);
            OutputsAppStep = StepAction(EasyBuilderState.SetUpDiscreteOutputs);
            RunJobAppStep = StepAction(EasyBuilderState.RunMyJob);
            CommunicationAppStep = StepAction(EasyBuilderState.ResultMapping);
            FilmstripAppStep = StepAction(EasyBuilderState.DisplayAndRecord);
            defaultPalette.BeginToolAdd += Palette_BeginToolAdd;
            palette = defaultPalette;
            Active = this;
            ShowStateControl();
            UpdateActions();
        }

        public event EventHandler<EasyBuilderStateChangeEventArgs> StateChanging;

        public event EventHandler<EasyBuilderStateChangeEventArgs> StateChanged;

        /// <summary>Raised, with the pane as sender, when adding a tool from the palette has ended.</summary>
        public event EventHandler ToolAddEditComplete;

        public EasyBuilderState State
        {
            get
            {
                return state;
            }
            set
            {
                if (value == state)
                {
                    return;
                }
                var args = new EasyBuilderStateChangeEventArgs(value);
                StateChanging?.Invoke(this, args);
                if (value == EasyBuilderState.ToolEdit)
                {
                    toolEditReturn = state;
                }
                state = value;
                ShowStateControl();
                if (display != null)
                {
                    display.Display.SpreadsheetAllowed = value != EasyBuilderState.ResultMapping && value != EasyBuilderState.DisplayAndRecord
                        && value != EasyBuilderState.RunMyJob;
                }
                UpdateActions();
                StateChanged?.Invoke(this, args);
            }
        }

        public IEasyBuilderStateControl CurrentStateControl { get; private set; }

        /// <summary>The display the pane's commands act on.</summary>
        public EasyBuilderDisplay EZDisplay
        {
            get
            {
                return display;
            }
            set
            {
                if (display == value)
                {
                    return;
                }
                if (display != null)
                {
                    LiveAcquire.Activated = false;
                    display.Display.SetLive(false);
                    display.Display.Edit.AvailabilityChanged -= Edit_AvailabilityChanged;
                    display.EZSystem.EasyBuilderJobChanged -= System_ToolsChanged;
                    display.EZSystem.ToolsChanged -= System_ToolsChanged;
                }
                display = value;
                if (display != null)
                {
                    display.Display.Edit.AvailabilityChanged += Edit_AvailabilityChanged;
                    display.EZSystem.EasyBuilderJobChanged += System_ToolsChanged;
                    display.EZSystem.ToolsChanged += System_ToolsChanged;
                }
                SelectedTool = null;
                defaultPalette.EZSystem = display?.EZSystem;
                palette.EZSystem = display?.EZSystem;
                if (CurrentStateControl != null)
                {
                    CurrentStateControl.Active = false;
                    CurrentStateControl.EZSystem = display?.EZSystem;
                    CurrentStateControl.Active = true;
                }
                UpdateActions();
            }
        }

        /// <summary>The palette whose BeginToolAdd adds tools; the pane's own tool tree when none is set.</summary>
        public IToolTypeTreeControl ToolPalette
        {
            get
            {
                return palette;
            }
            set
            {
                value = value ?? defaultPalette;
                if (palette == value)
                {
                    return;
                }
                if (palette != defaultPalette)
                {
                    palette.BeginToolAdd -= Palette_BeginToolAdd;
                }
                palette = value;
                if (palette != defaultPalette)
                {
                    palette.BeginToolAdd += Palette_BeginToolAdd;
                }
                palette.EZSystem = display?.EZSystem;
            }
        }

        public CvsActionToggle ShowImmediateFeedback { get; }
        public CvsAction NewJob { get; }
        public CvsAction OpenJob { get; }
        public CvsAction SaveJob { get; }
        public CvsAction SaveJobAs { get; }
        public CvsActionToggle LiveAcquire { get; }
        public CvsActionToggle ShowSelectedToolGraphicsOnly { get; }
        public CvsAction SoftOnline { get; }
        public CvsAction EditJobSizeSettings { get; }
        public CvsAction SetUpImageAppStep { get; }
        public CvsAction LocatePartAppStep { get; }
        public CvsAction InspectPartAppStep { get; }
        public CvsAction InputsAppStep { get; }
        public CvsAction OutputsAppStep { get; }
        public CvsAction RunJobAppStep { get; }
        public CvsAction CommunicationAppStep { get; }
        public CvsAction FilmstripAppStep { get; }

        /// <summary>The pane made last; ToolControlServices acts on it.</summary>
        internal static ContextPane Active { get; private set; }

        private CvsInSightDisplayEdit Edit => display.Display.Edit;

        /// <summary>Ends tool editing: back to the step that was shown before ToolEdit.</summary>
        internal void EndToolEdit()
        {
            if (state == EasyBuilderState.ToolEdit)
            {
                State = toolEditReturn == EasyBuilderState.ToolEdit ? EasyBuilderState.GetStarted : toolEditReturn;
            }
        }

        protected override void OnSelectedToolChanged() => ApplySelection();

        protected override void Dispose(bool disposing)
        {
            if (disposing && Active == this)
            {
                Active = null;
            }
            base.Dispose(disposing);
        }

        private CvsAction StepAction(EasyBuilderState step) => new CvsAction(() => State = step);

        private void ShowStateControl()
        {
            IEasyBuilderStateControl old = CurrentStateControl;
            if (old != null)
            {
                old.Active = false;
                old.SelectedToolChanged -= StateControl_SelectedToolChanged;
                if (old is Control oldControl)
                {
                    host.Controls.Remove(oldControl);
                    oldControl.Dispose();
                }
            }
            WindowsControlFactory factory = EasyBuilderControlFactory.Factory ?? new WindowsControlFactory();
            IEasyBuilderStateControl control = factory.GetStateEditControl(state) ?? factory.GetStateEditControl(EasyBuilderState.Simple);
            control.EZSystem = display?.EZSystem;
            control.SelectedTool = SelectedTool;
            control.ShowImmediateFeedback = ShowImmediateFeedback.Activated;
            control.SelectedToolGraphicsOnly = ShowSelectedToolGraphicsOnly.Activated;
            control.SelectedToolChanged += StateControl_SelectedToolChanged;
            if (control is Control newControl)
            {
                newControl.Dock = DockStyle.Fill;
                host.Controls.Add(newControl);
            }
            CurrentStateControl = control;
            title.Text = state.ToString();
            control.Active = true;
        }

        private void ApplySelection()
        {
            if (CurrentStateControl != null)
            {
                CurrentStateControl.SelectedTool = SelectedTool;
                CurrentStateControl.SelectedToolGraphicsOnly = ShowSelectedToolGraphicsOnly.Activated;
            }
            if (display != null)
            {
                display.Display.OnlyToolName = ShowSelectedToolGraphicsOnly.Activated ? SelectedTool?.Name : null;
                display.Display.Invalidate();
            }
        }

        private void UpdateActions()
        {
            CvsInSightDisplayEdit edit = display?.Display.Edit;
            bool connected = edit?.Connected == true;
            bool offline = edit?.Offline == true;
            NewJob.Enabled = edit?.NewJob.Enabled == true;
            OpenJob.Enabled = edit?.OpenJob.Enabled == true;
            SaveJob.Enabled = edit?.SaveJob.Enabled == true;
            SaveJobAs.Enabled = edit?.SaveJobAs.Enabled == true;
            SoftOnline.Enabled = edit?.SoftOnline.Enabled == true;
            EditJobSizeSettings.Enabled = offline;
            LiveAcquire.Enabled = offline && edit.CameraConnected && state == EasyBuilderState.SetUpImage;
            if (!LiveAcquire.Enabled)
            {
                LiveAcquire.Activated = false;
            }
            ShowSelectedToolGraphicsOnly.Enabled = connected;
            ShowImmediateFeedback.Enabled = offline;
            foreach (CvsAction step in new[] { SetUpImageAppStep, LocatePartAppStep, InspectPartAppStep, InputsAppStep,
                OutputsAppStep, RunJobAppStep, CommunicationAppStep, FilmstripAppStep })
            {
                step.Enabled = connected;
            }
        }

        private void Edit_AvailabilityChanged(object sender, EventArgs e) => UpdateActions();

        private void System_ToolsChanged(object sender, EventArgs e)
        {
            if (SelectedTool != null && display.EZSystem.Job?.Tools.Contains(SelectedTool.JobTool) != true)
            {
                SelectedTool = null;
            }
        }

        private void StateControl_SelectedToolChanged(object sender, EventArgs e)
        {
            SelectedTool = ((IEasyBuilderStateControl)sender).SelectedTool;
        }

        private void Palette_BeginToolAdd(object sender, BeginToolAddArgs e)
        {
            if (e.Manager != null && display?.EZSystem.InSight?.State == CvsInSightState.Offline)
            {
                State = EasyBuilderState.ToolEdit;
                SelectedTool = display.EZSystem.AddTool(e.Manager);
            }
            ToolAddEditComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}
