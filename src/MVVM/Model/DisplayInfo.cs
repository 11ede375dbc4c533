/*
 * The record of one display: its monitor and working areas in screen pixels, the number Windows
 * gives it, the number shown to the user, the managed monitor it is linked to, and the ratio
 * layouts that the band previews and the snap code use.
 */
using DdmLibrary.NativeStructures;
using System.Drawing;
using System.Windows;

namespace SnapWpfLibrary.AppWindowSnap.MVVM.Model
{
    public enum WorkingAreaOrientation
    {
        Horizontal,
        Vertical,
    }

    /// <summary>
    /// Torritix displays are linked to a monitor the host manages; NonTorritix ones are not.
    /// </summary>
    public enum SupportType
    {
        Torritix,
        NonTorritix,
    }

    public class DisplayInfo
    {
        /// <summary>
        /// The OS display index is the number in the device name: "\\.\DISPLAY2" gives "2".
        /// </summary>
        public DisplayInfo(string deviceName, RECT rcMonitor, RECT rcWork, string mvSerial, int osIndexForShow)
        {
            MonitorArea = new Rect(rcMonitor.Left, rcMonitor.Top, rcMonitor.Right - rcMonitor.Left, rcMonitor.Bottom - rcMonitor.Top);
            WorkingArea = new Rect(rcWork.Left, rcWork.Top, rcWork.Right - rcWork.Left, rcWork.Bottom - rcWork.Top);
            OSDisplayIndex = new string(deviceName.Where(char.IsDigit).ToArray());
            NumberForShow = osIndexForShow.ToString();
            ManufactureVenderSerial = mvSerial;
        }

        public Rect MonitorArea { get; }
        public Rect WorkingArea { get; }
        public string OSDisplayIndex { get; }
        public string NumberForShow { get; }
        public string ManufactureVenderSerial { get; }

        /// <summary>
        /// Index into the controller's MonitorInfos, or -1 when the display is not managed.
        /// </summary>
        public int MonitorInfosIndex { get; set; } = -1;
        public float DisplayScale { get; set; } = 1;
        public List<EALayout> RatioEALayouts { get; set; } = new List<EALayout>();
        public bool IsInSpan { get; set; }
        public Rect SpanModeWorkArea { get; set; }

        public WorkingAreaOrientation DisplayOrientation => WorkingArea.Width >= WorkingArea.Height ? WorkingAreaOrientation.Horizontal : WorkingAreaOrientation.Vertical;

        public SupportType SupportType => MonitorInfosIndex != -1 ? SupportType.Torritix : SupportType.NonTorritix;

        public Rectangle GetWorkingAreaDrawingRectangle()
        {
            return Rectangle.FromLTRB((int)WorkingArea.Left, (int)WorkingArea.Top, (int)WorkingArea.Right, (int)WorkingArea.Bottom);
        }
    }
}
