/*
 * A topmost band window that draws a scaled map of all connected displays plus four layout
 * previews of the currently shown display, and reports which zone the cursor is over. The owner
 * builds it with the display list and the display to show, then calls UpdateCurrentShowedDisplay
 * or UpdateMRULayouts to repaint, MoveThisWindow to place it, and CheckIsCursorInZone on each
 * cursor move. The canvas and zone hit by the last check are kept, so only one zone stays
 * highlighted. UpdateDisplaysInfo hides the band and clears the shown display, so a display must
 * be set again before the layouts are repainted.
 */
namespace SnapWpfLibrary.AppWindowSnap.MVVM.View
{
    using DdmLibrary;
    using SnapWpfLibrary.Win32API;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using MVVM.ViewModel;
    using System.Windows.Media;

    /// <summary>
    /// AppWindowSnapBand.xaml 
    /// </summary>

    public partial class AppWindowSnapBand : System.Windows.Window
    {
        /// <summary>
        /// Native handle taken in the constructor; MoveThisWindow positions the band through it in
        /// physical pixels.
        /// </summary>
        IntPtr windowHandle;

        /// <summary>
        /// Canvas and zone id hit by the previous CheckIsCursorInZone call, kept so that zone can
        /// be un-highlighted once the cursor leaves it; null and -1 mean nothing was hit.
        /// </summary>
        Canvas preIntersectCanvas = null;
        int preIntersectZoneId = -1;


        AppWindowSnapBandViewModel appWindowSnapBandViewModel = null;

        /// <summary>
        /// Every connected display: PaintDisplayLayout draws one zone per entry and
        /// GetDisplayCursorOn searches this list. It must not be empty when the map is painted,
        /// since the union starts from the first entry.
        /// </summary>
        private List<MVVM.Model.DisplayInfo> displays = new List<MVVM.Model.DisplayInfo>();

        /// <summary>
        /// Display whose layouts fill the four previews; the band only reacts to the cursor while
        /// it is over this display.
        /// </summary>
        private MVVM.Model.DisplayInfo? currentShowedDisplay = null;

        /// <summary>
        /// Ratio of physical to device-independent primary screen width, e.g. 2880 / 1920 = 1.5 at
        /// 150% scale.
        /// </summary>
        private double primaryScreenScale = 1.0;



        /// <summary>
        /// Gets the native handle and sets the tool-window styles before anything is shown, then
        /// paints the map and previews. The paint code reads LayoutWidth, LayoutHeight and the
        /// margin straight from the view model, so painting before DataContext is set still works.
        /// The display must not be null.
        /// </summary>
        public AppWindowSnapBand(List<MVVM.Model.DisplayInfo> _displays, MVVM.Model.DisplayInfo _currentDisplay)
        {
            InitializeComponent();

            windowHandle = MISC.GetWindowHandle(this);
            MISC.DisableShowWhenAltF4(windowHandle);

            displays = _displays;
            currentShowedDisplay = _currentDisplay;

            appWindowSnapBandViewModel = new AppWindowSnapBandViewModel()
            {
                Orientation = currentShowedDisplay.DisplayOrientation
            };
            PrepareAllLayouts();

            this.DataContext = appWindowSnapBandViewModel;
            Logger.LogLine(LogLevel.USER_ACTION, $"AWSnap [UI] AppWindowSnapBand()");
        }

        /// <summary>
        /// Updates the orientation first, then redraws both the display map and the four previews
        /// for the new display.
        /// </summary>
        public void UpdateCurrentShowedDisplay(MVVM.Model.DisplayInfo _currentDisplay)
        {
            Logger.LogLine(LogLevel.USER_ACTION, $"AWSnap [UI] UpdateCurrentShowedDisplay(): update MonitorInfosIndex={_currentDisplay.MonitorInfosIndex}, ManufactureVenderSerial={_currentDisplay.ManufactureVenderSerial}");
            currentShowedDisplay = _currentDisplay;
            appWindowSnapBandViewModel.Orientation = currentShowedDisplay.DisplayOrientation;
            PrepareAllLayouts();
        }


        /// <summary>
        /// Redraws only the four preview canvases from the given display's layouts, leaving the
        /// display map and orientation unchanged.
        /// </summary>
        public void UpdateMRULayouts(MVVM.Model.DisplayInfo _currentDisplay)
        {
            Logger.LogLine(LogLevel.USER_ACTION, $"AWSnap [UI] UpdateMRULayouts(): update MonitorInfosIndex={_currentDisplay.MonitorInfosIndex}, ManufactureVenderSerial={_currentDisplay.ManufactureVenderSerial}");
            currentShowedDisplay = _currentDisplay;
            PrepareMRULayouts();
        }

        /// <summary>
        /// The rectangle is in screen pixels and goes straight to MoveWindow with repaint
        /// requested, bypassing WPF's device-independent Left and Top.
        /// </summary>
        public void MoveThisWindow(System.Drawing.Rectangle rect)
        {
            NativeMethods.MoveWindow(windowHandle, rect.Left, rect.Top, rect.Width, rect.Height, true);
        }

        /// <summary>
        /// Replaces the display list and hides the band; the map is not repainted here but on the
        /// next UpdateCurrentShowedDisplay.
        /// </summary>
        public void UpdateDisplaysInfo(List<MVVM.Model.DisplayInfo> _displays)
        {
            HideBand();
            currentShowedDisplay = null;
            displays = _displays;

            double scaledPrimaryScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            var primaryScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            // SystemParameters gives device-independent units while Screen gives physical pixels,
            // so at 150% scale 2880 / 1920 = 1.5.
            primaryScreenScale = primaryScreenWidth / scaledPrimaryScreenWidth;
            Logger.LogLine($"AWSnap UpdateDisplaysInfo() : update PrimaryScreen Scale= {primaryScreenScale}", LogLevel.USER_ACTION);
        }

        public void HideBand()
        {
            Logger.LogLine(LogLevel.USER_ACTION, $"AWSnap HideBand()");

            this.Hide();
        }

        /// <summary>
        /// Returns true when the point lies in a zone of the band. Canvases are tried in order,
        /// display map first and then MRU_1 to MRU_4, stopping at the first canvas whose bounds
        /// contain the point even if no zone of it is hit. The previous zone is un-highlighted
        /// before the new one is highlighted, so hitting the same zone twice leaves it highlighted.
        /// </summary>
        public bool CheckIsCursorInZone(System.Drawing.Point point, out Canvas intersectCanvas, out int intersectZoneId)
        {
            bool isSelected = false;

            intersectCanvas = null;
            intersectZoneId = -1;


            var display = MISC.GetDisplayCursorOn(point, displays);
            // Reference comparison: a cursor over any other display object skips the tests and
            // clears the highlight.
            if (currentShowedDisplay == display)
            {
                if (IsCursorInTargetBounds(this, point, out Rectangle targetAreaRectangle))
                {
                    if (!IsCursorInCanvasAnyZone(DisplaysSettings, point, out intersectCanvas, out intersectZoneId))
                        if (!IsCursorInCanvasAnyZone(MRU_1, point, out intersectCanvas, out intersectZoneId))
                            if (!IsCursorInCanvasAnyZone(MRU_2, point, out intersectCanvas, out intersectZoneId))
                                if (!IsCursorInCanvasAnyZone(MRU_3, point, out intersectCanvas, out intersectZoneId))
                                    IsCursorInCanvasAnyZone(MRU_4, point, out intersectCanvas, out intersectZoneId);

                }
            }
            if (intersectCanvas != null && intersectZoneId != -1)
            {
                UpdateZoneHighlightStatus(preIntersectCanvas, preIntersectZoneId, false);
                UpdateZoneHighlightStatus(intersectCanvas, intersectZoneId, true);
                isSelected = true;
            }
            else
            {
                UpdateZoneHighlightStatus(preIntersectCanvas, preIntersectZoneId, false);
                isSelected = false;
            }

            // On a miss the stored id is -1, which UpdateZoneHighlightStatus ignores on the next
            // call.
            preIntersectCanvas = intersectCanvas;
            preIntersectZoneId = intersectZoneId;
            return isSelected;
        }

        /// <summary>
        /// Sets the highlight on the first child whose view model has the given id; a null canvas
        /// or id -1 does nothing. Every child must be a Zone, because the loop casts each one.
        /// </summary>
        public void UpdateZoneHighlightStatus(Canvas canvas, int zoneId, bool status)
        {
            if (canvas != null && zoneId != -1)
            {
                foreach (Zone zone in canvas.Children)
                {
                    if (zone.GetViewModel().ZoneId == zoneId)
                    {
                        zone.UpdateHighlightStatus(status);
                        break;
                    }
                }
            }
        }

        #region private
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The band can never be closed, by Alt+F4 or otherwise; HideBand is how it leaves the
            // screen.
            e.Cancel = true;
        }

        private void PrepareAllLayouts()
        {
            PaintDisplayLayout();
            PrepareMRULayouts();
        }

        private void PaintDisplayLayout()
        {
            // Clearing first keeps repaints on each display change from piling up duplicate zones.
            DisplaysSettings.Children.Clear();

            CalParamsForDisplayLayout(out var allScreenMonitorArea, out var validCanvasWidth, out var validCanvasHeight, out var correctX, out var correctY);

            foreach (var item in displays)
            {
                // Each monitor is placed relative to the union of all monitors and scaled to the
                // usable canvas: a 1920-wide monitor at x 1920 in a 3840-wide union on a 100-unit
                // canvas gets left 50 and width 50.
                var left = (item.MonitorArea.X - allScreenMonitorArea.X) / allScreenMonitorArea.Width * validCanvasWidth;
                var top = (item.MonitorArea.Y - allScreenMonitorArea.Y) / allScreenMonitorArea.Height * validCanvasHeight;
                var width = item.MonitorArea.Width / allScreenMonitorArea.Width * validCanvasWidth;
                var height = item.MonitorArea.Height / allScreenMonitorArea.Height * validCanvasHeight;

                var viewModel = new MVVM.ViewModel.ZoneViewModel()
                {
                    ZoneId = int.Parse(item.OSDisplayIndex),
                    ParentCanvasName = DisplaysSettings.Name,
                    Type = MVVM.DefinedEnum.LayoutType.Display,
                    TextContent = item.NumberForShow
                };

                var zone = new Zone(viewModel)
                {
                    Width = width,
                    Height = height,
                };

                // The offsets centre the shrunken drawing area inside the canvas.
                Canvas.SetLeft(zone, left + correctX);
                Canvas.SetTop(zone, top + correctY);

                DisplaysSettings.Children.Add(zone);
            }
        }

        /// <summary>
        /// Works out the bounding box of all monitors and the canvas part it may fill. The short
        /// side of the usable area is scaled by the box's short-to-long ratio, capped at 0.8, and
        /// the leftover is split evenly as an offset. A 3840x1080 box on a 100x60 area gives ratio
        /// 0.28, correctY 21.56 and height 16.88; a 1920x1920 box caps at 0.8, giving height 48 and
        /// correctY 6.
        /// </summary>
        private void CalParamsForDisplayLayout(out Rect allScreenMonitorArea, out double validCanvasWidth, out double validCanvasHeight, out double correctX, out double correctY)
        {
            // Rect is a struct, so Union widens this copy without touching the display's stored
            // area.
            allScreenMonitorArea = displays[0].MonitorArea;
            for (int i = 1; i < displays.Count; i++)
                allScreenMonitorArea.Union(displays[i].MonitorArea);

            //´ğ・譆腛anvasエ逖湮倛
            validCanvasWidth = appWindowSnapBandViewModel.LayoutWidth - appWindowSnapBandViewModel.DisplaysSettingsCanvasMargin.Left * 2;
            // The margin is removed from both sides, Left for the width and Top for the height;
            // e.g. LayoutHeight 80 with margin 10 leaves 60.
            validCanvasHeight = appWindowSnapBandViewModel.LayoutHeight - appWindowSnapBandViewModel.DisplaysSettingsCanvasMargin.Top * 2;

            //取誦“鯤耋怀“堵潰寀
            var limitRatio = 0.8;
            correctX = 0;
            correctY = 0;
            if (allScreenMonitorArea.Width >= allScreenMonitorArea.Height)
            {
                var ratio = allScreenMonitorArea.Height / allScreenMonitorArea.Width;
                if (ratio > limitRatio) ratio = limitRatio;
                correctY = (validCanvasHeight - validCanvasHeight * ratio) / 2;
                validCanvasHeight = validCanvasHeight - correctY * 2;

            }
            else
            {
                var ratio = allScreenMonitorArea.Width / allScreenMonitorArea.Height;
                if (ratio > limitRatio) ratio = limitRatio;
                correctX = (validCanvasWidth - validCanvasWidth * ratio) / 2;
                validCanvasWidth = validCanvasWidth - correctX * 2;
            }
        }

        /// <summary>
        /// Layouts 0 to 3 map to MRU_1 to MRU_4 in order; with fewer than four the last previews
        /// stay empty.
        /// </summary>
        private void PrepareMRULayouts()
        {
            PaintMRULayout(MRU_1, currentShowedDisplay.RatioEALayouts.ElementAtOrDefault(0));
            PaintMRULayout(MRU_2, currentShowedDisplay.RatioEALayouts.ElementAtOrDefault(1));
            PaintMRULayout(MRU_3, currentShowedDisplay.RatioEALayouts.ElementAtOrDefault(2));
            PaintMRULayout(MRU_4, currentShowedDisplay.RatioEALayouts.ElementAtOrDefault(3));
        }

        /// <summary>
        /// Zones are stored as fractions of the layout and scaled by the preview size: Left 0.5 and
        /// Right 1 on a 120-wide preview give left 60 and width 60.
        /// </summary>
        private void PaintMRULayout(Canvas canvas, MVVM.Model.EALayout? eaLayout)
        {
            canvas.Children.Clear();
            if (eaLayout == null)
                return;

            // An id of 1000 or more flags the layout as overlapping, which makes
            // IsCursorInCanvasAnyZone pick the smallest containing zone instead of the first.
            bool isBelongOverlapLayout = eaLayout.LayoutID >= 1000;

            foreach (var item in eaLayout.RatioZones)
            {
                var left = item.Left * appWindowSnapBandViewModel.LayoutWidth;
                var top = item.Top * appWindowSnapBandViewModel.LayoutHeight;
                var width = (item.Right - item.Left) * appWindowSnapBandViewModel.LayoutWidth;
                var height = (item.Bottom - item.Top) * appWindowSnapBandViewModel.LayoutHeight;

                var viewModel = new MVVM.ViewModel.ZoneViewModel()
                {
                    ZoneId = item.ID,
                    ParentCanvasName = canvas.Name,
                    Type = MVVM.DefinedEnum.LayoutType.EA_MRU,
                    IsBelongOverlapLayout = isBelongOverlapLayout
                };

                var zone = new Zone(viewModel)
                {
                    Width = width,
                    Height = height,
                };


                Canvas.SetLeft(zone, left);
                Canvas.SetTop(zone, top);

                canvas.Children.Add(zone);
            }
        }

        /// <summary>
        /// The point counts as inside when its 1x1 pixel rectangle meets the element's screen
        /// bounds, so right and bottom edges are exclusive.
        /// </summary>
        private bool IsCursorInTargetBounds(FrameworkElement target, System.Drawing.Point point,out Rectangle targetArea)
        {
            targetArea = MISC.GetTargetBounds(target);
            Rectangle cursorRect = new Rectangle(point, new System.Drawing.Size(1, 1));   
            return !Rectangle.Intersect(cursorRect, targetArea).IsEmpty;
        }

        /// <summary>
        /// Returns true whenever the point is inside the canvas, even with no zone hit, leaving the
        /// id at -1. For a non-overlapping layout the first zone hit in child order wins; for an
        /// overlapping one every containing zone is collected and the smallest on-screen area wins,
        /// so a 200x100 zone beats a 400x300 one. The canvas must hold only Zone children.
        /// </summary>
        private bool IsCursorInCanvasAnyZone(FrameworkElement targetCanvas, System.Drawing.Point point, out Canvas intersectCanvas, out int intersectZoneId)
        {
            intersectCanvas = null;
            intersectZoneId = -1;
            if (targetCanvas is Canvas c)
            {
                if (IsCursorInTargetBounds(c, point, out Rectangle targetAreaRectangle))
                {
                    intersectCanvas = c;
                    var isOverlap = false;
                    Dictionary<int, int> overlapZonesArea = new Dictionary<int, int>();
                    foreach (Zone zone in c.Children)
                    {
                        if (!zone.GetViewModel().IsBelongOverlapLayout)
                        {
                            if (IsCursorInTargetBounds(zone, point, out Rectangle zoneAreaRectangle))
                            {
                                intersectZoneId = zone.GetViewModel().ZoneId;
                                break;
                            }
                        }
                        else
                        {
                            isOverlap = true;
                            if (IsCursorInTargetBounds(zone, point, out Rectangle zoneAreaRectangle))
                            {
                                // Dictionary.Add throws if two zones in one overlapping layout
                                // share an id.
                                overlapZonesArea.Add(zone.GetViewModel().ZoneId, zoneAreaRectangle.Width * zoneAreaRectangle.Height);
                            }
                        }
                    }
                    if (isOverlap)
                    {
                        // OrderBy is stable, so among equal areas the zone added first in child
                        // order wins.
                        if (overlapZonesArea.Count > 0)
                            intersectZoneId = overlapZonesArea.OrderBy(x => x.Value).First().Key;
                    }

                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
