// Stand-in for the vision library: the explorer's interfaces and its options (kept in an XML options file), the sensor plug-in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Cognex.Explorer.InSight;
using Cognex.Explorer.InSight.JobView;
using Cognex.InSight.Net;

namespace Cognex.Explorer
{
    /// <summary>The application that hosts the plug-ins: its options, its logon user and its lifetime.</summary>
    public interface ICvsExplorer
    {
        event CancelEventHandler Closing;
        event EventHandler Closed;
        ExplorerOptions Options { get; }
        string Username { get; }
        string Password { get; }
        bool RememberPassword { get; }
        void SetUsernameAndPassword(string username, string password, bool rememberPassword = false, bool encrypted = false);
    }

    public interface ICvsDevice
    {
    }

    public interface ICvsDeviceEnumerator
    {
    }

    public static class SystemOptions
    {
        /// <summary>The options file; a relative name is relative to the current folder.</summary>
        public static string OptionsFileName { get; set; } = "ExplorerOptions.xml";
    }

    public class ExplorerOptions
    {
        internal ExplorerOptions()
        {
        }

        /// <summary>
        /// The options, read from SystemOptions.OptionsFileName on first use when that file exists
        /// (and again once the file name changes); defaults otherwise.
        /// </summary>
        public static ExplorerOptions Options => OptionsFile.Explorer;

        public bool RememberLogonPassword { get; set; }

        public string StartupUserName { get; set; } = "admin";

        public string StartupPassword2 { get; set; } = string.Empty;

        /// <summary>The user interface language (a two-letter code such as "en").</summary>
        public string Language { get; set; } = "en";

        public string BackupDirectory { get; set; } = string.Empty;

        public string AdminPassword { get; set; } = string.Empty;

        /// <summary>Writes these options, the InSightOptions and the JobViewOptions to the options file.</summary>
        public void Write() => OptionsFile.Write();
    }

    /// <summary>The options file: one XML element per options class, one attribute per property.</summary>
    internal static class OptionsFile
    {
        private static readonly object Sync = new object();
        private static string loadedFrom;
        private static ExplorerOptions explorer;
        private static InSightOptions inSight;
        private static JobViewOptions jobView;

        internal static ExplorerOptions Explorer => Load().explorer;

        internal static InSightOptions InSight => Load().inSight;

        internal static JobViewOptions JobView => Load().jobView;

        internal static void Write()
        {
            lock (Sync)
            {
                string file = Path.GetFullPath(SystemOptions.OptionsFileName);
                Load();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XDocument(new XElement("options", ToXml("explorer", explorer), ToXml("inSight", inSight),
                    ToXml("jobView", jobView))).Save(file);
            }
        }

        private static (ExplorerOptions explorer, InSightOptions inSight, JobViewOptions jobView) Load()
        {
            lock (Sync)
            {
                string file = SystemOptions.OptionsFileName;
                if (file != loadedFrom)
                {
                    loadedFrom = file;
                    explorer = new ExplorerOptions();
                    inSight = new InSightOptions();
                    jobView = new JobViewOptions();
                    if (File.Exists(file))
                    {
                        XElement root = XDocument.Load(file).Root;
                        Read(root.Element("explorer"), explorer);
                        Read(root.Element("inSight"), inSight);
                        Read(root.Element("jobView"), jobView);
                    }
                }
                return (explorer, inSight, jobView);
            }
        }

        private static IEnumerable<PropertyInfo> Properties(object options)
        {
            return options.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.CanRead && p.CanWrite);
        }

        private static XElement ToXml(string name, object options)
        {
            return new XElement(name, Properties(options).Where(p => p.GetValue(options) != null)
                .Select(p => new XAttribute(p.Name, p.GetValue(options))));
        }

        private static void Read(XElement element, object options)
        {
            foreach (PropertyInfo p in element == null ? Enumerable.Empty<PropertyInfo>() : Properties(options))
            {
                string text = (string)element.Attribute(p.Name);
                Type type = p.PropertyType;
                if (text == null || (type.IsEnum && !Enum.GetNames(type).Contains(text)))
                {
                    continue;
                }
                p.SetValue(options, type.IsEnum ? Enum.Parse(type, text) : type == typeof(bool) ? (object)(text == "true") : text);
            }
        }
    }
}

namespace Cognex.Explorer.InSight
{
    /// <summary>Camera models the emulator can play (the value is the model's number).</summary>
    public enum EmulatorMode
    {
        Standard = 0,
        IS2000M = 35,
        IS5705 = 47,
        IS7802M = 59,
        IS8505 = 66,
    }

    public class InSightOptions
    {
        internal InSightOptions()
        {
        }

        public static InSightOptions Options => OptionsFile.InSight;

        /// <summary>The model the emulator is started as.</summary>
        public EmulatorMode EmulatorStartupMode { get; set; } = EmulatorMode.Standard;

        /// <summary>The folder of the emulator program to start.</summary>
        public string CustomEmulatorPath { get; set; } = string.Empty;

        /// <summary>The folder of the emulator program used for the given model (the same one for every model).</summary>
        public string GetEmulatorPath(EmulatorMode mode) => CustomEmulatorPath ?? string.Empty;
    }

    public class CvsInSightPlugin
    {
        /// <summary>Starts the plug-in in the explorer and gives its device enumerator.</summary>
        public CvsInSightEnumerator InitializePlugin(ICvsExplorer explorer, CvsNetworkMonitor monitor)
        {
            return new CvsInSightEnumerator { ExplorerContext = explorer };
        }
    }

    public class CvsInSightEnumerator : ICvsDeviceEnumerator
    {
        public ICvsExplorer ExplorerContext { get; set; }
    }
}

namespace Cognex.Explorer.InSight.JobView
{
    public class JobViewOptions
    {
        internal JobViewOptions()
        {
        }

        public static JobViewOptions Options => OptionsFile.JobView;

        /// <summary>Default folder that recordings are written to.</summary>
        public string RecordFolder { get; set; } = string.Empty;
    }

    /// <summary>Per-display options for its filmstrip and its recorder.</summary>
    public class JobViewSensorOptions
    {
        public JobViewFilmstripOptions Filmstrip { get; } = new JobViewFilmstripOptions();

        public JobViewRecorderOptions Recorder { get; } = new JobViewRecorderOptions();
    }

    public class JobViewFilmstripOptions
    {
        /// <summary>Folder where filmstrip images are saved.</summary>
        public string SavePath { get; set; } = string.Empty;
    }

    public class JobViewRecorderOptions
    {
        /// <summary>Folder recordings are written to; starts as JobViewOptions.RecordFolder.</summary>
        public string RecordFolder { get; set; } = JobViewOptions.Options.RecordFolder;

        /// <summary>Folder recordings are played back from.</summary>
        public string PlaybackFolder { get; set; } = string.Empty;
    }
}
