/*
 * Tests for the locate-part gallery drive the host through TestHost text commands and check both
 * the command replies and the gallery popup's live items. A non-public static recent-tools list in
 * ToolGallerySupport is read by reflection, so it can be compared with the gallery and with the
 * stored options. The second test builds on whatever recent list already exists, so the tool array
 * must hold exactly three names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using Cognex.InSight.EZBuilderView;
using Cognex.InSight.EZBuilderView.ContextPane;
using Xunit;
using R = IntegratedVision.Properties.Resources;

namespace IntegratedVision.Tests
{
    public class ToolGalleryTests
    {
        private static readonly string[] LocateTools = { "PatMaxSinglePatternLocation", "BlobLocation", "EdgeLocation" };

        /// <summary>
        /// The property is read on every access, so callers see the current list rather than a
        /// snapshot.
        /// </summary>
        private static List<string> RecentLocationTools => (List<string>)typeof(ToolGallerySupport)
            .GetProperty("RecentLocationTools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Clicks the locate gallery's button for that tool type as `gallery LocatePartGallery N` does.</summary>
        private static string Click(string toolType)
        {
            List<CommandBarControl> items = CommandBarGalleryPopup.FromID("LocatePartGallery").VisibleItems.ToList();
            // The index counts all visible items, headers included, which matches the numbering
            // the gallery command lists.
            return TestHost.Run("gallery LocatePartGallery " + items.FindIndex(c => c is CommandBarButton && c.Tag.GetType().Name == toolType));
        }

        [Fact]
        public void ChosenToolIsAddedToTheJobAndStaysOnTopOfRecentAfterARestart()
        {
            TestHost.StartVision();
            // Before a camera is connected, the gallery reports that it is disabled and gives the
            // no-camera reason.
            Assert.Equal("disabled: " + R.ReasonNoCamera, TestHost.Run("gallery LocatePartGallery"));
            EasyBuilderDocumentWindow window = TestHost.ConnectPartCam();
            try
            {
                // The first click goes online, which disables the gallery, and the second click
                // returns to program mode so the list can be read.
                TestHost.Run("click Online");
                Assert.Equal("disabled: " + R.ReasonOnlyProgramMode, TestHost.Run("gallery LocatePartGallery"));
                TestHost.Run("click Online");
                string list = TestHost.Run("gallery LocatePartGallery");
                Assert.Contains("0: == " + R.GalleryRecent, list);
                Assert.Contains("== Edge", list);
                CommandBarControl header = CommandBarGalleryPopup.FromID("LocatePartGallery").VisibleItems.OfType<CommandBarHeader>().First(c => c.Caption == "Pattern");
                Assert.Equal(window.EzbSystem.ToolCategories.First(c => c.CategoryName == "Pattern").Description, header.HelpText);

                // A tool that is not yet in the recent list is picked so the later checks show
                // that it was moved to the front.
                string tool = LocateTools.First(t => !RecentLocationTools.Contains(t));
                int tools = window.EzbSystem.Tools.Count();
                Assert.Equal("done", Click(tool));
                ContextPane pane = (ContextPane)IntegratedVisionCommands.EasyBuilderControls.ContextPane;
                Assert.Equal(EasyBuilderState.ToolEdit, pane.State);
                Assert.Equal(tools + 1, window.EzbSystem.Tools.Count());
                Assert.Equal(tool, pane.SelectedTool.Manager.GetType().Name);
                Assert.NotEmpty(pane.SelectedTool.JobTool.Results);
                Assert.IsType<ToolSelectionTest>(IntegratedVisionCommands.EasyBuilderControls.ToolTreePalette);
                // Item 0 is the Recent header, so item 1 is the first recent button.
                Assert.Equal(tool, CommandBarGalleryPopup.FromID("LocatePartGallery").VisibleItems.ElementAt(1).Tag.GetType().Name);

                Assert.Equal("done", TestHost.Run("click Close"));
                // Closing stores the list in the options, and reconnecting reloads it.
                Assert.Equal(tool, ((string[])Options.GetValue("RobotStudio", "IntegratedVision.RecentLocationTools"))[0]);
                window = TestHost.ConnectPartCam();
                Assert.Equal(tool, RecentLocationTools[0]);
                Assert.Contains("0: == " + R.GalleryRecent, TestHost.Run("gallery LocatePartGallery"));
                Assert.Contains(CommandBarGalleryPopup.FromID("LocatePartGallery").VisibleItems.Take(3), c => c.Tag?.GetType().Name == tool);
            }
            finally
            {
                TestHost.Run("click Disconnect");
            }
        }

        [Fact]
        public void RecentListPutsANewToolFirstKeepsAKnownOneInPlaceAndHoldsTwo()
        {
            TestHost.ConnectPartCam();
            try
            {
                TestHost.Run("gallery LocatePartGallery");
                string first = RecentLocationTools[0], second = RecentLocationTools[1];
                // Clicking the entry that is already second leaves the order unchanged.
                Assert.Equal("done", Click(second));
                Assert.Equal(new[] { first, second }, RecentLocationTools);

                // Single throws unless exactly one name is outside the recent list, so that list
                // must hold two distinct entries.
                string other = LocateTools.Single(t => t != first && t != second);
                Assert.Equal("done", Click(other));
                // For example, if the recent list is [A, B], clicking C gives [C, A]: the new tool
                // goes first and B is dropped.
                Assert.Equal(new[] { other, first }, RecentLocationTools);
            }
            finally
            {
                TestHost.Run("click Disconnect");
            }
        }
    }
}
