/*
 * A transparent topmost overlay that draws a layout's zones as outlined rectangles scaled to the
 * window size and highlights one zone at a time. Each rectangle's Tag holds its zone id, which
 * UpdateHighlightZone matches against. Width and Height must be set before PaintEAZones, and
 * closing is cancelled until SetIsAllowClose(true) is called.
 */
using DdmLibrary;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SnapWpfLibrary.AppWindowSnap;
using SnapWpfLibrary.Win32API;
using SnapWpfLibrary.AppWindowSnap.MVVM.Model;

namespace SnapWpfLibrary.AppWindowSnap.MVVM.View
{
    public partial class IdentifyEAZoneWindow : Window
    {
        IntPtr windowHandle;

        bool isAllowClose = false;
        int selectedZoneId = -1;

        Brush NormalBrush;
        Brush HighlightBrush;

        public IdentifyEAZoneWindow()
        {
            InitializeComponent();

            windowHandle = MISC.GetWindowHandle(this);
            MISC.DisableShowWhenAltF4(windowHandle);

            // Fallback brushes are used when either resource cannot be found.
            var brush = TryFindResource("DisplayNormalColor") as Brush;
            this.NormalBrush = (brush == null ? Brushes.Orange : brush);
            brush = TryFindResource("DisplayHighlightedColor") as Brush;
            this.HighlightBrush = (brush == null ? Brushes.Green : brush);

            this.DataContext = this;

        }

        public IntPtr GetWindowHandle()
        {
            return windowHandle;
        }

        /// <summary>
        /// Zone fractions are multiplied by the window size rounded to whole units, so Top 0.25 on
        /// a 400-high window gives top 100. Convert.ToInt32 throws on the NaN of an unset Width or
        /// Height, and rectangles are added to whatever the canvas already holds.
        /// </summary>
        public void PaintEAZones(EALayout eaLayout)
        {
            foreach (var item in eaLayout.RatioZones)
            {
                int curWidth = Convert.ToInt32(this.Width);
                int curHeight = Convert.ToInt32(this.Height);
                var left = item.Left * curWidth;
                var top = item.Top * curHeight;
                var width = (item.Right - item.Left) * curWidth;
                var height = (item.Bottom - item.Top) * curHeight;
                var rect = new Rectangle
                {
                    Tag = item.ID,
                    Width = width,
                    Height = height,
                    StrokeThickness = 5,
                    Stroke = NormalBrush,
                };

                Canvas.SetLeft(rect, left);
                Canvas.SetTop(rect, top);
                myCanvas.Children.Add(rect);
            }
        }

        public void SetIsAllowClose(bool b)
        {
            isAllowClose = b;
        }

        /// <summary>
        /// Resets the rectangle of the previous id and highlights the one of the new id in a single
        /// pass, stopping once both are found; a previous id of -1 means nothing to reset. Every
        /// canvas child must be a Rectangle, and an id with no rectangle still becomes the selected
        /// id.
        /// </summary>
        public void UpdateHighlightZone(int id)
        {
            //定係訧蹋owner zone 桶盄倳粒蹋update old and new owner zone・离婓訧炵赽most 0.01s

            if (selectedZoneId != id)
            {
                bool hasFoundOld = selectedZoneId == -1;
                bool hasFoundNew = false;

                foreach (Rectangle rectangle in myCanvas.Children)
                {
                    if (!hasFoundOld)
                    {
                        if (Convert.ToInt32(rectangle.Tag) == selectedZoneId)
                        {
                            rectangle.Stroke = NormalBrush;
                            hasFoundOld = true;
                        }
                    }

                    if (!hasFoundNew)
                    {
                        if (Convert.ToInt32(rectangle.Tag) == id)
                        {
                            rectangle.Stroke = HighlightBrush;
                            hasFoundNew = true;
                        }
                    }

                    if (hasFoundOld && hasFoundNew)
                    {
                        break;
                    }
                }
                selectedZoneId = id;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!isAllowClose)
            {
                e.Cancel = true;
            }
        }
    }
}
