using System.Diagnostics;
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using Xunit;

namespace IntegratedVision.Tests
{
    public class StartTests
    {
        [Fact]
        public void VisionOpensIntegratedVisionAndCloseShutsItDownAgain()
        {
            TestHost.StartVision();
            Assert.False(CommandBarButton.FromID("IntegratedVision").QueryEnabled());
            Assert.True(CommandBarButton.FromID("Close").QueryEnabled());
            string windows = TestHost.Run("windows");
            Assert.Contains("Context: Context - ", windows);
            Assert.Contains("Results: Results", windows);
            Assert.NotNull(UIEnvironment.RibbonTabs["ABB.Robotics.RobotStudio.IntegratedVision"]);
            TestHost.Pump(() => Process.GetProcessesByName("In-Sight").Length == 1);

            Assert.Equal("done", TestHost.Run("click Close"));

            Assert.True(CommandBarButton.FromID("IntegratedVision").QueryEnabled());
            Assert.False(CommandBarButton.FromID("Close").QueryEnabled());
            Assert.DoesNotContain("Context", TestHost.Run("windows"));
            Assert.Null(UIEnvironment.RibbonTabs["ABB.Robotics.RobotStudio.IntegratedVision"]);
            TestHost.Pump(() => Process.GetProcessesByName("In-Sight").Length == 0);

            TestHost.StartVision();
            Assert.Contains("Context: Context - ", TestHost.Run("windows"));
        }
    }
}
