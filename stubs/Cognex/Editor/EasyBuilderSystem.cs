// Stand-in for the vision library: the editor's system (one per display), its tool managers, tool categories and tools.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Cognex.InSight.EZBuilderView.Validation;

namespace Cognex.InSight.Controls.Display.EZBuilder
{
    public interface ICalibrationManagerFilter
    {
        bool IsVisible(string browseName);
    }

    public interface IEasyBuilderToolMgr
    {
        bool Enabled { get; }

        string[] Groups { get; }

        bool IsInspectTool { get; }

        bool IsLocateTool { get; }

        string Name { get; }

        string Description { get; }

        Image GetBitmap(bool large);
    }

    public delegate void BeginToolAddEventHandler(object sender, BeginToolAddArgs e);

    public class BeginToolAddArgs : EventArgs
    {
        public BeginToolAddArgs(IEasyBuilderToolMgr manager)
        {
            Manager = manager;
        }

        public IEasyBuilderToolMgr Manager { get; }
    }

    /// <summary>A palette from which the user picks a kind of tool to add to the job.</summary>
    public interface IToolTypeTreeControl
    {
        event BeginToolAddEventHandler BeginToolAdd;

        EasyBuilderSystem EZSystem { get; set; }
    }

    public class ToolCategory
    {
        public ToolCategory(string categoryName, string description)
        {
            CategoryName = categoryName;
            Description = description;
        }

        public string CategoryName { get; }

        public string Description { get; }
    }

    /// <summary>A tool of the job as the editor sees it: the job's tool and the manager of its kind.</summary>
    public class EasyBuilderTool
    {
        internal EasyBuilderTool(CvsJobTool jobTool, IEasyBuilderToolMgr manager)
        {
            JobTool = jobTool;
            Manager = manager;
        }

        public CvsJobTool JobTool { get; }

        /// <summary>The manager of the tool's kind; null for a kind this editor does not know.</summary>
        public IEasyBuilderToolMgr Manager { get; }

        public string Name => JobTool.Name;

        public override string ToString() => Name;
    }

    /// <summary>
    /// A kind of tool. The tool it adds is named after BaseName (Pattern_1, Pattern_2, ...) and has
    /// one result tag per result, "Tool.Result", each depending on the image (A0).
    /// </summary>
    public abstract class EasyBuilderToolMgr : IEasyBuilderToolMgr
    {
        private readonly EasyBuilderSystem owner;
        private readonly string[] results;

        protected EasyBuilderToolMgr(EasyBuilderSystem owner, string name, string baseName, string group, bool locate,
            string description, params string[] results)
        {
            this.owner = owner;
            this.results = results;
            Name = name;
            BaseName = baseName;
            Groups = new[] { group };
            IsLocateTool = locate;
            Description = description;
        }

        /// <summary>Tools can be added only while a sensor is connected.</summary>
        public bool Enabled => owner.InSight?.Sensor != null;

        public string[] Groups { get; }

        public bool IsInspectTool => !IsLocateTool;

        public bool IsLocateTool { get; }

        public string Name { get; }

        public string BaseName { get; }

        public string Description { get; }

        public Image GetBitmap(bool large)
        {
            int size = large ? 48 : 32;
            var bitmap = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
            }
            return bitmap;
        }

        /// <summary>A tool of this kind named BaseName; results are given as "Name=initial value".</summary>
        internal CvsJobTool CreateTemplate()
        {
            var tool = new CvsJobTool(BaseName, GetType().Name);
            foreach (string result in results)
            {
                string[] parts = result.Split('=');
                tool.Results.Add(new CvsResultTag(BaseName + "." + parts[0], false, new[] { parts[1] }, true));
            }
            return tool;
        }
    }

    public class PatMaxSinglePatternLocation : EasyBuilderToolMgr
    {
        public PatMaxSinglePatternLocation(EasyBuilderSystem owner)
            : base(owner, "Pattern", "Pattern", "Pattern", true, "Locates one part by a trained pattern.",
                  "Fixture.X=320", "Fixture.Y=240", "Fixture.Angle=0", "Score=100")
        {
        }
    }

    public class BlobLocation : EasyBuilderToolMgr
    {
        public BlobLocation(EasyBuilderSystem owner)
            : base(owner, "Blob", "Blob", "Blob", true, "Locates a part by a group of dark or light pixels.",
                  "Fixture.X=320", "Fixture.Y=240", "Area=1500")
        {
        }
    }

    public class EdgeLocation : EasyBuilderToolMgr
    {
        public EdgeLocation(EasyBuilderSystem owner)
            : base(owner, "Edge", "Edge", "Edge", true, "Locates a part by one of its straight edges.",
                  "Fixture.X=320", "Fixture.Y=240", "Fixture.Angle=0")
        {
        }
    }

    public class MeasureDistance : EasyBuilderToolMgr
    {
        public MeasureDistance(EasyBuilderSystem owner)
            : base(owner, "Distance", "Distance", "Measurement", false, "Measures the distance between two features.",
                  "Distance=50", "Pass=1")
        {
        }
    }

    public class MeasureBrightness : EasyBuilderToolMgr
    {
        public MeasureBrightness(EasyBuilderSystem owner)
            : base(owner, "Brightness", "Brightness", "Presence/Absence", false, "Checks the mean brightness of a region.",
                  "Brightness=128", "Pass=1")
        {
        }
    }

    /// <summary>
    /// The editor's view of one sensor connection: its CvsInSight, the job's tools and the kinds
    /// of tools that can be added. Its events have the system as sender.
    /// </summary>
    public class EasyBuilderSystem
    {
        private readonly Dictionary<CvsJobTool, EasyBuilderTool> tools = new Dictionary<CvsJobTool, EasyBuilderTool>();
        private CvsInSight inSight;
        private CvsJob job;

        public EasyBuilderSystem()
        {
            ToolManagers = new IEasyBuilderToolMgr[]
            {
                new PatMaxSinglePatternLocation(this), new BlobLocation(this), new EdgeLocation(this),
                new MeasureDistance(this), new MeasureBrightness(this),
            };
            ToolCategories = new[]
            {
                new ToolCategory("Pattern", "Tools that find a part by a trained pattern."),
                new ToolCategory("Blob", "Tools that find a part by its area of dark or light pixels."),
                new ToolCategory("Edge", "Tools that find a part by its edges."),
                new ToolCategory("Measurement", "Tools that measure distances between features."),
                new ToolCategory("Presence/Absence", "Tools that tell whether a feature is there."),
            };
        }

        /// <summary>Raised when the sensor's job is replaced, cleared or saved under a new name.</summary>
        public event EventHandler EasyBuilderJobChanged;

        /// <summary>Raised when a tool is added to or removed from the job.</summary>
        public event EventHandler ToolsChanged;

        /// <summary>Raised when the job's results change (an acquisition, accepted spreadsheet edits).</summary>
        public event EventHandler ResultsChanged;

        /// <summary>Raised when the sensor's state changes (connected, online, offline).</summary>
        public event EventHandler InSightStateChanged;

        /// <summary>The folder that the host add-in names for further tool assemblies.</summary>
        public static string AdditionalAddInLocation { get; set; }

        public CvsInSight InSight
        {
            get
            {
                return inSight;
            }
            internal set
            {
                if (inSight != null)
                {
                    inSight.JobChanged -= InSight_JobChanged;
                    inSight.StateChanged -= InSight_StateChanged;
                }
                inSight = value;
                if (inSight != null)
                {
                    inSight.JobChanged += InSight_JobChanged;
                    inSight.StateChanged += InSight_StateChanged;
                }
                HookJob();
            }
        }

        /// <summary>The sensor's job; null when not connected.</summary>
        public CvsJob Job => inSight?.Job;

        public IEnumerable<IEasyBuilderToolMgr> ToolManagers { get; }

        public IEnumerable<ToolCategory> ToolCategories { get; }

        /// <summary>The job's tools, in job order.</summary>
        public IEnumerable<EasyBuilderTool> Tools => Job?.Tools.Select(GetTool).ToList() ?? new List<EasyBuilderTool>();

        internal ICalibrationManagerFilter CalibrationFilter { get; set; }

        /// <summary>The calibration chosen in the Locate step.</summary>
        public string Calibration { get; set; } = "None";

        internal CvsInSightDisplay Display { get; set; }

        public EasyBuilderTool GetTool(CvsJobTool jobTool)
        {
            if (!tools.TryGetValue(jobTool, out EasyBuilderTool tool))
            {
                tool = new EasyBuilderTool(jobTool, ToolManagers.FirstOrDefault(m => m.GetType().Name == jobTool.ToolType));
                tools.Add(jobTool, tool);
            }
            return tool;
        }

        /// <summary>Adds a tool of the manager's kind to the job (program mode only).</summary>
        public EasyBuilderTool AddTool(IEasyBuilderToolMgr manager)
        {
            var kind = (EasyBuilderToolMgr)manager;
            return InsertCopy(kind.CreateTemplate(), kind.BaseName);
        }

        /// <summary>Adds a copy of the tool under a new, unique name (program mode only).</summary>
        public EasyBuilderTool InsertCopy(CvsJobTool source, string baseName)
        {
            CvsJob current = EditableJob();
            string name = ToolNameValidator.UniqueName(current.Tools.Select(t => t.Name), baseName);
            CvsJobTool tool = CopyTool(source, name);
            current.Tools.Add(tool);
            OnToolsChanged();
            return GetTool(tool);
        }

        public void RemoveTool(EasyBuilderTool tool)
        {
            if (EditableJob().Tools.Remove(tool.JobTool))
            {
                tools.Remove(tool.JobTool);
                OnToolsChanged();
            }
        }

        /// <summary>A copy of the tool named name, its result tags renamed with it.</summary>
        public static CvsJobTool CopyTool(CvsJobTool source, string name)
        {
            var tool = new CvsJobTool(name, source.ToolType);
            foreach (CvsResultTag r in source.Results)
            {
                tool.Results.Add(new CvsResultTag(name + r.Name.Substring(source.Name.Length), r.IsString,
                    (string[])r.Values.Clone(), r.DependsOnA0));
            }
            return tool;
        }

        /// <summary>
        /// Moves handler from the old system's EasyBuilderJobChanged, ToolsChanged and ResultsChanged (and
        /// InSightStateChanged, where it had it) to the new system's; withState hooks InSightStateChanged too.
        /// </summary>
        internal static void Follow(ref EasyBuilderSystem system, EasyBuilderSystem value, EventHandler handler, bool withState)
        {
            if (system != null)
            {
                system.EasyBuilderJobChanged -= handler;
                system.ToolsChanged -= handler;
                system.ResultsChanged -= handler;
                system.InSightStateChanged -= handler;
            }
            system = value;
            if (system != null)
            {
                system.EasyBuilderJobChanged += handler;
                system.ToolsChanged += handler;
                system.ResultsChanged += handler;
                if (withState)
                {
                    system.InSightStateChanged += handler;
                }
            }
        }

        internal void OnJobChanged() => EasyBuilderJobChanged?.Invoke(this, EventArgs.Empty);

        private void OnToolsChanged() => ToolsChanged?.Invoke(this, EventArgs.Empty);

        private CvsJob EditableJob()
        {
            if (inSight == null || inSight.State == CvsInSightState.NotConnected)
            {
                throw new CvsNotConnectedException();
            }
            if (inSight.State != CvsInSightState.Offline)
            {
                throw new CvsNotOfflineException();
            }
            return inSight.Job;
        }

        private void HookJob()
        {
            CvsJob.Follow(ref job, inSight?.Job, Job_Changed);
            tools.Clear();
        }

        private void InSight_JobChanged(object sender, EventArgs e)
        {
            HookJob();
            OnJobChanged();
        }

        private void InSight_StateChanged(object sender, EventArgs e) => InSightStateChanged?.Invoke(this, EventArgs.Empty);

        private void Job_Changed(object sender, EventArgs e) => ResultsChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace Cognex.InSight.EZBuilderView.Validation
{
    /// <summary>Rules for the names of tools in a job.</summary>
    public static class ToolNameValidator
    {
        /// <summary>baseName_n with the smallest n (from 1) that no taken name uses.</summary>
        public static string UniqueName(IEnumerable<string> taken, string baseName)
        {
            var names = new HashSet<string>(taken, StringComparer.OrdinalIgnoreCase);
            for (int n = 1; ; n++)
            {
                string name = baseName + "_" + n.ToString(CultureInfo.InvariantCulture);
                if (!names.Contains(name))
                {
                    return name;
                }
            }
        }

        /// <summary>The name without its "_n" number: Pattern_2 gives Pattern.</summary>
        public static string BaseName(string toolName)
        {
            int i = toolName.LastIndexOf('_');
            return i > 0 && toolName.Substring(i + 1).All(char.IsDigit) && i < toolName.Length - 1 ? toolName.Substring(0, i) : toolName;
        }
    }
}
