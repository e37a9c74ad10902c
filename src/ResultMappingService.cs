using Cognex.InSight;
using Cognex.InSight.Controls.Display.EZBuilder;
using RobotStudio.Services.Rapid.Language;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IntegratedVision
{
    /// <summary>
    /// Keeps the result mapping of each connected camera's job and gives the mapping control the
    /// job's results. A tag is named "Group.Result": the group is the tool, the result one of its
    /// results; the further elements of a result with several are "Result[1]", "Result[2]", ...
    /// </summary>
    public class ResultMappingService
    {
        public static ResultMappingService Instance { get; } = new ResultMappingService();

        public event EventHandler BeforeSaveExecute;
        public event EventHandler InSightStateChanged;
        public event EventHandler<JobConfirmationEventArgs> JobConfirmation;
        public event EventHandler ResultsChanged;
        public event EventHandler ToolNameChanged;

        private Dictionary<EasyBuilderSystem, ResultMapping> Mappings { get; } = new Dictionary<EasyBuilderSystem, ResultMapping>();

        private ResultMappingService()
        {
            IntegratedVisionCommands.BeforeSaveExecute += (sender, e) =>
                BeforeSaveExecute?.Invoke(IntegratedVisionCommands.EasyBuilderControls?.EZDisplay?.EZSystem, e);
        }

        /// <summary>Takes a connected camera's system: its events are passed on with the system as sender.</summary>
        internal void AddSystem(EasyBuilderSystem system)
        {
            system.InSightStateChanged += System_InSightStateChanged;
            system.ResultsChanged += System_ResultsChanged;
            system.EasyBuilderJobChanged += System_EasyBuilderJobChanged;
            system.ToolsChanged += System_ToolsChanged;
            Mappings[system] = null;
        }

        internal void RemoveSystem(EasyBuilderSystem system)
        {
            if (system == null || !Mappings.Remove(system))
            {
                return;
            }

            system.InSightStateChanged -= System_InSightStateChanged;
            system.ResultsChanged -= System_ResultsChanged;
            system.EasyBuilderJobChanged -= System_EasyBuilderJobChanged;
            system.ToolsChanged -= System_ToolsChanged;
        }

        public void Shutdown()
        {
            foreach (EasyBuilderSystem system in Mappings.Keys.ToList())
            {
                RemoveSystem(system);
            }
        }

        /// <summary>Reads the mapping stored in the camera job, or starts an empty one.</summary>
        public void InitMapping(EasyBuilderSystem system)
        {
            string stored = system.InSight.Job?.MappingData;
            ResultMapping mapping = string.IsNullOrEmpty(stored) ? new ResultMapping(new List<ItemType>()) : ResultMapping.Deserialize(stored);
            mapping.ItemTypes = mapping.ItemTypes ?? new List<ItemType>();
            Mappings[system] = mapping;
        }

        public ResultMapping GetMapping(EasyBuilderSystem system)
        {
            if (!Mappings.TryGetValue(system, out ResultMapping mapping) || mapping == null)
            {
                InitMapping(system);
            }

            return Mappings[system];
        }

        /// <summary>Stores the mapping in the camera job, so that it is saved with the job.</summary>
        public void ApplyMappingToCamera(EasyBuilderSystem system)
        {
            system.InSight.Job.MappingData = GetMapping(system).Serialize();
        }

        /// <summary>True when every tag that the mapping names still exists in the job.</summary>
        public bool VerifyMapping(EasyBuilderSystem system)
        {
            return GetMapping(system).GetTags().All(tag => FindElement(system, GroupName(tag), ResultName(tag), out _) != null);
        }

        /// <summary>A valid RAPID name that no item type of the mapping has yet.</summary>
        public string CreateItemTypeName(EasyBuilderSystem system)
        {
            List<ItemType> itemTypes = GetMapping(system).ItemTypes;
            for (int i = 1; ; i++)
            {
                string name = "itemType" + i;
                if (RapidLanguageUtils.IsValidRapidName(name) && !itemTypes.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return name;
                }
            }
        }

        public void AddItemTypeToMapping(EasyBuilderSystem system, ItemType itemType) => GetMapping(system).ItemTypes.Add(itemType);

        public void RemoveItemTypeFromMapping(EasyBuilderSystem system, ItemType itemType) => GetMapping(system).ItemTypes.Remove(itemType);

        /// <summary>Per data type, the groups (tools) that have results of that type.</summary>
        public IDictionary<Component.DataTypes, IEnumerable<string>> GetGroups(EasyBuilderSystem system)
        {
            List<CvsJobTool> tools = system.InSight.Job?.Tools ?? new List<CvsJobTool>();
            return new Dictionary<Component.DataTypes, IEnumerable<string>>
            {
                [Component.DataTypes.Num] = tools.Where(t => t.Results.Any(r => !r.IsString)).Select(t => t.Name).ToList(),
                [Component.DataTypes.String] = tools.Where(t => t.Results.Any(r => r.IsString)).Select(t => t.Name).ToList(),
            };
        }

        /// <summary>Each result of the group of this type, with the names of its further elements.</summary>
        public IDictionary<string, List<string>> GetGroupResults(EasyBuilderSystem system, Component.DataTypes dataType, string group)
        {
            var results = new Dictionary<string, List<string>>();
            CvsJobTool tool = system.InSight.Job?.Tools.FirstOrDefault(t => t.Name == group);
            foreach (CvsResultTag tag in tool?.Results.Where(r => r.IsString == (dataType == Component.DataTypes.String)) ?? Enumerable.Empty<CvsResultTag>())
            {
                string result = ResultName(tag.Name);
                results[result] = Enumerable.Range(1, tag.Values.Length - 1).Select(i => result + "[" + i + "]").ToList();
            }

            return results;
        }

        public CvsResultTag GetTag(EasyBuilderSystem system, string group, string result) => FindElement(system, group, result, out _);

        /// <summary>True when the result changes with each acquired image (cell A0).</summary>
        public bool DependsOnA0(EasyBuilderSystem system, string group, string result) => DependsOnA0(system, GetTag(system, group, result));

        public bool DependsOnA0(EasyBuilderSystem system, CvsResultTag tag) => tag?.DependsOnA0 == true;

        /// <summary>The result's current value as text; numbers with at most three decimals when formatted.</summary>
        public string GetTagText(EasyBuilderSystem system, string group, string result, bool formatted)
        {
            CvsResultTag tag = FindElement(system, group, result, out int index);
            if (tag == null)
            {
                return string.Empty;
            }

            string text = tag.Values[index];
            if (formatted && !tag.IsString && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                text = number.ToString("0.###", CultureInfo.InvariantCulture);
            }

            return text;
        }

        public static string TagName(string group, string result) => group + "." + result;

        public static string GroupName(string tagText)
        {
            int dot = tagText.IndexOf('.');
            return dot < 0 ? tagText : tagText.Substring(0, dot);
        }

        public static string ResultName(string tagText)
        {
            int dot = tagText.IndexOf('.');
            return dot < 0 ? string.Empty : tagText.Substring(dot + 1);
        }

        /// <summary>The tag of "Result" or "Result[i]" in the group, with the element's index; null when there is none.</summary>
        private static CvsResultTag FindElement(EasyBuilderSystem system, string group, string result, out int index)
        {
            index = 0;
            int bracket = result.EndsWith("]") ? result.LastIndexOf('[') : -1;
            if (bracket > 0 && !int.TryParse(result.Substring(bracket + 1, result.Length - bracket - 2), out index))
            {
                return null;
            }

            CvsResultTag tag = system.InSight.Job?.FindTag(TagName(group, bracket > 0 ? result.Substring(0, bracket) : result));
            return tag != null && index >= 0 && index < tag.Values.Length ? tag : null;
        }

        private void System_InSightStateChanged(object sender, EventArgs e) => InSightStateChanged?.Invoke(sender, e);

        private void System_ResultsChanged(object sender, EventArgs e) => ResultsChanged?.Invoke(sender, e);

        private void System_ToolsChanged(object sender, EventArgs e) => ToolNameChanged?.Invoke(sender, e);

        /// <summary>A job that is loaded or made new replaces the mapping with the one it holds.</summary>
        private void System_EasyBuilderJobChanged(object sender, EventArgs e)
        {
            var system = (EasyBuilderSystem)sender;
            InitMapping(system);
            JobConfirmation?.Invoke(system, new JobConfirmationEventArgs(false));
        }
    }
}
