// Stand-in for the host program: options file, log, message boxes, sorters, RAPID rules and the local data folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio
{
    /// <summary>
    /// Option values by group and key, kept as typed values (bool, numbers, string, string[]) in
    /// Options.xml under ApiConfiguration.LocalAppDataDirectory. Defaults live in memory only.
    /// </summary>
    public static class Options
    {
        private static readonly Dictionary<(string, string), object> values = new Dictionary<(string, string), object>();
        private static readonly Dictionary<(string, string), object> defaults = new Dictionary<(string, string), object>();
        private static string loadedFrom;

        /// <summary>The user interface language as a two-letter code.</summary>
        public static string Language => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        private static string FilePath => Path.Combine(ApiConfiguration.LocalAppDataDirectory, "Options.xml");

        public static object GetValue(string group, string key)
        {
            Load();
            return Copy(values.TryGetValue((group, key), out object value) ? value : GetDefaultValue(group, key));
        }

        public static void SetValue(string group, string key, object value)
        {
            Load();
            values[(group, key)] = Copy(value);
            new XElement("options", values.Select(v => ToXml(v.Key.Item1, v.Key.Item2, v.Value))).Save(FilePath);
        }

        public static object GetDefaultValue(string group, string key)
        {
            return Copy(defaults.TryGetValue((group, key), out object value) ? value : null);
        }

        public static void SetDefaultValue(string group, string key, object value)
        {
            defaults[(group, key)] = Copy(value);
        }

        private static object Copy(object value) => value is Array array ? array.Clone() : value;

        private static void Load()
        {
            string path = FilePath;
            if (path == loadedFrom)
            {
                return;
            }

            loadedFrom = path;
            values.Clear();
            if (File.Exists(path))
            {
                foreach (XElement e in XElement.Load(path).Elements("value"))
                {
                    values[((string)e.Attribute("group"), (string)e.Attribute("key"))] = FromXml(e);
                }
            }
        }

        private static XElement ToXml(string group, string key, object value)
        {
            var e = new XElement("value", new XAttribute("group", group), new XAttribute("key", key));
            if (value is string[] items)
            {
                e.SetAttributeValue("type", "string[]");
                e.Add(items.Select(i => new XElement("item", i)));
            }
            else if (value != null)
            {
                e.SetAttributeValue("type", value.GetType().FullName);
                e.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            return e;
        }

        private static object FromXml(XElement e)
        {
            string type = (string)e.Attribute("type");
            if (type == null)
            {
                return null;
            }

            if (type == "string[]")
            {
                return e.Elements("item").Select(i => i.Value).ToArray();
            }

            return Convert.ChangeType(e.Value, Type.GetType(type), CultureInfo.InvariantCulture);
        }
    }

    public enum LogMessageSeverity
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }

    public class LogMessage
    {
        public LogMessage(string text, string category, LogMessageSeverity severity)
        {
            Text = text;
            Category = category;
            Severity = severity;
        }

        public string Text { get; }
        public string Category { get; }
        public LogMessageSeverity Severity { get; }

        public override string ToString() => $"{Severity} [{Category}] {Text}";
    }

    public class ExceptionLogMessage : LogMessage
    {
        public ExceptionLogMessage(string text, string category, Exception exception)
            : base(text, category, LogMessageSeverity.Error)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public override string ToString() => base.ToString() + ": " + Exception?.GetType().Name + ": " + Exception?.Message;
    }

    /// <summary>The host's output log. MessageAdded tells every listener (the Output window, the host example, tests).</summary>
    public static class Logger
    {
        public static event Action<LogMessage> MessageAdded;

        public static void AddMessage(LogMessage msg, bool bringToFront = false)
        {
            // The bringToFront argument is ignored in this stub, so the message only reaches the
            // MessageAdded listeners, while RobotStudio's logger can also bring its Output window
            // to the front when asked.
            MessageAdded?.Invoke(msg);
        }
    }
}

namespace ABB.Robotics.RobotStudio.UI
{
    public static class UIServices
    {
        /// <summary>Compares as people read: runs of digits by their number ("6.10" after "6.9"), letters ignoring case.</summary>
        public static int NaturalOrderSorter(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                int c;
                if (IsDigit(x[i]) && IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && IsDigit(x[i])) i++;
                    while (j < y.Length && IsDigit(y[j])) j++;
                    string a = x.Substring(si, i - si).TrimStart('0'), b = y.Substring(sj, j - sj).TrimStart('0');
                    c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                }
                else
                {
                    c = char.ToUpperInvariant(x[i++]).CompareTo(char.ToUpperInvariant(y[j++]));
                }

                if (c != 0)
                {
                    return c;
                }
            }

            int rest = (x.Length - i).CompareTo(y.Length - j);
            return rest != 0 ? rest : string.CompareOrdinal(x, y);
        }

        public static int ReverseNaturalOrderSorter(string x, string y) => NaturalOrderSorter(y, x);

        private static bool IsDigit(char c) => c >= '0' && c <= '9';
    }
}

namespace ABBInternal.GUISupport
{
    public static class Images
    {
        private static Bitmap warning;

        public static Bitmap Warning => warning ?? (warning = SystemIcons.Warning.ToBitmap());
    }

    /// <summary>The host's message boxes.</summary>
    public static class ShellTaskDialog
    {
        /// <summary>When set (tests), answers each message from its text instead of showing a box.</summary>
        public static Func<string, DialogResult> Answer { get; set; }

        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Answer != null ? Answer(text) : MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult ShowHideableMessage(string text, string caption, MessageBoxButtons buttons, string messageId, MessageBoxIcon icon)
        {
            return ShowMessage(text, caption, buttons, icon);
        }
    }
}

namespace RobotStudio.API.Internal
{
    public static class ApiConfiguration
    {
        private static string directory;

        /// <summary>The host's folder under the local application data folder (created on use); tests may point it elsewhere.</summary>
        public static string LocalAppDataDirectory
        {
            get
            {
                string dir = directory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IntegratedVisionHost");
                Directory.CreateDirectory(dir);
                return dir;
            }
            set { directory = value; }
        }
    }
}

namespace RobotStudio.Services.Rapid.Language
{
    public static class RapidLanguageUtils
    {
        private static readonly HashSet<string> reservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ALIAS", "AND", "BACKWARD", "CASE", "CONNECT", "CONST", "DEFAULT", "DIV", "DO", "ELSE", "ELSEIF",
            "ENDFOR", "ENDFUNC", "ENDIF", "ENDMODULE", "ENDPROC", "ENDRECORD", "ENDTEST", "ENDTRAP", "ENDWHILE",
            "ERROR", "EXIT", "FALSE", "FOR", "FROM", "FUNC", "GOTO", "IF", "INOUT", "LOCAL", "MOD", "MODULE",
            "NOSTEPIN", "NOT", "NOVIEW", "OR", "PERS", "PROC", "RAISE", "READONLY", "RECORD", "RETRY", "RETURN",
            "STEP", "SYSMODULE", "TASK", "TEST", "THEN", "TO", "TRAP", "TRUE", "TRYNEXT", "UNDO", "VAR",
            "VIEWONLY", "WHILE", "WITH", "XOR"
        };

        public static Encoding IsoLatin1Encoding { get; } = Encoding.GetEncoding(28591);

        /// <summary>A RAPID identifier: a letter, then letters, digits or '_', at most 32 characters, not a reserved word.</summary>
        public static bool IsValidRapidName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 32 && IsLetter(name[0])
                && name.All(c => IsLetter(c) || (c >= '0' && c <= '9') || c == '_')
                && !reservedWords.Contains(name);
        }

        /// <summary>A RAPID string value: at most 80 characters, each a printable ISO 8859-1 character.</summary>
        public static bool IsValidRapidString(string value)
        {
            return value != null && value.Length <= 80 && value.All(c => (c >= ' ' && c <= '~') || (c >= '\u00A0' && c <= '\u00FF'));
        }

        private static bool IsLetter(char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
    }
}
