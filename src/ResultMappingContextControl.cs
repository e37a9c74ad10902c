/*
 * Edits how camera results feed the components of a robot target, one item type at a time. The
 * item type list picks which ItemType the mapping grid shows. Each grid row is one component, set
 * either to a typed constant or to a result from a camera group, and the read-only target grid
 * mirrors the value column. Edits flow from the cell handlers through SetGroup and ShowTagValue
 * into the cells. CheckAndSave then validates them, SaveGridToMapping writes the rows into
 * CurrentItemType, and ResultMappingService pushes the mapping to the camera. The shared Updating
 * flag holds back saves while the code changes cells itself, and service events are ignored unless
 * their sender is EZSystem.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using Cognex.Cnx.Common;
using Cognex.Explorer;
using Cognex.InSight;
using Cognex.InSight.Controls;
using Cognex.InSight.Controls.Display.EZBuilder;
using Cognex.InSight.Controls.Display.Internal;
using Cognex.InSight.EZBuilderView.ContextPane;
using RobotStudio.Services.Rapid.Language;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace IntegratedVision
{
    public partial class ResultMappingContextControl : UserControl, IEasyBuilderStateControl
    {
        /// <summary>
        /// Backing field for Active; the setter does nothing when the new value equals this one.
        /// </summary>
        private bool m_active;
        /// <summary>
        /// Group name that marks a row as a typed-in constant instead of a camera result. It is
        /// also the first entry of every group combo list and the group each row starts with.
        /// </summary>
        private static string StringConstant { get => "Constant"; }
        private EasyBuilderTool m_selectedTool;

        public event EasyBuilderModeChange ModeChanged;
        public event EventHandler SelectedToolChanged;
        public event EventHandler ToolChanged;

        /// <summary>
        /// One entry of a result combo cell. Cells bind DisplayMember to DisplayName and
        /// ValueMember to TagName, so the cell value is the tag name while the list shows the range
        /// text.
        /// </summary>
        sealed class ResultItem
        {
            public string TagName { get; }
            public string DisplayName { get; }
            public int Multiplicity { get; }
            public List<string> MultipleResults { get; }

            /// <summary>
            /// Counts the main result plus its extra results. For tag "Res" with two extra results,
            /// DisplayName is "Res [0-2]" and Multiplicity is 3. With an empty list, DisplayName is
            /// just the tag and Multiplicity stays 1.
            /// </summary>
            public ResultItem(string tagName, List<string> multipleResults)
            {
                TagName = tagName;
                Multiplicity = 1;
                MultipleResults = multipleResults;

                string name = tagName;
                if (MultipleResults.Count > 0)
                {
                    name += string.Format(" [{0}-{1}]", 0, MultipleResults.Count);
                    Multiplicity = MultipleResults.Count + 1;
                }

                DisplayName = name;
            }

            /// <summary>
            /// Gives the tag name, not the display name, wherever the item is turned into text
            /// without using DisplayMember.
            /// </summary>
            public override string ToString()
            {
                return TagName;
            }
        }

        /// <summary>
        /// Builds the designer controls first, because the lines below style and hook them. The
        /// service subscriptions made here are removed again in Dispose.
        /// </summary>
        public ResultMappingContextControl()
        {
            this.InitializeComponent();
            errorProviderResult.SetIconAlignment(labelResultingCamTarget, ErrorIconAlignment.TopRight);
            // Gives the warning provider an icon made from the shared warning image, shown at the
            // top right of the target label.
            errorProviderResult.Icon = System.Drawing.Icon.FromHandle(ABBInternal.GUISupport.Images.Warning.GetHicon());

            // Commits a pending cell edit when the grid loses focus, so the typed text reaches the
            // cell value before anything else reads it.
            grdMapping.LostFocus += grdMapping_LostFocus;

            // Equal highlight colors.
            colComponent.DefaultCellStyle.SelectionBackColor = grdMapping.DefaultCellStyle.BackColor;
            colComponent.DefaultCellStyle.SelectionForeColor = grdMapping.DefaultCellStyle.ForeColor;
            colDataType.DefaultCellStyle.SelectionBackColor = grdMapping.DefaultCellStyle.BackColor;
            colDataType.DefaultCellStyle.SelectionForeColor = grdMapping.DefaultCellStyle.ForeColor;
            colValue.DefaultCellStyle.SelectionBackColor = grdMapping.DefaultCellStyle.BackColor;
            colValue.DefaultCellStyle.SelectionForeColor = grdMapping.DefaultCellStyle.ForeColor;
            colTargetComponent.DefaultCellStyle.SelectionBackColor = grdTarget.DefaultCellStyle.BackColor;
            colTargetComponent.DefaultCellStyle.SelectionForeColor = grdTarget.DefaultCellStyle.ForeColor;
            colTargetValue.DefaultCellStyle.SelectionBackColor = grdTarget.DefaultCellStyle.BackColor;
            colTargetValue.DefaultCellStyle.SelectionForeColor = grdTarget.DefaultCellStyle.ForeColor;

            // These events come from a shared service and may concern other systems. The handlers
            // below compare the sender with EZSystem before acting, except BeforeSaveExecute,
            // which acts on every raise.
            ResultMappingService.Instance.BeforeSaveExecute += ResultMappingService_BeforeSaveExecute;
            ResultMappingService.Instance.InSightStateChanged += ResultMappingService_InSightStateChanged;
            ResultMappingService.Instance.JobConfirmation += ResultMappingService_JobConfirmation;
            ResultMappingService.Instance.ResultsChanged += ResultMappingService_ResultsChanged;
            ResultMappingService.Instance.ToolNameChanged += ResultMappingService_ToolNameChanged;
        }

        /// <summary>
        /// The item type whose components the grid currently shows. While it is null,
        /// SaveGridToMapping and ShowMapping return without doing anything.
        /// </summary>
        private ItemType CurrentItemType { get; set; }

        private bool DoSave { get; set; }

        /// <summary>
        /// Set while code changes cells itself, so that CellValueChanged, txt_TextChanged and
        /// CheckAndSave skip pushing to the camera. Most helpers save and restore the old value, so
        /// nested calls stay held back; Init and the add and delete handlers reset it to false
        /// outright.
        /// </summary>
        private bool Updating { get; set; }

        /// <summary>
        /// Maps a component name to its row index in grdTarget. InitTarget fills it for X, Y, Az,
        /// N1 to N5, S1 and S2. CellValueChanged uses it to copy a value column entry into the
        /// target grid.
        /// </summary>
        private readonly Dictionary<Component.Names, int> TargetRows = new Dictionary<Component.Names, int>();

        #region IEasyBuilderStateControl Members

        /// <summary>
        /// Forwards the interface member to the control's own Visible property.
        /// </summary>
        bool IEasyBuilderStateControl.Visible
        {
            get => Visible;
            set => Visible = value;
        }

        /// <summary>
        /// Switching on reloads the mapping from the camera, rebuilds both grids and saves.
        /// Switching off only commits a pending edit.
        /// </summary>
        public bool Active
        {
            get
            {
                return m_active;
            }
            set
            {
                if (m_active == value)
                {
                    return;
                }

                m_active = value;
                // When the camera is offline, the new flag is stored but nothing is loaded;
                // UpdateControlEnabled has already disabled the control.
                if (!UpdateControlEnabled())
                {
                    // Get back to normal state.
                    return;
                }

                // The order matters: the service reads the mapping first, Init rebuilds the grids
                // from it, and VerifyAndSaveAll then writes it back. If any step throws a
                // CvsException, the control is disabled and the error is shown.
                if (m_active)
                {
                    try
                    {
                        ResultMappingService.Instance.InitMapping(EZSystem);
                        Init();
                        VerifyAndSaveAll();
                    }
                    catch (CvsException ex)
                    {
                        Enabled = false;
                        CommonFunctions.ShowErrorMessage(ex, this);
                    }
                }
                else
                {
                    // Commits the pending edit so a half-typed value is not lost when the pane
                    // goes inactive.
                    grdMapping.CommitEdit(default(DataGridViewDataErrorContexts));
                }
            }
        }

        public bool Commit { get; set; }

        /// <summary>
        /// Fixed help topic; the setter ignores the value it is given.
        /// </summary>
        public string DynamicHelpTopic
        {
            get { return "ABB_OutputToRapid_Home.htm"; }
            set { }
        }

        /// <summary>
        /// The system this control edits. Event handlers compare the sender with it by reference,
        /// and Dispose sets it to null.
        /// </summary>
        public EasyBuilderSystem EZSystem { get; set; }

        public CvsAction EditToolAction { get; set; }

        /// <summary>
        /// Raises SelectedToolChanged only when a different tool is assigned.
        /// </summary>
        public EasyBuilderTool SelectedTool
        {
            get => m_selectedTool;
            set
            {
                if (m_selectedTool == value)
                {
                    return;
                }

                m_selectedTool = value;
                SelectedToolChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public FilmstripControl FilmstripControl { get; set; }

        public ICvsExplorer Explorer { get; set; }

        public bool ShowImmediateFeedback { get; set; }

        public void FireModeChanged(EasyBuilderMode mode)
        {
            ModeChanged?.Invoke(this, mode);
        }

        bool IEasyBuilderStateControl.Enabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        /// <summary>
        /// The associated tool has graphics.
        /// </summary>
        public bool ResultsEnabled => true;

        /// <summary>
        /// Always false, since this functionality is tied to the camera, not the active tool.
        /// </summary>
        public bool SelectedToolGraphicsOnly
        {
            get => false;
            set { }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Runs the full verify and save whenever the service raises this event, with no sender
        /// check.
        /// </summary>
        private void ResultMappingService_BeforeSaveExecute(object sender, EventArgs eventArgs)
        {
            VerifyAndSaveAll();
        }

        private void ResultMappingService_InSightStateChanged(object sender, EventArgs e)
        {
            // Ignores events about other systems, and all events while no system is attached.
            if (EZSystem == null || EZSystem != sender)
            {
                return;
            }

            CommitAndUpdate();
        }

        /// <summary>
        /// Rebuilds the grids from the mapping the service already holds, without calling
        /// InitMapping to read it again. Does nothing while the control is disabled.
        /// </summary>
        private void ResultMappingService_JobConfirmation(object sender, EventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            if (EZSystem == null || EZSystem != sender)
            {
                return;
            }

            try
            {
                Init();
            }
            catch (CvsException ex)
            {
                CommonFunctions.ShowErrorMessage(ex, this);
            }
        }

        private void ResultMappingService_ResultsChanged(object sender, EventArgs e)
        {
            if (EZSystem == null || EZSystem != sender)
            {
                return;
            }

            // Redraws the current item type so value cells show the new result texts. ShowMapping
            // returns at once if no item type is selected.
            ShowMapping(CurrentItemType);
        }

        private void ResultMappingService_ToolNameChanged(object sender, EventArgs e)
        {
            if (EZSystem == null || EZSystem != sender)
            {
                return;
            }

            // Pushes the stored mapping to the camera without first saving the grid into it,
            // because updateFromGrid is false.
            UpdateCameraMapping(false);
        }

        #endregion

        /// <summary>
        /// Does nothing while the camera is offline. Otherwise it commits the pending edit first,
        /// so that its value-changed handling runs before the service re-reads the mapping and Init
        /// rebuilds the grids.
        /// </summary>
        private void CommitAndUpdate()
        {
            if (!UpdateControlEnabled())
            {
                return;
            }

            grdMapping.CommitEdit(default(DataGridViewDataErrorContexts));
            try
            {
                ResultMappingService.Instance.InitMapping(EZSystem);
                Init();
            }
            catch (CvsException ex)
            {
                CommonFunctions.ShowErrorMessage(ex, this);
            }
        }

        /// <summary>
        /// Enables or disables this control based on InSight camera state.
        /// </summary>
        /// <returns>true while camera is online.</returns>
        private bool UpdateControlEnabled()
        {
            // Online means an InSight is attached and not Offline. The control itself is also
            // disabled unless SoftOnline is true. An online camera that is soft offline therefore
            // returns true with the control disabled, and VerifyAndSaveAll later returns early.
            bool cameraOnline = EZSystem?.InSight != null
                && EZSystem.InSight.State != CvsInSightState.Offline;
            Enabled = cameraOnline && EZSystem?.InSight?.SoftOnline == true;
            return cameraOnline;
        }

        /// <summary>
        /// Saves only when the control is enabled, a camera is attached, and the service accepts
        /// the mapping. It then redraws the current item type, saves the grid and pushes it to the
        /// camera, and finally rebuilds the grids.
        /// </summary>
        private void VerifyAndSaveAll()
        {
            if (!Enabled)
            {
                return;
            }
            if (EZSystem?.InSight == null)
            {
                return;
            }

            if (!ResultMappingService.Instance.VerifyMapping(EZSystem))
            {
                return;
            }

            ShowMapping(CurrentItemType);
            UpdateCameraMapping();
            Init();
        }

        /// <summary>
        /// Stores the grid into the previously shown item type before showing the newly selected
        /// one. A change that leaves nothing selected only refreshes the button states. After
        /// InitMapping, CurrentItemType is null, so that first save is skipped.
        /// </summary>
        private void lstItemTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstItemTypes.SelectedIndices.Count > 0)
            {
                SaveGridToMapping(CurrentItemType);
                // Each list item carries its ItemType in Tag.
                var itemType = (ItemType)lstItemTypes.SelectedItems[0].Tag;
                if (itemType != null)
                {
                    ShowMapping(itemType);
                }
                CurrentItemType = itemType;
            }

            UpdateEnabled();
        }

        /// <summary>
        /// A null Label means the edit ended without a new name, and only clears the error. A name
        /// is rejected if it is not a valid RAPID identifier, or if another item already uses it
        /// ignoring case; for example, "box" is refused when "Box" exists. A rejected edit is
        /// cancelled and restarted, so the user has to correct it.
        /// </summary>
        private void lstItemTypes_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            string errorText = string.Empty;
            if (e.Label != null)
            {
                var item = lstItemTypes.Items[e.Item];
                bool rename = true;
                if (!RapidLanguageUtils.IsValidRapidName(e.Label))
                {
                    errorText = string.Format(
                        Properties.Resources.ErrorInvalidRapidIdentifier, e.Label);
                    rename = false;
                }
                else if (lstItemTypes.Items.Cast<ListViewItem>().Any(
                    x => (!ReferenceEquals(x, item)) && x.Text.Equals(e.Label, StringComparison.OrdinalIgnoreCase)))
                {
                    errorText = string.Format(
                        Properties.Resources.ErrorNameExists, e.Label);
                    rename = false;
                }

                if (rename)
                {
                    ((ItemType)item.Tag).Name = e.Label;
                    item.Name = e.Label;
                    CheckAndSave();
                }
                else
                {
                    e.CancelEdit = true;
                    item.BeginEdit();
                }
            }
            // An empty errorText clears any earlier error icon on the list.
            errorProviderItem.SetError(lstItemTypes, errorText);
        }

        /// <summary>
        /// Creates an item type with a service-generated name and no components, then adds it to
        /// both the list and the mapping.
        /// </summary>
        private void btnAddItemType_Click(object sender, EventArgs e)
        {
            // Keeps the save and push from running while the selection moves. The selection change
            // still stores the grid into the old item type and shows the new, empty one as
            // all-constant defaults.
            Updating = true;

            string itemTypeName = ResultMappingService.Instance.CreateItemTypeName(EZSystem);
            var itemType = new ItemType(itemTypeName, 1, new List<Component>());

            var item = new ListViewItem(itemTypeName);
            item.Name = item.Text;
            item.Tag = itemType;
            lstItemTypes.Items.Add(item);
            ResultMappingService.Instance.AddItemTypeToMapping(EZSystem, itemType);

            // Deselecting first raises a selection change on its own, which saves the grid into
            // the previous item type before the new one is shown.
            if (lstItemTypes.SelectedItems.Count > 0)
            {
                lstItemTypes.SelectedItems[0].Selected = false;
            }
            item.Selected = true;
            item.EnsureVisible();

            Updating = false;
            // Starts the name edit straight away, with the generated name as the default, and then
            // pushes the new item type to the camera.
            item.BeginEdit();

            CheckAndSave();
        }

        /// <summary>
        /// Assumes exactly one item is selected; UpdateEnabled enables this button only in that
        /// case.
        /// </summary>
        private void btnRenameItemType_Click(object sender, EventArgs e)
        {
            lstItemTypes.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Removes the selected item type from the mapping and the list, then selects the item now
        /// at the same position, moved back to the last one if needed. For example, deleting index
        /// 2 of three items selects index 1.
        /// </summary>
        private void btnDeleteItemType_Click(object sender, EventArgs e)
        {
            Updating = true;

            var itemType = (ItemType)lstItemTypes.SelectedItems[0].Tag;
            var index = lstItemTypes.SelectedIndices[0];
            ResultMappingService.Instance.RemoveItemTypeFromMapping(EZSystem, itemType);
            // Removes by key, which is the list item Name. It matches the item type name because
            // the add and rename paths keep the two in sync.
            lstItemTypes.Items.RemoveByKey(itemType.Name);

            if (lstItemTypes.Items.Count > 0)
            {
                if (index >= lstItemTypes.Items.Count)
                {
                    index = lstItemTypes.Items.Count - 1;
                }
                lstItemTypes.Items[index].Selected = true;
            }

            Updating = false;
            CheckAndSave();
        }

        /// <summary>
        /// The context menu reuses the button handlers, and UpdateEnabled gives both menu entries
        /// the enabled state of their buttons.
        /// </summary>
        private void toolStripDelete_Click(object sender, EventArgs e)
        {
            btnDeleteItemType_Click(sender, e);
        }

        private void toolStripRename_Click(object sender, EventArgs e)
        {
            btnRenameItemType_Click(sender, e);
        }

        /// <summary>
        /// Discards the grid by reading the mapping from the camera again and rebuilding.
        /// UpdateEnabled enables this button only while the mapping is invalid.
        /// </summary>
        private void btnRevert_Click(object sender, EventArgs e)
        {
            try
            {
                ResultMappingService.Instance.InitMapping(EZSystem);
                Init();
            }
            catch (CvsException ex)
            {
                CommonFunctions.ShowErrorMessage(ex, this);
            }
        }

        /// <summary>
        /// The component and data type columns hold enum values. Only their displayed text is
        /// converted here, through the Component helpers, so code reading Value still gets the
        /// enum.
        /// </summary>
        private void grdMapping_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.Value == null)
            {
                return;
            }

            if (e.ColumnIndex == colComponent.Index)
            {
                var name = (Component.Names)e.Value;
                e.Value = Component.NameToString(name);
                e.FormattingApplied = true;
            }
            else if (e.ColumnIndex == colDataType.Index)
            {
                var type = (Component.DataTypes)e.Value;
                e.Value = Component.DataTypeToString(type);
                e.FormattingApplied = true;
            }
        }

        /// <summary>
        /// DataGridView reuses editing controls across cells, so each handler is removed before it
        /// is added to avoid running twice. The numeric key filter is always removed and is
        /// attached again only for Num rows, so string rows accept any key.
        /// </summary>
        private void grdMapping_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var cmb = e.Control as ComboBox;
            e.CellStyle = grdMapping.DefaultCellStyle;
            if (cmb != null)
            {
                cmb.SelectionChangeCommitted -= cmb_SelectionChangeCommitted;
                cmb.SelectionChangeCommitted += cmb_SelectionChangeCommitted;
            }
            else if (e.Control is TextBox txt)
            {
                txt.TextChanged -= txt_TextChanged;
                txt.TextChanged += txt_TextChanged;

                txt.KeyPress -= txt_KeyPress;
                if ((Component.DataTypes)grdMapping.CurrentRow.Cells[colDataType.Index].Value
                    == Component.DataTypes.Num)
                {
                    txt.KeyPress += txt_KeyPress;
                }
            }
        }

        /// <summary>
        /// Reacts to a combo choice at once, before the cell value is committed.
        /// </summary>
        private void cmb_SelectionChangeCommitted(object sender, EventArgs eventArgs)
        {
            var cmb = (DataGridViewComboBoxEditingControl)sender;
            int row = cmb.EditingControlRowIndex;
            // Returns when the control is not editing a row or the combo has no selected value.
            if (row < 0 || cmb.SelectedValue == null)
            {
                return;
            }

            // Holds back saves while the row is rewritten, then saves once at the end.
            Updating = true;

            bool doUpdate = false;
            if (grdMapping.CurrentCell.ColumnIndex == colResultGroup.Index)
            {
                string name = cmb.SelectedValue.ToString();
                var dataType = (Component.DataTypes)grdMapping[colDataType.Index, row].Value;
                // Passing a null result makes SetGroup pick the default result of the new group
                // for this component.
                SetGroup(name, null, dataType, grdMapping.Rows[row]);
                doUpdate = true;
            }
            else if (grdMapping.CurrentCell.ColumnIndex == colResult.Index)
            {
                string groupName = grdMapping[colResultGroup.Index, row].Value.ToString();
                var item = (ResultItem)cmb.SelectedItem;
                // Fills the value column with the texts of the chosen result and its extra results
                // before the result cell value is set.
                ShowTagValue(groupName, item.TagName, item.MultipleResults, grdMapping[colValue.Index, row]);
                ((DataGridViewComboBoxCell)grdMapping[colResult.Index, row]).Value = item;
                doUpdate = true;
            }

            Updating = false;

            if (doUpdate)
            {
                CheckAndSave();
            }
        }

        /// <summary>
        /// Rebuilds the text as it would look after the key replaces the current selection, and
        /// rejects the key unless that text is a lone sign or a number in the current culture. For
        /// example, typing "a" after "1.5" gives "1.5a", which fails to parse, so the key is
        /// dropped. Typing "-" into an empty cell is allowed.
        /// </summary>
        private void txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Back)
            {
                // BackSpace is handled elsewhere.
                return;
            }

            CultureInfo c = CultureInfo.CurrentCulture;
            NumberFormatInfo number = c.NumberFormat;
            var posSign = number.PositiveSign;
            var negSign = number.NegativeSign;

            DataGridViewTextBoxEditingControl txt = (DataGridViewTextBoxEditingControl)grdMapping.EditingControl;
            var stringBuilder = new System.Text.StringBuilder(txt.Text);
            stringBuilder.Remove(txt.SelectionStart, txt.SelectionLength);
            stringBuilder.Insert(txt.SelectionStart, e.KeyChar);
            string s = stringBuilder.ToString().Trim();

            e.Handled = s != posSign && s != negSign
                && !double.TryParse(s,
                        NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                        | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                        c, out _);
        }

        /// <summary>
        /// Validates the result column on every keystroke and mirrors it into the value column. A
        /// Num row whose text does not parse gets an error and an empty value. A string row that is
        /// not a valid RAPID string gets an error but its text is still copied.
        /// </summary>
        private void txt_TextChanged(object sender, EventArgs e)
        {
            var txt = (DataGridViewTextBoxEditingControl)sender;
            int row = txt.EditingControlRowIndex;
            if (row < 0)
            {
                return;
            }

            int col = colResult.Index;
            if (grdMapping.CurrentCell.ColumnIndex != col)
            {
                return;
            }

            string value = txt.Text;
            var dataType = (Component.DataTypes)grdMapping[colDataType.Index, row].Value;
            string text;
            string errorText = null;
            if (dataType == Component.DataTypes.Num)
            {
                if (double.TryParse(value, out var result))
                {
                    text = value;
                }
                else
                {
                    errorText = Properties.Resources.ErrorTextValueNumeric;
                    text = string.Empty;
                }
            }
            else
            {
                if (!RapidLanguageUtils.IsValidRapidString(value))
                {
                    errorText = string.Format(Properties.Resources.ErrorInvalidRapidSentence, value);
                }
                text = value;
            }
            grdMapping[col, row].ErrorText = errorText;

            // Refreshes the buttons now, so the error just set on the cell locks the item list
            // before any save is attempted.
            UpdateEnabled();

            var cell = grdMapping[colValue.Index, row];
            // Writing only on change keeps repeated keystrokes from saving the same value again.
            // The write also raises CellValueChanged, which copies the value into the target grid.
            if (cell.Value.ToString() != text)
            {
                cell.Value = text;
                if (!Updating)
                {
                    CheckAndSave();
                }
            }
        }

        /// <summary>
        /// A value column change is copied, with its tooltip, into the target grid row that
        /// TargetRows gives for the row's component. A group or result change saves unless Updating
        /// is set. SetGroup also calls this handler itself after it swaps a result cell.
        /// </summary>
        private void grdMapping_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            if (e.ColumnIndex == colValue.Index)
            {
                var name = (Component.Names)grdMapping[colComponent.Index, e.RowIndex].Value;
                var value = grdMapping[colValue.Index, e.RowIndex].Value;
                var formattedValue = grdMapping[colValue.Index, e.RowIndex].ToolTipText;
                var cell = grdTarget[colTargetValue.Index, TargetRows[name]];
                cell.Value = value;
                cell.ToolTipText = formattedValue;
            }

            if ((e.ColumnIndex == colResultGroup.Index || e.ColumnIndex == colResult.Index)
                && (!Updating))
            {
                CheckAndSave();
            }
        }

        /// <summary>
        /// Commits the pending edit so its value is stored when focus moves away from the grid.
        /// </summary>
        private void grdMapping_LostFocus(object sender, EventArgs e)
        {
            grdMapping.CommitEdit(default(DataGridViewDataErrorContexts));
        }

        /// <summary>
        /// Validate all the rows in the mapping grid.
        /// </summary>
        /// <returns>true if all the values are valid.</returns>
        private bool UpdateValidMapping()
        {
            // A row fails if either combo already carries error text. A result group also fails if
            // none of its Num or String results depends on A0, according to the service.
            bool isValid = true;

            foreach (DataGridViewRow row in grdMapping.Rows)
            {
                var groupCell = row.Cells[colResultGroup.Index];
                if (!string.IsNullOrEmpty(groupCell.ErrorText)
                    || !string.IsNullOrEmpty(row.Cells[colResult.Index].ErrorText))
                {
                    isValid = false;
                }

                // EditedFormattedValue includes a group chosen in the combo but not yet committed.
                string group = groupCell.EditedFormattedValue.ToString();
                if (group == StringConstant)
                {
                    continue;
                }

                var rows = ResultMappingService.Instance.GetGroupResults(
                            EZSystem, Component.DataTypes.Num, group).Keys.Concat(
                    ResultMappingService.Instance.GetGroupResults(
                            EZSystem, Component.DataTypes.String, group).Keys).ToArray();
                // A group with no results leaves its error text as it is and does not change
                // isValid.
                if (rows.Any())
                {
                    bool dependsOnA0 = rows.Any(
                        r => ResultMappingService.Instance.DependsOnA0(EZSystem, group, r));
                    groupCell.ErrorText = dependsOnA0 ? null : string.Format(
                        Properties.Resources.ErrorGroupIsConstant, group);
                    isValid &= dependsOnA0;
                }
            }

            return isValid;
        }

        /// <summary>
        /// While the mapping is invalid, only Revert stays usable among these controls. Locking the
        /// list stops the user from switching item types, which would otherwise save an invalid
        /// grid. Delete and the grid depend only on whether exactly one item type is selected.
        /// </summary>
        private void UpdateEnabled()
        {
            bool isValid = UpdateValidMapping();

            btnRevert.Enabled = !isValid;
            btnAddItemType.Enabled = isValid;
            lstItemTypes.Enabled = isValid;

            bool selected = lstItemTypes.SelectedIndices.Count == 1;
            btnDeleteItemType.Enabled = selected;
            grdMapping.Enabled = selected;
            btnRenameItemType.Enabled = isValid & selected;
            toolStripDelete.Enabled = btnDeleteItemType.Enabled;
            toolStripRename.Enabled = btnRenameItemType.Enabled;
        }

        /// <summary>
        /// Rebuilds the grid with one row per Component.Names value. Each row starts as a constant
        /// with its type's default value in both the result and value columns. The
        /// EditingControlShowing handler is detached during the rebuild and attached again at the
        /// end.
        /// </summary>
        private void InitMapping()
        {
            grdMapping.EditingControlShowing -= grdMapping_EditingControlShowing;

            grdMapping.Rows.Clear();
            // The grid no longer shows the current item type, so selecting an item type below
            // must not store the grid into it.
            CurrentItemType = null;
            foreach (Component.Names name in Enum.GetValues(typeof(Component.Names)))
            {
                var dataType = Component.GetDataType(name);
                var value = Component.GetDefaultValue(dataType);
                grdMapping.Rows.Add(
                    new object[] { name, dataType, StringConstant, value, value });
            }

            foreach (DataGridViewRow row in grdMapping.Rows)
            {
                var dataType = (Component.DataTypes)row.Cells[colDataType.Index].Value;
                // Each row's group list contains only the groups the service reports for that
                // row's data type, with Constant inserted at the front.
                var list = ResultMappingService.Instance.GetGroups(EZSystem)[dataType].ToList();
                list.Insert(0, StringConstant);
                ((DataGridViewComboBoxCell)row.Cells[colResultGroup.Index]).DataSource = list;
            }

            lstItemTypes.Items.Clear();
            foreach (ItemType itemType in ResultMappingService.Instance.GetMapping(EZSystem).ItemTypes)
            {
                var item = new ListViewItem(itemType.Name) { Name = itemType.Name, Tag = itemType };
                lstItemTypes.Items.Add(item);
            }
            // Selecting the first item type raises SelectedIndexChanged, which shows that item
            // type in the grid. This is why Init builds the target grid before calling this
            // method.
            if (lstItemTypes.Items.Count > 0)
            {
                lstItemTypes.Items[0].Selected = true;
            }

            // Init complete.
            grdMapping.EditingControlShowing += grdMapping_EditingControlShowing;
        }

        /// <summary>
        /// Loads an item type into the grid row by row. A component that is missing becomes a
        /// constant with its default value. A component that uses a tag is split into group and
        /// result by the service helpers. A constant Num component whose text does not parse falls
        /// back to the default. Expects at most one component per name, because SingleOrDefault
        /// throws when it finds more.
        /// </summary>
        private void ShowMapping(ItemType itemType)
        {
            if (itemType == null)
            {
                return;
            }

            // Saves and restores the caller's flag so that an outer update stays held back after
            // this method returns.
            bool alreadyUpdating = Updating;
            Updating = true;

            foreach (DataGridViewRow row in grdMapping.Rows)
            {
                var name = (Component.Names)row.Cells[colComponent.Index].Value;
                var component = itemType.Components.SingleOrDefault(x => x.Name == name);
                var dataType = (Component.DataTypes)row.Cells[colDataType.Index].Value;
                string group = StringConstant;
                object result = Component.GetDefaultValue(dataType);
                if (component != null)
                {
                    // NOTE: One value.
                    var value = component.Values[0];
                    if (value.Type != Value.Types.Constant)
                    {
                        group = ResultMappingService.GroupName(value.Text);
                        result = ResultMappingService.ResultName(value.Text);
                    }
                    else if (dataType == Component.DataTypes.Num)
                    {
                        result = double.TryParse(value.Text, out double number)
                            ? number : Component.GetDefaultValue(Component.DataTypes.Num);
                    }
                    else
                    {
                        result = value.Text;
                    }
                }
                SetGroup(group, result, dataType, row);
            }

            Updating = alreadyUpdating;
        }

        /// <summary>
        /// A cell's type cannot change in place, so when the inner overload returns a new cell
        /// (text to combo or combo to text), it replaces the result cell in the row.
        /// CellValueChanged is then raised by hand for the result column.
        /// </summary>
        private void SetGroup(string group, object result, Component.DataTypes dataType, DataGridViewRow row)
        {
            var cell = SetGroup(group, result, dataType, row.Cells[colComponent.Index],
                (DataGridViewComboBoxCell)row.Cells[colResultGroup.Index],
                row.Cells[colResult.Index], row.Cells[colValue.Index]);
            if (cell == null)
            {
                return;
            }

            row.Cells[colResult.Index] = cell;
            if (row.Cells.Count > grdMapping.ColumnCount)
            {
                // Mono's cell collection inserts the new cell instead: the old one is dropped here.
                ((System.Collections.IList)row.Cells).RemoveAt(colResult.Index + 1);
            }
            grdMapping_CellValueChanged(grdMapping,
                new DataGridViewCellEventArgs(colResult.Index, row.Index));
        }

        /// <summary>
        /// Returns the new result cell when one had to be created, and null when the existing cell
        /// was reused. A null result means the default result should be picked. A known group shows
        /// the results that depend on A0, in order, or all results if none do. Constant, an unknown
        /// group, or a result missing from that list turns the row into a constant.
        /// </summary>
        private DataGridViewCell SetGroup(string group, object result, Component.DataTypes dataType,
            DataGridViewCell componentCell, DataGridViewComboBoxCell groupCell, DataGridViewCell resultCell,
            DataGridViewCell valueCell)
        {
            bool alreadyUpdating = Updating;
            Updating = true;

            DataGridViewCell newCell = null;
            bool hasResult = result != null;
            bool hasGroupChanged = groupCell.Value.ToString() != group;
            // Returns null, so nothing changes, when no result is given and the group is the one
            // already shown, for example when the same group is chosen again.
            if (!hasResult && !hasGroupChanged)
            {
                return null;
            }

            bool makeConstant = false;
            if (group == StringConstant)
            {
                makeConstant = true;
            }
            else if (ResultMappingService.Instance.GetGroups(EZSystem)[dataType].Contains(group))
            {
                groupCell.Value = group;
                var multipleResults =
                    ResultMappingService.Instance.GetGroupResults(EZSystem, dataType, group);
                var resultNames = (from x in multipleResults.Keys.OrderBy(x => x)
                                   where ResultMappingService.Instance.DependsOnA0(EZSystem, @group, x)
                                   select x).ToList();
                if (!resultNames.Any())
                {
                    resultNames = multipleResults.Keys.ToList();
                }

                // The component's default result pattern picks the first result name that contains
                // it. Without a match, the first result name in the list is used.
                if (result == null)
                {
                    var name = (Component.Names)componentCell.Value;
                    var pattern = Component.GetDefaultResultPattern(name);
                    if (pattern != null)
                    {
                        result = resultNames.FirstOrDefault(x => x.Contains(pattern));
                    }
                    if (result == null)
                    {
                        result = resultNames.FirstOrDefault();
                    }
                }

                // On this path the result is expected to be a result name string, either passed in
                // or chosen above.
                if (resultNames.Contains((string)result))
                {
                    // Great.
                    var cell = resultCell as DataGridViewComboBoxCell;
                    if (cell == null)
                    {
                        cell = new DataGridViewComboBoxCell();
                        newCell = cell;
                    }
                    // The value is cleared before the data source is replaced, so the old value
                    // never has to match the new item list.
                    cell.Value = null;
                    var results = resultNames.Select(
                        x => new ResultItem(x, multipleResults[x])).ToList();
                    cell.DisplayMember = "DisplayName";
                    cell.ValueMember = "TagName";
                    cell.DataSource = results;
                    cell.Value = result;

                    // First cannot fail here, because the Contains check above proved the result
                    // is in the list.
                    var value = results.First(x => x.TagName == (string)result);
                    ShowTagValue(group, value.TagName, value.MultipleResults, valueCell);
                }
                else
                {
                    // Nope.
                    makeConstant = true;
                    result = null;
                }
            }
            else
            {
                makeConstant = true;
                result = null;
            }

            Updating = alreadyUpdating;
            if (!makeConstant)
            {
                return newCell;
            }

            alreadyUpdating = Updating;
            Updating = true;

            // Constant branch: the group shows Constant, a missing result becomes the type's
            // default, and a text cell is reused or created for the result column.
            groupCell.Value = StringConstant;
            if (result == null)
            {
                result = Component.GetDefaultValue(dataType);
            }

            var textCell = resultCell as DataGridViewTextBoxCell;
            if (textCell == null)
            {
                textCell = new DataGridViewTextBoxCell();
                newCell = textCell;
            }
            textCell.Value = result;
            // The value column always receives the text form of the constant.
            valueCell.Value = textCell.Value.ToString();

            Updating = alreadyUpdating;

            return newCell;
        }

        /// <summary>
        /// Joins the text of the main result with the text of each non-empty extra result,
        /// separated by " \n". For example, "10" with extras "11" and "" gives "10 \n11". The
        /// tooltip gets the same text, so CellValueChanged can copy it into the target grid.
        /// </summary>
        private void ShowTagValue(
            string group, string result, List<string> multipleResults, DataGridViewCell valueCell)
        {
            var value = ResultMappingService.Instance.GetTagText(EZSystem, group, result, true);
            foreach (var mult in multipleResults)
            {
                var additionalValue = ResultMappingService.Instance.GetTagText(EZSystem, group, mult, true);
                if (!string.IsNullOrEmpty(additionalValue))
                {
                    value += " \n" + additionalValue;
                }
            }
            valueCell.Value = value;
            valueCell.ToolTipText = value;
        }

        /// <summary>
        /// Multiplicity is checked first because it clears and resets the combo cell errors that
        /// UpdateValidMapping then reads. An invalid grid only refreshes the buttons. A valid grid
        /// is saved and pushed to the camera only when Updating is not set.
        /// </summary>
        private void CheckAndSave()
        {
            CheckMultiplicity();
            if (!UpdateValidMapping())
            {
                UpdateEnabled();
                return;
            }

            if (!Updating)
            {
                UpdateCameraMapping();
            }
        }

        /// <summary>
        /// Clears the combo cell errors row by row and flags group names that are not valid RAPID
        /// strings. It then collects the multiplicity of each selected result. Every row whose
        /// result has extra results must use the same group. A warning on the target label reports
        /// when the selected results have different sizes.
        /// </summary>
        private void CheckMultiplicity()
        {
            bool canSave = true;
            string lastGroup = null;
            var groupCells = new List<DataGridViewCell>();
            var resultCells = new List<DataGridViewCell>();
            var multiplicities = new List<int>();
            foreach (DataGridViewRow row in grdMapping.Rows)
            {
                foreach (DataGridViewComboBoxCell cell in row.Cells.OfType<DataGridViewComboBoxCell>())
                {
                    cell.ErrorText = null;
                }
                var groupCell = (DataGridViewComboBoxCell)row.Cells[colResultGroup.Index];
                var group = groupCell.EditedFormattedValue.ToString();
                if (!RapidLanguageUtils.IsValidRapidString(group))
                {
                    groupCell.ErrorText = string.Format(Properties.Resources.ErrorInvalidRapidSentence, group);
                }
                // Constant rows add no multiplicity and never conflict with other rows.
                if (group == StringConstant)
                {
                    continue;
                }

                if (row.Cells[colResult.Index] is DataGridViewComboBoxCell resultCell)
                {
                    var result = resultCell.EditedFormattedValue.ToString();
                    // Mono formats the cell with the tag name, not the display name.
                    var item = resultCell.Items.Cast<ResultItem>().SingleOrDefault(x => x.DisplayName == result || x.TagName == result);
                    if (item != null)
                    {
                        int multiplicity = item.Multiplicity;
                        if (!multiplicities.Contains(multiplicity))
                        {
                            multiplicities.Add(multiplicity);
                        }
                        if (multiplicity > 1)
                        {
                            // After one mismatch, canSave stays false. All rows with extra results
                            // collected so far get the error, including the row that came first.
                            canSave = canSave && (lastGroup == null || lastGroup == group);
                            lastGroup = group;
                            groupCells.Add(groupCell);
                            resultCells.Add(resultCell);
                        }
                    }
                }
            }
            if (!canSave)
            {
                string errorText = Properties.Resources.ErrorConflictingSelections;
                foreach (DataGridViewCell cell in groupCells)
                {
                    cell.ErrorText = errorText;
                }
                foreach (DataGridViewCell cell in resultCells)
                {
                    cell.ErrorText = errorText;
                }
            }

            // With two or more distinct multiplicities, the warning says "value sizes" if one of
            // them is 1 and "array sizes" otherwise. For example, {1,3} gives the value-size
            // warning and {2,3} gives the array-size warning. A single multiplicity clears the
            // warning.
            errorProviderResult.SetError(
                labelResultingCamTarget,
                multiplicities.Count > 1 ? (multiplicities.Contains(1)
                    ? Properties.Resources.WarningResultDifferentValueSizes
                    : Properties.Resources.WarningResultDifferentArraySizes)
                : string.Empty);
        }

        /// <summary>
        /// Builds a fresh component list from the grid and replaces the item type's components,
        /// count and results per component with it. Constants that equal their type's default, and
        /// Num constants that do not parse, are left out. This matches ShowMapping, which treats a
        /// missing component as the default constant.
        /// </summary>
        private void SaveGridToMapping(ItemType itemType)
        {
            if (itemType == null)
            {
                return;
            }

            bool updating = Updating;
            Updating = true;

            var components = new List<Component>();
            int resultsPerComponent = 1;
            foreach (DataGridViewRow row in grdMapping.Rows)
            {
                // Reads the committed group value, not the edited one, and trims it before
                // comparing it with Constant.
                var group = row.Cells[colResultGroup.Index].Value.ToString().Trim();

                var cell = row.Cells[colResult.Index];
                // A text cell that is still being edited has not committed its text yet, so the
                // edited text is copied into its value first.
                if (cell.IsInEditMode && (cell is DataGridViewTextBoxCell))
                {
                    cell.Value = cell.EditedFormattedValue;
                }
                if (cell.Value == null)
                {
                    continue;
                }

                var values = new List<Value>();
                var value = cell.Value.ToString();
                bool singleValue = true;
                Component.Names name;
                if (group == StringConstant)
                {
                    var type = (Component.DataTypes)row.Cells[colDataType.Index].Value;
                    if (type == Component.DataTypes.Num)
                    {
                        if (!double.TryParse(value, out var number))
                        {
                            continue;
                        }
                        else if (number == (double)Component.GetDefaultValue(type))
                        {
                            continue;
                        }
                    }
                    else if (value == Component.GetDefaultValue(type).ToString())
                    {
                        continue;
                    }

                    values.Add(new Value(Value.Types.Constant, value));
                }
                else
                {
                    // Single expects exactly one combo item with this tag name and throws
                    // otherwise.
                    var result = ((DataGridViewComboBoxCell)cell).Items.Cast<ResultItem>().Single(
                        x => x.TagName == value);
                    int multiplicity = result.Multiplicity;
                    // ResultsPerComponent becomes the largest multiplicity in the grid. For
                    // example, rows with multiplicities 1 and 3 give 3.
                    if (multiplicity > resultsPerComponent)
                    {
                        resultsPerComponent = multiplicity;
                    }
                    var tag = ResultMappingService.Instance.GetTag(EZSystem, group, value);
                    // Results that depend on A0 are written as tags and all others as constant
                    // tags; every extra result of the item gets the same kind.
                    var tagValueType = ResultMappingService.Instance.DependsOnA0(EZSystem, tag)
                        ? Value.Types.Tag : Value.Types.ConstantTag;
                    // The main tag comes first, followed by one value for each extra result, in
                    // order.
                    values.Add(new Value(tagValueType, ResultMappingService.TagName(group, value)));
                    values.AddRange(result.MultipleResults.Select(
                        r => new Value(tagValueType, ResultMappingService.TagName(group, r))));
                    // A component is marked as single only when its result has no extra results.
                    singleValue = multiplicity == 1;
                }

                name = (Component.Names)row.Cells[colComponent.Index].Value;
                components.Add(new Component(name, singleValue, values));
            }

            Updating = updating;

            itemType.Components = components;
            itemType.ComponentCount = components.Count;
            itemType.ResultsPerComponent = resultsPerComponent;
        }

        /// <summary>
        /// Saves the grid into the current item type unless told not to, pushes the whole mapping
        /// to the camera, and refreshes the buttons.
        /// </summary>
        private void UpdateCameraMapping(bool updateFromGrid = true)
        {
            if (updateFromGrid)
            {
                SaveGridToMapping(CurrentItemType);
            }

            ResultMappingService.Instance.ApplyMappingToCamera(EZSystem);

            UpdateEnabled();
        }

        /// <summary>
        /// Rebuilds the fixed target rows with 0 or empty values. Each TargetRows entry is taken
        /// from Rows.Count just before its row is added, so it equals that row's index: X is 0, Y
        /// is 1, Az is 5, N1 is 6, and S2 is 12. The z, anglex and angley rows get no entry, so no
        /// component ever writes to them.
        /// </summary>
        private void InitTarget()
        {
            TargetRows.Clear();
            grdTarget.Rows.Clear();
            TargetRows[Component.Names.X] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "x", 0d });
            TargetRows[Component.Names.Y] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "y", 0d });
            grdTarget.Rows.Add(new object[] { "z", 0d });
            grdTarget.Rows.Add(new object[] { "anglex", 0d });
            grdTarget.Rows.Add(new object[] { "angley", 0d });
            TargetRows[Component.Names.Az] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "anglez", 0d });
            TargetRows[Component.Names.N1] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "val1", string.Empty });
            TargetRows[Component.Names.N2] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "val2", string.Empty });
            TargetRows[Component.Names.N3] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "val3", string.Empty });
            TargetRows[Component.Names.N4] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "val4", string.Empty });
            TargetRows[Component.Names.N5] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "val5", string.Empty });
            TargetRows[Component.Names.S1] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "str1", string.Empty });
            TargetRows[Component.Names.S2] = grdTarget.Rows.Count;
            grdTarget.Rows.Add(new object[] { "str2", string.Empty });
        }

        private void Init()
        {
            // Remembers the selected item type so the same position can be selected again after
            // the rebuild.
            int itemTypeIndex = lstItemTypes.SelectedIndices.Count > 0
                ? lstItemTypes.SelectedIndices[0] : -1;

            Updating = true;

            // The target grid must exist before InitMapping, because the selection made there
            // writes value cells, and CellValueChanged looks those up in TargetRows.
            InitTarget();
            InitMapping();
            UpdateEnabled();

            // Selects the remembered position again if it still exists and differs from the first
            // item that InitMapping selected. For example, if index 2 of four was selected, index
            // 0 is deselected and index 2 is selected and scrolled into view. Updating is still
            // set, so nothing is pushed to the camera.
            if (itemTypeIndex >= 0 && lstItemTypes.Items.Count > itemTypeIndex
                && lstItemTypes.SelectedIndices.Count > 0
                && lstItemTypes.SelectedIndices[0] != itemTypeIndex)
            {
                lstItemTypes.SelectedItems[0].Selected = false;
                lstItemTypes.Items[itemTypeIndex].Selected = true;
                lstItemTypes.Items[itemTypeIndex].EnsureVisible();
            }

            Updating = false;

            // Refreshes the conflict errors and the size warning for the rebuilt grid without
            // saving.
            CheckMultiplicity();
        }
    }
}
