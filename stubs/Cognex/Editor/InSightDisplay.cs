// Stand-in for the vision library: the image display with its edit actions, spreadsheet view, recorder and filmstrip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cognex.InSight.Sensor;

namespace Cognex.InSight.Controls
{
    /// <summary>A strip with the latest images, newest on the left.</summary>
    public class FilmstripControl : Control
    {
        private const int MaxImages = 8;
        private readonly List<Image> images = new List<Image>();

        public FilmstripControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public void Add(Image image)
        {
            images.Insert(0, image);
            if (images.Count > MaxImages)
            {
                images.RemoveAt(MaxImages);
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int h = Math.Max(ClientSize.Height - 8, 1);
            int w = h * 4 / 3;
            for (int i = 0; i < images.Count; i++)
            {
                e.Graphics.DrawImage(images[i], new Rectangle(4 + i * (w + 4), 4, w, h));
            }
        }
    }
}

namespace Cognex.InSight.Controls.Display.Internal
{
    public enum EasyBuilderMode
    {
    }

    public delegate void EasyBuilderModeChange(object sender, EasyBuilderMode mode);
}

namespace Cognex.InSight.Controls.Display
{
    /// <summary>
    /// The editor's modal dialogs go through here; a caller (a test) can answer the file dialogs.
    /// </summary>
    public static class EditorDialogs
    {
        public static Func<CommonDialog, DialogResult> ShowFileDialog { get; set; } = dialog => dialog.ShowDialog();

        /// <summary>A plain OK/Cancel dialog around an editor control; true on OK.</summary>
        internal static bool Edit(string caption, Control editor)
        {
            using (var form = new Form { Text = caption, Width = 440, Height = 360, StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                editor.Dock = DockStyle.Fill;
                form.Controls.Add(editor);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        internal static bool EditObject(string caption, object target) =>
            Edit(caption, new PropertyGrid { SelectedObject = target, ToolbarVisible = false, HelpVisible = false });

        internal static string AskFile(FileDialog dialog)
        {
            using (dialog)
            {
                return ShowFileDialog(dialog) == DialogResult.OK ? dialog.FileName : null;
            }
        }
    }

    /// <summary>Records each new image while recording is active.</summary>
    public class CvsDisplayRecorder
    {
        public bool RecordActive { get; internal set; }

        /// <summary>Images recorded since the display was made.</summary>
        public int RecordedImages { get; private set; }

        /// <summary>Records the image when active; into folder as a PNG file when a folder is given.</summary>
        internal void Record(Image image, string folder)
        {
            if (!RecordActive)
            {
                return;
            }
            RecordedImages++;
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
                image.Save(Path.Combine(folder, "Image" + RecordedImages.ToString("D4", CultureInfo.InvariantCulture) + ".png"), ImageFormat.Png);
            }
        }
    }

    /// <summary>
    /// Shows the sensor's image (a blank one per acquisition) with the job's results as text, or
    /// the job's cells as a spreadsheet; edits made in the spreadsheet stay pending until accepted.
    /// </summary>
    public class CvsInSightDisplay : Control
    {
        private const int ImageWidth = 640;
        private const int ImageHeight = 480;
        private readonly DataGridView grid;
        private readonly Dictionary<string, string> pending = new Dictionary<string, string>();
        private readonly List<KeyValuePair<RectangleF, CvsJobTool>> lines = new List<KeyValuePair<RectangleF, CvsJobTool>>();
        private readonly System.Windows.Forms.Timer liveTimer = new System.Windows.Forms.Timer { Interval = 250 };
        private CvsInSight inSight;
        private CvsJob job;
        private bool filling;
        private bool spreadsheetAllowed = true;

        public CvsInSightDisplay()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = SystemColors.AppWorkspace;
            Recorder = new CvsDisplayRecorder();
            grid = new DataGridView { Dock = DockStyle.Fill, Visible = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            grid.Columns.Add("Cell", "Cell");
            grid.Columns.Add("Value", "Value");
            grid.Columns[0].ReadOnly = true;
            grid.CellValueChanged += Grid_CellValueChanged;
            Controls.Add(grid);
            liveTimer.Tick += LiveTimer_Tick;
            Edit = new CvsInSightDisplayEdit(this);
        }

        public event EventHandler ImageOrientationChanged;

        /// <summary>Raised after an acquisition has made a new image.</summary>
        public event EventHandler ImageAcquired;

        /// <summary>Raised when the job was saved under another file name.</summary>
        internal event EventHandler JobFileChanged;

        internal event Action<CvsJobTool> ToolDoubleClicked;

        public CvsInSightDisplayEdit Edit { get; }

        public CvsDisplayRecorder Recorder { get; }

        public CvsInSight InSight
        {
            get
            {
                return inSight;
            }
            internal set
            {
                if (inSight != null)
                {
                    inSight.StateChanged -= InSight_StateChanged;
                    inSight.JobChanged -= InSight_JobChanged;
                    inSight.ResultsChanged -= InSight_ResultsChanged;
                }
                inSight = value;
                if (inSight != null)
                {
                    inSight.StateChanged += InSight_StateChanged;
                    inSight.JobChanged += InSight_JobChanged;
                    inSight.ResultsChanged += InSight_ResultsChanged;
                }
                InSight_JobChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>True while the spreadsheet is shown instead of the image.</summary>
        public bool ShowGrid => Edit.ShowGrid.Activated;

        public CvsImageOrientation ImageOrientation { get; private set; }

        public double Zoom { get; private set; } = 1.0;

        /// <summary>The current image; null until one is acquired or opened.</summary>
        public Image Image { get; private set; }

        public int DependencyLevels { get; private set; }

        /// <summary>Spreadsheet edits not yet accepted, by cell (result tag) name.</summary>
        public IReadOnlyDictionary<string, string> PendingChanges => pending;

        public bool LiveActive => liveTimer.Enabled;

        /// <summary>When set, only this tool's results are shown over the image.</summary>
        public string OnlyToolName { get; internal set; }

        /// <summary>Whether the current application step lets the spreadsheet be shown.</summary>
        internal bool SpreadsheetAllowed
        {
            get
            {
                return spreadsheetAllowed;
            }
            set
            {
                if (spreadsheetAllowed != value)
                {
                    spreadsheetAllowed = value;
                    Edit.UpdateAvailability();
                }
            }
        }

        private Size ImageSize => ImageOrientation == CvsImageOrientation.Rotate90Degree || ImageOrientation == CvsImageOrientation.Rotate270Degree
            ? new Size(ImageHeight, ImageWidth) : new Size(ImageWidth, ImageHeight);

        /// <summary>Stages a spreadsheet edit of a cell (result tag); AcceptChanges applies it.</summary>
        public void SetCellValue(string cell, string value)
        {
            if (job?.FindTag(cell) == null)
            {
                throw new CvsExpressionException("There is no cell " + cell + ".");
            }
            pending[cell] = value;
            FillGrid();
            Edit.UpdateAvailability();
        }

        internal void AcceptPending()
        {
            var changes = pending.Select(p => new { Tag = job?.FindTag(p.Key), Values = p.Value.Split(';').Select(v => v.Trim()).ToArray() })
                .Where(c => c.Tag != null).ToList();
            if (changes.Any(c => !c.Tag.IsString && c.Values.Any(v => !double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _))))
            {
                throw new CvsExpressionException("A numeric cell needs a number.");
            }
            foreach (var c in changes)
            {
                Array.Copy(c.Values, c.Tag.Values, Math.Min(c.Values.Length, c.Tag.Values.Length));
            }
            pending.Clear();
            job?.OnChanged();
            FillGrid();
            Edit.UpdateAvailability();
        }

        internal void CancelPending()
        {
            pending.Clear();
            FillGrid();
            Edit.UpdateAvailability();
        }

        internal void ApplyGrid()
        {
            bool show = Edit.ShowGrid.Activated;
            if (!show)
            {
                pending.Clear();
            }
            FillGrid();
            grid.Visible = show;
            Edit.AcceptChanges.Suppressed = !show;
            Edit.CancelChanges.Suppressed = !show;
            Edit.UpdateAvailability();
            Invalidate();
        }

        internal void ChangeDependencyLevels(int delta)
        {
            DependencyLevels = delta == 0 ? 0 : Math.Max(0, Math.Min(5, DependencyLevels + delta));
            Invalidate();
        }

        internal void SetZoom(double zoom)
        {
            Zoom = Math.Max(0.05, Math.Min(16.0, zoom));
            Invalidate();
        }

        internal void ZoomToClient(bool fill)
        {
            if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
            {
                return;
            }
            double x = (double)ClientSize.Width / ImageSize.Width;
            double y = (double)ClientSize.Height / ImageSize.Height;
            SetZoom(fill ? Math.Max(x, y) : Math.Min(x, y));
        }

        /// <summary>Steps Normal, 270, 180, 90 degrees, and back to Normal.</summary>
        internal void NextOrientation()
        {
            switch (ImageOrientation)
            {
                case CvsImageOrientation.Normal:
                    ImageOrientation = CvsImageOrientation.Rotate270Degree;
                    break;
                case CvsImageOrientation.Rotate270Degree:
                    ImageOrientation = CvsImageOrientation.Rotate180Degree;
                    break;
                case CvsImageOrientation.Rotate180Degree:
                    ImageOrientation = CvsImageOrientation.Rotate90Degree;
                    break;
                default:
                    ImageOrientation = CvsImageOrientation.Normal;
                    break;
            }
            Invalidate();
            ImageOrientationChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void SetImage(Image image)
        {
            Image = image;
            Edit.UpdateAvailability();
            Invalidate();
        }

        internal void SetLive(bool live)
        {
            liveTimer.Enabled = live && inSight?.State == CvsInSightState.Offline;
        }

        internal void OnJobFileChanged() => JobFileChanged?.Invoke(this, EventArgs.Empty);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Size size = ImageSize;
            var area = new Rectangle(0, 0, (int)(size.Width * Zoom), (int)(size.Height * Zoom));
            if (Image != null)
            {
                e.Graphics.DrawImage(Image, area);
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.Black, area);
            }
            lines.Clear();
            string state = inSight == null ? "NotConnected" : inSight.State.ToString();
            string status = string.Format(CultureInfo.InvariantCulture, "{0}  image {1}  zoom {2:0}%  {3}",
                state, inSight?.ImageCount ?? 0, Zoom * 100, ImageOrientation);
            float y = 4;
            DrawLine(e.Graphics, status, null, ref y);
            foreach (CvsJobTool tool in job?.Tools.Where(t => OnlyToolName == null || t.Name == OnlyToolName) ?? Enumerable.Empty<CvsJobTool>())
            {
                foreach (CvsResultTag tag in tool.Results)
                {
                    DrawLine(e.Graphics, tag.Name + " = " + string.Join("; ", tag.Values), tool, ref y);
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            CvsJobTool tool = lines.FirstOrDefault(l => l.Key.Contains(e.Location)).Value;
            if (tool != null)
            {
                ToolDoubleClicked?.Invoke(tool);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                liveTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void DrawLine(Graphics g, string text, CvsJobTool tool, ref float y)
        {
            SizeF size = g.MeasureString(text, Font);
            g.DrawString(text, Font, Brushes.Yellow, 4, y);
            lines.Add(new KeyValuePair<RectangleF, CvsJobTool>(new RectangleF(4, y, size.Width, size.Height), tool));
            y += size.Height;
        }

        private void FillGrid()
        {
            filling = true;
            grid.Rows.Clear();
            if (Edit.ShowGrid.Activated)
            {
                foreach (CvsResultTag tag in job?.Tags ?? Enumerable.Empty<CvsResultTag>())
                {
                    grid.Rows.Add(tag.Name, pending.TryGetValue(tag.Name, out string value) ? value : string.Join(";", tag.Values));
                }
                grid.ReadOnly = inSight?.State != CvsInSightState.Offline || inSight.Sensor.GetSettings().SpreadsheetProtected;
                grid.Columns[0].ReadOnly = true;
            }
            filling = false;
        }

        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (filling || e.RowIndex < 0 || e.ColumnIndex != 1)
            {
                return;
            }
            DataGridViewRow row = grid.Rows[e.RowIndex];
            pending[(string)row.Cells[0].Value] = Convert.ToString(row.Cells[1].Value, CultureInfo.InvariantCulture) ?? string.Empty;
            Edit.UpdateAvailability();
        }

        private void LiveTimer_Tick(object sender, EventArgs e)
        {
            if (inSight?.State != CvsInSightState.Offline)
            {
                liveTimer.Stop();
                return;
            }
            inSight.AcquireImage();
        }

        private void InSight_StateChanged(object sender, EventArgs e)
        {
            SetLive(LiveActive);
            Edit.UpdateAvailability();
            Invalidate();
        }

        private void InSight_JobChanged(object sender, EventArgs e)
        {
            CvsJob.Follow(ref job, inSight?.Job, Job_Changed);
            pending.Clear();
            FillGrid();
            Edit.UpdateAvailability();
            Invalidate();
        }

        private void Job_Changed(object sender, EventArgs e)
        {
            if (!filling && grid.Visible)
            {
                FillGrid();
            }
            Invalidate();
        }

        private void InSight_ResultsChanged(object sender, EventArgs e)
        {
            // Each results change gives a plain dark grey 640 by 480 bitmap in this stub, unlike
            // the library's display, which shows the image the sensor acquired; ImageAcquired is
            // raised after that bitmap becomes the current image, so the recorder and filmstrip
            // handlers only ever see blank frames.
            var image = new Bitmap(ImageWidth, ImageHeight);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.DimGray);
            }
            SetImage(image);
            ImageAcquired?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The display's commands. Editing commands need program mode (Offline); image acquisition
    /// needs a real sensor (not the emulator).
    /// </summary>
    public class CvsInSightDisplayEdit
    {
        private const string JobFilter = "Job files (*.job)|*.job|All files (*.*)|*.*";
        private const string ImageFilter = "Images (*.png;*.bmp;*.jpg)|*.png;*.bmp;*.jpg|All files (*.*)|*.*";
        private readonly CvsInSightDisplay display;

        internal CvsInSightDisplayEdit(CvsInSightDisplay display)
        {
            this.display = display;
            NewJob = new CvsAction(() => display.InSight.Job = new CvsJob());
            OpenJob = new CvsAction(DoOpenJob);
            SaveJob = new CvsAction(DoSaveJob);
            SaveJobAs = new CvsAction(DoSaveJobAs);
            OpenImage = new CvsAction(DoOpenImage);
            SaveImageAs = new CvsAction(DoSaveImageAs);
            ManualAcquire = new CvsAction(() => display.InSight.AcquireImage());
            Record = new CvsActionToggle(null);
            Record.ActivatedChanged += (s, e) => display.Recorder.RecordActive = Record.Activated;
            AcceptChanges = new CvsAction(display.AcceptPending) { Suppressed = true };
            CancelChanges = new CvsAction(display.CancelPending) { Suppressed = true };
            ZoomImageIn = new CvsAction(() => display.SetZoom(display.Zoom * 1.25));
            ZoomImageOut = new CvsAction(() => display.SetZoom(display.Zoom / 1.25));
            ZoomImageToFit = new CvsAction(() => display.ZoomToClient(false));
            ZoomImageToFill = new CvsAction(() => display.ZoomToClient(true));
            NextImageOrientation = new CvsAction(display.NextOrientation);
            ShowDependencyLevelsIncrease = new CvsAction(() => display.ChangeDependencyLevels(1));
            ShowDependencyLevelsDecrease = new CvsAction(() => display.ChangeDependencyLevels(-1));
            ShowDependencyLevelsReset = new CvsAction(() => display.ChangeDependencyLevels(0));
            ShowDependencyErrorsOnly = new CvsActionToggle(display.Invalidate);
            SoftOnline = new CvsAction(() => display.InSight.SoftOnline = !display.InSight.SoftOnline);
            ProtectJob = new CvsAction(() => EditSetting("Spreadsheet protection", s => s.SpreadsheetProtected, (s, v) => s.SpreadsheetProtected = v));
            EditNetworkSettings = new CvsAction(DoEditNetworkSettings);
            EditDateTimeSettings = new CvsAction(() => EditSetting("Date and time", s => s.Clock, (s, v) => s.Clock = v));
            EditImageSettings = new CvsAction(DoEditImageSettings);
            EditUserAccessSettings = new CvsAction(DoEditUsers);
            ShowGrid = new CvsActionToggle(null);
            ShowGrid.ActivatedChanged += (s, e) => display.ApplyGrid();
            UpdateAvailability();
        }

        /// <summary>Raised after the actions' availability was brought up to date.</summary>
        public event EventHandler AvailabilityChanged;

        public CvsAction NewJob { get; }
        public CvsAction OpenJob { get; }
        public CvsAction SaveJob { get; }
        public CvsAction SaveJobAs { get; }
        public CvsAction OpenImage { get; }
        public CvsAction SaveImageAs { get; }
        public CvsAction ManualAcquire { get; }
        public CvsActionToggle Record { get; }
        public CvsAction AcceptChanges { get; }
        public CvsAction CancelChanges { get; }
        public CvsAction ZoomImageIn { get; }
        public CvsAction ZoomImageOut { get; }
        public CvsAction ZoomImageToFit { get; }
        public CvsAction ZoomImageToFill { get; }
        public CvsAction NextImageOrientation { get; }
        public CvsAction ShowDependencyLevelsIncrease { get; }
        public CvsAction ShowDependencyLevelsDecrease { get; }
        public CvsAction ShowDependencyLevelsReset { get; }
        public CvsActionToggle ShowDependencyErrorsOnly { get; }
        public CvsAction SoftOnline { get; }
        public CvsAction ProtectJob { get; }
        public CvsAction EditNetworkSettings { get; }
        public CvsAction EditDateTimeSettings { get; }
        public CvsAction EditImageSettings { get; }
        public CvsAction EditUserAccessSettings { get; }
        public CvsActionToggle ShowGrid { get; }

        public bool Connected { get; private set; }

        /// <summary>Connected and in program mode.</summary>
        public bool Offline { get; private set; }

        /// <summary>Connected to a sensor that sends images (not the emulator).</summary>
        public bool CameraConnected { get; private set; }

        /// <summary>Opens the job size dialog (the context pane's Job Size command).</summary>
        internal void EditJobSize() => EditSetting("Job size (KB)", s => s.JobSizeKB, (s, v) => s.JobSizeKB = v);

        internal void UpdateAvailability()
        {
            CvsInSight s = display.InSight;
            Connected = s != null && s.State != CvsInSightState.NotConnected;
            Offline = Connected && s.State == CvsInSightState.Offline;
            CameraConnected = Connected && s.Sensor.SystemType != CvsHostType.Emulator;
            bool grid = ShowGrid.Activated;
            foreach (CvsAction a in new[] { NewJob, OpenJob, SaveJob, SaveJobAs, OpenImage, ProtectJob, EditNetworkSettings,
                EditDateTimeSettings, EditImageSettings, EditUserAccessSettings })
            {
                a.Enabled = Offline;
            }
            foreach (CvsAction a in new[] { ZoomImageIn, ZoomImageOut, ZoomImageToFit, ZoomImageToFill, NextImageOrientation, SoftOnline })
            {
                a.Enabled = Connected;
            }
            foreach (CvsAction a in new[] { ShowDependencyLevelsIncrease, ShowDependencyLevelsDecrease, ShowDependencyLevelsReset, ShowDependencyErrorsOnly })
            {
                a.Enabled = Connected && grid;
            }
            SaveImageAs.Enabled = Offline && display.Image != null;
            ManualAcquire.Enabled = Offline && CameraConnected;
            Record.Enabled = CameraConnected;
            if (!CameraConnected)
            {
                Record.Activated = false;
            }
            AcceptChanges.Enabled = Offline && grid && display.PendingChanges.Count > 0;
            CancelChanges.Enabled = AcceptChanges.Enabled;
            ShowGrid.Enabled = Offline && display.SpreadsheetAllowed;
            if (grid && !ShowGrid.Enabled)
            {
                ShowGrid.Activated = false;
                return;
            }
            AvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        private void DoOpenJob()
        {
            string file = EditorDialogs.AskFile(new OpenFileDialog { Filter = JobFilter, Title = "Open Job" });
            if (file != null)
            {
                CvsJob job = FileOperation(() => CvsJob.Load(file));
                display.InSight.Job = job;
            }
        }

        private void DoSaveJob()
        {
            CvsJob job = display.InSight.Job;
            if (job.FileName == null)
            {
                DoSaveJobAs();
                return;
            }
            FileOperation(() => { job.Save(job.FileName); return job; });
        }

        private void DoSaveJobAs()
        {
            CvsJob job = display.InSight.Job;
            string file = EditorDialogs.AskFile(new SaveFileDialog { Filter = JobFilter, Title = "Save Job As", DefaultExt = "job" });
            if (file != null)
            {
                FileOperation(() => { job.Save(file); return job; });
                display.OnJobFileChanged();
            }
        }

        private void DoOpenImage()
        {
            string file = EditorDialogs.AskFile(new OpenFileDialog { Filter = ImageFilter, Title = "Open Image" });
            if (file != null)
            {
                display.SetImage(FileOperation(() =>
                {
                    using (Image image = Image.FromFile(file))
                    {
                        return new Bitmap(image);
                    }
                }));
            }
        }

        private void DoSaveImageAs()
        {
            string file = EditorDialogs.AskFile(new SaveFileDialog { Filter = "PNG image (*.png)|*.png|Bitmap (*.bmp)|*.bmp", Title = "Save Image As", DefaultExt = "png" });
            if (file != null)
            {
                ImageFormat format = string.Equals(Path.GetExtension(file), ".bmp", StringComparison.OrdinalIgnoreCase) ? ImageFormat.Bmp : ImageFormat.Png;
                FileOperation(() => { display.Image.Save(file, format); return file; });
            }
        }

        private void DoEditNetworkSettings()
        {
            CvsSettings settings = display.InSight.Sensor.GetSettings();
            CvsNetworkSettings n = settings.NetworkSettings;
            var values = new NetworkValues { HostName = n.HostName, IPAddress = n.IPAddress, SubnetMask = n.SubnetMask, DhcpEnabled = n.DhcpEnabled };
            if (!EditorDialogs.EditObject("Network settings", values))
            {
                return;
            }
            if (!CvsHost.IsValidHostName(values.HostName, false))
            {
                throw new CvsExpressionException("The host name is not valid.");
            }
            n.HostName = values.HostName;
            n.IPAddress = values.IPAddress;
            n.SubnetMask = values.SubnetMask;
            n.DhcpEnabled = values.DhcpEnabled;
            display.InSight.Sensor.SetSettings(settings);
        }

        private void DoEditImageSettings()
        {
            CvsSettings settings = display.InSight.Sensor.GetSettings();
            if (EditorDialogs.EditObject("Image settings", settings.ImageSettings))
            {
                display.InSight.Sensor.SetSettings(settings);
            }
        }

        private void DoEditUsers()
        {
            CvsSettings settings = display.InSight.Sensor.GetSettings();
            var users = new BindingList<UserRow>(settings.NetworkSettings.UserList.Select(u => new UserRow { Name = u.Name, Password = u.Password }).ToList());
            if (EditorDialogs.Edit("User access", new DataGridView { DataSource = users, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill }))
            {
                settings.NetworkSettings.UserList = users.Where(u => !string.IsNullOrEmpty(u.Name)).Select(u => new CvsUser(u.Name, u.Password)).ToList();
                display.InSight.Sensor.SetSettings(settings);
            }
        }

        private void EditSetting<T>(string caption, Func<CvsSettings, T> get, Action<CvsSettings, T> set)
        {
            CvsSettings settings = display.InSight.Sensor.GetSettings();
            var value = new SettingValue<T> { Value = get(settings) };
            if (EditorDialogs.EditObject(caption, value))
            {
                set(settings, value.Value);
                display.InSight.Sensor.SetSettings(settings);
            }
        }

        private static T FileOperation<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (FileNotFoundException ex)
            {
                throw new CvsFileNotFoundException(ex.Message);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException
                || ex is ArgumentException || ex is System.Runtime.InteropServices.ExternalException || ex is OutOfMemoryException)
            {
                throw new CvsFileOperationFailedException(ex.Message);
            }
        }

        private class NetworkValues
        {
            public string HostName { get; set; }
            public string IPAddress { get; set; }
            public string SubnetMask { get; set; }
            public bool DhcpEnabled { get; set; }
        }

        private class UserRow
        {
            public string Name { get; set; }
            public string Password { get; set; }
        }

        private class SettingValue<T>
        {
            public T Value { get; set; }
        }
    }
}
