/*
 * Drives the Map Results step of the EasyBuilder context pane on the connected camera, mostly as a
 * user would. It checks both the grid and the ResultMapping that ResultMappingService keeps for
 * the job. Helpers push input through protected WinForms methods by reflection, because setting
 * values in code does not raise the user events the control listens to. Every test opens the step
 * with OpenMapResults and, in a finally block, disconnects and closes Vision.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.InSight;
using Cognex.InSight.Controls.Display;
using Cognex.InSight.Controls.Display.EZBuilder;
using RobotStudio.Services.Rapid.Language;
using Xunit;

namespace IntegratedVision.Tests
{
    /// <summary>The Map Results step on CAM1, whose job (parts.job) has Pattern_1 and Blob_1 (three parts).</summary>
    public class ResultMappingServiceTests
    {
        /// <summary>
        /// One shared service; mappings are looked up per EasyBuilderSystem.
        /// </summary>
        private static ResultMappingService Service => ResultMappingService.Instance;

        [Fact]
        public void MappedXYAndValueAreSavedInTheJobAndShownAgainAfterLoadingIt()
        {
            string saved = Path.Combine(TestHost.Folder, "jobs", "mapped.job");
            // Replaces the file dialog so Save As and Load Job both use the saved path without
            // showing a window; the finally block restores the real dialog.
            EditorDialogs.ShowFileDialog = d => { ((FileDialog)d).FileName = saved; return DialogResult.OK; };
            ResultMappingContextControl control = OpenMapResults();
            try
            {
                var grid = TestHost.Find<DataGridView>(control, "grdMapping");
                TestHost.Find<Button>(control, "btnAddItemType").PerformClick();
                Rename(control, 0, "part");
                // Choosing only the group is enough: rows 0 and 1 later show Fixture.X and
                // Fixture.Y filled in. Row 3 also gets its result set to Score.
                Choose(grid, 0, "Pattern_1");
                Choose(grid, 1, "Pattern_1");
                Choose(grid, 3, "Pattern_1");
                Choose(grid, 3, "Score", "colResult");
                // The target grid shows the values for those results at rows 0, 1 and 6.
                Assert.Equal(new[] { "312.4", "240.8", "96.2" }, new[] { 0, 1, 6 }.Select(r => TestHost.Find<DataGridView>(control, "grdTarget")[1, r].Value));
                // Leaving the step and coming back rebuilds the grid from the camera; the item type keeps its rows.
                TestHost.Run("click SetUpImage");
                TestHost.Run("click MapResults");
                // The step shows a new control after coming back, so the control and grid
                // references must be fetched again.
                control = (ResultMappingContextControl)IntegratedVisionCommands.EasyBuilderControls.ContextPane.CurrentStateControl;
                grid = TestHost.Find<DataGridView>(control, "grdMapping");
                // The X, Y and Score rows give three mapped components.
                Assert.Equal(3, Service.GetMapping(control.EZSystem).ItemTypes[0].Components.Count);
                Assert.Equal("Pattern_1", grid["colResultGroup", 0].Value);

                TestHost.Run("click Online");
                // Saving writes the mapping into the job file, which is why the tag text can be
                // found in it.
                Assert.Equal("done", TestHost.Run("click SaveJobAs"));
                Assert.Contains("Pattern_1.Fixture.Y", File.ReadAllText(saved));
                TestHost.Run("click NewJob");
                // A new job starts with an empty mapping, so anything seen after LoadJob comes
                // from the file.
                Assert.Empty(Service.GetMapping(control.EZSystem).ItemTypes);
                TestHost.Run("click LoadJob");
                TestHost.Run("click Online");

                Assert.Equal("part", TestHost.Find<ListView>(control, "lstItemTypes").Items[0].Text);
                Assert.Equal(new[] { "Pattern_1", "Fixture.X", "312.4", "Pattern_1", "Fixture.Y", "240.8", "Pattern_1", "Score", "96.2" },
                    new[] { 0, 1, 3 }.SelectMany(r => new[] { grid["colResultGroup", r].Value, grid["colResult", r].Value, grid["colValue", r].Value }));
            }
            finally
            {
                EditorDialogs.ShowFileDialog = d => d.ShowDialog();
                Close();
            }
        }

        [Fact]
        public void NewItemTypeNamesAreUniqueRapidNamesAndRenamesToInvalidOrTakenNamesAreRefused()
        {
            ResultMappingContextControl control = OpenMapResults();
            try
            {
                var add = TestHost.Find<Button>(control, "btnAddItemType");
                // Each click adds a type named with the next number.
                add.PerformClick();
                add.PerformClick();
                List<ItemType> itemTypes = Service.GetMapping(control.EZSystem).ItemTypes;
                Assert.Equal(new[] { "itemType1", "itemType2" }, itemTypes.Select(t => t.Name));

                Rename(control, 0, "1st");
                // "1st" is not a valid RAPID name. The error quotes the refused name, and the type
                // keeps its old name.
                Assert.Contains("'1st'", ItemError(control));
                Rename(control, 0, "ITEMTYPE2");
                // Taken names are compared without case, so ITEMTYPE2 clashes with itemType2.
                Assert.Contains("'ITEMTYPE2'", ItemError(control));
                Assert.Equal("itemType1", itemTypes[0].Name);
                // A type may take its own name in another case; the cleared error shows that the
                // rename was accepted.
                Rename(control, 0, "ITEMTYPE1");
                Assert.Equal(string.Empty, ItemError(control));

                // With ITEMTYPE1 and itemType2 taken, the next generated name must be itemType3
                // and must pass the RAPID name check.
                string name = Service.CreateItemTypeName(control.EZSystem);
                Assert.True(RapidLanguageUtils.IsValidRapidName(name));
                Assert.Equal("itemType3", name);
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void TagNameSplitsBackIntoGroupAndResult()
        {
            // The group is the part before the first dot and the rest, dots included, is the
            // result: Blob_1.Fixture.X[2] splits into Blob_1 and Fixture.X[2].
            string tag = ResultMappingService.TagName("Blob_1", "Fixture.X[2]");
            Assert.Equal("Blob_1.Fixture.X[2]", tag);
            Assert.Equal(("Blob_1", "Fixture.X[2]"), (ResultMappingService.GroupName(tag), ResultMappingService.ResultName(tag)));
        }

        [Fact]
        public void OnlyImageResultsAreOfferedWhileTheToolHasAnyAndAMappingOfARemovedToolFailsVerification()
        {
            ResultMappingContextControl control = OpenMapResults();
            try
            {
                // The tools and the mapping are edited between this click and the next, and the
                // grid is expected to reflect them once the step is online again.
                TestHost.Run("click Online");
                EasyBuilderSystem system = control.EZSystem;
                // Mixed_1 has one result flagged as depending on A0 and one that is not; Fixed_1
                // has only an unflagged Count.
                system.Job.Tools.Add(Tool("Mixed_1", ("Fixture.X", true), ("Count", false)));
                system.Job.Tools.Add(Tool("Fixed_1", ("Count", false)));
                system.Job.MappingData = new ResultMapping(new List<ItemType> { new ItemType("part", 1, new List<Component>
                {
                    Mapped(Component.Names.X, "Mixed_1.Fixture.X"), Mapped(Component.Names.N1, "Mixed_1.Count"), Mapped(Component.Names.N2, "Fixed_1.Count"),
                }) }).Serialize();
                TestHost.Run("click Online");

                var grid = TestHost.Find<DataGridView>(control, "grdMapping");
                // For a tool with a flagged result, the drop-down offers only the flagged one.
                Assert.Equal(new[] { "Fixture.X" }, ((DataGridViewComboBoxCell)grid["colResult", 0]).Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal("Constant", grid["colResultGroup", 3].Value);
                // A mapping to Fixed_1.Count, whose tool has no flagged result, is still shown and
                // passes verification.
                Assert.Equal(("Fixed_1", "Count"), (grid["colResultGroup", 4].Value, grid["colResult", 4].Value));
                Assert.True(Service.VerifyMapping(system));

                // A group with no image result is refused, and the mapping is not written to the camera.
                Choose(grid, 5, "Fixed_1");
                Assert.DoesNotContain("CT_N3", system.Job.MappingData);
                Assert.True(TestHost.Find<Button>(control, "btnRevert").Enabled);

                // Removing the tool that the mapping still names makes verification fail.
                system.Job.Tools.RemoveAll(t => t.Name == "Mixed_1");
                Assert.False(Service.VerifyMapping(system));
            }
            finally
            {
                Close();
            }
        }

        /// <summary>Connects CAM1, shows the Map Results step in a window big enough for its grid and puts the camera online, which enables the step.</summary>
        private static ResultMappingContextControl OpenMapResults()
        {
            TestHost.ConnectPartCam();
            Assert.Equal("done", TestHost.Run("click MapResults"));
            Assert.Equal("done", TestHost.Run("click Online"));
            var control = (ResultMappingContextControl)IntegratedVisionCommands.EasyBuilderControls.ContextPane.CurrentStateControl;
            control.FindForm().Size = new System.Drawing.Size(1200, 900);
            Assert.True(control.Enabled);
            return control;
        }

        private static void Close()
        {
            TestHost.Run("select IRC5_1/VisionSystem/CAM1");
            TestHost.Run("click Disconnect");
            TestHost.Run("click Close");
        }

        /// <summary>Ends the label edit of an item type as the list does when the user types the name.</summary>
        private static void Rename(ResultMappingContextControl control, int index, string name)
        {
            var list = TestHost.Find<ListView>(control, "lstItemTypes");
            // OnAfterLabelEdit raises AfterLabelEdit, so the control's handler accepts or refuses
            // the name as it would for a typed label.
            typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new LabelEditEventArgs(index, name) });
        }

        private static string ItemError(ResultMappingContextControl control)
        {
            // The control keeps its item-name errors in a private ErrorProvider; GetError returns
            // an empty string when the list has no error set.
            var errors = (ErrorProvider)typeof(ResultMappingContextControl).GetField("errorProviderItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            return errors.GetError(TestHost.Find<ListView>(control, "lstItemTypes"));
        }

        /// <summary>Picks the result group (or the result) of a row in its drop-down, as the user does.</summary>
        private static void Choose(DataGridView grid, int row, string item, string column = "colResultGroup")
        {
            grid.CurrentCell = grid[column, row];
            // BeginEdit creates the cell's ComboBox editing control; First throws if the item is
            // not offered.
            grid.BeginEdit(false);
            var combo = (ComboBox)grid.EditingControl;
            combo.SelectedItem = combo.Items.Cast<object>().First(i => i.ToString() == item);
            // SelectionChangeCommitted is only raised for user changes, so it is raised here by
            // hand to run the grid's commit handling.
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });
        }

        private static CvsJobTool Tool(string name, params (string Result, bool DependsOnA0)[] results)
        {
            var tool = new CvsJobTool(name, "BlobLocation");
            // Result tags are named tool.result, the form TagName builds; the last constructor
            // argument carries the A0 flag.
            tool.Results.AddRange(results.Select(r => new CvsResultTag(name + "." + r.Result, false, new[] { "7" }, r.DependsOnA0)));
            return tool;
        }

        /// <summary>
        /// Builds a component with RepeatValue set and a single tag value.
        /// </summary>
        private static Component Mapped(Component.Names name, string tag) => new Component(name, true, new List<Value> { new Value(Value.Types.Tag, tag) });
    }
}
