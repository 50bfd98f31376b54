/*
 * Holds a serializable record of a captured window: what identifies its process and window, where
 * it sat and on which monitor, and which virtual desktop it was on. Json.NET builds the objects
 * through the JsonConstructor and fills them through the internal setters. GetRealRect turns the
 * stored placement fractions back into pixel coordinates. It does this by asking WindowManager for
 * the monitor with the stored index and scaling that monitor's work area.
 */
using System;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;

namespace Evritra.Voice.WindowManagement
{
    public class WindowConfig
    {
        [JsonProperty]
        public bool IsWinRT { get; internal set; }
        [JsonProperty]
        public string ProcessName { get; internal set; }
        [JsonProperty]
        public string ExecStr { get; internal set; }
        [JsonProperty]
        public WC_OptInfo OptInfo { get; internal set; }
        [JsonProperty]
        public WC_MonitorInfo MonitorInfo { get; internal set; }
        [JsonProperty]
        public Guid VirtualDesktopId { get; internal set; }

        /// <summary>
        /// Json.NET matches these parameters to the serialized properties by name, ignoring case,
        /// so renaming a parameter stops saved configs from loading that value.
        /// </summary>
        [JsonConstructor]
        public WindowConfig(string processName, string execStr, bool isWinRT, WC_MonitorInfo monitorInfo, WC_OptInfo optInfo, Guid virtualDesktopId)
        {
            ProcessName = processName;
            IsWinRT = isWinRT;
            ExecStr = execStr;
            MonitorInfo = monitorInfo;
            OptInfo = optInfo;
            VirtualDesktopId = virtualDesktopId;
        }
		
		/// <summary>
		/// Get the real rect value from the placement fractions and the work area of the target monitor
		/// </summary>
		public Rect GetRealRect()
		{
			// GetMonitorInfo runs in its default safe mode here, so a stored index that no longer
			// exists, for example after a monitor is unplugged, falls back to monitor 0.
			var targetDI = WindowManager.Instance.GetMonitorInfo(MonitorInfo.IdxMonitor);
			return CalcRect(targetDI);
		}
		
		private Rect CalcRect(DisplayInfo targetDI)
		{
			// Item1 and Item2 are the left and top offsets as fractions of the work area's width
			// and height. Example: a work area of 0..1920 by 0..1040 with fractions (0.5, 0.25,
			// 0.5, 0.5) gives x 960, y 260, width 960 and height 520.
			double xStart = targetDI.WorkArea.Left + MonitorInfo.PlacementFrac.Item1 * (targetDI.WorkArea.Right - targetDI.WorkArea.Left);
			double yStart = targetDI.WorkArea.Top + MonitorInfo.PlacementFrac.Item2 * (targetDI.WorkArea.Bottom - targetDI.WorkArea.Top);
			double xDpiRatio = 1.0;
			double yDpiRatio = 1.0;
			double width = MonitorInfo.PlacementFrac.Item3 * (targetDI.WorkArea.Right - targetDI.WorkArea.Left) * xDpiRatio;
			double height = MonitorInfo.PlacementFrac.Item4 * (targetDI.WorkArea.Bottom - targetDI.WorkArea.Top) * yDpiRatio;
			// The int casts truncate toward zero, so fractional pixels are dropped, and negative
			// coordinates on monitors left of or above the primary round toward zero.
			return new Rect((int)xStart, (int)yStart, (int)width, (int)height);
		}
    }

    /// <summary>
    /// Where the window was placed when it was captured, and on which monitor.
    /// </summary>
    public class WC_MonitorInfo
    {
        [JsonProperty]
        public bool IsMaximized { get; internal set; }
        [JsonProperty]
        public (double, double, double, double) PlacementFrac { get; internal set; }
        [JsonProperty]
        public Rect WindowRect { get; internal set; }
        [JsonProperty]
        public Native.WINDOWPLACEMENT WindowPlacement { get; internal set; }
        [JsonProperty]
        public Rect MonitorRect { get; internal set; }
        [JsonProperty]
        public int IdxMonitor { get; internal set; }
        [JsonProperty]
        public int NumMonitors { get; internal set; }
        [JsonProperty]
        public uint XDpi { get; internal set; }
        [JsonProperty]
        public uint YDpi { get; internal set; }
    }

    /// <summary>
    /// What identifies the window besides its process.
    /// </summary>
    public class WC_OptInfo
    {
        [JsonProperty]
        public string WindowText { get; internal set; }
        [JsonProperty]
        public string WindowClassName { get; internal set; }
        [JsonProperty]
        public string MainWindowTitle { get; internal set; }
        [JsonProperty]
        public Native.WindowStyle WindowStyle { get; internal set; }
        [JsonProperty]
        public Native.WindowStyleEx WindowStyleEx { get; internal set; }
    }
	
}
