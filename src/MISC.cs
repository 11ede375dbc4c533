/*
 * Static helpers used by the snap windows: reading a screen's DPI scale, fetching a monitor record
 * from the library's controller singleton, picking the display under a cursor point, measuring a
 * WPF element's bounds in screen pixels, getting a window's native handle and setting extended
 * styles on it. The methods keep no state between calls. The cursor and bounds helpers work in
 * System.Drawing integer rectangles, so WPF double coordinates are converted to integers on the
 * way in.
 */
using DdmLibrary;
using DdmLibrary.Monitor;
using DdmLibrary.Utility;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using Point = System.Drawing.Point;
using Screen = System.Windows.Forms.Screen;

namespace SnapWpfLibrary.AppWindowSnap
{
    public class MISC
    {
        /// <summary>
        /// Divides the horizontal effective DPI by 96, the DPI Windows treats as 100% scale; for
        /// example 144 DPI gives 1.5.
        /// </summary>
        public static float GetDisplayScale(Screen s)
        {
            s.GetDpi(DpiType.EFFECTIVE, out uint dpiX, out uint dpiY);
            return dpiX / 96.0f;
        }

        /// <summary>
        /// With the default int.MinValue the controller's current monitor index is used. A missing
        /// controller or array, or any index outside the array, yields null and logs an error.
        /// </summary>
        public static MonitorInfo GetMonitorInfo(int i = int.MinValue)
        {
            MonitorInfo monitorInfo = null;
            var mc = ClassMonitorControllerBase.GetInstance();
            if (mc != null)
            {
                var mis = mc.GetMonitorInfoArray();
                if (mis != null)
                {
                    if (i == int.MinValue) i = mc.CurrentMonitorIdx;
                    if (i < mis.Length && i >= 0)
                    {
                        monitorInfo = mis[i];
                    }
                }
            }
            if (monitorInfo == null)
                Logger.LogLine(LogLevel.ERROR, $"[GetMonitorInfo]MonitorInfo is null.");

            return monitorInfo;
        }

        /// <summary>
        /// Treats the point as a 1x1 pixel rectangle, so every overlap has area 1 and the first
        /// matching display in list order wins. Null comes back when the point lies on no display
        /// or the list is empty.
        /// </summary>
        public static MVVM.Model.DisplayInfo GetDisplayCursorOn(Point point, List<MVVM.Model.DisplayInfo> displays)
        {
            Rectangle cursorRect = new Rectangle(point, new System.Drawing.Size(1, 1));

            List<MVVM.Model.DisplayInfo> intersectDisplays = new List<MVVM.Model.DisplayInfo>();
            List<int> intersectArea = new List<int>();
            foreach (var item in displays)
            {
                var area = item.MonitorArea;
                // Monitor edges are doubles rounded to integers here; Convert.ToInt32 rounds half
                // to even, so 100.5 becomes 100.
                Rectangle screenRectangle = Rectangle.FromLTRB(Convert.ToInt32(area.Left), Convert.ToInt32(area.Top),
                                  Convert.ToInt32(area.Right), Convert.ToInt32(area.Bottom));
                Rectangle intersection = Rectangle.Intersect(cursorRect, screenRectangle);
                if (!intersection.IsEmpty)
                {
                    intersectDisplays.Add(item);
                    intersectArea.Add(intersection.Width * intersection.Height);
                }
            }
            if (intersectArea.Count > 0)
            {
                int maxValue = intersectArea.Max();
                int maxIndex = intersectArea.IndexOf(maxValue);
                if (maxIndex != -1)
                    return intersectDisplays[maxIndex];
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty rectangle when the element is not hosted in a window, which the cursor
        /// tests treat as a miss; PointToScreen would throw for a visual with no presentation
        /// source.
        /// </summary>
        public static Rectangle GetTargetBounds(FrameworkElement target)
        {
            HwndSource source = (HwndSource)PresentationSource.FromVisual(target);
            if (source == null)
            {
                return new Rectangle();
            }

            return GetPixelBoundsToScreen(target);
        }

        /// <summary>
        /// Maps all four corners to the screen and takes their union, so the result still covers
        /// the element under a rotating or flipping transform. PointToScreen yields device pixels:
        /// at 150% scale a 100-unit wide element spans 150 pixels.
        /// </summary>
        public static Rectangle GetPixelBoundsToScreen(FrameworkElement visual)
        {
            Rect rect = Rect.Empty;
            rect.Union(visual.PointToScreen(new System.Windows.Point(0, 0)));                         // top left
            rect.Union(visual.PointToScreen(new System.Windows.Point(visual.ActualWidth, 0)));        // top right
            rect.Union(visual.PointToScreen(new System.Windows.Point(0, visual.ActualHeight)));       // bottom left
            rect.Union(visual.PointToScreen(new System.Windows.Point(visual.ActualWidth, visual.ActualHeight))); // bottom right
            // Casting truncates toward zero rather than rounding, so an X of 10.9 becomes 10.
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// EnsureHandle creates the native window if it does not exist yet, so this works in a
        /// constructor before the window is shown.
        /// </summary>
        public static IntPtr GetWindowHandle(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            interopHelper.EnsureHandle();
            return interopHelper.Handle;
        }

        /// <summary>
        /// Adds WS_EX_TOOLWINDOW and WS_EX_NOACTIVATE to the existing extended style bits. A tool
        /// window is left out of the taskbar and Alt+Tab, and a no-activate window does not take
        /// focus when clicked.
        /// </summary>
        public static void DisableShowWhenAltF4(IntPtr wHandle)
        {
            uint styles = Win32API.NativeMethods.GetWindowLong(wHandle, Win32API.NativeConstants.GWL_EXSTYLE);
            Win32API.NativeMethods.SetWindowLong(wHandle, Win32API.NativeConstants.GWL_EXSTYLE, styles | Win32API.NativeConstants.WS_EX_TOOLWINDOW); //跬腔AltF4褫鎢
            Win32API.NativeMethods.SetWindowLong(wHandle, Win32API.NativeConstants.GWL_EXSTYLE, styles | Win32API.NativeConstants.WS_EX_TOOLWINDOW | Win32API.NativeConstants.WS_EX_NOACTIVATE); //跬腔AltF4褫鎢
        }
    }
}
