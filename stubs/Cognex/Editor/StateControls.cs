// Stand-in for the vision library: the controls the context pane shows for each application step, and their factory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.EZBuilderView.ContextPane;
using PaneControl = Cognex.InSight.EZBuilderView.ContextPane.ContextPane;

namespace Cognex.InSight.EZBuilderView.Controls
{
    /// <summary>Gives the control for each application step; the host may override it.</summary>
    public class WindowsControlFactory
    {
        public virtual IEasyBuilderStateControl GetStateEditControl(EasyBuilderState state)
        {
            switch (state)
            {
                case EasyBuilderState.GetStarted:
                    return new StepControl("Get Connected", "Connect_Home.htm", StepControl.JobLines);
                case EasyBuilderState.SetUpImage:
                    return new StepControl("Set Up Image", "Image_Home.htm", StepControl.ImageLines);
                case EasyBuilderState.Locate:
                    return new BaseCalibrationControl();
                case EasyBuilderState.Inspection:
                    return new ToolStepControl("Inspect Part", "Inspect_Home.htm", m => m?.IsInspectTool == true);
                case EasyBuilderState.ToolEdit:
                    return new ToolStepControl("Add or Edit Tool", "Tool_Edit.htm", null);
                case EasyBuilderState.SetUpDiscreteInputs:
                    return new StepControl("Inputs", "Inputs_Home.htm", s => Enumerable.Range(0, 8).Select(i => (object)("Input " + i + ": not used")));
                case EasyBuilderState.SetUpDiscreteOutputs:
                    return new StepControl("Outputs", "Outputs_Home.htm", s => Enumerable.Range(0, 8).Select(i => (object)("Output " + i + ": not used")));
                case EasyBuilderState.SetUpCommunication:
                    return new StepControl("Communication", "Communication_Home.htm", StepControl.JobLines);
                case EasyBuilderState.RunMyJob:
                    return new StepControl("Run Job", "Run_Home.htm", StepControl.ResultLines);
                case EasyBuilderState.SaveMyJob:
                    return new StepControl("Save Job", "Save_Home.htm", StepControl.JobLines);
                case EasyBuilderState.DisplayAndRecord:
                    return new DisplayAndRecord();
                case EasyBuilderState.Simple:
                    return new StepControl("Job", "Simple_Home.htm", StepControl.JobLines);
                default:
                    // ResultMapping has no control of its own; the host supplies one.
                    return null;
            }
        }

        public virtual bool SupportsStateEditControl(EasyBuilderState state) => state != EasyBuilderState.ResultMapping;
    }

    /// <summary>
    /// A plain step control: a heading and a list (text lines, or tools that can be selected),
    /// filled again whenever the step is shown or the job changes.
    /// </summary>
    public class StepControl : SelectedToolControl, IEasyBuilderStateControl
    {
        private readonly Func<EasyBuilderSystem, IEnumerable<object>> items;
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private EasyBuilderSystem system;
        private bool active;
        private bool filling;

        public StepControl(string heading, string helpTopic, Func<EasyBuilderSystem, IEnumerable<object>> items)
        {
            this.items = items;
            DynamicHelpTopic = helpTopic;
            Controls.Add(list);
            Controls.Add(new Label { Text = heading, Dock = DockStyle.Top, Height = 22 });
            list.SelectedIndexChanged += (s, e) =>
            {
                if (!filling && list.SelectedItem is EasyBuilderTool tool)
                {
                    SelectedTool = tool;
                }
            };
        }

        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
                if (value)
                {
                    Fill();
                }
            }
        }

        public string DynamicHelpTopic { get; set; }

        public EasyBuilderSystem EZSystem
        {
            get
            {
                return system;
            }
            set
            {
                EasyBuilderSystem.Follow(ref system, value, System_Changed, true);
            }
        }

        public bool ShowImmediateFeedback { get; set; }

        public bool SelectedToolGraphicsOnly { get; set; }

        /// <summary>The sensor, the job file and the number of tools.</summary>
        public static IEnumerable<object> JobLines(EasyBuilderSystem system)
        {
            CvsInSight inSight = system?.InSight;
            if (inSight?.Sensor == null)
            {
                return new object[] { "Not connected" };
            }
            string file = inSight.JobInfo.ActiveJobFile;
            return new object[]
            {
                "Sensor: " + inSight.Sensor.HostName + " (" + inSight.Sensor.Model + ")",
                "State: " + inSight.State,
                "Job: " + (file.Length == 0 ? "(new job)" : file),
                "Tools: " + system.Job.Tools.Count,
            };
        }

        public static IEnumerable<object> ImageLines(EasyBuilderSystem system)
        {
            Sensor.CvsSensor sensor = system?.InSight?.Sensor;
            if (sensor == null)
            {
                return new object[] { "Not connected" };
            }
            Sensor.CvsImageSettings image = sensor.GetSettings().ImageSettings;
            return new object[] { "Exposure (ms): " + image.Exposure, "Gain: " + image.Gain, "Images acquired: " + system.InSight.ImageCount };
        }

        public static IEnumerable<object> ResultLines(EasyBuilderSystem system) =>
            system?.Job?.Tags.Select(t => (object)(t.Name + " = " + string.Join("; ", t.Values))) ?? Enumerable.Empty<object>();

        protected override void OnSelectedToolChanged()
        {
            filling = true;
            list.SelectedItem = SelectedTool != null && list.Items.Contains(SelectedTool) ? SelectedTool : null;
            filling = false;
        }

        protected virtual void Fill()
        {
            if (!active)
            {
                return;
            }
            filling = true;
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(items(system).ToArray());
            list.EndUpdate();
            filling = false;
            OnSelectedToolChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                EZSystem = null;
            }
            base.Dispose(disposing);
        }

        private void System_Changed(object sender, EventArgs e) => Fill();
    }

    /// <summary>Lists tools (of the kinds the filter accepts); a tool edited from the display becomes the selected tool.</summary>
    public class ToolStepControl : StepControl, IAddEditToolControl
    {
        public ToolStepControl(string heading, string helpTopic, Func<IEasyBuilderToolMgr, bool> filter)
            : base(heading, helpTopic, s => s?.Tools.Where(t => filter == null || filter(t.Manager)).Cast<object>() ?? Enumerable.Empty<object>())
        {
        }

        public void EditTool(EasyBuilderTool tool) => SelectedTool = tool;
    }

    /// <summary>The Locate step: locate tools, and the calibration the calibration filter lets the user pick.</summary>
    public class BaseCalibrationControl : ToolStepControl
    {
        private static readonly string[] Calibrations = { "None", "Scale", "Grid", "Import" };
        private readonly ComboBox calibration = new ComboBox { Dock = DockStyle.Bottom, DropDownStyle = ComboBoxStyle.DropDownList };

        public BaseCalibrationControl()
            : base("Locate Part", "Locate_Home.htm", m => m?.IsLocateTool == true)
        {
            Controls.Add(calibration);
            calibration.SelectedIndexChanged += (s, e) =>
            {
                if (EZSystem != null && calibration.SelectedItem != null)
                {
                    EZSystem.Calibration = (string)calibration.SelectedItem;
                }
            };
        }

        /// <summary>Lists the tools, and the calibrations that the system's calibration filter shows.</summary>
        protected override void Fill()
        {
            base.Fill();
            calibration.Items.Clear();
            calibration.Items.AddRange(Calibrations.Where(c => EZSystem?.CalibrationFilter == null || EZSystem.CalibrationFilter.IsVisible(c)).ToArray());
            calibration.SelectedItem = EZSystem?.Calibration;
        }
    }

    /// <summary>The Display and Record step: what is recorded and shown in the filmstrip.</summary>
    public class DisplayAndRecord : StepControl
    {
        public DisplayAndRecord()
            : base("Display and Record", "DisplayAndRecord_Home.htm", RecordLines)
        {
        }

        private static IEnumerable<object> RecordLines(EasyBuilderSystem system)
        {
            if (system?.Display == null)
            {
                return new object[] { "Not connected" };
            }
            return new object[]
            {
                "Recording: " + (system.Display.Recorder.RecordActive ? "on" : "off"),
                "Images recorded: " + system.Display.Recorder.RecordedImages,
                "Images acquired: " + (system.InSight?.ImageCount ?? 0),
            };
        }
    }

    public static class ToolControlServices
    {
        /// <summary>Ends the tool editing in the context pane, if a tool is being added or edited.</summary>
        public static void CloseActiveToolControl() => PaneControl.Active?.EndToolEdit();
    }
}
