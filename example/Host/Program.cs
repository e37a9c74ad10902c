// The example host: does the host program's part for the add-in and runs commands typed on standard input.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;

namespace Host
{
    /// <summary>
    /// Static host that owns no state besides the browser tree and the print lock; Setup must run
    /// before Run, and Run is meant to be called on the UI thread that Main's message loop serves.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed once at start and returned for any unknown command; in "type NAME|focused TEXT"
        /// the NAME is a control's Name, or the word focused for whichever control has focus.
        /// </summary>
        private const string Help = "commands: select PATH | click ID | menu | gallery ID [N] | options ID | windows | dialog | press TEXT | type NAME|focused TEXT | wait SECONDS | quit";
        /// <summary>
        /// Log lines reach Print through Logger.MessageAdded on whatever thread raises it, so
        /// console writes are serialized to keep them from interleaving with command replies.
        /// </summary>
        private static readonly object printLock = new object();
        /// <summary>
        /// Stays null when a ControllerBrowser window already existed at Setup, and FillBrowser
        /// then does nothing.
        /// </summary>
        private static TreeView browser;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for dialogs and other
        /// COM-based features.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Subscribed before Setup, so messages logged while the station and add-in load are
            // printed too.
            Logger.MessageAdded += m => Print("log: " + m);
            Setup(args.Length > 0 ? args[0] : "stubs/station.xml");
            Print(Help);
            // Each line is posted to the UI thread; posted lines also run while a dialog is open (its loop dispatches them).
            var ui = new WindowsFormsSynchronizationContext();
            // After each command the browser is rebuilt, because a command can connect, disconnect
            // or change controllers; a null reply (blank line) prints nothing.
            SendOrPostCallback execute = line => { Print(Run((string)line)); FillBrowser(); };
            new Thread(() =>
            {
                string line;
                // Reading stops at end of input or at a line that trims to quit; both paths then
                // post quit below, so closed input also ends the program.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    // wait is handled here on the reader thread, so only the posting of later
                    // lines is delayed while the UI thread keeps working: "wait 1.5" sleeps 1.5 s.
                    // A wait with an unparsable number is posted and answered with the help text.
                    if (line.StartsWith("wait ", StringComparison.Ordinal) && double.TryParse(line.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                        Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    else
                        ui.Post(execute, line);
                }
                ui.Post(execute, "quit");
            }) { IsBackground = true }.Start();
            // Runs without a main form until the quit command calls Application.ExitThread.
            Application.Run();
        }

        /// <summary>The host's part before its message loop: the station, the add-in's entry button, the add-in, the host's own windows.</summary>
        public static void Setup(string stationPath)
        {
            // The station and its sensors are loaded before the add-in starts, so the add-in sees
            // them from its first call.
            Station.Load(stationPath);
            Cognex.InSight.Net.SensorNetwork.Load(stationPath);
            // The entry button is added only if it is missing, so a repeated Setup does not add it
            // twice.
            if (CommandBarButton.FromID("IntegratedVision") == null) UIEnvironment.CommandBarControls.Add(new CommandBarButton("IntegratedVision", "Integrated Vision"));
            IntegratedVision.IntegratedVisionAddIn.AddinMain();
            // On a repeated Setup the host's windows already exist and are kept as they are.
            if (UIEnvironment.Windows["ControllerBrowser"] != null) return;
            browser = new TreeView { HideSelection = false };
            browser.NodeMouseClick += (s, e) =>
            {
                browser.SelectedNode = e.Node;
                // The clicked node's reference becomes the single selection first, because
                // ContextMenu reads that selection to pick the menu.
                SelectedObjects.SingleSelectedObject = e.Node.Tag;
                if (e.Button == MouseButtons.Right) ContextMenu()?.CreateMenu().Show(browser, e.Location);
            };
            // With no menu for the selection, or no default button, a double click does nothing.
            browser.NodeMouseDoubleClick += (s, e) => ContextMenu()?.DefaultButton?.Click();
            var output = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Logger.MessageAdded += m =>
            {
                // BeginInvoke marshals to the text box's thread and would throw without a window
                // handle, so messages before the handle exists or after disposal are only printed
                // to the console.
                if (output.IsHandleCreated && !output.IsDisposed) output.BeginInvoke((Action)(() => output.AppendText(m + System.Environment.NewLine)));
            };
            UIEnvironment.Windows.AddDocked(new ToolWindow("ControllerBrowser", browser, "Controller"), DockStyle.Left);
            UIEnvironment.Windows.AddDocked(new ToolWindow("Output", output, "Output"), DockStyle.Bottom);
            FillBrowser();
        }

        /// <summary>Runs one typed command on the UI thread and returns what it printed.</summary>
        public static string Run(string line)
        {
            // At most three words: the command, one argument, and the rest with its spaces kept,
            // so "type hostName my cam" gives arg "hostName" and arg2 "my cam".
            string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return null;
            string arg = w.Length > 1 ? w[1] : string.Empty, arg2 = w.Length > 2 ? w[2] : null;
            // Any exception becomes a single "error: ..." reply, and the input loop goes on.
            try
            {
                switch (w[0])
                {
                    case "select":
                        var selected = ControllerManager.FindObject(arg);
                        // A path that finds nothing clears the selection, since null is stored.
                        SelectedObjects.SingleSelectedObject = selected;
                        return selected == null ? "nothing selected" : $"selected {selected} ({selected.ObjectType})";
                    case "click":
                        var button = CommandBarButton.FromID(arg);
                        // Click gives null when the command ran and a reason when it did not.
                        return button == null ? "no command " + arg : Result(button.Click());
                    case "menu":
                        var menu = ContextMenu();
                        return menu == null ? "nothing selected" : "default: " + Describe(menu.DefaultButton) + Items(menu.Controls.Shown(), "\n  ");
                    case "gallery":
                        var gallery = CommandBarGalleryPopup.FromID(arg);
                        string reason = gallery?.Open();
                        // Open likewise gives a reason when the gallery cannot open; its items are
                        // read only after a successful open.
                        if (gallery == null || reason != null) return gallery == null ? "no gallery " + arg : Result(reason);
                        var items = gallery.VisibleItems.ToList();
                        // Without N the visible items are listed by index; "gallery G 2" clicks
                        // the third visible item, and a bad or out-of-range N ends in the error
                        // reply.
                        return arg2 == null ? items.Count + " items" + string.Concat(items.Select((c, i) => $"\n  {i}: {Describe(c)}"))
                            : items[int.Parse(arg2)] is CommandBarButton item ? Result(item.Click()) : "not a button";
                    case "options":
                        // Pages are matched by exact Id; no match gives ShowOptions null and its
                        // "no such options page" reply.
                        return ShowOptions(UIEnvironment.ApplicationMenu.OptionsPages.FirstOrDefault(p => p.Id == arg));
                    case "windows":
                        return string.Join("\n", UIEnvironment.Windows.Select(x => $"{x.GetType().Name} {x.Id}: {x.Caption}"
                            + (x.HostForm.Visible ? string.Empty : " (hidden)") + (x == DocumentWindow.ActiveDocumentWindow ? " (active)" : string.Empty)));
                    case "dialog":
                        var dialog = TopDialog();
                        return dialog == null ? "no dialog" : "dialog: " + dialog.Text + DescribeControls(dialog, "\n  ");
                    case "press":
                        // Matches on the whole text after "press", not on arg, so captions with
                        // spaces work; '&' mnemonics are removed and the comparison is a
                        // case-sensitive prefix, so "press Ap" finds "&Apply".
                        var pressed = Find(c => c is ButtonBase && c.Text.Replace("&", string.Empty).StartsWith(line.Trim().Substring(5).Trim(), StringComparison.Ordinal));
                        if (pressed == null || !pressed.Enabled) return pressed == null ? "no such button" : "disabled";
                        if (pressed is CheckBox box) box.Checked = !box.Checked;
                        else ((Button)pressed).PerformClick();
                        return "pressed";
                    case "type":
                        // && binds tighter than ||, so a control matches by Name, or by having
                        // focus when arg is focused.
                        var field = Find(c => c.Name == arg || arg == "focused" && c.Focused);
                        // A drop-down list accepts no free text, so the item whose display text
                        // equals arg2 is chosen; no match gives index -1 and clears the choice.
                        if (field is ComboBox combo && combo.DropDownStyle == ComboBoxStyle.DropDownList)
                            combo.SelectedIndex = combo.Items.Cast<object>().Select(combo.GetItemText).ToList().IndexOf(arg2);
                        else if (field != null) field.Text = arg2 ?? string.Empty;
                        // Replies with the text the control ends up with, which can differ from
                        // what was typed.
                        return field == null ? "no such field" : $"{arg} = \"{field.Text}\"";
                    case "quit":
                        UIEnvironment.Exit();
                        // Ends Application.Run; "bye" is still printed because execute prints
                        // after Run returns.
                        Application.ExitThread();
                        return "bye";
                    default:
                        return Help;
                }
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }

        private static string Result(string reason) => reason == null ? "done" : "disabled: " + reason;

        /// <summary>
        /// Only controller-object references have a context menu, chosen by the menu registered for
        /// that object's selection type.
        /// </summary>
        private static CommandBarContextPopup ContextMenu() => SelectedObjects.SingleSelectedObject is ControllerObjectReference r
            ? UIEnvironment.GetContextMenu(ControllerObjectSelectionTypes.FromControllerObjectType(r.ObjectType)) : null;

        /// <summary>
        /// Sub-popups are expanded two spaces deeper; galleries are not, since their items exist
        /// only after Open.
        /// </summary>
        private static string Items(IEnumerable<CommandBarControl> controls, string indent) => string.Concat(controls.Select(c => indent + Describe(c)
            + (c is CommandBarPopup p && !(c is CommandBarGalleryPopup) ? Items(p.Controls.Shown(), indent + "  ") : string.Empty)));

        private static string Describe(CommandBarControl c) => c == null ? "(none)" : c is CommandBarSeparator ? "----"
            : c is CommandBarHeader ? "== " + c.Caption : (c.Id == null ? c.Caption : $"{c.Id}: {c.Caption}") + (c is CommandBarButton b && !b.QueryEnabled() ? " (disabled)" : string.Empty);

        /// <summary>Shows an options page in a small dialog: OK applies it (unless it has errors), Cancel resets it.</summary>
        private static string ShowOptions(IOptionsPage page)
        {
            if (page == null) return "no such options page";
            using (var form = new Form { Text = page.GroupCaption + " - " + page.Caption, Size = new Size(480, 360), StartPosition = FormStartPosition.CenterScreen })
            {
                // The page's own control is borrowed for the dialog and filled to the space left
                // by the two buttons.
                form.Controls.Add(page.PageControl);
                page.PageControl.Dock = DockStyle.Fill;
                form.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom });
                form.Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom });
                // ShowDialog runs its own loop, in which posted commands still run; OK with errors
                // on the page is treated like Cancel.
                bool apply = form.ShowDialog() == DialogResult.OK && !page.HasErrors();
                // The page control is taken back before the using disposes the form, because
                // disposing a form also disposes the controls it still holds.
                form.Controls.Remove(page.PageControl);
                if (apply) page.Apply(); else page.Reset();
                return apply ? "applied" : "reset";
            }
        }

        /// <summary>
        /// The last visible modal form in Application.OpenForms is taken as the one on top.
        /// </summary>
        private static Form TopDialog() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);

        /// <summary>
        /// Searches only the top dialog, depth first, skipping controls that are not visible; with
        /// no dialog it finds nothing.
        /// </summary>
        private static Control Find(Func<Control, bool> match) => TopDialog() is Form f ? All(f).FirstOrDefault(c => c.Visible && match(c)) : null;

        /// <summary>
        /// Pre-order walk: each control comes before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Each level is ordered by TabIndex; children are appended with the same indent, so
        /// nesting does not show.
        /// </summary>
        private static string DescribeControls(Control parent, string indent) => string.Concat(parent.Controls.Cast<Control>().Where(c => c.Visible).OrderBy(c => c.TabIndex).Select(c =>
        {
            // Check boxes show as "(x) Text", other buttons as "[Text]", text boxes and combos as
            // "name = "text"", labels as plain text; other controls add no line of their own but
            // their children are still described.
            string text = c is CheckBox b ? $"({(b.Checked ? "x" : " ")}) {c.Text}" : c is ButtonBase ? $"[{c.Text}]"
                : c is TextBoxBase || c is ComboBox ? $"{c.Name} = \"{c.Text}\"" : c is Label ? c.Text : null;
            if (c is ComboBox combo) text += " of " + string.Join(", ", combo.Items.Cast<object>().Select(combo.GetItemText));
            // A list view is replaced by its rows, one per line, with subitems joined by " | ".
            if (c is ListView list) text = string.Join(indent, list.Items.Cast<ListViewItem>().Select(i => string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text))));
            return (text == null ? string.Empty : indent + text + (c.Enabled ? string.Empty : " (disabled)")) + DescribeControls(c, indent);
        }));

        private static void FillBrowser()
        {
            if (browser == null) return;
            // Builds each node with its children recursively; only top-level controllers that are
            // not connected get the marker.
            TreeNode Node(ControllerObjectReference r) => new TreeNode(r.Name + (r.Parent == null && !r.RobControllerConnection.IsConnected ? " (not connected)" : string.Empty),
                r.Children.Select(Node).ToArray()) { Tag = r };
            // The tree is rebuilt from scratch after every command inside BeginUpdate/EndUpdate,
            // so it repaints once; node highlighting is lost but SelectedObjects keeps the
            // selection.
            browser.BeginUpdate();
            browser.Nodes.Clear();
            browser.Nodes.AddRange(ControllerManager.ControllerReferences.Select(Node).ToArray());
            browser.ExpandAll();
            browser.EndUpdate();
        }

        private static void Print(string text)
        {
            // Null replies, as from a blank line, print nothing.
            if (text == null) return;
            lock (printLock) Console.WriteLine(text);
        }
    }
}
