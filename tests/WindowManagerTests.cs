/*
 * Checks how WindowManager orders and indexes monitors, how it handles indexes out of range, and
 * that readers stay consistent while another thread rebuilds the list.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Xunit;

namespace Evritra.Voice.WindowManagement.Tests
{
    public class WindowManagerTests
    {
        private readonly WindowManager _manager = WindowManager.Instance;

        [Fact]
        public void MonitorsAreListedLeftToRightThenTopToBottom()
        {
            // Three monitors: the primary at the origin, one above it at (0, -900) with 120 DPI,
            // and one to its left at (-1280, 0).
            Desktop.Start("0,0,1920,1080,0,0,1920,1040,96;0,-900,1600,0,0,-900,1600,0,120;-1280,0,0,1024,-1280,0,0,984,144");

            var list = _manager.GetMonitorList();
            // Sorting by Left puts -1280 first; the two at Left 0 are then ordered by Top, -900
            // before 0.
            Assert.Equal(new[] { -1280, 0, 0 }, list.Select(d => d.Left));
            Assert.Equal(new[] { 0, -900, 0 }, list.Select(d => d.Top));
            Assert.Equal(new[] { 0, 1, 2 }, list.Select(d => d.MonitorIndex));
            Assert.True(_manager.TryGetMonitor(2, out DisplayInfo primary));
            Assert.True(primary.IsPrimary);
            Assert.Equal(new Rect(0, 0, 1920, 1040), primary.WorkArea);
            Assert.Equal(1080, primary.ScreenHeight);
            Assert.Equal(120u, _manager.GetMonitorInfo(1, false).XDpi);
            Assert.False(_manager.GetMonitorInfo(1).IsPrimary);
            Assert.NotEqual(list[0].MonitorDeviceID, list[1].MonitorDeviceID);
        }

        [Fact]
        public void OutOfRangeIndexes()
        {
            Desktop.Start(Desktop.TwoMonitors);

            Assert.False(_manager.TryGetMonitor(2, out DisplayInfo none));
            Assert.Null(none);
            Assert.False(_manager.TryGetMonitor(-1, out _));
            // By default an out-of-range index falls back to monitor 0; passing false makes it
            // throw instead.
            Assert.Equal(0, _manager.GetMonitorInfo(2).MonitorIndex);
            Assert.Throws<ArgumentOutOfRangeException>(() => _manager.GetMonitorInfo(2, false));
        }

        [Fact]
        public void ReadersSeeEveryMonitorWhileTheListIsMadeAgain()
        {
            Desktop.Start(Desktop.TwoMonitors);
            // 300 rebuilds run on a second thread while this one reads, and a reader must never
            // see a list with the second monitor missing.
            var update = new Thread(() => { for (int i = 0; i < 300; i++) _manager.Initial(); });
            update.Start();
            while (update.IsAlive)
            {
                Assert.Equal(1, _manager.GetMonitorInfo(1).MonitorIndex);
                Assert.True(_manager.TryGetMonitor(1, out DisplayInfo second));
                Assert.Equal(1920, second.Left);
            }
            _manager.UnInitial();
        }
    }
}
