/*
 * Declares the Win32 structures, flags and functions, plus the shell's virtual desktop COM
 * interface, that the window-management code calls to enumerate monitors and to read, inspect and
 * place windows. Structures are laid out sequentially to match their native definitions, and
 * several carry a size field that must be set before the call that fills them. RECT2Rect turns the
 * native edge form into a WPF Rect so callers work in position and size.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Evritra.Voice.WindowManagement
{
    /// <summary>
    /// Win32 declarations (user32, shcore) used to read monitors and to read and place windows.
    /// </summary>
    public static class Native
    {
        #region structures
        /// <summary>
        /// Holds edges, not a size: width is Right minus Left and height is Bottom minus Top.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must hold the struct's size before GetWindowPlacement or SetWindowPlacement;
            /// WindowWrapper.TryGetWindowPlacement sets it from Marshal.SizeOf.
            /// </summary>
            public uint Length;
            public WindowPlacementFlags Flags;
            public WindowPlacementState ShowCmd;
            public POINT MinPosition;
            public POINT MaxPosition;
            public RECT NormalPosition;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MonitorInfoEx
        {
            public int Size;
            public RECT Monitor;
            public RECT WorkArea;
            public MONITOR_INFO_FLAGS Flags;
            /// <summary>
            /// Fixed inline buffer of 32 UTF-16 characters, matching the native device name field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;

            /// <summary>
            /// Call before GetMonitorInfo: the size tells the API to fill the extended form,
            /// including DeviceName.
            /// </summary>
            public void Init()
            {
                Size = Marshal.SizeOf(typeof(MonitorInfoEx));
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAY_DEVICE
        {
            /// <summary>
            /// Like Size above, must be set to the struct size before EnumDisplayDevices.
            /// </summary>
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public uint StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
        }
        #endregion

        #region enums
        public enum WindowPlacementFlags : uint
        {
            WPF_ASYNCWINDOWPLACEMENT = 0x0004
        }

        public enum WindowPlacementState : uint
        {
            Maximize = 3
        }

        [Flags]
        public enum WindowStyle : uint
        {
            WS_POPUP = 0x80000000,
            WS_CHILD = 0x40000000,
            WS_CAPTION = 0x00C00000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_MAXIMIZEBOX = 0x00010000
        }

        [Flags]
        public enum WindowStyleEx : uint
        {
        }

        public enum SystemMetrics
        {
            SM_CMONITORS = 80,
            SM_XVIRTUALSCREEN = 76,
            SM_YVIRTUALSCREEN = 77,
            SM_CXVIRTUALSCREEN = 78,
            SM_CYVIRTUALSCREEN = 79
        }

        public enum MONITOR_INFO_FLAGS : uint
        {
            Primary = 0x00000001
        }

        public enum MONITOR_DPI_TYPE
        {
            MDT_Effective_DPI = 0
        }

        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Makes MonitorFromWindow return the nearest monitor instead of a zero handle when the
        /// window lies off every screen.
        /// </summary>
        public const uint MONITOR_DEFAULTTONEAREST = 0x00000002;
        #endregion

        /// <summary>
        /// Callback for EnumDisplayMonitors, called once per monitor; returning false stops the
        /// enumeration.
        /// </summary>
        public delegate bool MonitorEnumDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref Rect lprcMonitor, IntPtr dwData);

        /// <summary>
        /// Example: Left 300, Top 300, Right 700, Bottom 600 becomes Rect(300, 300, 400, 300).
        /// </summary>
        public static Rect RECT2Rect(RECT r)
        {
            return new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
        }

        #region user32
        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetrics smIndex);

        [DllImport("user32.dll")]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumDelegate lpfnEnum, IntPtr dwData);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfoEx lpmi);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// SetLastError lets callers read the failure code with Marshal.GetLastWin32Error, which
        /// WindowWrapper uses to tell an empty result from a failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Bound to the Unicode export by name and returning 32 bits, which is enough for the style
        /// and extended style indexes used here.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        #endregion

        #region shcore
        /// <summary>
        /// Returns an HRESULT rather than a bool; zero means the DPI values were written.
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr hmonitor, MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY);
        #endregion

        #region shell
        /// <summary>
        /// The shell's virtual desktop manager; the first method only holds its place in the
        /// vtable.
        /// </summary>
        [ComImport, Guid("a5cd92ff-29be-454c-8d04-d82879fb3f1b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IVirtualDesktopManager
        {
            [return: MarshalAs(UnmanagedType.Bool)]
            bool IsWindowOnCurrentVirtualDesktop(IntPtr topLevelWindow);
            /// <summary>
            /// As a ComImport method without PreserveSig, a failing HRESULT is thrown as an
            /// exception and the Guid is the native out value.
            /// </summary>
            Guid GetWindowDesktopId(IntPtr topLevelWindow);
        }

        /// <summary>
        /// Class id passed to Type.GetTypeFromCLSID to create the object behind
        /// IVirtualDesktopManager.
        /// </summary>
        public static readonly Guid CLSID_VirtualDesktopManager = new Guid("aa509086-5ca9-4c25-8f95-589d3c07b48a");
        #endregion

        #region kernel32
        /// <summary>
        /// Returns zero on success; the length goes in as the buffer capacity in characters and
        /// comes back as the length needed or written.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetApplicationUserModelId(IntPtr hProcess, ref uint applicationUserModelIdLength, StringBuilder applicationUserModelId);
        #endregion
    }
}
