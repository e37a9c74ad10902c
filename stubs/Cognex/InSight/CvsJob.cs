// Stand-in for the vision library: the job a sensor holds, its tools and their result tags, kept in a job file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Cognex.InSight
{
    public class CvsJob
    {
        public List<CvsJobTool> Tools { get; } = new List<CvsJobTool>();

        /// <summary>The result mapping stored in the job by its user (plain text, may be null).</summary>
        public string MappingData { get; set; }

        /// <summary>The job file this job was last loaded from or saved to; null for a new job.</summary>
        public string FileName { get; set; }

        public event EventHandler Changed;

        public void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        /// <summary>Moves handler from the old job's Changed to the new job's.</summary>
        internal static void Follow(ref CvsJob job, CvsJob value, EventHandler handler)
        {
            if (job != null)
            {
                job.Changed -= handler;
            }
            job = value;
            if (job != null)
            {
                job.Changed += handler;
            }
        }

        public IEnumerable<CvsResultTag> Tags => Tools.SelectMany(t => t.Results);

        public CvsResultTag FindTag(string name) => Tags.FirstOrDefault(t => t.Name == name);

        public static CvsJob Load(string path)
        {
            var job = new CvsJob { FileName = path };
            XElement root = XDocument.Load(path).Root;
            foreach (XElement t in root.Elements("tool"))
            {
                var tool = new CvsJobTool((string)t.Attribute("name"), (string)t.Attribute("type"));
                foreach (XElement r in t.Elements("result"))
                {
                    tool.Results.Add(new CvsResultTag(tool.Name + "." + (string)r.Attribute("name"),
                        (string)r.Attribute("type") == "string",
                        ((string)r.Attribute("values") ?? string.Empty).Split(';'),
                        (bool?)r.Attribute("dependsOnA0") ?? true));
                }
                job.Tools.Add(tool);
            }
            job.MappingData = (string)root.Element("mapping");
            return job;
        }

        public void Save(string path)
        {
            var root = new XElement("job", Tools.Select(t => new XElement("tool",
                new XAttribute("name", t.Name), new XAttribute("type", t.ToolType),
                t.Results.Select(r => new XElement("result",
                    new XAttribute("name", r.Name.Substring(t.Name.Length + 1)),
                    new XAttribute("type", r.IsString ? "string" : "num"),
                    new XAttribute("dependsOnA0", r.DependsOnA0),
                    new XAttribute("values", string.Join(";", r.Values)))))));
            if (MappingData != null)
            {
                root.Add(new XElement("mapping", new XCData(MappingData)));
            }
            new XDocument(root).Save(path);
            FileName = path;
        }

        /// <summary>
        /// Runs the job on a newly acquired image: each numeric result that depends on the image
        /// (A0) moves by a small step, the way a part shifts between two images.
        /// </summary>
        public void Acquire(int imageNumber)
        {
            foreach (CvsResultTag tag in Tags.Where(t => t.DependsOnA0 && !t.IsString))
            {
                for (int i = 0; i < tag.Values.Length; i++)
                {
                    double.TryParse(tag.Values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
                    double step = ((imageNumber * 7 + i * 3 + tag.Name.Length) % 11 - 5) / 10.0;
                    tag.Values[i] = Math.Round(v + step, 3).ToString(CultureInfo.InvariantCulture);
                }
            }
            OnChanged();
        }
    }

    public class CvsJobTool
    {
        public CvsJobTool(string name, string toolType)
        {
            Name = name;
            ToolType = toolType;
        }

        public string Name { get; set; }

        /// <summary>The tool manager's type name, such as PatMaxSinglePatternLocation.</summary>
        public string ToolType { get; }

        public List<CvsResultTag> Results { get; } = new List<CvsResultTag>();
    }

    /// <summary>
    /// One result of a tool. Its name is "Tool.Result"; a result with several elements (one per
    /// found part) holds one value per element.
    /// </summary>
    public class CvsResultTag
    {
        public CvsResultTag(string name, bool isString, string[] values, bool dependsOnA0)
        {
            Name = name;
            IsString = isString;
            Values = values;
            DependsOnA0 = dependsOnA0;
        }

        public string Name { get; set; }

        public bool IsString { get; }

        public string[] Values { get; }

        /// <summary>True when the result changes with each acquired image (cell A0).</summary>
        public bool DependsOnA0 { get; }
    }
}
