using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.Voice.WindowManagement.Tests
{
    /// <summary>
    /// The calling program's part on the stand-in desktop: layouts.json under a temporary
    /// XDG_DATA_HOME, monitors through STUB_MONITORS, windows through CreateWindowExW.
    /// </summary>
    internal static class Desktop
    {
        public const uint WS_OVERLAPPEDWINDOW = 0x00CF0000;
        public const uint WS_MAXIMIZEBOX = 0x00010000;
        public const string OneMonitor = "0,0,1920,1080,0,0,1920,1040,96";
        public const string TwoMonitors = OneMonitor + ";1920,0,3200,1024,1920,0,3200,984,120";
        public static readonly string LayoutFile;

        static Desktop()
        {
            // Set before the first use of LayoutManager, which fixes its file path then.
            string dataHome = Path.Combine(Path.GetTempPath(), "layouts-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            Directory.CreateDirectory(Path.Combine(dataHome, "Evritra", "AMMW"));
            LayoutFile = Path.Combine(dataHome, "Evritra", "AMMW", "layouts.json");
        }

        /// <summary>
        /// LayoutManager, reached after the data folder above is set.
        /// </summary>
        public static LayoutManager LayoutManager => LayoutManager.Instance;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowExW(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        /// <summary>
        /// Sets the monitors and starts the library, as the calling program does.
        /// </summary>
        public static void Start(string monitors = OneMonitor)
        {
            Environment.SetEnvironmentVariable("STUB_MONITORS", monitors);
            LayoutManager.Initial();
        }

        public static IntPtr OpenWindow(string title, int x, int y, int width, int height, uint style = WS_OVERLAPPEDWINDOW)
        {
            return CreateWindowExW(0, "Notepad", title, style, x, y, width, height, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        public static Rect WindowRect(IntPtr hWnd)
        {
            Native.GetWindowRect(hWnd, out Native.RECT r);
            return Native.RECT2Rect(r);
        }

        public static void Move(IntPtr hWnd, int x, int y)
        {
            new WindowWrapper(hWnd, false).TryGetWindowPlacement(out Native.WINDOWPLACEMENT placement);
            placement.NormalPosition = new Native.RECT { Left = x, Top = y, Right = x + 100, Bottom = y + 100 };
            Native.SetWindowPlacement(hWnd, ref placement);
        }
    }
}
