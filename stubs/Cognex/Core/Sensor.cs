// Stand-in for the vision library: a connected sensor, its settings and users, and the host-name rules.
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.InSight.Net;

namespace Cognex.InSight.Sensor
{
    public enum CvsHostType
    {
        InSight = 1,
        Emulator = 3,
    }

    public class CvsUser
    {
        public CvsUser(string name, string password)
        {
            Name = name;
            Password = password ?? string.Empty;
        }

        public string Name { get; set; }

        public string Password { get; set; }

        public override string ToString() => Name;
    }

    public class CvsNetworkSettings
    {
        public string HostName { get; set; }

        public string IPAddress { get; set; }

        public string SubnetMask { get; set; }

        public bool DhcpEnabled { get; set; }

        /// <summary>The sensor's users (CvsUser); SetSettings replaces the sensor's users by this list.</summary>
        public List<CvsUser> UserList { get; set; } = new List<CvsUser>();
    }

    public class CvsImageSettings
    {
        /// <summary>Exposure time in milliseconds.</summary>
        public double Exposure { get; set; }

        public double Gain { get; set; }
    }

    /// <summary>A copy of a sensor's settings; change it and hand it to CvsSensor.SetSettings.</summary>
    public class CvsSettings
    {
        public CvsNetworkSettings NetworkSettings { get; set; } = new CvsNetworkSettings();

        public CvsImageSettings ImageSettings { get; set; } = new CvsImageSettings();

        public DateTime Clock { get; set; }

        public int JobSizeKB { get; set; }

        public bool SpreadsheetProtected { get; set; }
    }

    /// <summary>The sensor that a CvsInSight is connected to.</summary>
    public class CvsSensor
    {
        private readonly CvsInSight owner;

        internal CvsSensor(CvsInSight owner, string macAddress)
        {
            this.owner = owner;
            MacAddress = macAddress;
        }

        public string MacAddress { get; }

        public string HostName => Record.HostName;

        public CvsHostType SystemType => Record.HostType;

        public string Model => Record.Model;

        private CvsHostSensor Record => SensorNetwork.Find(MacAddress) ?? throw new CvsNetworkException();

        public CvsSettings GetSettings()
        {
            CheckConnected();
            CvsHostSensor s = Record;
            lock (SensorNetwork.Sync)
            {
                return new CvsSettings
                {
                    NetworkSettings = new CvsNetworkSettings
                    {
                        HostName = s.HostName,
                        IPAddress = s.IPAddress,
                        SubnetMask = s.SubnetMask,
                        DhcpEnabled = s.Dhcp,
                        UserList = s.Users.Select(u => new CvsUser(u.Name, u.Password)).ToList(),
                    },
                    ImageSettings = new CvsImageSettings { Exposure = s.Exposure, Gain = s.Gain },
                    Clock = DateTime.Now + s.ClockOffset,
                    JobSizeKB = s.JobSizeKB,
                    SpreadsheetProtected = s.SpreadsheetProtected,
                };
            }
        }

        /// <summary>
        /// Applies the settings; network settings and users are written to the station file.
        /// Only in program mode (Offline); a sensor needs at least one user.
        /// </summary>
        public void SetSettings(CvsSettings settings)
        {
            CheckConnected();
            if (owner.State == CvsInSightState.Online)
            {
                throw new CvsNotOfflineException();
            }
            CvsNetworkSettings n = settings.NetworkSettings;
            if (n.UserList == null || n.UserList.Count == 0 || n.UserList.Any(u => string.IsNullOrEmpty(u.Name)))
            {
                throw new ArgumentException("A sensor needs at least one user, each with a name.");
            }
            SensorNetwork.ApplySettings(MacAddress, n.HostName, n.IPAddress, n.SubnetMask, n.DhcpEnabled,
                n.UserList.Select(u => new CvsUser(u.Name, u.Password)).ToList());
            CvsHostSensor s = Record;
            lock (SensorNetwork.Sync)
            {
                s.Exposure = settings.ImageSettings.Exposure;
                s.Gain = settings.ImageSettings.Gain;
                s.ClockOffset = settings.Clock - DateTime.Now;
                s.JobSizeKB = settings.JobSizeKB;
                s.SpreadsheetProtected = settings.SpreadsheetProtected;
            }
        }

        private void CheckConnected()
        {
            if (owner.Sensor != this)
            {
                throw new CvsNotConnectedException();
            }
        }
    }

    public class CvsHost
    {
        /// <summary>
        /// Host-name rules (RFC 952/1123) for a sensor's own name: one label of 1 to 63 letters, digits
        /// and hyphens, not starting or ending with a hyphen. Every caller passes allowDomainName false.
        /// </summary>
        public static bool IsValidHostName(string name, bool allowDomainName)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 63 && name[0] != '-' && name[name.Length - 1] != '-'
                && name.All(c => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-');
        }
    }
}
