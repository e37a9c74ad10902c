using Cognex.InSight.FirmwareUpdate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IntegratedVision
{
    public static class FirmwareServices
    {
        /// <summary>
        /// Returns the path to the plugin's firmware directory.
        /// </summary>
        internal static string FirmwarePath
        {
            get
            {
                // The Firmware folder is expected next to the plugin assembly, wherever that
                // assembly is loaded from.
                string pluginDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(pluginDirectory, "Firmware");
            }
        }

        /// <summary>
        /// Create a firmware update service instance interfacing with IntegratedVision sensors.
        /// </summary>
        internal static IFirmwareUpdateService CreateFirmwareUpdateService()
        {
            // Backups are written under the user's temporary folder, not the plugin directory.
            string backupPath = Path.Combine(Path.GetTempPath(), "IntergatedVisionBackups");
            Factory factory = new Factory();

            // Use the temporary backup directory for both backup paths
            factory.SetOptions(
                CognexLanguage.English,
                null /*Dispatcher of WinForm*/,
                backupPath,
                backupPath,
                null);

            return factory.CreateFirmwareUpdateService(
                Cognex.Cnx.Net.Implementation.Attributes.CnxNetworkDeviceType.IntegratedVisionLtd);
        }

        /// <summary>
        /// Returns a list of firmware directories.
        /// </summary>
        internal static IEnumerable<string> GetInstalledVersionFolders()
        {
            // Yields folder names only, not full paths. GetDirectories throws
            // DirectoryNotFoundException when the Firmware folder does not exist.
            DirectoryInfo dirInfo = new DirectoryInfo(FirmwarePath);
            return dirInfo.GetDirectories().Select(subDir => subDir.Name);
        }

        /// <summary>
        /// Returns the latest version folder.
        /// </summary>
        internal static string GetLatestVersionFolder()
        {
            List<string> folders = GetInstalledVersionFolders().ToList();
            // Natural-order sort, so the last entry is taken as the latest. LastOrDefault returns
            // null when no version folder is installed.
            folders.Sort(ABB.Robotics.RobotStudio.UI.UIServices.NaturalOrderSorter);

            return folders.LastOrDefault();
        }
    }
}
