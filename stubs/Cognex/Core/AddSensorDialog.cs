// Stand-in for the vision library: the add-sensor dialog (every sensor on the wire; sets a sensor's host name and address).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Cognex.InSight.Net
{
    /// <summary>
    /// Lists every sensor that answers on the wire, also those outside the PC's network, and sets
    /// one sensor's host name and its IP address and mask, or DHCP.
    /// </summary>
    public class AddSensorDialog : Form
    {
        private readonly ListView list = new ListView
        {
            View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false,
            Location = new Point(10, 10), Size = new Size(620, 180),
        };
        private readonly TextBox hostNameBox = new TextBox { Name = "hostName", Location = new Point(110, 200), Width = 200 };
        private readonly TextBox ipBox = new TextBox { Name = "ip", Location = new Point(110, 230), Width = 200 };
        private readonly TextBox maskBox = new TextBox { Name = "mask", Location = new Point(110, 260), Width = 200 };
        private readonly TextBox macBox = new TextBox { Name = "mac", Location = new Point(430, 200), Width = 200 };
        private readonly CheckBox dhcpBox = new CheckBox { Text = "Use DHCP", Location = new Point(330, 230), Width = 150 };
        private readonly Button applyButton = new Button { Text = "Apply", Location = new Point(390, 300), Width = 75, Enabled = false };
        private readonly Label statusLabel = new Label { Location = new Point(10, 330), Size = new Size(620, 20) };
        private List<CvsHostSensor> sensors = new List<CvsHostSensor>();
        private int selectedIndex = -1;

        public AddSensorDialog()
        {
            foreach (string column in new[] { "MAC address", "Host name", "IP address", "Subnet mask", "DHCP", "Model", "On PC network" })
            {
                list.Columns.Add(column, 88);
            }
            var refreshButton = new Button { Text = "Refresh", Location = new Point(310, 300), Width = 75 };
            var closeButton = new Button { Text = "Close", Location = new Point(555, 300), Width = 75, DialogResult = DialogResult.Cancel };
            list.SelectedIndexChanged += (s, e) =>
            {
                if (list.SelectedIndices.Count == 1 && list.SelectedIndices[0] != selectedIndex)
                {
                    SelectIndex(list.SelectedIndices[0]);
                }
            };
            macBox.TextChanged += (s, e) => SelectSensor(macBox.Text.Trim());
            dhcpBox.CheckedChanged += (s, e) => ipBox.Enabled = maskBox.Enabled = !dhcpBox.Checked;
            applyButton.Click += (s, e) => Apply();
            refreshButton.Click += (s, e) => RefreshSensors();
            DialogForm.Build(this, "Add Sensor", new Size(640, 355), closeButton,
                list, new Label { Text = "Host name:", Location = new Point(10, 203) }, hostNameBox,
                new Label { Text = "IP address:", Location = new Point(10, 233) }, ipBox, dhcpBox,
                new Label { Text = "MAC address:", Location = new Point(330, 203), Width = 95 }, macBox,
                new Label { Text = "Subnet mask:", Location = new Point(10, 263) }, maskBox,
                refreshButton, applyButton, closeButton, statusLabel);
            RefreshSensors();
        }

        private CvsHostSensor SelectedSensor => selectedIndex >= 0 ? sensors[selectedIndex] : null;

        /// <summary>Lists the sensors that answer now; keeps the selection when that sensor still answers.</summary>
        private void RefreshSensors()
        {
            string selected = SelectedSensor?.MacAddress;
            sensors = SensorNetwork.AllSensors.OrderBy(s => s.MacAddress, StringComparer.OrdinalIgnoreCase).ToList();
            list.BeginUpdate();
            list.Items.Clear();
            foreach (CvsHostSensor s in sensors)
            {
                list.Items.Add(new ListViewItem(new[] { s.MacAddress, s.HostName, s.IPAddress, s.SubnetMask,
                    s.Dhcp ? "Yes" : "No", s.Model, SensorNetwork.IsOnPcNetwork(s.IPAddress) ? "Yes" : "No" }));
            }
            list.EndUpdate();
            if (selected == null || !SelectSensor(selected))
            {
                SelectIndex(-1);
            }
        }

        /// <summary>Selects the sensor with this MAC address; false when none answers with it.</summary>
        private bool SelectSensor(string macAddress)
        {
            int index = sensors.FindIndex(s => SensorNetwork.SameMac(s.MacAddress, macAddress));
            if (index < 0)
            {
                return false;
            }
            SelectIndex(index);
            return true;
        }

        /// <summary>Applies the host name and address (or DHCP) to the selected sensor; else shows the reason.</summary>
        private void Apply()
        {
            CvsHostSensor sensor = SelectedSensor;
            if (sensor == null)
            {
                statusLabel.Text = "Select a sensor first.";
                return;
            }
            try
            {
                SensorNetwork.ApplySettings(sensor.MacAddress, hostNameBox.Text.Trim(), ipBox.Text.Trim(), maskBox.Text.Trim(), dhcpBox.Checked);
            }
            catch (ArgumentException ex)
            {
                statusLabel.Text = ex.Message;
                return;
            }
            RefreshSensors();
            CvsHostSensor updated = SelectedSensor;
            statusLabel.Text = updated == null ? "Settings applied." : "Settings applied: " + updated.HostName + " at " + updated.IPAddress
                + (SensorNetwork.IsOnPcNetwork(updated.IPAddress) ? " (on the PC network)." : " (not on the PC network).");
        }

        private void SelectIndex(int index)
        {
            selectedIndex = index;
            for (int i = 0; i < list.Items.Count; i++)
            {
                list.Items[i].Selected = i == index;
            }
            CvsHostSensor s = SelectedSensor;
            applyButton.Enabled = s != null;
            macBox.Text = s?.MacAddress ?? string.Empty;
            hostNameBox.Text = s?.HostName ?? string.Empty;
            ipBox.Text = s?.IPAddress ?? string.Empty;
            maskBox.Text = s?.SubnetMask ?? string.Empty;
            dhcpBox.Checked = s?.Dhcp ?? false;
        }
    }
}

namespace Cognex.InSight
{
    /// <summary>How the library's own dialogs are made.</summary>
    internal static class DialogForm
    {
        /// <summary>Makes the form a fixed-size dialog centred on its owner with these controls; cancel closes it.</summary>
        internal static void Build(Form form, string caption, Size clientSize, Button cancel, params Control[] controls)
        {
            form.Text = caption;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ClientSize = clientSize;
            form.Controls.AddRange(controls);
            form.CancelButton = cancel;
        }
    }
}
