// Stand-in for the controller connection: controllers, their vision cameras and object tree, read from and written back to the station file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Controllers;
using RobotStudio.Services.Rapid.Language;
using RobotStudio.Services.RobApi;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>The virtual station (see stubs/station.xml).</summary>
    public static class Station
    {
        /// <summary>
        /// Reads the controllers of the station file: new ones are added to ControllerManager (ControllerAdded),
        /// known ones (by system id) read their data again, missing ones are removed (ControllerRemoved).
        /// </summary>
        public static void Load(string path)
        {
            path = Path.GetFullPath(path);
            var seen = new List<Guid>();
            foreach (XElement e in XDocument.Load(path).Root.Elements("controller"))
            {
                var connection = ControllerManager.ControllerReferences[(Guid)e.Attribute("systemId")]?.RobControllerConnection;
                if (connection != null)
                {
                    connection.Read(path, e);
                }
                else
                {
                    connection = new RobControllerConnection(path, e);
                    ControllerManager.Add(connection.Root);
                }

                seen.Add(connection.ControllerInfo.SystemId);
            }

            foreach (ControllerObjectReference gone in ControllerManager.ControllerReferences.Where(c => !seen.Contains(c.SystemId)).ToList())
            {
                ControllerManager.Remove(gone);
            }
        }
    }
}

namespace ABB.Robotics.RobotStudio.Controllers
{
    public enum ControllerObjectType
    {
        Controller,
        Bridge,
        Camera
    }

    public static class ControllerObjectSelectionTypes
    {
        public static string FromControllerObjectType(ControllerObjectType type) => "ControllerObject." + type;
    }

    /// <summary>A node of a controller's object tree: the controller, its vision-system bridge, a camera.</summary>
    public class ControllerObjectReference
    {
        private readonly List<ControllerObjectReference> children = new List<ControllerObjectReference>();

        internal ControllerObjectReference(RobControllerConnection connection, ControllerObjectReference parent, ControllerObjectType type, string url)
        {
            RobControllerConnection = connection;
            Parent = parent;
            ObjectType = type;
            Url = url;
        }

        public string Name { get; internal set; }
        public string Url { get; }
        public ControllerObjectType ObjectType { get; }
        public RobControllerConnection RobControllerConnection { get; }
        public Guid SystemId => RobControllerConnection.ControllerInfo.SystemId;
        public ControllerObjectReference Parent { get; }
        public ControllerObjectReference Root => Parent?.Root ?? this;
        public IEnumerable<ControllerObjectReference> Children => children.ToList();

        /// <summary>The names from the controller down, e.g. "IRC5_1/VisionSystem/CAM1".</summary>
        public string Path => Parent == null ? Name : Parent.Path + "/" + Name;

        public override string ToString() => Path;

        internal void SetChildren(IEnumerable<ControllerObjectReference> nodes)
        {
            children.Clear();
            children.AddRange(nodes);
        }
    }

    public class ControllerReferenceChangedEventArgs : EventArgs
    {
        public ControllerReferenceChangedEventArgs(ControllerObjectReference controller)
        {
            Controller = controller;
        }

        public ControllerObjectReference Controller { get; }
    }

    public class ControllerReferenceCollection : IEnumerable<ControllerObjectReference>
    {
        internal List<ControllerObjectReference> Items { get; } = new List<ControllerObjectReference>();

        /// <summary>The controller with that system id, or null.</summary>
        public ControllerObjectReference this[Guid systemId] => Items.FirstOrDefault(c => c.SystemId == systemId);

        public IEnumerator<ControllerObjectReference> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ControllerManager
    {
        /// <summary>The controllers of the station (their tree roots).</summary>
        public static ControllerReferenceCollection ControllerReferences { get; } = new ControllerReferenceCollection();

        public static event EventHandler<ControllerReferenceChangedEventArgs> ControllerAdded;

        public static event EventHandler<ControllerReferenceChangedEventArgs> ControllerRemoved;

        /// <summary>The controller object at a path of names, e.g. "IRC5_1/VisionSystem/CAM1" (any case); null when none.</summary>
        public static ControllerObjectReference FindObject(string path)
        {
            IEnumerable<ControllerObjectReference> level = ControllerReferences;
            ControllerObjectReference found = null;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = level.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    return null;
                }

                level = found.Children;
            }

            return found;
        }

        internal static void Add(ControllerObjectReference controller)
        {
            ControllerReferences.Items.Add(controller);
            ControllerAdded?.Invoke(null, new ControllerReferenceChangedEventArgs(controller));
        }

        internal static void Remove(ControllerObjectReference controller)
        {
            ControllerReferences.Items.Remove(controller);
            ControllerRemoved?.Invoke(null, new ControllerReferenceChangedEventArgs(controller));
        }
    }
}

namespace ABB.Robotics.RobotStudio.Selection
{
    public static class SelectedObjects
    {
        /// <summary>The one selected object, or null; set by the host's browser, the host example or a test.</summary>
        public static object SingleSelectedObject { get; set; }
    }
}

namespace RobotStudio.Services.RobApi
{
    public enum RobHResult
    {
        SYS_CTRL_E_FAIL = -1073414146,
        SYS_CTRL_E_INVALIDARG = -1073414143,
        SYS_CTRL_E_ALREADY_EXISTS = -1073414140,
        SYS_CTRL_E_DEVICE_BUSY = -1073414139,
        SYS_CTRL_E_CFG_NAME_EXIST = -1073414138,
        SYS_CTRL_E_REMOTE_CLIENT_FORBIDDEN = -1073414137
    }

    public class RobApiException : Exception
    {
        public RobApiException(RobHResult hresult, string message) : base(message)
        {
            RobHResult = hresult;
        }

        public RobHResult RobHResult { get; }
    }

    public class RobObjectInfo
    {
        public RobObjectInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class ControllerInfo
    {
        public ControllerInfo(Guid systemId)
        {
            SystemId = systemId;
        }

        public Guid SystemId { get; }
    }

    public class VisionCameraSettings
    {
        public string Name { get; set; }
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public bool DHCPEnabled { get; set; }
        public string DNSServer { get; set; }
        public string DNSSuffix { get; set; }
    }

    /// <summary>A camera as the controller knows it.</summary>
    public class VisionCamera
    {
        internal VisionCamera(XElement e)
        {
            CameraIndex = (uint)e.Attribute("index");
            MacAddress = RobControllerConnection.Attr(e, "mac");
            Status = (int?)e.Attribute("status") ?? 0;
            User = RobControllerConnection.Attr(e, "user");
            CurrentSettings = new VisionCameraSettings
            {
                Name = RobControllerConnection.Attr(e, "name"),
                HostName = RobControllerConnection.Attr(e, "hostName"),
                IPAddress = RobControllerConnection.Attr(e, "ip"),
                SubnetMask = RobControllerConnection.Attr(e, "mask"),
                DefaultGateway = RobControllerConnection.Attr(e, "gateway"),
                DHCPEnabled = (bool?)e.Attribute("dhcp") ?? false,
                DNSServer = RobControllerConnection.Attr(e, "dnsServer"),
                DNSSuffix = RobControllerConnection.Attr(e, "domain")
            };
        }

        public uint CameraIndex { get; }
        public string MacAddress { get; }

        /// <summary>0 unknown, 1 disconnected, 2 standby, 3 running, 4 unconfigured.</summary>
        public int Status { get; }

        /// <summary>The user the controller logs on to the camera with (SetCameraUserCredentials).</summary>
        public string User { get; }

        public VisionCameraSettings CurrentSettings { get; }
    }

    /// <summary>The controller's integrated-vision service.</summary>
    public class IntegratedVisionService
    {
        private readonly RobControllerConnection connection;

        internal IntegratedVisionService(RobControllerConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>Raised by OnCamerasRefreshed, with the connection as sender.</summary>
        public event EventHandler CamerasRefreshed;

        public Task<bool> IsOptionPresent()
        {
            connection.CheckConnected();
            return Task.FromResult(connection.HasVisionOption);
        }

        public Task<IEnumerable<VisionCamera>> GetCameras()
        {
            CheckOption();
            return Task.FromResult<IEnumerable<VisionCamera>>(connection.Cameras.Select(c => new VisionCamera(c)).ToList());
        }

        /// <summary>Reads the controller's cameras again from the station file.</summary>
        public Task RefreshCameras()
        {
            CheckOption();
            connection.Reload();
            return Task.CompletedTask;
        }

        public void OnCamerasRefreshed()
        {
            CamerasRefreshed?.Invoke(connection, EventArgs.Empty);
        }

        /// <summary>Names the camera (a RAPID name, unique on the controller, or empty); written to the station file.</summary>
        public Task SetCameraName(uint cameraIndex, string name)
        {
            CheckOption();
            name = name ?? string.Empty;
            if (name.Length > 0 && !RapidLanguageUtils.IsValidRapidName(name))
            {
                throw new RobApiException(RobHResult.SYS_CTRL_E_INVALIDARG, $"'{name}' is not a valid RAPID name.");
            }

            if (name.Length > 0 && connection.Cameras.Any(c => (uint)c.Attribute("index") != cameraIndex
                && string.Equals(RobControllerConnection.Attr(c, "name"), name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new RobApiException(RobHResult.SYS_CTRL_E_CFG_NAME_EXIST, $"Another camera is already named '{name}'.");
            }

            connection.ChangeCamera(cameraIndex, "name", name);
            return Task.CompletedTask;
        }

        /// <summary>Sets the user and password the controller logs on to the camera with; written to the station file.</summary>
        public Task SetCameraUserCredentials(uint cameraIndex, string user, string password)
        {
            CheckOption();
            connection.ChangeCamera(cameraIndex, "user", user ?? string.Empty, "password", password ?? string.Empty);
            return Task.CompletedTask;
        }

        private void CheckOption()
        {
            connection.CheckConnected();
            if (!connection.HasVisionOption)
            {
                throw new RobApiException(RobHResult.SYS_CTRL_E_FAIL, "The controller has no integrated vision option.");
            }
        }
    }

    /// <summary>The controller's data, read by URL.</summary>
    public class RobData
    {
        private const string Prefix = "DEVICES/HW_DEVICES/CONTROLLER/VISION_SYSTEM/PROPERTY_";
        private readonly RobControllerConnection connection;

        internal RobData(RobControllerConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// A vision-system device value: PROPERTY_&lt;device&gt;_MAC_ADDRESS (the camera's deviceMac, else mac), _CAMERA_MODEL,
        /// _COMMUNICATION_TIMEOUT, _FW_VERSION, _SERIAL_NUMBER; a value the camera element lacks is no such data.
        /// </summary>
        public Task<string> TryGetValue(string url)
        {
            connection.CheckConnected();
            if (url != null && url.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            {
                string rest = url.Substring(Prefix.Length);
                foreach (XElement camera in connection.Cameras)
                {
                    string device = RobControllerConnection.Attr(camera, "device");
                    if (device.Length == 0 || !rest.StartsWith(device + "_", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    switch (rest.Substring(device.Length + 1).ToUpperInvariant())
                    {
                        case "MAC_ADDRESS":
                            return Value((string)camera.Attribute("deviceMac") ?? (string)camera.Attribute("mac"), url);
                        case "CAMERA_MODEL":
                            return Value((string)camera.Attribute("model"), url);
                        case "COMMUNICATION_TIMEOUT":
                            return Value((string)camera.Attribute("timeout"), url);
                        case "SERIAL_NUMBER":
                            return Value((string)camera.Attribute("serial"), url);
                        case "FW_VERSION":
                            return Value(connection.SensorFirmware(RobControllerConnection.Attr(camera, "mac")) ?? (string)camera.Attribute("firmware"), url);
                    }
                }
            }

            return Value(null, url);
        }

        private static Task<string> Value(string value, string url) =>
            value != null ? Task.FromResult(value) : throw new RobApiException(RobHResult.SYS_CTRL_E_INVALIDARG, "No such data: " + url);
    }

    /// <summary>The connection to one controller of the station file; every call throws RobApiException while it is not connected.</summary>
    public class RobControllerConnection
    {
        private const string VisionSystemUrl = "DEVICES/HW_DEVICES/CONTROLLER/VISION_SYSTEM";
        private readonly Dictionary<string, ControllerObjectReference> nodes = new Dictionary<string, ControllerObjectReference>(StringComparer.OrdinalIgnoreCase);
        private string path;
        private XElement data;

        internal RobControllerConnection(string path, XElement element)
        {
            ControllerInfo = new ControllerInfo((Guid)element.Attribute("systemId"));
            IntegratedVision = new IntegratedVisionService(this);
            RobData = new RobData(this);
            Root = new ControllerObjectReference(this, null, ControllerObjectType.Controller, Attr(element, "url"));
            Read(path, element);
        }

        public ControllerInfo ControllerInfo { get; }
        public bool IsConnected { get; private set; }
        public IntegratedVisionService IntegratedVision { get; }
        public RobData RobData { get; }

        /// <summary>Raised (sender: this connection) when IsConnected changes.</summary>
        public event EventHandler ConnectionStateChanged;

        internal ControllerObjectReference Root { get; }
        internal string Name => Attr(data, "name");
        internal bool HasVisionOption => (bool?)data.Attribute("visionOption") ?? false;
        internal IEnumerable<XElement> Cameras => data.Elements("camera");

        internal bool HasGrant(string grant) =>
            Attr(data, "grants").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Contains(grant, StringComparer.OrdinalIgnoreCase);

        /// <summary>One child per camera that has a vision-system device; Name is the device name.</summary>
        public Task<IEnumerable<RobObjectInfo>> TryGetChildren(string url)
        {
            CheckConnected();
            if (!string.Equals(url?.Trim('/'), VisionSystemUrl, StringComparison.OrdinalIgnoreCase))
            {
                throw new RobApiException(RobHResult.SYS_CTRL_E_INVALIDARG, "No such object: " + url);
            }

            return Task.FromResult<IEnumerable<RobObjectInfo>>(Cameras.Select(c => Attr(c, "device")).Where(d => d.Length > 0).Select(d => new RobObjectInfo(d)).ToList());
        }

        internal static string Attr(XElement e, string name) => (string)e.Attribute(name) ?? string.Empty;

        internal void CheckConnected()
        {
            if (!IsConnected)
            {
                throw new RobApiException(RobHResult.SYS_CTRL_E_FAIL, $"The controller {Name} is not connected.");
            }
        }

        /// <summary>Takes the controller's data from its station file element; raises ConnectionStateChanged when that changed.</summary>
        internal void Read(string stationPath, XElement element)
        {
            path = stationPath;
            data = new XElement(element);
            bool wasConnected = IsConnected;
            IsConnected = (bool?)element.Attribute("connected") ?? false;
            BuildTree();
            if (wasConnected != IsConnected)
            {
                ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void Reload()
        {
            XElement element = Find(XDocument.Load(path));
            if (element != null)
            {
                Read(path, element);
            }
        }

        /// <summary>Sets attributes (name, value, ...) of the camera with that index, here and in the station file.</summary>
        internal void ChangeCamera(uint index, params string[] attributes)
        {
            XElement camera = Camera(data, index) ?? throw new RobApiException(RobHResult.SYS_CTRL_E_INVALIDARG, $"The controller has no camera {index}.");
            XDocument doc = XDocument.Load(path, LoadOptions.PreserveWhitespace);
            XElement saved = Camera(Find(doc), index);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                camera.SetAttributeValue(attributes[i], attributes[i + 1]);
                saved?.SetAttributeValue(attributes[i], attributes[i + 1]);
            }

            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                doc.Save(writer);
            }
            BuildTree();
        }

        /// <summary>The firmware of the station's sensor with that MAC address (read now), or null.</summary>
        internal string SensorFirmware(string mac)
        {
            string Norm(string m) => (m ?? string.Empty).Replace('-', ':').ToLowerInvariant();
            XElement sensor = XDocument.Load(path).Root.Elements("sensor").FirstOrDefault(s => Norm((string)s.Attribute("mac")) == Norm(mac));
            return (string)sensor?.Attribute("firmware");
        }

        private static XElement Camera(XElement controller, uint index) =>
            controller?.Elements("camera").FirstOrDefault(c => (uint?)c.Attribute("index") == index);

        private XElement Find(XDocument doc) =>
            doc.Root.Elements("controller").FirstOrDefault(c => (Guid?)c.Attribute("systemId") == ControllerInfo.SystemId);

        /// <summary>Controller node, its bridge "VisionSystem" when it has the option, and (while connected) a node per camera.</summary>
        private void BuildTree()
        {
            Root.Name = Name;
            var bridges = new List<ControllerObjectReference>();
            if (HasVisionOption)
            {
                ControllerObjectReference bridge = Node(Root, ControllerObjectType.Bridge, "VisionSystem", Root.Url + "/VISIONSYSTEM");
                bridge.SetChildren(!IsConnected ? new ControllerObjectReference[0] : Cameras.Select(c =>
                {
                    string device = Attr(c, "device"), name = Attr(c, "name");
                    string label = device.Length > 0 ? device : name.Length > 0 ? name : "Camera" + Attr(c, "index");
                    return Node(bridge, ControllerObjectType.Camera, label, Root.Url + "/VISIONSYSTEM/" + (device.Length > 0 ? device : Attr(c, "mac")));
                }).ToList());
                bridges.Add(bridge);
            }

            Root.SetChildren(bridges);
        }

        private ControllerObjectReference Node(ControllerObjectReference parent, ControllerObjectType type, string name, string url)
        {
            if (!nodes.TryGetValue(url, out ControllerObjectReference node) || node.ObjectType != type)
            {
                nodes[url] = node = new ControllerObjectReference(this, parent, type, url);
            }

            node.Name = name;
            return node;
        }
    }
}

namespace RobotStudio.UI.Controller
{
    public static class ControllerCommandHelper
    {
        /// <summary>
        /// Available when the controller is connected and holds the grant asked for (null: none); else false
        /// with the reason. The flags name checks the stand-in controller has nothing for; they are not used.
        /// </summary>
        public static bool CheckCtrlAvailability(RobControllerConnection controller, string grant, bool checkWriteAccess, bool checkMastership,
            bool checkOperatingMode, out string reason, bool showMessage, bool silent)
        {
            reason = controller == null ? "No controller is selected."
                : !controller.IsConnected ? $"The controller {controller.Name} is not connected."
                : grant != null && !controller.HasGrant(grant) ? $"The user lacks the grant {grant} on the controller {controller.Name}."
                : null;
            return reason == null;
        }
    }
}
