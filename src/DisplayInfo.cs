/*
 * Holds one monitor's edges, work area, DPI, index and device id as JSON-serializable properties,
 * and only code in the same assembly can set them. Width and height are computed from the edges
 * rather than stored, and Clone builds a new instance from the settable values.
 */
using Newtonsoft.Json;
using System;
using System.Windows;

namespace Evritra.Voice.WindowManagement
{
    public class DisplayInfo
    {
        [JsonProperty] public IntPtr MonitorHandle { get; internal set; }
        [JsonProperty] public int Left { get; internal set; }
        [JsonProperty] public int Right { get; internal set; }
        [JsonProperty] public int Top { get; internal set; }
        [JsonProperty] public int Bottom { get; internal set; }
        /// <summary>
        /// This is computed on every read, for example Top 0 and Bottom 1080 give 1080. It has no
        /// setter, so after deserializing it is rebuilt from the restored edges.
        /// </summary>
        [JsonProperty] public int ScreenHeight { get { return Bottom - Top; } }
        [JsonProperty] public int ScreenWidth { get { return Right - Left; } }
        [JsonProperty] public bool IsPrimary { get; internal set; }
        [JsonProperty] public Rect WorkArea { get; internal set; }
        [JsonProperty] public uint XDpi { get; internal set; }
        [JsonProperty] public uint YDpi { get; internal set; }
        [JsonProperty] public int MonitorIndex { get; internal set; }
        [JsonProperty] public string MonitorDeviceID { get; internal set; }
        /// <summary>
        /// Prints the left and top corner with width and height instead of the right and bottom
        /// edges.
        /// </summary>
        public override string ToString()
        {
            return $"({Left}, {Top}, {ScreenWidth}, {ScreenHeight}), DPI=({XDpi},{YDpi})";
        }
        /// <summary>
        /// ScreenWidth and ScreenHeight are left out because they follow from the copied edges.
        /// </summary>
        public DisplayInfo Clone()
        {
            return new DisplayInfo()
            {
                MonitorHandle  = this.MonitorHandle,
                Left  = Left,
                Right = Right,
                Top = Top,
                Bottom = Bottom,
                IsPrimary = IsPrimary,
                WorkArea = WorkArea,
                XDpi = XDpi,
                YDpi = YDpi,
                MonitorIndex = MonitorIndex,
                MonitorDeviceID = MonitorDeviceID
            };
        }
    }
}
