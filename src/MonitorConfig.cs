/*
 * Snapshot of the monitor arrangement: its count, the virtual-screen rectangle and the per-display
 * info, logged when built. Compares decides whether a stored snapshot still fits the current one.
 * It needs equal count, width, height and left edge. It then counts how many of this instance's
 * displays have a work area equal to some display in the other, and it matches only when that
 * count equals NumMonitors.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Evritra.Voice.WindowManagement
{
    public class MonitorConfig
    {
        static string className = "MonitorConfig";
        [JsonProperty] public int NumMonitors { get; internal set; }
        [JsonProperty] public int VirScreenWidth;
        [JsonProperty] public int VirScreenHeight;
        [JsonProperty] public int VirScreenLeft;
        [JsonProperty] public int VirScreenTop;
        [JsonProperty] public ReadOnlyCollection<DisplayInfo> Displays;
        /// <summary>
        /// Keeps the given collection reference instead of copying it.
        /// </summary>
        public MonitorConfig(int numMonitors, int virScreenWidth, int virScreenHeight, int virScreenLeft, int virScreenTop, ReadOnlyCollection<DisplayInfo> displays)
        {
            Logger.Instance.Debug(className, "MonitorConfig", "Consctucting current monitorInfo!");
            NumMonitors = numMonitors;
            VirScreenWidth = virScreenWidth;
            VirScreenHeight = virScreenHeight;
            VirScreenLeft = virScreenLeft;
            VirScreenTop = virScreenTop;
            Displays = displays;

            Logger.Instance.Debug(className, "MonitorConfig", ToString());
        }
        public override string ToString()
        {
            string ret = $@"MonitorConfig: Number of monitors= {NumMonitors} Virtual screen width={VirScreenWidth},Virtual screen height={VirScreenHeight}, " +
                "\n )";
            foreach (var d in Displays)
            {
                ret += d.ToString() + "\n";
            }
            return ret;
        }
        public bool Compares(object obj)
        {
            // Exact type equality means an instance of a derived class never compares equal.
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }

            MonitorConfig m = (MonitorConfig)obj;
            if (NumMonitors != m.NumMonitors || VirScreenHeight != m.VirScreenHeight ||
                VirScreenWidth != m.VirScreenWidth || VirScreenLeft != m.VirScreenLeft)
                return false;
            // Each local display counts at most once, because of the break, but two local displays
            // matching the same other display both count. For example, two displays that each find
            // a match give 2, which equals NumMonitors 2, and the result is true.
            int num = 0;
            foreach (var d in Displays)
            {
                foreach (var n in m.Displays)
                {
                    if (d.WorkArea.Equals(n.WorkArea))
                    {
                        num++;
                        break;
                    }
                }
            }
            if (num != NumMonitors)
            {
                return false;
            }
            return true;
        }
    }
}
