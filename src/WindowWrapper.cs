using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Evritra.Voice.WindowManagement
{
    /// <summary>
    /// Reads one top-level window by its handle. Each TryGet method returns false when its Win32
    /// call fails, as it does for an unknown or closed window.
    /// </summary>
    public class WindowWrapper
    {
        private readonly IntPtr _hWnd;
        public WindowWrapper(IntPtr hWnd, bool isWinRT)
        {
            _hWnd = hWnd;
            IsWinRT = isWinRT;
        }
        public bool IsWinRT { get; }
        /// <summary>
        /// The app user model id of the window's process; only read for a packaged (WinRT) window.
        /// </summary>
        public string AppUserModeId
        {
            get
            {
                if (!IsWinRT)
                    return null;
                using (Process p = GetProcess())
                {
                    if (p == null)
                        return null;
                    uint length = 130;
                    StringBuilder sb = new StringBuilder((int)length);
                    return Native.GetApplicationUserModelId(p.Handle, ref length, sb) == 0 ? sb.ToString() : null;
                }
            }
        }
        /// <summary>
        /// Full path of the executable of the process that owns the window; null when it cannot
        /// be read.
        /// </summary>
        public string ProcessFileName
        {
            get
            {
                try
                {
                    using (Process p = GetProcess())
                    {
                        return p?.MainModule.FileName;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public string WindowClassName
        {
            get
            {
                StringBuilder sb = new StringBuilder(256);
                return Native.GetClassName(_hWnd, sb, sb.Capacity) == 0 ? null : sb.ToString();
            }
        }
        public Native.WindowStyle WindowStyle => (Native.WindowStyle)Native.GetWindowLong(_hWnd, Native.GWL_STYLE);
        /// <summary>
        /// Guid.Empty where the shell's virtual desktop manager cannot be made. Outside Windows
        /// there is no COM, and Mono aborts the process on a failed activation instead of throwing.
        /// </summary>
        public Guid VirtualDesktopId
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return Guid.Empty;
                try
                {
                    var manager = (Native.IVirtualDesktopManager)Activator.CreateInstance(
                        Type.GetTypeFromCLSID(Native.CLSID_VirtualDesktopManager));
                    return manager.GetWindowDesktopId(_hWnd);
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
        }

        public bool TryGetWindowRect(out Rect rect)
        {
            bool ok = Native.GetWindowRect(_hWnd, out Native.RECT r);
            rect = ok ? Native.RECT2Rect(r) : Rect.Empty;
            return ok;
        }
        public bool TryGetWindowPlacement(out Native.WINDOWPLACEMENT placement)
        {
            placement = new Native.WINDOWPLACEMENT();
            placement.Length = Convert.ToUInt32(Marshal.SizeOf(placement));
            return Native.GetWindowPlacement(_hWnd, ref placement);
        }
        public bool TryGetShowState(out Native.WindowPlacementState state)
        {
            bool ok = TryGetWindowPlacement(out Native.WINDOWPLACEMENT placement);
            state = placement.ShowCmd;
            return ok;
        }
        public bool TryGetWindowText(out string text)
        {
            StringBuilder sb = new StringBuilder(Native.GetWindowTextLength(_hWnd) + 1);
            // Both an empty title and a failure return 0; only a failure sets the last error.
            if (Native.GetWindowText(_hWnd, sb, sb.Capacity) == 0 && Marshal.GetLastWin32Error() != 0)
            {
                text = null;
                return false;
            }
            text = sb.ToString();
            return true;
        }
        public bool TryGetWindowStyleEx(out Native.WindowStyleEx styleEx)
        {
            int value = Native.GetWindowLong(_hWnd, Native.GWL_EXSTYLE);
            styleEx = (Native.WindowStyleEx)value;
            return value != 0 || Marshal.GetLastWin32Error() == 0;
        }
        public bool TryGetMainWindowTitle(out string title)
        {
            title = null;
            try
            {
                using (Process p = GetProcess())
                {
                    title = p?.MainWindowTitle;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return title != null;
        }
        /// <summary>
        /// The MonitorIndex of the WindowManager display that holds the window.
        /// </summary>
        public bool TryGetIdxMonitor(out int idxMonitor)
        {
            bool ok = TryGetDisplay(out DisplayInfo di);
            idxMonitor = ok ? di.MonitorIndex : -1;
            return ok;
        }
        public bool TryGetMonitorRect(out Rect rect)
        {
            bool ok = TryGetDisplay(out DisplayInfo di);
            rect = ok ? new Rect(di.Left, di.Top, di.ScreenWidth, di.ScreenHeight) : Rect.Empty;
            return ok;
        }
        /// <summary>
        /// (left, top, width, height) of the window rect as fractions of its display's work area:
        /// the inverse of WindowConfig.CalcRect.
        /// </summary>
        public bool TryGetPlacementFrac(out (double, double, double, double) placementFrac)
        {
            placementFrac = (0, 0, 0, 0);
            if (!TryGetDisplay(out DisplayInfo di) || !TryGetWindowRect(out Rect r))
                return false;
            Rect wa = di.WorkArea;
            placementFrac = ((r.Left - wa.Left) / wa.Width, (r.Top - wa.Top) / wa.Height, r.Width / wa.Width, r.Height / wa.Height);
            return true;
        }

        private bool TryGetDisplay(out DisplayInfo displayInfo)
        {
            IntPtr hMonitor = Native.MonitorFromWindow(_hWnd, Native.MONITOR_DEFAULTTONEAREST);
            displayInfo = hMonitor == IntPtr.Zero ? null :
                WindowManager.Instance.GetMonitorList().FirstOrDefault(d => d.MonitorHandle == hMonitor);
            return displayInfo != null;
        }
        private Process GetProcess()
        {
            if (Native.GetWindowThreadProcessId(_hWnd, out uint pid) == 0)
                return null;
            try
            {
                return Process.GetProcessById((int)pid);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
