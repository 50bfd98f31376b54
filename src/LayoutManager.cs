/*
 * Keeps named layouts in a dictionary saved as JSON under the user's local application data
 * folder, and puts windows back where a layout says. It is a lazily created singleton. Initial
 * starts WindowManager and then loads the file, replacing the dictionary. Saving captures a window
 * together with the current monitor configuration and rewrites the whole file. Applying a layout
 * needs the current monitor configuration to compare equal to the stored one, and the target
 * window to match on process name, window text and selected style bits, before the saved
 * WINDOWPLACEMENT is set.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Evritra.Voice.WindowManagement
{
    public class LayoutManager
    {
        private static readonly string className = "LayoutManager";
        /// <summary>
        /// LoadLayouts replaces this dictionary wholesale, and TrySaveCurrentLayout recreates it if
        /// loading left it null.
        /// </summary>
        public Dictionary<string, Layout> LayoutList { get; protected set; } = new Dictionary<string, Layout>();
        private static readonly object _sLock = new object();
        private static LayoutManager _sInstance;
        readonly string _layoutFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\AMMW\layouts.json");
        private LayoutManager()
        {
            
        }
        /// <summary>
        /// The outer check avoids taking the lock once the instance exists. The inner check stops
        /// two threads that both saw null from each creating an instance.
        /// </summary>
        public static LayoutManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null) _sInstance = new LayoutManager();
                    }
                }
                return _sInstance;
            }
        }
        /// <summary>
        /// Until this has run, the dictionary is empty and TryGetLayout finds nothing.
        /// </summary>
        public void Initial()
        {
            WindowManager.Instance.Initial();
            LoadLayouts();
        }
        public void UnInitial()
        {
            WindowManager.Instance.UnInitial();
        }
        /// <summary>
        /// Returns a JSON round-trip copy so callers cannot change the stored entry, and null for
        /// an unknown name. A null name makes the dictionary lookup throw.
        /// </summary>
        public Layout TryGetLayout(string layoutName)
        {
            if (!LayoutList.TryGetValue(layoutName, out Layout l))
            {
                return null;
            }
            return Clone<Layout>(l);
        }
        /// <summary>
        /// Returns false for a null layout, a zero handle, a different monitor setup or a
        /// non-matching window. Otherwise it returns the result of SetWindowPlacement.
        /// </summary>
        public bool ApplyLayout(Layout layout, IntPtr wHnd)
        {
            if (layout == null || wHnd == IntPtr.Zero)
                return false;

            Logger.Instance.Debug(className, "ApplyLayout", "Layout : " + layout.ToString());

            // Check if the monitor configuration are the same.
            MonitorConfig curMonitor = GenerateCurrentMonitorConfig();
            // Compares returns false when the layout has no MonitorConfig.
            if (curMonitor.Compares(layout.MonitorConfig))
            {
                // Check if the matching window exist.
                WindowWrapper w = new WindowWrapper(wHnd, false);
                WinMatchResult r = WindowMatch(w, layout.WinConfig);
                if (!r.IsMatch)
                {
                    return false;
                }
                // The window is moved to the placement recorded at save time.
                return ResizeWindow(wHnd, layout.WinConfig.MonitorInfo.WindowPlacement);
            }
            else
                return false;
        }
        /// <summary>
        /// With overWrite false, an existing name is kept and false is returned. A window that
        /// cannot be captured is not stored either. Every successful save rewrites the whole
        /// dictionary to disk.
        /// </summary>
        public bool TrySaveCurrentLayout(string layoutName, IntPtr hWnd, bool overWrite = true)
        {
            try
            {
                Logger.Instance.Info(className, "TrySaveCurrentLayout", "==============Started=============");
                if (string.IsNullOrEmpty(layoutName) || hWnd == IntPtr.Zero)
                {
                    return false;
                }
                WindowWrapper w = new WindowWrapper(hWnd, false);
                // The constructor runs SetWinConfig, which returns null when any property of the
                // window cannot be read.
                Layout l = new Layout(layoutName, w,
                    WindowManager.Instance.GetMonitorList().Count, GenerateCurrentMonitorConfig());
                if (l.WinConfig == null)
                {
                    return false;
                }

                if (LayoutList == null)
                {
                    LayoutList = new Dictionary<string, Layout>();
                }
                // With overWrite false, an existing entry is detected here, before anything is
                // replaced.
                if (!overWrite && LayoutList.ContainsKey(layoutName))
                {
                    return false;
                }
                LayoutList[layoutName] = l;
                // SaveLayouts logs its own errors, so true here reflects only the update in
                // memory.
                SaveLayouts();
                Logger.Instance.Info(className, "TrySaveCurrentLayout", "==============Completed=============");
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "TrySaveCurrentLayout", $"Exception={e.Message}");
                return false;
            }
        }
        // Must use serializer, most of the properties are not copyable.
        public static T Clone<T>(T source)
        {
            // A null source serializes to "null" and comes back as default(T).
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        #region Helper Functions
        private void LoadLayouts()
        {
            try
            {
                // A missing or empty file leaves the current dictionary as it is, and so does any
                // exception, which is only logged.
                if (!File.Exists(_layoutFilename))
                    return;
                string content = File.ReadAllText(_layoutFilename);
                if (string.IsNullOrEmpty(content))
                    return;
                // TypeNameHandling.None means no type metadata in the file is followed, so the
                // dictionary is read only as the Layout type.
                LayoutList = JsonConvert.DeserializeObject<Dictionary<string, Layout>>(content,
                    new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None });
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "LoadLayouts", "Error loading layouts: " + e.Message);
            }
        }
        private void SaveLayouts()
        {
            try
            {
                string content = JsonConvert.SerializeObject(LayoutList, Formatting.Indented);
                byte[] encodedText = Encoding.UTF8.GetBytes(content);
                // File.Create truncates an existing file, so the file always holds the full
                // dictionary as UTF-8.
                using (FileStream sourceStream = File.Create(_layoutFilename))
                {
                    sourceStream.Write(encodedText, 0, encodedText.Length);
                    sourceStream.Flush();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "SaveLayouts", "Error in saving layouts: " + e.Message);
            }
        }
        /// <summary>
        /// The virtual screen is the rectangle bounding all monitors. For example, a 1920-wide
        /// monitor placed left of a 1920-wide primary gives left -1920 and width 3840.
        /// </summary>
        private MonitorConfig GenerateCurrentMonitorConfig()
        {
            int virScreenLeft = Native.GetSystemMetrics(Native.SystemMetrics.SM_XVIRTUALSCREEN);
            int virScreenTop = Native.GetSystemMetrics(Native.SystemMetrics.SM_YVIRTUALSCREEN);
            int virScreenWidth = Native.GetSystemMetrics(Native.SystemMetrics.SM_CXVIRTUALSCREEN);
            int virScreenHeight = Native.GetSystemMetrics(Native.SystemMetrics.SM_CYVIRTUALSCREEN);

            int numMonitors = WindowManager.Instance.GetMonitorList().Count;
            var currentMonitors = new System.Collections.ObjectModel.ReadOnlyCollection<DisplayInfo>(WindowManager.Instance.GetMonitorList());
            return new MonitorConfig(numMonitors, virScreenWidth, virScreenHeight, virScreenLeft, virScreenTop, currentMonitors);
        }
        /// <summary>
        /// A default WinMatchResult has every flag false, so a null input or unreadable window text
        /// reports no match.
        /// </summary>
        private WinMatchResult WindowMatch(WindowWrapper w, WindowConfig wc)
        {
            if (w == null || wc == null)
            {
                return new WinMatchResult();
            }
            if (!w.TryGetWindowText(out string windowText))
            {
                return new WinMatchResult();
            }
            // Name and text comparisons are exact and case-sensitive, and all three checks must
            // hold for IsMatch.
            return new WinMatchResult()
            {
                ProcessNameMatch = string.Equals(w.ProcessFileName, wc.ProcessName, StringComparison.InvariantCulture),
                WindowTextMatch = string.Equals(windowText, wc.OptInfo.WindowText, StringComparison.InvariantCulture),
                WindowStyleMatch = WindowStyleMatch(w.WindowStyle, wc.OptInfo.WindowStyle)
            };
        }
        private struct WinMatchResult
        {
            public bool ProcessNameMatch;
            public bool WindowTextMatch;
            public bool WindowStyleMatch;
            public bool IsMatch => ProcessNameMatch && WindowTextMatch && WindowStyleMatch;
        }
        /// <summary>
        /// Only the listed style bits count, and any other style difference is ignored.
        /// </summary>
        private bool WindowStyleMatch(Native.WindowStyle ws, Native.WindowStyle toMatch)
        {
            Native.WindowStyle[] testedStyles = new Native.WindowStyle[]
                {Native.WindowStyle.WS_CAPTION, Native.WindowStyle.WS_CHILD, Native.WindowStyle.WS_MINIMIZEBOX,
                Native.WindowStyle.WS_MINIMIZEBOX, Native.WindowStyle.WS_POPUP, Native.WindowStyle.WS_MAXIMIZEBOX };
            foreach (var s in testedStyles)
            {
                // The XOR is true when exactly one side has the bit. For example, a captioned
                // window compared with a captionless saved style returns false.
                if (ws.HasFlag(s) ^ toMatch.HasFlag(s))
                    return false;
            }
            return true;
        }
        private bool ResizeWindow(IntPtr wHnd, Native.WINDOWPLACEMENT placement)
        {
            try
            {
                if (wHnd == IntPtr.Zero)
                    return false;

                // The asynchronous flag posts the request to the thread that owns the window, so
                // the caller does not wait on another process.
                placement.Flags = Native.WindowPlacementFlags.WPF_ASYNCWINDOWPLACEMENT;
                // SetWindowPlacement requires Length to equal the structure size.
                placement.Length = Convert.ToUInt32(Marshal.SizeOf(placement));

                return Native.SetWindowPlacement(wHnd, ref placement);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(className, "ResizeWindow", $"Exception={e.Message}");
                return false;
            }
        }
        #endregion
    }
}
