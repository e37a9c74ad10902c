// Stand-in for the host program: tool and document windows shown as forms, the window list, context menus and the ribbon state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    /// <summary>A host window: its Control shown in a form of its own once the window is added to UIEnvironment.Windows.</summary>
    public abstract class Window
    {
        private readonly Dictionary<string, bool> tabVisibility = new Dictionary<string, bool>();
        private Control control;
        private bool visible = true;
        private bool closed;

        protected Window(object id, Control control, string caption)
        {
            Id = id;
            HostForm = new Form { Text = caption ?? string.Empty, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual };
            HostForm.Activated += (s, e) => UIEnvironment.Windows.OnActivated(this);
            HostForm.FormClosed += (s, e) => Finish();
            Control = control;
        }

        public object Id { get; }

        /// <summary>The form that shows the window.</summary>
        public Form HostForm { get; }

        public string Caption
        {
            get { return HostForm.Text; }
            set { HostForm.Text = value ?? string.Empty; }
        }

        public Control Control
        {
            get
            {
                return control;
            }

            set
            {
                if (control != null)
                {
                    HostForm.Controls.Remove(control);
                }

                control = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    HostForm.Controls.Add(value);
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; UpdateShown(); }
        }

        /// <summary>Whether the window shows on the ribbon tabs that SetTabVisibility does not name.</summary>
        public bool DefaultTabVisibility { get; set; } = true;

        /// <summary>Activates the window.</summary>
        public static Window ActiveWindow
        {
            set
            {
                if (value != null)
                {
                    UIEnvironment.Windows.OnActivated(value);
                    if (value.HostForm.Visible)
                    {
                        value.HostForm.Activate();
                    }
                }
            }
        }

        public event EventHandler Closed;

        public void SetTabVisibility(string tabId, bool visible)
        {
            tabVisibility[tabId] = visible;
            UpdateShown();
        }

        public void SetTabVisibility(RibbonTab tab, bool visible) => SetTabVisibility(tab.Id, visible);

        /// <summary>Closes the form, takes the window off the window list and raises Closed.</summary>
        public void Close()
        {
            if (closed)
            {
                return;
            }

            if (HostForm.IsHandleCreated)
            {
                HostForm.Close();
            }

            if (!closed)
            {
                Finish();
                HostForm.Dispose();
            }
        }

        /// <summary>Shows or hides the form: shown while the window is listed, Visible, and meant for the active ribbon tab.</summary>
        internal void UpdateShown()
        {
            string tab = UIEnvironment.ActiveRibbonTab?.Id;
            bool onTab = tab == null || (tabVisibility.TryGetValue(tab, out bool v) ? v : DefaultTabVisibility);
            bool show = !closed && visible && onTab && UIEnvironment.Windows.Contains(this);
            if (HostForm.Visible != show)
            {
                HostForm.Visible = show;
            }
        }

        private void Finish()
        {
            if (closed)
            {
                return;
            }

            closed = true;
            if (control != null)
            {
                // The control belongs to the add-in: it is not disposed with the form.
                HostForm.Controls.Remove(control);
            }

            UIEnvironment.Windows.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolWindow : Window
    {
        public ToolWindow(object id, Control control, string caption) : base(id, control, caption)
        {
            HostForm.Size = new Size(320, 480);
        }
    }

    public class DocumentWindow : Window
    {
        private static DocumentWindow active;

        public DocumentWindow(object id, Control control, string caption) : base(id, control, caption)
        {
            HostForm.Size = new Size(800, 600);
        }

        /// <summary>The document window activated or opened last; null when none is open.</summary>
        public static DocumentWindow ActiveDocumentWindow
        {
            get
            {
                return active;
            }

            internal set
            {
                if (active != value)
                {
                    active = value;
                    ActiveDocumentWindowChanged?.Invoke(value, EventArgs.Empty);
                }
            }
        }

        public static event EventHandler ActiveDocumentWindowChanged;
    }

    /// <summary>The host's open windows, in the order they were last activated.</summary>
    public class WindowCollection : IEnumerable<Window>
    {
        private readonly List<Window> windows = new List<Window>();

        public Window this[string id] => windows.FirstOrDefault(w => Equals(w.Id, id));

        public Window[] FindWindows(Predicate<Window> match) => windows.Where(w => match(w)).ToArray();

        public Window[] FindWindows<T>(object id) where T : Window => windows.Where(w => w is T && Equals(w.Id, id)).ToArray();

        public bool Contains(Window window) => windows.Contains(window);

        /// <summary>Opens the window; a document window becomes the active one.</summary>
        public void Add(Window window)
        {
            if (window == null || windows.Contains(window))
            {
                return;
            }

            if (window is DocumentWindow)
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                window.HostForm.Location = new Point(area.Left + 320, area.Top);
            }

            windows.Add(window);
            window.UpdateShown();
            OnActivated(window);
        }

        public void AddDocked(ToolWindow window, DockStyle dock)
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Size size = window.HostForm.Size;
            window.HostForm.Location = dock == DockStyle.Right ? new Point(area.Right - size.Width, area.Top)
                : dock == DockStyle.Bottom ? new Point(area.Left + 320, area.Bottom - 200) : area.Location;
            if (dock == DockStyle.Bottom || dock == DockStyle.Top)
            {
                window.HostForm.Size = new Size(800, 200);
            }

            Add(window);
        }

        /// <summary>Opens the window in the place of (tabbed with) another one.</summary>
        public void AddTabbed(ToolWindow window, ToolWindow tabWith)
        {
            if (tabWith != null)
            {
                window.HostForm.Bounds = tabWith.HostForm.Bounds;
            }

            Add(window);
        }

        internal void Remove(Window window)
        {
            windows.Remove(window);
            if (DocumentWindow.ActiveDocumentWindow == window)
            {
                DocumentWindow.ActiveDocumentWindow = windows.OfType<DocumentWindow>().LastOrDefault();
            }
        }

        internal void OnActivated(Window window)
        {
            if (!windows.Remove(window))
            {
                return;
            }

            windows.Add(window);
            if (window is DocumentWindow document)
            {
                DocumentWindow.ActiveDocumentWindow = document;
            }
        }

        public IEnumerator<Window> GetEnumerator() => windows.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class UIEnvironment
    {
        private static readonly Dictionary<string, CommandBarContextPopup> contextMenus = new Dictionary<string, CommandBarContextPopup>();
        private static RibbonTab activeRibbonTab;

        /// <summary>Every command bar control the host knows, by id (CommandBarButton.FromID looks here).</summary>
        public static CommandBarControlCollection CommandBarControls { get; } = new CommandBarControlCollection();

        public static WindowCollection Windows { get; } = new WindowCollection();

        public static RibbonTabCollection RibbonTabs { get; } = new RibbonTabCollection();

        public static ApplicationMenu ApplicationMenu { get; } = new ApplicationMenu();

        /// <summary>The selected ribbon tab; windows not meant for it are hidden.</summary>
        public static RibbonTab ActiveRibbonTab
        {
            get
            {
                return activeRibbonTab;
            }

            set
            {
                activeRibbonTab = value;
                foreach (Window window in Windows)
                {
                    window.UpdateShown();
                }
            }
        }

        /// <summary>Raised when the host program ends.</summary>
        public static event EventHandler Exited;

        /// <summary>The context menu shown for objects of that selection type (made on first use).</summary>
        public static CommandBarContextPopup GetContextMenu(string selectionType)
        {
            if (!contextMenus.TryGetValue(selectionType, out CommandBarContextPopup menu))
            {
                contextMenus[selectionType] = menu = new CommandBarContextPopup();
            }

            return menu;
        }

        /// <summary>Ends the host as its exit does: raises Exited, then closes every window.</summary>
        public static void Exit()
        {
            Exited?.Invoke(null, EventArgs.Empty);
            foreach (Window window in Windows)
            {
                window.Close();
            }
        }
    }
}

namespace ABBInternal.EnvironmentAPI.Setup
{
    using ABB.Robotics.RobotStudio.Environment;

    public static class WindowManager
    {
        /// <summary>Lays the window's form out again after its size or place changed.</summary>
        public static void WindowSizeChanged(Window window) => window.HostForm.PerformLayout();
    }
}
