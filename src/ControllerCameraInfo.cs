/*
 * Holds one camera's network settings and device details as strings, plus a flag for a connect in
 * progress, and matches itself to a sensor by MAC address.
 */
namespace IntegratedVision
{
    public class ControllerCameraInfo
    {
        public string CameraModel { get; set; }

        public string CommunicationTimeout { get; set; }

        public string ControllerDeviceName { get; set; }

        public string DefaultGateway { get; set; }

        public string DHCPEnabled { get; set; }

        public string DnsServer { get; set; }

        public string DomainName { get; set; }

        public string FirmwareVersion { get; set; }

        public string HostName { get; set; }

        public string IPAddress { get; set; }

        public string MACAddress { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string Status { get; set; }

        public string SubnetMask { get; set; }

        public string Url { get; set; }

        public string CameraIndex { get; set; }

        public bool ConnectInProgress { get; set; }

        public bool EqualsSensor(string sensorMacAddress)
        {
            // Compares case-insensitively after turning dashes into colons, so "00-1A-2B-3C-4D-5E"
            // matches a stored "00:1a:2b:3c:4d:5e"; a null argument throws.
            return string.Compare(MACAddress, sensorMacAddress.Replace("-", ":"), true) == 0;
        }
    }
}
