// Stand-in for the vision library: the sensors on the wire (from the station file) and the network monitor.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cognex.InSight.Sensor;

namespace Cognex.InSight.Net
{
    /// <summary>A sensor as it answers on the wire.</summary>
    public class CvsHostSensor
    {
        public string MacAddress { get; internal set; }

        public string IPAddress { get; internal set; }

        public string SubnetMask { get; internal set; }

        public string HostName { get; internal set; }

        public bool Dhcp { get; internal set; }

        public CvsHostType HostType { get; internal set; }

        public string Model { get; internal set; }

        public string FirmwareVersion { get; internal set; }

        public int HwType { get; internal set; }

        public bool InFailSafeMode { get; internal set; }

        internal List<CvsUser> Users { get; set; } = new List<CvsUser>();

        /// <summary>Full path of the job the sensor holds, or null.</summary>
        internal string JobFile { get; set; }

        internal double Exposure { get; set; } = 10;

        internal double Gain { get; set; } = 1;

        internal TimeSpan ClockOffset { get; set; }

        internal int JobSizeKB { get; set; } = 4096;

        internal bool SpreadsheetProtected { get; set; }

        internal CvsHostSensor Clone() => (CvsHostSensor)MemberwiseClone();

        public override string ToString() => HostName + " (" + IPAddress + ")";
    }

    /// <summary>
    /// The virtual wire: the sensors of the station file. Changes to a sensor's network settings,
    /// users and firmware are written back into the file's sensor element.
    /// </summary>
    public static class SensorNetwork
    {
        internal static readonly object Sync = new object();
        private static List<CvsHostSensor> sensors = new List<CvsHostSensor>();

        public static string StationFile { get; private set; }

        /// <summary>The PC's own network; with mask 0.0.0.0 (no pcNetwork element) every address is on it.</summary>
        public static string PcNetworkAddress { get; private set; } = "0.0.0.0";

        public static string PcNetworkMask { get; private set; } = "0.0.0.0";

        /// <summary>Every sensor that answers on the wire (an emulator only while its process runs), as copies.</summary>
        public static IEnumerable<CvsHostSensor> AllSensors
        {
            get
            {
                lock (Sync)
                {
                    bool emulatorRunning = sensors.Any(s => s.HostType == CvsHostType.Emulator) && IsEmulatorRunning();
                    return sensors.Where(s => s.HostType != CvsHostType.Emulator || emulatorRunning).Select(s => s.Clone()).ToArray();
                }
            }
        }

        public static void Load(string path)
        {
            path = Path.GetFullPath(path);
            XElement root = XDocument.Load(path).Root;
            string folder = Path.GetDirectoryName(path);
            var list = new List<CvsHostSensor>();
            foreach (XElement e in root.Elements("sensor"))
            {
                string job = (string)e.Attribute("job");
                list.Add(new CvsHostSensor
                {
                    MacAddress = (string)e.Attribute("mac"),
                    IPAddress = (string)e.Attribute("ip"),
                    SubnetMask = (string)e.Attribute("mask") ?? "255.255.255.0",
                    HostName = (string)e.Attribute("hostName") ?? string.Empty,
                    Dhcp = (bool?)e.Attribute("dhcp") ?? false,
                    HostType = (string)e.Attribute("type") == "Emulator" ? CvsHostType.Emulator : CvsHostType.InSight,
                    Model = (string)e.Attribute("model") ?? string.Empty,
                    HwType = (int?)e.Attribute("hwType") ?? 0,
                    FirmwareVersion = (string)e.Attribute("firmware") ?? string.Empty,
                    InFailSafeMode = (bool?)e.Attribute("failSafe") ?? false,
                    JobFile = string.IsNullOrEmpty(job) ? null : Path.GetFullPath(Path.Combine(folder, job)),
                    Users = e.Elements("user").Select(u => new CvsUser((string)u.Attribute("name"), (string)u.Attribute("password"))).ToList(),
                });
            }
            XElement pc = root.Element("pcNetwork");
            lock (Sync)
            {
                StationFile = path;
                PcNetworkAddress = (string)pc?.Attribute("address") ?? "0.0.0.0";
                PcNetworkMask = (string)pc?.Attribute("mask") ?? "0.0.0.0";
                sensors = list;
            }
        }

        /// <summary>True when the address lies on the PC's network (address AND mask).</summary>
        public static bool IsOnPcNetwork(string ipAddress)
        {
            uint ip, pc, mask;
            return TryParseIPv4(ipAddress, out ip) && TryParseIPv4(PcNetworkAddress, out pc)
                && TryParseIPv4(PcNetworkMask, out mask) && (ip & mask) == (pc & mask);
        }

        /// <summary>
        /// Sets a sensor's host name and its address: a fixed IP address and mask, or DHCP (with no
        /// DHCP server on the wire the sensor takes a link-local 169.254.x.y address). Throws
        /// ArgumentException for an invalid host name, address or mask, or an address in use.
        /// </summary>
        public static void ApplySettings(string macAddress, string hostName, string ipAddress, string subnetMask, bool dhcp)
        {
            ApplySettings(macAddress, hostName, ipAddress, subnetMask, dhcp, null);
        }

        internal static void ApplySettings(string macAddress, string hostName, string ipAddress, string subnetMask, bool dhcp, List<CvsUser> users)
        {
            lock (Sync)
            {
                CvsHostSensor s = Find(macAddress) ?? throw new ArgumentException("No sensor has the MAC address " + macAddress + ".");
                if (!CvsHost.IsValidHostName(hostName, false))
                {
                    throw new ArgumentException("'" + hostName + "' is not a valid host name.");
                }
                if (dhcp)
                {
                    if (!s.Dhcp || !(s.IPAddress ?? string.Empty).StartsWith("169.254.", StringComparison.Ordinal))
                    {
                        byte[] mac = ParseMac(s.MacAddress);
                        ipAddress = "169.254." + Math.Min(Math.Max((int)mac[4], 1), 254) + "." + mac[5];
                    }
                    else
                    {
                        ipAddress = s.IPAddress;
                    }
                    subnetMask = "255.255.0.0";
                }
                else
                {
                    uint ip, mask;
                    if (!TryParseIPv4(ipAddress, out ip) || ip == 0 || ip == uint.MaxValue)
                    {
                        throw new ArgumentException("'" + ipAddress + "' is not a valid IP address.");
                    }
                    if (!TryParseIPv4(subnetMask, out mask) || mask == 0 || (~mask & (~mask + 1)) != 0)
                    {
                        throw new ArgumentException("'" + subnetMask + "' is not a valid subnet mask.");
                    }
                    if ((ip & ~mask) == 0 || (ip & ~mask) == ~mask)
                    {
                        throw new ArgumentException("'" + ipAddress + "' is not a host address in that subnet.");
                    }
                }
                if (sensors.Any(o => o != s && o.IPAddress == ipAddress))
                {
                    throw new ArgumentException("The address " + ipAddress + " is already in use.");
                }
                s.HostName = hostName;
                s.IPAddress = ipAddress;
                s.SubnetMask = subnetMask;
                s.Dhcp = dhcp;
                if (users != null)
                {
                    s.Users = users;
                }
                Save(s);
            }
        }

        /// <summary>Installs a firmware version into the sensor (it leaves fail-safe mode) and writes it back.</summary>
        internal static void SetFirmware(string macAddress, string version)
        {
            lock (Sync)
            {
                CvsHostSensor s = Find(macAddress) ?? throw new ArgumentException("No sensor has the MAC address " + macAddress + ".");
                s.FirmwareVersion = version;
                s.InFailSafeMode = false;
                Save(s);
            }
        }

        /// <summary>The live record of the sensor with this MAC address (':' or '-', any case), or null.</summary>
        internal static CvsHostSensor Find(string macAddress)
        {
            lock (Sync)
            {
                return sensors.FirstOrDefault(s => SameMac(s.MacAddress, macAddress));
            }
        }

        internal static bool SameMac(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Replace('-', ':'), b.Replace('-', ':'), StringComparison.OrdinalIgnoreCase);
        }

        internal static byte[] ParseMac(string mac)
        {
            return mac.Split(':', '-').Select(p => Convert.ToByte(p, 16)).ToArray();
        }

        internal static bool IsEmulatorRunning()
        {
            Process[] processes = Process.GetProcessesByName("In-Sight");
            foreach (Process p in processes)
            {
                p.Dispose();
            }
            return processes.Length > 0;
        }

        private static bool TryParseIPv4(string text, out uint value)
        {
            value = 0;
            IPAddress address;
            if (text == null || text.Split('.').Length != 4 || !System.Net.IPAddress.TryParse(text, out address))
            {
                return false;
            }
            byte[] b = address.GetAddressBytes();
            value = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
            return true;
        }

        private static void Save(CvsHostSensor s)
        {
            if (StationFile == null)
            {
                return;
            }
            XDocument doc = XDocument.Load(StationFile, LoadOptions.PreserveWhitespace);
            XElement e = doc.Root.Elements("sensor").FirstOrDefault(x => SameMac((string)x.Attribute("mac"), s.MacAddress));
            if (e == null)
            {
                return;
            }
            e.SetAttributeValue("ip", s.IPAddress);
            e.SetAttributeValue("mask", s.SubnetMask);
            e.SetAttributeValue("dhcp", s.Dhcp ? "true" : "false");
            e.SetAttributeValue("hostName", s.HostName);
            e.SetAttributeValue("firmware", s.FirmwareVersion);
            e.SetAttributeValue("failSafe", s.InFailSafeMode ? "true" : "false");
            List<XElement> oldUsers = e.Elements("user").ToList();
            bool usersChanged = oldUsers.Count != s.Users.Count || oldUsers.Where((u, i) =>
                (string)u.Attribute("name") != s.Users[i].Name || ((string)u.Attribute("password") ?? string.Empty) != s.Users[i].Password).Any();
            if (usersChanged)
            {
                e.Elements("user").Remove();
                e.Add(s.Users.Select(u => new XElement("user", new XAttribute("name", u.Name), new XAttribute("password", u.Password))));
            }
            doc.Save(StationFile);
        }
    }

    /// <summary>
    /// Reports the sensors that answer on the wire and whose address lies on the PC's network.
    /// Scans about once a second.
    /// </summary>
    public class CvsNetworkMonitor
    {
        private readonly TaskCompletionSource<bool> firstDiscovery =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private System.Threading.Timer scanTimer;
        private int scanning;

        public CvsHostSensor[] Hosts { get; private set; } = new CvsHostSensor[0];

        /// <summary>Completes once the first scan after Start is done.</summary>
        public Task FirstDiscovery => firstDiscovery.Task;

        public void Start()
        {
            if (scanTimer == null)
            {
                scanTimer = new System.Threading.Timer(_ => Scan(), null, 0, 1000);
            }
        }

        public void Stop()
        {
            scanTimer?.Dispose();
            scanTimer = null;
        }

        private void Scan()
        {
            if (Interlocked.Exchange(ref scanning, 1) == 1)
            {
                return;
            }
            try
            {
                Hosts = SensorNetwork.AllSensors.Where(s => SensorNetwork.IsOnPcNetwork(s.IPAddress)).ToArray();
                firstDiscovery.TrySetResult(true);
            }
            finally
            {
                Interlocked.Exchange(ref scanning, 0);
            }
        }
    }
}
