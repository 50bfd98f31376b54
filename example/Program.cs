/*
 * Drives the library the way a calling program would: it creates a window, lists the monitors that
 * LayoutManager.Initial has read, saves the window's layout under a name, moves the window, then
 * reads the layout back and applies it. It prints the window rect at each step so the move and the
 * restore can be seen. Initial comes before any save or apply, and UnInitial ends the run.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace Evritra.Voice.WindowManagement.Example
{
    /// <summary>
    /// Plays the calling program's part: opens a window, saves its layout, moves the window away
    /// and restores the layout. Arguments: a layout name and a window title.
    /// </summary>
    internal static class Program
    {
        private const uint WS_OVERLAPPEDWINDOW = 0x00CF0000;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowExW(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        private static void Main(string[] args)
        {
            // Without arguments the layout is saved as "Main" for a window titled "Notes".
            string layoutName = args.Length > 0 ? args[0] : "Main";
            string title = args.Length > 1 ? args[1] : "Notes";
            // The installer's part: the folder that layouts.json goes in.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\AMMW"));
            // Creates a window at (100, 50) sized 960 by 520 with the standard overlapped style;
            // the rect printed after ApplyLayout can be checked against these numbers.
            IntPtr hWnd = CreateWindowExW(0, "Notepad", title, WS_OVERLAPPEDWINDOW, 100, 50, 960, 520,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            LayoutManager.Instance.Initial();
            foreach (DisplayInfo d in WindowManager.Instance.GetMonitorList())
            {
                Console.WriteLine($"Monitor {d.MonitorIndex}: {d} WorkArea={d.WorkArea} Primary={d.IsPrimary} {d.MonitorDeviceID}");
            }
            Console.WriteLine($"Window rect: {GetWindowRect(hWnd)}");
            Console.WriteLine($"Save {layoutName}: {LayoutManager.Instance.TrySaveCurrentLayout(layoutName, hWnd)}");

            // The user moves the window elsewhere.
            new WindowWrapper(hWnd, false).TryGetWindowPlacement(out Native.WINDOWPLACEMENT placement);
            // SetWindowPlacement takes edges, so this normal rect is 400 by 300 at (300, 300),
            // which differs from the saved rect.
            placement.NormalPosition = new Native.RECT { Left = 300, Top = 300, Right = 700, Bottom = 600 };
            Native.SetWindowPlacement(hWnd, ref placement);
            Console.WriteLine($"Moved to: {GetWindowRect(hWnd)}");

            Layout layout = LayoutManager.Instance.TryGetLayout(layoutName);
            Console.WriteLine(layout);
            Console.WriteLine($"Apply {layoutName}: {LayoutManager.Instance.ApplyLayout(layout, hWnd)}");
            Console.WriteLine($"Window rect: {GetWindowRect(hWnd)}");
            // A layout may hold no window config, hence the null-conditional; GetRealRect scales
            // the saved fractions to the current work area.
            Console.WriteLine($"GetRealRect: {layout.WinConfig?.GetRealRect()}");
            LayoutManager.Instance.UnInitial();
        }

        private static Rect GetWindowRect(IntPtr hWnd)
        {
            Native.GetWindowRect(hWnd, out Native.RECT r);
            return Native.RECT2Rect(r);
        }
    }
}
