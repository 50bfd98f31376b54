/*
 * Checks LayoutManager end to end against the desktop that Desktop sets up: reading layouts.json
 * on Initial, capturing a window on save and writing the file, reading a saved layout back,
 * restoring a moved window, and each case where save or apply refuses. Tests call Desktop.Start
 * again to change the monitors. They run one at a time because the assembly turns off parallel
 * tests, and they share one singleton, one file and one environment.
 */
using System;
using System.IO;
using System.Windows;
using Xunit;

namespace Evritra.Voice.WindowManagement.Tests
{
    public class LayoutManagerTests
    {
        /// <summary>
        /// Going through Desktop makes its static constructor point XDG_DATA_HOME at the temporary
        /// folder before LayoutManager fixes its file path.
        /// </summary>
        private readonly LayoutManager _manager = Desktop.LayoutManager;

        [Fact]
        public void InitialListsTheMonitorsAndReadsTheLayoutsFile()
        {
            // Written before Start, so Initial finds this layout in the file.
            File.WriteAllText(Desktop.LayoutFile, "{\"FromFile\": {\"LayoutName\": \"FromFile\", \"NumMonitors\": 2}}");
            Desktop.Start(Desktop.TwoMonitors);

            Assert.Equal(2, WindowManager.Instance.GetMonitorList().Count);
            Assert.Equal(2, _manager.TryGetLayout("FromFile").NumMonitors);
            _manager.UnInitial();
        }

        [Fact]
        public void SaveCapturesTheWindowAndWritesTheFile()
        {
            Desktop.Start(Desktop.TwoMonitors);
            // With TwoMonitors this window sits on the second display, whose work area starts at x
            // 1920 and is 1280 by 984.
            IntPtr hWnd = Desktop.OpenWindow("Saved", 2120, 100, 640, 492);

            Assert.True(_manager.TrySaveCurrentLayout("Saved", hWnd));

            WindowConfig wc = _manager.LayoutList["Saved"].WinConfig;
            Assert.Equal(new WindowWrapper(hWnd, false).ProcessFileName, wc.ProcessName);
            Assert.Equal("Saved", wc.OptInfo.WindowText);
            Assert.Equal("Notepad", wc.OptInfo.WindowClassName);
            Assert.Equal((Native.WindowStyle)Desktop.WS_OVERLAPPEDWINDOW, wc.OptInfo.WindowStyle);
            Assert.Equal(new Rect(2120, 100, 640, 492), wc.MonitorInfo.WindowRect);
            Assert.Equal(2120, wc.MonitorInfo.WindowPlacement.NormalPosition.Left);
            // (2120 - 1920) / 1280 = 0.15625, 100 / 984, 640 / 1280 = 0.5 and 492 / 984 = 0.5.
            Assert.Equal((200 / 1280.0, 100 / 984.0, 0.5, 0.5), wc.MonitorInfo.PlacementFrac);
            Assert.Equal(1, wc.MonitorInfo.IdxMonitor);
            // 120 is the DPI given last for the second monitor in TwoMonitors.
            Assert.Equal(120u, wc.MonitorInfo.XDpi);
            Assert.Equal(2, _manager.LayoutList["Saved"].MonitorConfig.NumMonitors);
            Assert.Contains("\"Saved\"", File.ReadAllText(Desktop.LayoutFile));
        }

        [Fact]
        public void SavedLayoutIsReadBackAsACopyAfterANewInitial()
        {
            Desktop.Start();
            IntPtr hWnd = Desktop.OpenWindow("Kept", 10, 20, 300, 200);
            _manager.TrySaveCurrentLayout("Kept", hWnd);

            // A second Start reads the layouts again from the file.
            Desktop.Start();

            Layout layout = _manager.TryGetLayout("Kept");
            Assert.Equal("Kept", layout.WinConfig.OptInfo.WindowText);
            Assert.Equal(new Rect(10, 20, 300, 200), layout.WinConfig.MonitorInfo.WindowRect);
            // TryGetLayout hands out a different object from the one held in LayoutList.
            Assert.NotSame(_manager.LayoutList["Kept"], layout);
            Assert.Null(_manager.TryGetLayout("Unknown"));
        }

        [Fact]
        public void ApplyPutsTheWindowBack()
        {
            Desktop.Start();
            IntPtr hWnd = Desktop.OpenWindow("Editor", 100, 50, 960, 520);
            _manager.TrySaveCurrentLayout("Editor", hWnd);
            Desktop.Move(hWnd, 300, 300);

            Assert.True(_manager.ApplyLayout(_manager.TryGetLayout("Editor"), hWnd));
            Assert.Equal(new Rect(100, 50, 960, 520), Desktop.WindowRect(hWnd));
        }

        [Fact]
        public void SaveRefusesAnEmptyNameAZeroHandleAWindowItCannotReadAndAnOverwriteNotAsked()
        {
            Desktop.Start();
            IntPtr hWnd = Desktop.OpenWindow("Once", 0, 0, 400, 300);
            _manager.TrySaveCurrentLayout("Once", hWnd);
            Desktop.Move(hWnd, 500, 500);

            Assert.False(_manager.TrySaveCurrentLayout("", hWnd));
            Assert.False(_manager.TrySaveCurrentLayout("Zero", IntPtr.Zero));
            // Handle 1 is not a window, so nothing can be read from it.
            Assert.False(_manager.TrySaveCurrentLayout("Once", new IntPtr(1)));
            Assert.False(_manager.TrySaveCurrentLayout("Once", hWnd, overWrite: false));
            // None of the four refused saves replaced the first capture made at (0, 0).
            Assert.Equal(new Rect(0, 0, 400, 300), _manager.TryGetLayout("Once").WinConfig.MonitorInfo.WindowRect);
        }

        [Fact]
        public void SaveAfterALayoutsFileHoldingNull()
        {
            // A file holding JSON null must not leave the layout list unusable for a later save.
            File.WriteAllText(Desktop.LayoutFile, "null");
            Desktop.Start();

            Assert.True(_manager.TrySaveCurrentLayout("AfterNull", Desktop.OpenWindow("AfterNull", 0, 0, 400, 300)));
            Assert.Contains("\"AfterNull\"", File.ReadAllText(Desktop.LayoutFile));
        }

        [Fact]
        public void ApplyRefusesAndLeavesTheWindowWhenSomethingDiffers()
        {
            Desktop.Start();
            IntPtr hWnd = Desktop.OpenWindow("Mail", 100, 100, 800, 600);
            _manager.TrySaveCurrentLayout("Mail", hWnd);
            Layout layout = _manager.TryGetLayout("Mail");
            IntPtr otherText = Desktop.OpenWindow("Inbox", 300, 300, 100, 100);
            // Same title as the saved window but without the maximize box, so only the style
            // differs.
            IntPtr otherStyle = Desktop.OpenWindow("Mail", 300, 300, 100, 100, Desktop.WS_OVERLAPPEDWINDOW & ~Desktop.WS_MAXIMIZEBOX);

            Assert.False(_manager.ApplyLayout(null, hWnd));
            Assert.False(_manager.ApplyLayout(layout, IntPtr.Zero));
            Assert.False(_manager.ApplyLayout(layout, otherText));
            Assert.False(_manager.ApplyLayout(layout, otherStyle));
            // A refused apply must not move the window.
            Assert.Equal(new Rect(300, 300, 100, 100), Desktop.WindowRect(otherText));
            Assert.Equal(new Rect(300, 300, 100, 100), Desktop.WindowRect(otherStyle));

            Desktop.Move(hWnd, 300, 300);
            // Work area height 1000 instead of the saved 1040 on the same single monitor, so this
            // mismatch alone makes apply refuse.
            Desktop.Start("0,0,1920,1080,0,0,1920,1000,96");
            Assert.False(_manager.ApplyLayout(layout, hWnd));
            Assert.Equal(new Rect(300, 300, 100, 100), Desktop.WindowRect(hWnd));
        }
    }
}
