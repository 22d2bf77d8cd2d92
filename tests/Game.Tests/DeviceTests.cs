using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DeviceTests : EngineTest
    {
        [Fact]
        public void InitializeExpandsTheReferenceSizeToATallScreen()
        {
            Device.expandedWidth = 0;
            Screen.width = 1080;
            Screen.height = 2340;
            Device.initialize();
            Assert.Equal(1080, Device.expandedWidth);
            Assert.Equal(2340, Device.expandedHeight, 1);
            Assert.Equal(1920 * (1080f / 2340f), Device.matchedHeightWidth, 1);
        }
    }
}
