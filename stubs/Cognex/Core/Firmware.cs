// Stand-in for the vision library: device discovery answers on the wire and the firmware update service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cognex.Cnx.Net.Implementation;
using Cognex.Cnx.Net.Implementation.Attributes;
using Cognex.InSight;
using Cognex.InSight.Net;
using Cognex.InSight.Sensor;

namespace Cognex.Cnx.Net.Implementation.Attributes
{
    /// <summary>Device families a firmware update service can serve.</summary>
    public enum CnxNetworkDeviceType
    {
        IntegratedVisionLtd = 1,
    }
}

namespace Cognex.Cnx.Net.Implementation
{
    public static class CnxCogNamer
    {
        /// <summary>Ids of the device-specific attributes; their values are varints (7 bits per byte, lowest first).</summary>
        public enum DeviceSpecificAttributeValue
        {
            HwType = 1,
            InFailSafeMode = 2,
        }
    }

    /// <summary>One device as it answers an announce.</summary>
    public class CnxCogNamerDevice
    {
        /// <summary>Type code of a sensor; the family is in bits 8-15.</summary>
        public const int SensorType = 0x0101;

        /// <summary>Type code of an emulator (family 0x02).</summary>
        public const int EmulatorType = 0x0201;

        private readonly Dictionary<int, byte[]> attributes = new Dictionary<int, byte[]>();

        internal CnxCogNamerDevice(CvsHostSensor s)
        {
            MacAddress = s.MacAddress;
            HostName = s.HostName;
            IPAddress = s.IPAddress;
            Version v;
            Version = System.Version.TryParse(s.FirmwareVersion, out v) ? v : new Version(0, 0);
            MacAddressLong = SensorNetwork.ParseMac(s.MacAddress).Aggregate(0L, (acc, b) => acc << 8 | b);
            Type = s.HostType == CvsHostType.Emulator ? EmulatorType : SensorType;
            attributes[(int)CnxCogNamer.DeviceSpecificAttributeValue.HwType] = VarInt(s.HwType);
            attributes[(int)CnxCogNamer.DeviceSpecificAttributeValue.InFailSafeMode] = VarInt(s.InFailSafeMode ? 1 : 0);
        }

        public string MacAddress { get; }

        public long MacAddressLong { get; }

        public string HostName { get; }

        public string IPAddress { get; }

        public Version Version { get; }

        public int Type { get; }

        /// <summary>The attribute's bytes, or null when the device does not report it.</summary>
        public byte[] GetDeviceSpecificAttribute(int id)
        {
            byte[] value;
            return attributes.TryGetValue(id, out value) ? (byte[])value.Clone() : null;
        }

        private static byte[] VarInt(int value)
        {
            var bytes = new List<byte>();
            uint v = (uint)value;
            do
            {
                byte b = (byte)(v & 0x7F);
                v >>= 7;
                bytes.Add(v != 0 ? (byte)(b | 0x80) : b);
            }
            while (v != 0);
            return bytes.ToArray();
        }
    }

    public class CnxCogNamerPacketEventArgs : EventArgs
    {
        public CnxCogNamerPacketEventArgs(CnxCogNamerDevice device)
        {
            Device = device;
        }

        public CnxCogNamerDevice Device { get; }
    }

    /// <summary>
    /// Listens for device answers. Refresh announces; every device on the wire (also outside the
    /// PC's network) answers. Answers arrive later, on the thread that created the listener when
    /// it has a synchronization context, else on a worker thread; none after Dispose.
    /// </summary>
    public class CnxCogNamerListener : IDisposable
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private volatile bool disposed;

        public event EventHandler<CnxCogNamerPacketEventArgs> PacketReceived;

        public void Refresh()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CnxCogNamerListener));
            }
            CnxCogNamerDevice[] devices = SensorNetwork.AllSensors.Select(s => new CnxCogNamerDevice(s)).ToArray();
            if (context != null)
            {
                foreach (CnxCogNamerDevice device in devices)
                {
                    context.Post(_ => Raise(device), null);
                }
            }
            else
            {
                Task.Run(() => Array.ForEach(devices, Raise));
            }
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void Raise(CnxCogNamerDevice device)
        {
            if (!disposed)
            {
                PacketReceived?.Invoke(this, new CnxCogNamerPacketEventArgs(device));
            }
        }
    }
}

namespace Cognex.InSight.FirmwareUpdate
{
    public enum CognexLanguage
    {
        English,
    }

    /// <summary>A device as the update service sees it, with the progress of the current step (0-100).</summary>
    public class SensorModel
    {
        public string HostName { get; set; }

        public Version Version { get; set; }

        public string IPAddress { get; set; }

        public string MacAddress { get; set; }

        public long MacAddressLong { get; set; }

        public bool InFailSafeMode { get; set; }

        public uint HwType { get; set; }

        public bool IsEmulator { get; set; }

        public bool IsImprovedEncryptionSupported { get; set; }

        /// <summary>True when firmware can be installed into the device (not an emulator).</summary>
        public bool UpgradeSupported { get; internal set; }

        public int UpdateProgress { get; internal set; }

        public string UpdateStatus { get; internal set; } = string.Empty;
    }

    /// <summary>
    /// A firmware file: an XML file *.ivf such as
    /// &lt;firmware model="IS7802M" hwType="7802" version="6.2.0" /&gt;.
    /// </summary>
    public class FirmwareFileModel
    {
        public string Name => Model + " " + VersionString;

        public string Model { get; internal set; }

        public uint HwType { get; internal set; }

        public Version Version { get; internal set; }

        public string VersionString { get; internal set; }

        public string FilePath { get; internal set; }

        public override string ToString() => Name;
    }

    public class FirmwareUpdateModel
    {
        internal FirmwareUpdateModel(SensorModel sensor)
        {
            Sensor = sensor;
        }

        public SensorModel Sensor { get; }

        /// <summary>The files that fit the device (same hardware type), oldest first.</summary>
        public List<FirmwareFileModel> AvailableFirmwareFiles { get; } = new List<FirmwareFileModel>();

        public FirmwareFileModel SelectedFirmwareFile { get; set; }

        /// <summary>What went wrong, or null.</summary>
        public Exception Error { get; internal set; }

        public string ErrorMessage { get; internal set; }
    }

    public interface IFirmwareUpdateService : IDisposable
    {
        Task<IReadOnlyList<FirmwareFileModel>> GetAllFirmwareFiles(string folder, IProgress<double> progress, CancellationToken token);

        IEnumerable<Task<FirmwareUpdateModel>> GetDeviceFirmware(IEnumerable<SensorModel> sensors, IProgress<SensorModel> progress,
            CancellationToken token, IReadOnlyList<FirmwareFileModel> files, string user, string password);

        IEnumerable<Task<FirmwareUpdateModel>> UpdateFirmware(IEnumerable<FirmwareUpdateModel> models, IProgress<SensorModel> progress,
            CancellationToken token, string user, string password, bool verifyUpdate, bool restoreDhcp);
    }

    public class Factory
    {
        /// <summary>The stand-in needs none of these: its status texts are English, progress goes through IProgress, nothing is backed up.</summary>
        public void SetOptions(CognexLanguage language, object dispatcher, string backupPath, string secondaryBackupPath, object options)
        {
        }

        public IFirmwareUpdateService CreateFirmwareUpdateService(CnxNetworkDeviceType deviceType)
        {
            return new FirmwareUpdateService();
        }
    }

    internal class FirmwareUpdateService : IFirmwareUpdateService
    {
        private bool disposed;

        public void Dispose()
        {
            disposed = true;
        }

        /// <summary>Reads the firmware files (*.ivf) in the folder and its subfolders; unreadable files are skipped.</summary>
        public Task<IReadOnlyList<FirmwareFileModel>> GetAllFirmwareFiles(string folder, IProgress<double> progress, CancellationToken token)
        {
            CheckDisposed();
            return Task.Run<IReadOnlyList<FirmwareFileModel>>(() =>
            {
                string[] paths = Directory.GetFiles(folder, "*.ivf", SearchOption.AllDirectories).OrderBy(p => p).ToArray();
                var files = new List<FirmwareFileModel>();
                for (int i = 0; i < paths.Length && !token.IsCancellationRequested; i++)
                {
                    try
                    {
                        XElement e = XDocument.Load(paths[i]).Root;
                        string version = (string)e.Attribute("version");
                        files.Add(new FirmwareFileModel
                        {
                            Model = (string)e.Attribute("model"),
                            HwType = (uint)e.Attribute("hwType"),
                            Version = new Version(version),
                            VersionString = version,
                            FilePath = paths[i],
                        });
                    }
                    catch (Exception ex) when (ex is System.Xml.XmlException || ex is FormatException || ex is ArgumentException || ex is OverflowException)
                    {
                    }
                    progress?.Report(100.0 * (i + 1) / paths.Length);
                }
                return files;
            });
        }

        /// <summary>For each device, the files with its hardware type; an emulator takes no firmware.</summary>
        public IEnumerable<Task<FirmwareUpdateModel>> GetDeviceFirmware(IEnumerable<SensorModel> sensors, IProgress<SensorModel> progress,
            CancellationToken token, IReadOnlyList<FirmwareFileModel> files, string user, string password)
        {
            CheckDisposed();
            return sensors.Select(sensor => Task.Run(async () =>
            {
                // The device takes a moment to answer, as a device on the wire does.
                await Task.Delay(50).ConfigureAwait(false);
                var model = new FirmwareUpdateModel(sensor);
                if (SensorNetwork.Find(sensor.MacAddress) == null)
                {
                    return Fail(model, new CvsNetworkException(), "The device " + sensor.MacAddress + " does not answer.");
                }
                sensor.UpgradeSupported = !sensor.IsEmulator;
                if (sensor.UpgradeSupported)
                {
                    model.AvailableFirmwareFiles.AddRange(files.Where(f => f.HwType == sensor.HwType).OrderBy(f => f.Version));
                }
                sensor.UpdateProgress = 100;
                sensor.UpdateStatus = model.AvailableFirmwareFiles.Count + " firmware file(s) fit " + sensor.HostName + ".";
                progress?.Report(sensor);
                return model;
            })).ToList();
        }

        /// <summary>
        /// Installs each model's selected file into its device after checking the user against the
        /// device's users. Cancelling before the install leaves the old firmware. Installing keeps
        /// the network settings, so restoreDhcp has nothing to restore.
        /// </summary>
        public IEnumerable<Task<FirmwareUpdateModel>> UpdateFirmware(IEnumerable<FirmwareUpdateModel> models, IProgress<SensorModel> progress,
            CancellationToken token, string user, string password, bool verifyUpdate, bool restoreDhcp)
        {
            CheckDisposed();
            return models.Select(model => Task.Run(async () =>
            {
                model.Error = null;
                model.ErrorMessage = null;
                SensorModel sensor = model.Sensor;
                FirmwareFileModel file = model.SelectedFirmwareFile;
                CvsHostSensor device = SensorNetwork.Find(sensor.MacAddress);
                if (file == null)
                {
                    return Fail(model, new ArgumentException("No file selected."), "No firmware file is selected.");
                }
                if (device == null)
                {
                    return Fail(model, new CvsNetworkException(), "The device " + sensor.MacAddress + " does not answer.");
                }
                if (device.HostType == CvsHostType.Emulator || file.HwType != device.HwType)
                {
                    return Fail(model, new ArgumentException("Wrong hardware type."), file.Name + " does not fit " + device.HostName + ".");
                }
                if (!device.Users.Any(u => string.Equals(u.Name, user, StringComparison.OrdinalIgnoreCase) && u.Password == (password ?? string.Empty)))
                {
                    return Fail(model, new CvsInvalidLogonException(), "The user name or password is not valid for " + device.HostName + ".");
                }
                if (!File.Exists(file.FilePath))
                {
                    return Fail(model, new CvsFileNotFoundException(), "The firmware file " + file.FilePath + " is missing.");
                }
                string[] steps = { "Sending firmware " + file.VersionString + "...", "Installing firmware...", "Restarting the device..." };
                for (int i = 0; i < steps.Length; i++)
                {
                    if (token.IsCancellationRequested && i < 2)
                    {
                        return Fail(model, new OperationCanceledException(token), "The update was cancelled.");
                    }
                    sensor.UpdateProgress = i * 30;
                    sensor.UpdateStatus = steps[i];
                    progress?.Report(sensor);
                    await Task.Delay(150).ConfigureAwait(false);
                    if (i == 1)
                    {
                        SensorNetwork.SetFirmware(sensor.MacAddress, file.VersionString);
                    }
                }
                if (verifyUpdate && SensorNetwork.Find(sensor.MacAddress)?.FirmwareVersion != file.VersionString)
                {
                    return Fail(model, new CvsException("Verification failed."), "The device does not report version " + file.VersionString + ".");
                }
                sensor.Version = file.Version;
                sensor.InFailSafeMode = false;
                sensor.UpdateProgress = 100;
                sensor.UpdateStatus = "Firmware " + file.VersionString + " installed.";
                progress?.Report(sensor);
                return model;
            })).ToList();
        }

        private static FirmwareUpdateModel Fail(FirmwareUpdateModel model, Exception error, string message)
        {
            model.Error = error;
            model.ErrorMessage = message;
            return model;
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(FirmwareUpdateService));
            }
        }
    }
}
