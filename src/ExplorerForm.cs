/*
 * Acts as the hidden explorer host that the Cognex In-Sight plugin requires. The constructor first
 * loads the option settings, creating defaults if no options file exists yet. It then initializes
 * the plugin with the network monitor and keeps the enumerator the plugin returns. Most interface
 * members are empty or return null or empty lists. The members that do real work handle the
 * options table, credentials, enumerators, and the Closing and Closed event forwarding.
 * SetUsernameAndPassword changes Options only in memory until SaveOptions writes them out.
 */
using Cognex.Explorer;
using Cognex.Explorer.InSight;
using Cognex.Explorer.InSight.JobView;
using Cognex.InSight.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;

namespace IntegratedVision
{
    /// <summary>
    /// Form implementing the Cognex explorer interface required by the In-Sight plugin.
    /// </summary>
    public class ExplorerForm : Form, ICvsExplorer
    {
        private IContainer components;

        // Variables for Options.
        public ExplorerOptions Options { get; private set; }
        /// <summary>
        /// These start as empty strings, so they are never null before SetUsernameAndPassword runs.
        /// </summary>
        public string Username { get; private set; } = string.Empty;
        public string Password { get; private set; } = string.Empty;
        public bool RememberPassword { get; private set; }

        // Events
        public event EventHandler InitializationCompleted;
        public event EventHandler FirmwareUpdateInitializing;
        public event EventHandler FirmwareUpdateCompleted;
        public event EventHandler HostTableChanged;
        public event EventHandler RemoteSubnetsChanged;

        //////////////
        // Properties for ICvsExplorer implementation.
        //////////////

        /// <summary>Enumerators to be referenced by other Cognex DLLs.</summary>
        private List<CvsInSightEnumerator> InsightEnumerators { get; } = new List<CvsInSightEnumerator>();

        /// <summary>
        /// This exposes the same list instance the constructor adds to, so callers see the plugin's
        /// enumerator.
        /// </summary>
        public IList DeviceEnumerators
        {
            get { return InsightEnumerators; }
        }

        /// <summary>CvsInSightPlugin to be referenced by other Cognex DLLs.</summary>
        private CvsInSightPlugin PluginInSight { get; } = new CvsInSightPlugin();

        public IList DeviceViews
        {
            // A new empty list is built on every call, so adding to the result has no effect on
            // this form.
            get { return new ArrayList(); }
        }

        /// <summary>Option Pages to be referenced by other Cognex DLLs.</summary>
        public IList OptionsControls
        {
            get { return new ArrayList(); }
        }

        public ExplorerForm(CvsNetworkMonitor networkMonitor)
        {
            InitializeComponent();
            // Options must be set before InitializePlugin, which receives this form and can query
            // GetExplorerOptions.
            ReadOptions();  // Read the option settings beforehand, because Options are needed for InitializePlugin

            // Create a CvsInSightEnumerator.
            CvsInSightEnumerator enumerator =
                    PluginInSight.InitializePlugin(this, networkMonitor);

            // The enumerator is pointed back at this form as its explorer context before it is
            // stored.
            enumerator.ExplorerContext = this;

            InsightEnumerators.Add(enumerator);
        }

        /// <summary>
        /// The interface events forward to the Form's own Closing and Closed events, so handlers
        /// added through ICvsExplorer fire when this form closes.
        /// </summary>
        event CancelEventHandler ICvsExplorer.Closing
        {
            add { Closing += value; }
            remove { Closing -= value; }
        }

        event EventHandler ICvsExplorer.Closed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }

        public void ChangeActiveClassicUser(object activeUser)
        {
            // Not Used
        }

        public void CloseSplashScreen()
        {
            // Not Used
        }

        /// <summary>
        /// Only public instance properties declared directly on ExplorerOptions are copied, not
        /// inherited ones. Each becomes a key named after the property, holding its current value
        /// in Options.
        /// </summary>
        public Hashtable GetExplorerOptions()
        {
            var result = new Hashtable();
            var properties = typeof(ExplorerOptions).GetProperties(
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (PropertyInfo propInfo in properties)
            {
                result.Add(propInfo.Name, propInfo.GetValue(Options, null));
            }
            return result;
        }

        public void RegisterPluginOptions(Type optionsClassType, string name)
        {
            // Not Used
        }

        public object GetPluginOptions(Type optionsClassType, string name)
        {
            return null; // Not Used
        }

        public Form ShowView(ICvsDevice sensor, string viewName, Hashtable specialOptions)
        {
            return null; // Not Used
        }

        public Form CreateView(ICvsDevice sensor, string viewName)
        {
            return null; // Not Used
        }

        public Form FindView(ICvsDevice sensor, string viewName)
        {
            return null; // Not Used
        }

        public void ConnectView(Form view, bool reconnect)
        {
            // Not Used
        }

        public Form[] FindViews(ICvsDevice sensor)
        {
            // This returns an empty array rather than null.
            return new Form[0]; // Not Used
        }

        public void AddEnumeratorToTree(ICvsDeviceEnumerator enumerator, int sortOrder)
        {
            // Not Used
        }

        public void RemoveEnumeratorFromTree(ICvsDeviceEnumerator enumerator)
        {
            // Not Used
        }

        public void SaveToolBarButtonVisibility()
        {
            // Not Used
        }

        public void LoadToolBarButtonVisibility(Dictionary<string, bool> defaultVisibility)
        {
            // Not Used
        }

        public void RefreshTree()
        {
            // Not Used
        }

        public void UpdateNetworkTree(string oldSensorID, string newSensorID, bool connected)
        {
            // Not Used
        }

        /// <summary>
        /// The username is always stored in Options. With encrypted false, StartupPassword2 is left
        /// as it was. With encrypted true and rememberPassword false, StartupPassword2 is cleared
        /// to an empty string.
        /// </summary>
        public void SetUsernameAndPassword(string username, string password, bool rememberPassword = false, bool encrypted = false)
        {
            Username = username;
            Password = password;
            RememberPassword = rememberPassword;

            Options.StartupUserName = Username;
            if (encrypted)
            {
                Options.StartupPassword2 = RememberPassword ? Password : string.Empty;
            }

            Options.RememberLogonPassword = RememberPassword;
        }

        // Save the Options
        internal void SaveOptions()
        {
            Options.Write();
        }

        // Read the Options
        private void ReadOptions()
        {
            // A relative options file name is made absolute under AppDataPath, which changes the
            // static SystemOptions setting for every later reader.
            if (!Path.IsPathRooted(SystemOptions.OptionsFileName))
            {
                SystemOptions.OptionsFileName = Path.Combine(CommonFunctions.AppDataPath, SystemOptions.OptionsFileName);
            }

            // The existence check happens before ExplorerOptions.Options is read, so it records
            // whether a file was present beforehand.
            bool isExisting = File.Exists(SystemOptions.OptionsFileName);
            Options = ExplorerOptions.Options;
            if (!isExisting)
            {
                SetDefaultOptions();
            }

            // The language is copied from RobotStudio on every start, replacing any saved value.
            Options.Language = ABB.Robotics.RobotStudio.Options.Language;
        }

        /// <summary>Sets the default option settings of CognexPlugin when RobotStudio runs this version of IVPlugin First Time.</summary>
        private void SetDefaultOptions()
        {
            // Defaults are set on the emulator, job view and explorer options, then saved right
            // away.
            InSightOptions.Options.EmulatorStartupMode = EmulatorMode.Standard;
            JobViewOptions.Options.RecordFolder = Path.Combine(CommonFunctions.AppDataPath, CommonFunctions.DEFAULT_RECORD_FOLDER);
            Options.BackupDirectory = Path.Combine(CommonFunctions.AppDataPath, "Backups");
            Options.AdminPassword = string.Empty;
            Options.StartupUserName = "admin";
            Options.StartupPassword2 = string.Empty;
            Options.RememberLogonPassword = false;

            SaveOptions();
        }

        /// <summary>Cleans up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a fixed form with no minimize or maximize box, no icon and no taskbar entry.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExplorerForm));
            SuspendLayout();

            // ExplorerForm
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExplorerForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
        }
    }
}
