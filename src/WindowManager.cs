/*
 * Keeps one shared table of the connected monitors, keyed by monitor handle, and answers lookups
 * by a position-based index. Initial subscribes to display-setting changes and fills the table at
 * once. Each refresh enumerates monitors through a native callback into a new dictionary, numbers
 * them by screen position and then swaps that dictionary in whole. Readers take the current
 * dictionary once per call, so they work on a complete snapshot. Until Initial runs, the table is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Evritra.Voice.Common;
using Microsoft.Win32;
using static Evritra.Voice.WindowManagement.Native;

namespace Evritra.Voice.WindowManagement
{
    public class WindowManager
    {
        // thread safety
        // https://msdn.microsoft.com/zh-cn/library/ff650316.aspx
        private static WindowManager _sInstance = null;
        private static readonly string className = "WindowManager";
        private static readonly object _sLock = new object();
        public static WindowManager Instance
        {
            get
            {
                // This is double-checked locking. The outer test skips the lock once the instance
                // exists, and the inner test stops two threads that both saw null from each
                // creating one.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                            _sInstance = new WindowManager();
                    }
                }
                return _sInstance;
            }
        }

        public enum ResizeWindowPurpose
        {
            Restore,
            Resize,
            Maximize,
            LoadLayout
        }

        // monitors
        // available monitor resources
        private volatile Dictionary<IntPtr, DisplayInfo> monitorDict = new Dictionary<IntPtr, DisplayInfo>();

        /// <summary>
        /// A new list, ordered by MonitorIndex, is built on every read, so a monitor's list
        /// position equals its index and callers may change the list without touching the table.
        /// </summary>
        private List<DisplayInfo> MonitorList =>
	        this.monitorDict.Values.OrderBy(m => m.MonitorIndex).ToList();

		// constructor
        private WindowManager()
        {
	        
        }

        #region initial/uninitial

        /// <summary>
        /// The handler is attached first, and then the table is filled once straight away, because
        /// the event only reports later changes.
        /// </summary>
        public void Initial()
        {
	        SystemEvents.DisplaySettingsChanged += OnMonitorUpdate;
			OnMonitorUpdate();
        }

        /// <summary>
        /// This only detaches the handler; the last monitor table stays readable.
        /// </summary>
        public void UnInitial()
        {
	        SystemEvents.DisplaySettingsChanged -= OnMonitorUpdate;
        }
        #endregion

        #region window manipulation
        public List<DisplayInfo> GetMonitorList()
        {
	        return MonitorList;
        }

        public bool TryGetMonitor(int monitorIndex, out DisplayInfo displayInfo)
        {
	        // One list serves both the check and the read, so a list made again between them
	        // cannot move the index out of range.
	        var monitorList = MonitorList;
	        if (monitorIndex >= 0 && monitorIndex < monitorList.Count)
	        {
		        displayInfo = monitorList[monitorIndex];
		        return true;
	        }

	        displayInfo = null;
	        return false;
        }
        /// <summary>
        /// Get monitor info from index, if monitor does not exist, default is first monitor.
        /// </summary>
        public DisplayInfo GetMonitorInfo(int index, bool safe = true)
        {
	        // The field is copied once into a local so that the count check and the lookup see the
	        // same dictionary, even if UpdateMonitor swaps the field between them.
	        var monitorDict = this.monitorDict;
	        if (index < 0 || index >= monitorDict.Count)
	        {
		        // Example: with two monitors, index 5 becomes 0 in safe mode, and otherwise it
		        // throws.
		        if (safe)
		        {
			        index = 0;
		        }
		        else
		        {
			        throw new ArgumentOutOfRangeException(nameof(index));
		        }
	        }

	        // FirstOrDefault returns null if no entry carries this index.
	        return monitorDict.Values.Where(m => m.MonitorIndex == index).FirstOrDefault();
        }
        #endregion

        #region  monitor

        private void UpdateMonitor()
        {
			Logger.Instance.Debug(className,nameof(UpdateMonitor),"Updating monitor information");
	        // When the table is already filled and the system reports a different monitor count,
	        // the refresh waits two seconds before enumerating. The first fill, with an empty
	        // table, never waits.
	        if (monitorDict.Count != 0)
	        {
		        int allMonitorCount = GetSystemMetrics(SystemMetrics.SM_CMONITORS);
		        if (allMonitorCount != this.monitorDict.Count)
		        {
			        Thread.Sleep(2000);
		        }
	        }

			// A fresh dictionary, handed to AddMonitor through dwData, is filled and indexed before
			// it replaces the old one, so readers never see it empty, half filled or half indexed.
			var freshDict = new Dictionary<IntPtr, DisplayInfo>();
			// A GCHandle carries the managed dictionary through the callback's dwData. It is freed
			// as soon as EnumDisplayMonitors returns, since the callback runs during that call.
			GCHandle dictHandle = GCHandle.Alloc(freshDict);
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, AddMonitor, GCHandle.ToIntPtr(dictHandle));
			dictHandle.Free();
	        // Indexes follow position, sorted by left edge and then by top edge, not by
	        // enumeration order or primary status. Example: monitors at Left -1920, 0 and 1920 get
	        // indexes 0, 1 and 2.
	        var sortedList = freshDict.Values.OrderBy(m => m.Left).ThenBy(m => m.Top).ToArray();
	        for (int i = 0; i < sortedList.Length; i++)
	        {
		        freshDict[sortedList[i].MonitorHandle].MonitorIndex = i;
	        }
			// The filled dictionary is published by a single assignment to the volatile field.
			this.monitorDict = freshDict;
        }

        #endregion monitor

        #region monitor event
        private void OnMonitorUpdate(object sender = null, EventArgs e = null)
        {
	        UpdateMonitor();
        }
        #endregion


        #region monitor call back
        /// <summary>
        /// EnumDisplayMonitors calls this once per monitor, and returning true keeps the
        /// enumeration going. A monitor whose GetMonitorInfo call fails is left out, so indexes
        /// count only the monitors that were read.
        /// </summary>
        bool AddMonitor(IntPtr hMonitor, IntPtr hdcMonitor, ref Rect lprcMonitor, IntPtr dwData)
        {
            var monitorDict = (Dictionary<IntPtr, DisplayInfo>)GCHandle.FromIntPtr(dwData).Target;
            MonitorInfoEx mi = new MonitorInfoEx();
            mi.Init();

            if (Native.GetMonitorInfo(hMonitor, ref mi))
            {
	            GetDpiForMonitor(hMonitor, MONITOR_DPI_TYPE.MDT_Effective_DPI, out uint dpiX,out uint dpiY);
	            DISPLAY_DEVICE device = new DISPLAY_DEVICE();
	            // cb must hold the structure size before EnumDisplayDevices fills the structure.
	            device.cb=Marshal.SizeOf<DISPLAY_DEVICE>(device);
	            try
	            {
					EnumDisplayDevices(mi.DeviceName, 0, ref device, 1);
	            }
	            catch (Exception e)
	            {
		            // The monitor is still added after this, with the DeviceID of the unfilled
		            // structure.
		            Logger.Instance.Error(className,nameof(UpdateMonitor),"Problem getting DisplayDevice ID for " + mi.DeviceName + " : " + e.Message);
	            }
	            // MonitorIndex here is only the enumeration position, which UpdateMonitor
	            // overwrites after sorting. IsPrimary uses equality, so it is true only when
	            // Primary is the sole flag set.
	            var di = new DisplayInfo
	            {
		            MonitorHandle = hMonitor, Left = mi.Monitor.Left, Right = mi.Monitor.Right, Top = mi.Monitor.Top,
		            Bottom = mi.Monitor.Bottom,
		            IsPrimary = (mi.Flags == MONITOR_INFO_FLAGS.Primary), WorkArea = RECT2Rect(mi.WorkArea),
		            XDpi = dpiX, YDpi = dpiY, MonitorIndex = monitorDict.Count, MonitorDeviceID = device.DeviceID
	            };

				// Dictionary.Add throws if a handle repeats within one enumeration.
				monitorDict.Add(hMonitor, di);
            }
            return true;
        }
        #endregion


    }
}
