/*
 * Checks that WindowConfig.GetRealRect rebuilds a rect from saved fractions against whatever
 * monitors are current.
 */
using System.Windows;
using Xunit;

namespace Evritra.Voice.WindowManagement.Tests
{
    public class WindowConfigTests
    {
        [Fact]
        public void RealRectTakesFractionsOfTodaysWorkAreaTruncated()
        {
            Desktop.Start(Desktop.TwoMonitors);
            Desktop.LayoutManager.TrySaveCurrentLayout("Frac", Desktop.OpenWindow("Frac", 2120, 100, 640, 492));
            WindowConfig wc = Desktop.LayoutManager.TryGetLayout("Frac").WinConfig;

            // 200/1280 of 1000 is 156.25 and 100/984 of 500 is 50.8.
            Desktop.Start(Desktop.OneMonitor + ";1920,0,2920,500,1920,0,2920,500,96");
            Assert.Equal(new Rect(2076, 50, 500, 250), wc.GetRealRect());

            // Index 1 is gone: display 0 takes the window; 100/984 of 1040 is 105.7.
            Desktop.Start(Desktop.OneMonitor);
            // Left is 200/1280 of 1920 = 300, and halving 1920 by 1040 gives 960 by 520.
            Assert.Equal(new Rect(300, 105, 960, 520), wc.GetRealRect());
        }
    }
}
