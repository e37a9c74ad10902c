// Stand-in for the host program: command bar controls with their events, galleries, context menus, tool bars, ribbon tabs and options pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

    public delegate void TrackCommandBarControlEventHandler(object sender, TrackCommandBarControlEventArgs e);

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id, bool enabled)
        {
            Id = id;
            Enabled = enabled;
        }

        public string Id { get; }
        public bool Enabled { get; set; }
    }

    public class TrackCommandBarControlEventArgs : EventArgs
    {
        public TrackCommandBarControlEventArgs(string id, bool enabled)
        {
            Id = id;
            Enabled = enabled;
        }

        public string Id { get; }
        public bool Enabled { get; }
        public string DisabledReason { get; set; }
    }

    public enum GalleryTextPosition
    {
        NoText,
        Below,
        Right,
        Beneath = Below
    }

    public enum CommandBarPopupEnableMode
    {
        Manual
    }

    public abstract class CommandBarControl
    {
        protected CommandBarControl(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Caption { get; set; }
        public string HelpText { get; set; }
        public Image Image { get; set; }
        public Image LargeImage { get; set; }
        public object Tag { get; set; }

        /// <summary>Raised when the user points at the control, so that a disabled one can say why.</summary>
        public event TrackCommandBarControlEventHandler TrackCommandBarControl;

        /// <summary>Raises TrackCommandBarControl and returns the disabled reason the handlers gave.</summary>
        protected string Track(bool enabled)
        {
            var e = new TrackCommandBarControlEventArgs(Id, enabled);
            TrackCommandBarControl?.Invoke(this, e);
            return e.DisabledReason;
        }

        public override string ToString() => Caption ?? Id;
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string id) : base(id)
        {
        }

        public CommandBarButton(string id, string caption) : base(id)
        {
            Caption = caption;
        }

        public bool DefaultEnabled { get; set; } = true;
        public bool DefaultChecked { get; set; }
        public bool DisplayAsCheckBox { get; set; }
        public Keys[] KeyboardShortcuts { get; set; }

        public event ExecuteCommandEventHandler ExecuteCommand;

        public event UpdateCommandUIEventHandler UpdateCommandUI;

        /// <summary>The host's command of that id, or null.</summary>
        public static CommandBarButton FromID(string id) => UIEnvironment.CommandBarControls[id] as CommandBarButton;

        /// <summary>
        /// Asks the handlers (UpdateCommandUI, starting from DefaultEnabled) whether the command is enabled now;
        /// a command that nothing executes (no ExecuteCommand handler) starts disabled.
        /// </summary>
        public bool QueryEnabled()
        {
            var e = new UpdateCommandUIEventArgs(Id, DefaultEnabled && ExecuteCommand != null);
            UpdateCommandUI?.Invoke(this, e);
            return e.Enabled;
        }

        /// <summary>
        /// Runs the command as the ribbon or a menu does: UpdateCommandUI, then ExecuteCommand when enabled
        /// (returns null); when disabled, TrackCommandBarControl, and returns its DisabledReason ("" when none).
        /// </summary>
        public string Click()
        {
            if (!QueryEnabled())
            {
                return Track(false) ?? string.Empty;
            }

            ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs(Id));
            return null;
        }
    }

    public class CommandBarSeparator : CommandBarControl
    {
        public CommandBarSeparator() : base(null)
        {
        }
    }

    public class CommandBarHeader : CommandBarControl
    {
        public CommandBarHeader(string caption) : base(null)
        {
            Caption = caption;
        }
    }

    public class CommandBarButtonGroup : CommandBarControl
    {
        public CommandBarButtonGroup(string id) : base(id)
        {
        }
    }

    public class CommandBarComboBox : CommandBarControl
    {
        public CommandBarComboBox(string id) : base(id)
        {
        }

        public int Width { get; set; }
    }

    public class CommandBarCustomControl : CommandBarControl
    {
        public CommandBarCustomControl(string id) : base(id)
        {
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup(string id) : base(id)
        {
        }

        public CommandBarButton ClickButton { get; set; }
        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();

        public static CommandBarPopup FromID(string id) => UIEnvironment.CommandBarControls[id] as CommandBarPopup;

        /// <summary>A WinForms menu of the popup's controls, each item enabled as UpdateCommandUI says; a click runs it.</summary>
        public ContextMenuStrip CreateMenu()
        {
            var menu = new ContextMenuStrip();
            AddMenuItems(menu.Items, Controls);
            return menu;
        }

        private static void AddMenuItems(ToolStripItemCollection items, CommandBarControlCollection controls)
        {
            foreach (CommandBarControl c in controls.Shown())
            {
                if (c is CommandBarButton b)
                {
                    items.Add(new ToolStripMenuItem(b.ToString(), b.Image, (s, e) => b.Click()) { Enabled = b.QueryEnabled(), Checked = b.DefaultChecked });
                }
                else if (c is CommandBarPopup p)
                {
                    var sub = new ToolStripMenuItem(p.ToString(), p.Image);
                    AddMenuItems(sub.DropDownItems, p.Controls);
                    items.Add(sub);
                }
                else if (c is CommandBarSeparator)
                {
                    items.Add(new ToolStripSeparator());
                }
                else
                {
                    items.Add(new ToolStripLabel(c.ToString()));
                }
            }
        }
    }

    /// <summary>The context menu of one selection type (UIEnvironment.GetContextMenu).</summary>
    public class CommandBarContextPopup : CommandBarPopup
    {
        public CommandBarContextPopup() : base(null)
        {
        }

        /// <summary>The command a double click on the selection runs.</summary>
        public CommandBarButton DefaultButton { get; set; }
    }

    public class CommandBarGalleryPopup : CommandBarPopup
    {
        public CommandBarGalleryPopup(string id) : base(id)
        {
        }

        public CommandBarControlCollection GalleryControls { get; } = new CommandBarControlCollection();
        public int NumberOfColumns { get; set; } = 1;
        public GalleryTextPosition GalleryTextPosition { get; set; }
        public Size GalleryItemSize { get; set; } = new Size(64, 64);
        public bool ShowDisabledItems { get; set; } = true;
        public CommandBarPopupEnableMode Enabled { get; set; }

        /// <summary>Raised (sender: the gallery) each time the gallery opens, so its content can be filled.</summary>
        public event EventHandler UpdateContent;

        public static new CommandBarGalleryPopup FromID(string id) => UIEnvironment.CommandBarControls[id] as CommandBarGalleryPopup;

        /// <summary>The items the user sees: disabled buttons only when ShowDisabledItems.</summary>
        public IEnumerable<CommandBarControl> VisibleItems =>
            GalleryControls.Where(c => ShowDisabledItems || !(c is CommandBarButton b) || b.DefaultEnabled).ToList();

        /// <summary>
        /// Opens the gallery as the ribbon does: raises UpdateContent; when no item can then be clicked, the
        /// gallery is disabled: raises TrackCommandBarControl and returns the reason ("" when none). Null when open.
        /// </summary>
        public string Open()
        {
            UpdateContent?.Invoke(this, EventArgs.Empty);
            return GalleryControls.OfType<CommandBarButton>().Any(b => b.DefaultEnabled) ? null : Track(false) ?? string.Empty;
        }
    }

    public class CommandBarControlCollection : IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> items = new List<CommandBarControl>();

        internal event EventHandler Changed;

        public int Count => items.Count;

        public CommandBarControl this[int index] => items[index];

        /// <summary>The controls as a menu shows them: no separator first, last or right after another one.</summary>
        public IEnumerable<CommandBarControl> Shown()
        {
            var shown = new List<CommandBarControl>();
            foreach (CommandBarControl c in items)
            {
                if (!(c is CommandBarSeparator) || (shown.Count > 0 && !(shown[shown.Count - 1] is CommandBarSeparator)))
                {
                    shown.Add(c);
                }
            }

            if (shown.Count > 0 && shown[shown.Count - 1] is CommandBarSeparator)
            {
                shown.RemoveAt(shown.Count - 1);
            }

            return shown;
        }

        /// <summary>The control with that id, or null.</summary>
        public CommandBarControl this[string id] => id == null ? null : items.FirstOrDefault(c => c.Id == id);

        public void Add(CommandBarControl control) => Insert(items.Count, control);

        /// <summary>Adds the host's control of that id; a button is made (and registered) when the host has none yet.</summary>
        public CommandBarControl Add(string id)
        {
            CommandBarControlCollection registry = UIEnvironment.CommandBarControls;
            CommandBarControl control = registry[id];
            if (control == null)
            {
                control = new CommandBarButton(id);
                registry.Add(control);
            }

            if (this != registry)
            {
                Add(control);
            }

            return control;
        }

        public void Insert(int index, CommandBarControl control)
        {
            items.Insert(index, control ?? throw new ArgumentNullException(nameof(control)));
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Remove(CommandBarControl control)
        {
            if (items.Remove(control))
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            items.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public int IndexOf(CommandBarControl control) => items.IndexOf(control);

        public IEnumerator<CommandBarControl> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CommandBar
    {
        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();
    }

    /// <summary>A tool bar showing its command bar's buttons; a click runs the command as the ribbon does.</summary>
    public class ToolBarControl : Control
    {
        private readonly ToolStrip strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };

        public ToolBarControl()
        {
            Controls.Add(strip);
            CommandBar.Controls.Changed += (s, e) => Fill();
        }

        public CommandBar CommandBar { get; } = new CommandBar();

        public bool Horizontal
        {
            get { return strip.LayoutStyle != ToolStripLayoutStyle.VerticalStackWithOverflow; }
            set { strip.LayoutStyle = value ? ToolStripLayoutStyle.HorizontalStackWithOverflow : ToolStripLayoutStyle.VerticalStackWithOverflow; }
        }

        private void Fill()
        {
            strip.Items.Clear();
            foreach (CommandBarControl c in CommandBar.Controls)
            {
                if (c is CommandBarButton b)
                {
                    strip.Items.Add(new ToolStripButton(b.ToString(), b.Image, (s, e) => b.Click())
                    {
                        DisplayStyle = b.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text,
                        ToolTipText = b.HelpText
                    });
                }
                else if (c is CommandBarSeparator)
                {
                    strip.Items.Add(new ToolStripSeparator());
                }
            }
        }
    }

    public class RibbonTab
    {
        public RibbonTab(string id, string caption)
        {
            Id = id;
        }

        public string Id { get; }
        public bool Visible { get; set; } = true;
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
        public List<RibbonGroup> GroupCompactingOrder { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup
    {
        public RibbonGroup(string id, string caption)
        {
        }

        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();
    }

    public class RibbonContextTabGroup
    {
        public string Caption { get; set; }
        public object[] SelectionTypes { get; set; }
        public Color Color { get; set; }
        public List<RibbonTab> RibbonTabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTabCollection
    {
        private readonly List<RibbonTab> tabs = new List<RibbonTab>();

        public RibbonTab this[string id] => tabs.FirstOrDefault(t => t.Id == id);

        public void Add(RibbonTab tab) => tabs.Add(tab ?? throw new ArgumentNullException(nameof(tab)));

        /// <summary>Removes the tab; when it was the active one, no tab is active afterwards.</summary>
        public void Remove(RibbonTab tab)
        {
            tabs.Remove(tab);
            if (tab != null && UIEnvironment.ActiveRibbonTab == tab)
            {
                UIEnvironment.ActiveRibbonTab = null;
            }
        }
    }

    /// <summary>A page of the host's Options dialog.</summary>
    public interface IOptionsPage
    {
        bool Modified { get; }
        Control PageControl { get; }
        string Caption { get; }
        string Description { get; }
        string GroupCaption { get; }
        string Id { get; }

        bool HasErrors();

        void Apply();

        void Reset();

        void SetDefault();
    }

    public class ApplicationMenu
    {
        public List<IOptionsPage> OptionsPages { get; } = new List<IOptionsPage>();
    }
}
