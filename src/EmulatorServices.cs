using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Cognex.Explorer.InSight;
using Cognex.InSight;
using ABB.Robotics.RobotStudio.UI;

namespace IntegratedVision
{
    using System.Diagnostics;

    using Cognex.Explorer;

    using IntegratedVision.Properties;

    /// <summary>
    /// This class monitors for the start of the Cognex Emulator process and kills the process when the add-in exits.
    /// </summary>
    public class EmulatorServices
    {
        // ProcTimer is used to repetitively initiate process checks for the Cognex Emulator process
        // such that we can kill it when the Add-In exits.
        static Timer ProcTimer { get; } = new Timer();

        /// <summary>
        /// Gets a reference to the camera emulator process.
        /// </summary>
        internal static Process CameraEmulator { get; private set; }
        
        /// <summary>
        /// Initialize interval timers used to monitor for the Cognex Emulator process.
        /// </summary>
        public static void Initialize()
        {
            ProcTimer.Interval = 1000;

            // The timer is enabled before the handler is attached. This is safe only because a
            // Windows Forms timer fires on the UI thread, after this method returns.
            ProcTimer.Enabled = true;
            ProcTimer.Tick += ProcTimer_Tick;

            // Enable image sending from emulator. A key that cannot be decoded leaves image
            // sending locked and initialization goes on.
            try
            {
                UnlockImageSending();
            }
            catch (FormatException)
            {
            }

            string customEmulatorFolder = Cognex.Explorer.InSight.InSightOptions.Options.CustomEmulatorPath;
            string emulatorPath = Path.Combine(customEmulatorFolder, EmulatorExecutable);
            // The path is only repaired when the configured folder has no executable. The order
            // is: configured folder, then the newest version subfolder under EmulatorPath, then
            // EmulatorPath itself.
            if (!File.Exists(emulatorPath))
            {
                // With no version subfolders this is null. The empty fallback lets Path.Combine
                // resolve to EmulatorPath\In-Sight.exe.
                string latestVersionFolder = GetLatestVersionFolder() ?? String.Empty;

                // Get and store latest detected version
                emulatorPath = Path.Combine(EmulatorPath, latestVersionFolder, EmulatorExecutable);
                if (!File.Exists(emulatorPath))
                {
                    emulatorPath = Path.Combine(EmulatorPath, EmulatorExecutable);
                }
                // The chosen folder is stored even if that last fallback does not exist, because
                // StartEmulator reads only this option.
                InSightOptions.Options.CustomEmulatorPath = Path.GetDirectoryName(emulatorPath);
            }
        }


        /// <summary>
        /// Start the emulator process.
        /// </summary>
        public static void StartEmulator()
        {
            if (IsEmulatorStarted())
            {
                Trace.WriteLineIf(IntegratedVisionAddIn.TraceSwitch.TraceWarning, "Start Emulator - Emulator already started.");
                return;
            }

            // This always holds after the IsEmulatorStarted check above. The Exited handler is
            // still added to whatever process CameraEmulator then refers to.
            if ((CameraEmulator == null) || CameraEmulator.HasExited)
            {
                string modelArg = "-hide";


                string emulatorModel = InSightOptions.Options.EmulatorStartupMode.ToString();
                // A trailing 'l' or 'L' is trimmed from the startup mode name to get the model
                // name, so "Standardl" becomes "Standard", which then maps to adv102.
                if (Char.ToLower(emulatorModel[emulatorModel.Length - 1]) == 'l')
                {
                    emulatorModel = emulatorModel.Substring(0, emulatorModel.Length - 1);
                }
                if (emulatorModel.Equals("Standard", StringComparison.OrdinalIgnoreCase))
                {
                    emulatorModel = "adv102";
                }
                modelArg += " -model:" + emulatorModel;


                string emulatorPath = Path.Combine(InSightOptions.Options.CustomEmulatorPath, EmulatorExecutable);
                ProcessStartInfo proc = new ProcessStartInfo(emulatorPath, modelArg) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(emulatorPath) };

                IntegratedVisionAddIn.LogMessage(String.Format(Resources.InfoStartingEmulator, emulatorModel), false);
                CameraEmulator = Process.Start(proc);
            }

            // Add Exited EventHandler
            CameraEmulator.Exited += CameraEmulator_Exited;
        }

        /// <summary>
        /// Stop the emulator process and stop the timers.
        /// </summary>
        public static void Shutdown()
        {
            ProcTimer.Enabled = false;
            ProcTimer.Tick -= ProcTimer_Tick;

            StopEmulator();
        }

        /// <summary>
        /// Stop the emulator process.
        /// </summary>
        private static void StopEmulator()
        {
            IntegratedVisionAddIn.LogMessage(Resources.InfoStoppingEmulator, false);
            // A failed Kill, for example because the process already exited, is ignored so that
            // shutdown always completes.
            try
            {
                if (IsEmulatorStarted())
                {
                    CameraEmulator.Kill();
                }
            }
            catch (Exception)
            {

                // Do nothing
            }
        }

        /// <summary>
        /// Gets the path to available versions in the Emulator base folder
        /// </summary>
        /// <returns>A collection of folders that contain a version of the Emulator</returns>
        internal static IEnumerable<string> GetInstalledVersionFolders()
        {
            string emulatorPath = EmulatorPath;
            DirectoryInfo di = new DirectoryInfo(emulatorPath);
            // A subfolder counts as a version only when it directly contains the emulator
            // executable.
            return from subDir in di.GetDirectories().Select(subDir => subDir.Name)
                   where File.Exists(Path.Combine(emulatorPath, subDir, EmulatorExecutable))
                   select subDir;
        }

        /// <summary>
        /// Gets the latest version of the Emulator
        /// </summary>
        /// <returns>The latest version of the Emulator</returns>
        internal static string GetLatestVersionFolder()
        {
            // A natural-order sort places a folder like "10.2" after "9.1", so the last entry is
            // the newest. An empty list gives null.
            List<string> relativePaths = GetInstalledVersionFolders().ToList();
            relativePaths.Sort(UIServices.NaturalOrderSorter);

            return relativePaths.LastOrDefault();
        }

        internal static void RestartEmulator()
        {
            // This only stops the emulator. The next timer tick finds no running emulator and
            // starts a fresh one.
            if (CameraEmulator != null)
                StopEmulator();
        }

        internal static bool IsEmulatorStarted()
        {
            return (CameraEmulator != null) && !CameraEmulator.HasExited;
        }

        /// <summary>
        /// Gets the path to the Emulator within the Add-In.
        /// This should contain ONLY the Emulator.
        /// </summary>
        internal static string EmulatorPath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Emulator");

        static void CameraEmulator_Exited(object sender, EventArgs e)
        {
            // The handler is removed before clearing the reference, so a later StartEmulator does
            // not add a second handler to the same process object.
            CameraEmulator.Exited -= CameraEmulator_Exited;
            CameraEmulator = null;
        }

        internal static string EmulatorExecutable { get; } = "In-Sight.exe";

        // This gets triggered every PROCTIMER interval.  
        // Monitors for the camera emulator process and stores a reference to it.
        static void ProcTimer_Tick(object sender, EventArgs e)
        {
            int currentSessionId;
            using (Process current = Process.GetCurrentProcess())
            {
                currentSessionId = current.SessionId;
            }
            Process foundEmulator = null;
            Process[] processes = Process.GetProcessesByName("In-Sight");
            foreach (Process p in processes)
            {
                // A process that this add-in started, or adopted on an earlier tick, takes
                // priority. It is kept even if another In-Sight process from this session appears
                // earlier in the list.
                if (CameraEmulator != null && p.Id == CameraEmulator.Id) // Look for process that we started first
                {
                    foundEmulator = CameraEmulator;
                    break;
                }
                // Process name matches, not one we started, look for one in our Windows Session
                // while ours is not running.
                if (!IsEmulatorStarted() && p.SessionId == currentSessionId)
                {
                    // Reading MainModule can throw for processes we cannot inspect. In that case
                    // this candidate is skipped and the search goes on.
                    try
                    {
                        IntegratedVisionAddIn.LogMessage(String.Format(Resources.InfoCameraDetected, p.MainModule.FileName), false);
                        foundEmulator = p;
                        break;
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            foreach (Process p in processes.Where(x => x != foundEmulator))
            {
                p.Dispose();
            }
            // Something new happened, let's re-assign CameraEmulator which may have returned null.
            if(foundEmulator != CameraEmulator)
                CameraEmulator = foundEmulator;

            // If no emulator is found, a new one is started. This makes the timer restart the
            // emulator within about one second after it exits.
            if(!IsEmulatorStarted())
                StartEmulator();
        }

        static byte[] AppIdAbb { get; } = Encoding.ASCII.GetBytes("APP_ID_PLACEHOLDER");

        // Unlock image sending based on an encrypted pattern
        static bool UnlockImageSending()
        {
            // The challenge is issued just before it is answered, and the request below embeds it,
            // so each unlock code fits only this challenge.
            byte[] unlockKeyCandidate = CvsFeatureLicense.IssueUnlockChallenge();
            byte[] unlockCode;

            // Encrypt the unlock request
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                // A 64-bit block matches the 8-byte IV decoded below, and the IV must be exactly
                // one block long.
                tdes.BlockSize = 64;
                tdes.IV = Convert.FromBase64String("TRIPLEDES_IV_PLACEHOLDER");
                tdes.Key = Convert.FromBase64String("TRIPLEDES_KEY_PLACEHOLDER");

                using (var msEncryptedUnlockRequest = new MemoryStream())
                {
                using (ICryptoTransform tdesEncryption = tdes.CreateEncryptor())
                using (CryptoStream csRequestEncryption = new CryptoStream(msEncryptedUnlockRequest, tdesEncryption, CryptoStreamMode.Write))
                using (BinaryWriter bw = new BinaryWriter(csRequestEncryption))
                {
                    // Define magic number
                    bw.Write((byte)1);
                    // The challenge bytes are written raw, with no length prefix, so the receiver
                    // must expect a challenge of fixed size.
                    bw.Write(unlockKeyCandidate);
                    // The length is written first as a 4-byte little-endian int, so the receiver
                    // can tell where the variable-length app id ends.
                    bw.Write(AppIdAbb.Length);
                    bw.Write(AppIdAbb);
                }
                // The buffer is read only after the writer, crypto stream and encryptor have been
                // disposed, because disposing the crypto stream writes the final padded block.
                // Reading it inside the using block would return a truncated request.
                unlockCode = msEncryptedUnlockRequest.ToArray();
                }
            }

            // Call native API to unlock image sending
            return CvsFeatureLicense.Unlock(unlockCode);
        }
    }
}
