/*
 * Describes a named layout made of one captured window configuration and the monitor arrangement
 * present at capture, each layout with a fresh Guid. The constructor that takes a WindowWrapper
 * captures the window through SetWinConfig. SetWinConfig reads the placement, rectangles, monitor
 * index, show state, text and styles from the wrapper, and takes DPI from the WindowManager
 * monitor at that index. Any failed read or exception leaves WinConfig null, which callers take to
 * mean the window could not be captured.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace Evritra.Voice.WindowManagement
{
    public class Layout
    {
        [JsonProperty] public Guid LayoutId { get; private set; }
        [JsonProperty] public WindowConfig WinConfig { get; protected set; }
        [JsonProperty] public string LayoutName { get; protected set; }
        [JsonProperty] public int NumMonitors { get; protected set; }
        [JsonProperty] public MonitorConfig MonitorConfig { get; protected set; }
        /// <summary>
        /// Both named constructors chain here. Json.NET also uses it when loading and then replaces
        /// LayoutId with the stored value.
        /// </summary>
        public Layout()
        {
            LayoutId = Guid.NewGuid();
        }
        public Layout(string name, WindowConfig winConfig, int numMonitors, MonitorConfig monitorConfig) : this()
        {
            LayoutName = name;
            WinConfig = winConfig;
            NumMonitors = numMonitors;
            MonitorConfig = monitorConfig;
        }
        public Layout(string name, WindowWrapper w, int numMonitors, MonitorConfig monitorConfig) : this()
        {
            LayoutName = name;
            WinConfig = SetWinConfig(w);
            NumMonitors = numMonitors;
            MonitorConfig = monitorConfig;
        }
        public override string ToString()
        {
            // A layout holds at most one WindowConfig, so the count is either 0 or 1.
            int num_win = (WinConfig == null) ? 0 : 1;
            return $@"Layout {LayoutName} has {num_win} window:" + "\r\n    " +
                WinConfig?.ProcessName + MonitorConfig?.ToString();
        }
        public WindowConfig SetWinConfig(WindowWrapper w)
        {
            // WinRT apps are identified by app user model id and other windows by executable path,
            // but the process file name is still passed separately.
            string exeOrAppId = w.IsWinRT ? w.AppUserModeId : w.ProcessFileName;
            try
            {
                (double, double, double, double) placementFrac;
                Rect wRect;
                Native.WINDOWPLACEMENT placement;
                Rect mRect;
                // The checks short-circuit, so the first failed read stops the chain and the later
                // out values are never used. The monitor index from TryGetIdxMonitor selects the
                // DisplayInfo whose DPI is recorded.
                if (!w.TryGetPlacementFrac(out placementFrac) ||
                    !w.TryGetWindowRect(out wRect) ||
                    !w.TryGetWindowPlacement(out placement) ||
                    !w.TryGetMonitorRect(out mRect) ||
                    !w.TryGetIdxMonitor(out int idxMonitor) ||
                    !w.TryGetShowState(out Native.WindowPlacementState ws) ||
                    !w.TryGetWindowText(out string windowText) ||
                    !w.TryGetWindowStyleEx(out Native.WindowStyleEx wsEx) ||
                    !w.TryGetMainWindowTitle(out string mainWindowTitle) ||
                    !WindowManager.Instance.TryGetMonitor(idxMonitor, out DisplayInfo di))
                {
                    return null;
                }
                // Maximized state comes from the show state, and NumMonitors is the live monitor
                // count at capture time.
                WC_MonitorInfo mi = new WC_MonitorInfo()
                {
                    IsMaximized = ws == Native.WindowPlacementState.Maximize,
                    PlacementFrac = placementFrac,
                    WindowRect = wRect,
                    WindowPlacement = placement,
                    MonitorRect = mRect,
                    IdxMonitor = idxMonitor,
                    NumMonitors = WindowManager.Instance.GetMonitorList().Count,
                    XDpi = di.XDpi,
                    YDpi = di.YDpi,
                };
                WC_OptInfo oi = new WC_OptInfo()
                {
                    WindowText = windowText,
                    WindowClassName = w.WindowClassName,
                    MainWindowTitle = mainWindowTitle,
                    WindowStyle = w.WindowStyle,
                    WindowStyleEx = wsEx,
                };
                return new WindowConfig(w.ProcessFileName, exeOrAppId, w.IsWinRT, mi, oi, w.VirtualDesktopId);
            }
            catch (Exception e)
            {
                // The error is logged, and control falls through to the null return below.
                Logger.Instance.Error("Layout", "SetWinConfig", $"Exception={e.Message}");
            }
            return null;
        }
    }
}
