/*
 * Tracks window drags through Win32 WinEvent hooks and, while a window is dragged, shows a
 * floating band near the cursor whose drop targets move that window onto another display or into a
 * zone of a recently used layout. Work arrives as object[] jobs: DoJob queues them for a single
 * BackgroundWorker that rebuilds display records, shows or hides the band, refreshes MRU layouts
 * or span flags, while DoShiftJob collects Shift-dependent show and hide requests on a stack that
 * a 500 ms timer reduces to the newest one. Display records built by InitDisplays hold working
 * areas, scale and ratio layouts, which the band sizing, the highlight windows and the two snap
 * methods all read. Window work is marshalled onto Application.Current.Dispatcher, and span flags
 * wait until display records exist.
 */
using DdmLibrary;
using DdmLibrary.Monitor;
using DdmLibrary.NativeStructures;
using DdmLibrary.Utility;
using SnapWpfLibrary.AppWindowSnap.MVVM.DefinedEnum;
using SnapWpfLibrary.AppWindowSnap.MVVM.Model;
using SnapWpfLibrary.AppWindowSnap.MVVM.View;
using SnapWpfLibrary.AppWindowSnap.MVVM.ViewModel;
using SnapWpfLibrary.Win32API;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Point = System.Drawing.Point;
using WPFPoint = System.Windows.Point;

using Size = System.Drawing.Size;

namespace SnapWpfLibrary.AppWindowSnap
{
    public partial class AppWindowSnapHandler
    {
        #region Instance

        /// <summary>
        /// Single shared handler; stays null until the first GetInstance call.
        /// </summary>
        private static AppWindowSnapHandler INSTANCE = null;

        /// <summary>
        /// Creates the handler on the first call and returns that same object on every later call,
        /// so the event wiring in the constructor runs once through this path.
        /// </summary>
        public static AppWindowSnapHandler GetInstance()
        {
            if (INSTANCE == null)
            {
                INSTANCE = new AppWindowSnapHandler();
            }
            return INSTANCE;
        }

        #region Constructor

        /// <summary>
        /// One worker for all queued jobs; DoJob and HandlerBGW_RunWorkerCompleted start it only
        /// when it is not busy, so jobs run one after another.
        /// </summary>
        static private BackgroundWorker handlerBGW = new BackgroundWorker();
        static private AppWindowSnapBand? appWindowSnapBand = null; // Window can only be run on the thread that was used to create it.

        /// <summary>
        /// Binds the WinEvent callback delegate and attaches the worker and timer handlers; the
        /// timers are only configured here and start later through the Start methods and
        /// DoShiftJob.
        /// </summary>
        protected AppWindowSnapHandler()
        {
            dele = new NativeMethods.WinEventDelegate(WinEventProc);

            handlerBGW.DoWork += new DoWorkEventHandler(HandlerBGW_DoWork);
            handlerBGW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HandlerBGW_RunWorkerCompleted);

            // 200 ms delay before re-checking which display the cursor is on; the tick handler
            // stops the timer, so each start gives a single check.
            objLocationChangedTimer.Interval = TimeSpan.FromMilliseconds(200);
            objLocationChangedTimer.Tick += new EventHandler(objLocationChangedTimer_Tick);

            // 500 ms window in which Shift-dependent jobs pile up on jobsShiftStack before only
            // the newest is run.
            shiftKeyJobTimer.Interval = TimeSpan.FromMilliseconds(500);
            shiftKeyJobTimer.Tick += new EventHandler(ShiftKeyJobTimer_Tick);

            // A single 10 s tick that hides the band if it is still visible.
            forceHideSnapTimer.Interval = TimeSpan.FromSeconds(10);
            forceHideSnapTimer.Tick += new EventHandler(ForceHideSnapTimer_Tick);

            Logger.LogLine(LogLevel.Debug, "AWSnap [Handler] new AppWindowSnapHandler()");
        }

        #endregion

        #region Destructor
        /// <summary>
        /// Runs UnHooks when the instance is finalized, so hooks installed by InitHooks are handed
        /// to it at that point too.
        /// </summary>
        ~AppWindowSnapHandler()
        {
            UnHooks();

            Logger.LogLine(LogLevel.Debug, "AWSnap ~AppWindowSnapHandler() : destructor instance.");
        }
        #endregion

        #endregion

        #region IntPtr in win32 API
        /// <summary>
        /// Hook handles returned by SetWinEventHook in InitHooks; each is reset to zero before its
        /// hook is installed.
        /// </summary>
        private IntPtr _ForegroundHook;
        private IntPtr _MoveSizeStartHook;
        private IntPtr _MoveSizeEndHook;

        /// <summary>
        /// Delegate handed to native SetWinEventHook; held in a field so the managed callback stays
        /// referenced while the hooks can still call it.
        /// </summary>
        private static NativeMethods.WinEventDelegate? dele = null;
        #endregion

        #region Handle the initialize task on the background
        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher of the thread that created the timer, which
        /// here is the thread that first touches this class.
        /// </summary>
        static private DispatcherTimer objLocationChangedTimer = new DispatcherTimer();
        static private DispatcherTimer shiftKeyJobTimer = new DispatcherTimer();

        static private DispatcherTimer forceHideSnapTimer = new DispatcherTimer();

        /// <summary>
        /// Name of the SnapJob the worker is running, set in HandlerBGW_DoWork and read only for
        /// the completion log.
        /// </summary>
        private string? currentJob = null;
        /// <summary>
        /// Each entry is the object[] given to DoJob with a SnapJob in slot 0; guarded by
        /// jobsQueueLock.
        /// </summary>
        private Queue<object[]> jobsQueue = new Queue<object[]>();
        private object jobsQueueLock = new object();

        private bool isStopSnap = false; // Only when doing init enumerateMonitors must be true.
        #endregion

        #region Options
        private bool isSnapEnabled;
        private bool isEAWithShiftKey = false;
        private bool isShiftPress = false;
        #endregion

        #region Current DDM status.
        /// <summary>
        /// Stays -1 until SetCurrentDDMStatus is called; IsCurrentDDMStatusIsReady treats only the
        /// value 1 as ready.
        /// </summary>
        private int currentDDMStatus = -1;
        #endregion

        #region Span mode
        private bool isSpanModeEnabled = false;
        /// <summary>
        /// Zero-sized until SetSpanModeWorkArea supplies the span rectangle; copied into every
        /// in-span display by UpdateAllDisplaysSpanArea.
        /// </summary>
        private Rect spanModeWorkArea = new Rect(0.0, 0.0, 0.0, 0.0);
        /// <summary>
        /// Monitors that belong to the span, matched against DisplayInfo.ManufactureVenderSerial.
        /// </summary>
        private List<MonitorRecordInSpanMode> MonitorsRecordInSpanMode = new List<MonitorRecordInSpanMode>();
        #endregion

        #region displays : Display information of all monitors in the current environment.
        private CultureInfo culture = new CultureInfo("en-US"); // The language(American English) settings for correct comparisons and sorting. (ex:Although the ratio information of Double has a point symbol, Korean will show a comma symbol)

        /// <summary>
        /// One record per device from the monitor controller, in device order; cleared by Reset and
        /// refilled by InitDisplays.
        /// </summary>
        private List<DisplayInfo> displays = new List<DisplayInfo>();
        /// <summary>
        /// Display the band currently belongs to; objLocationChangedTimer_Tick compares it with
        /// the display under the cursor to decide whether to move the band.
        /// </summary>
        private DisplayInfo? currentShowedDisplay = null;

        /// <summary>
        /// Primary display pixel width divided by its WPF device-independent width, set during the
        /// UpdateDisplaysInfo job; for example 2880 / 1920 gives 1.5.
        /// </summary>
        private double primaryScreenScale = 1.0;

        /// <summary>
        /// Set true at the end of InitDisplays; UpdateAllDisplaysSpanArea defers its work while it
        /// is false.
        /// </summary>
        private bool isInitDisplaysDone = false;
        #endregion

        #region Identify Display Window List
        /// <summary>
        /// One identify window per entry in displays, created on the UI thread in InitDisplays and
        /// closed in Reset.
        /// </summary>
        private List<IdentifyDisplayWindow> IdentifyWindows = new List<IdentifyDisplayWindow>();
        #endregion

        #region Other information
        private IntPtr prevWindowHandle = new IntPtr(0);
        private IntPtr _LocationChangeHook = new IntPtr(0);
        private bool IsDraggingWindow = false;
        private Point objLocationChangedPoint = new Point(0, 0);
        private Point lastLocationChangedPoint = new Point(0, 0);
        /// <summary>
        /// Starts at DateTime.MinValue, so IsShowHighlightOnDisplay reports true until the first
        /// MRU refresh job sets a real time.
        /// </summary>
        private DateTime pressMRUHotkeyTime = DateTime.MinValue;
        private bool isHandlePressMRUHotkey = false;
        #endregion

        #region Judge Canvas Intersect Information
        private System.Windows.Controls.Canvas? canvasIntersect = null;
        /// <summary>
        /// Zone or display id under the cursor on the band; -1 means no zone, and the highlight
        /// code then hides its windows.
        /// </summary>
        private int canvasIntersectZoneId = -1;
        private bool isCursorInZone = false;
        /// <summary>
        /// Canvas name from the previous ShowHighlightOnDisplay call, used by
        /// HideHighlightOnDisplay to pick which highlight windows to remove.
        /// </summary>
        private string? lastIntersectCanvasName = null;
        /// <summary>
        /// Full-area window that paints the zones of the hovered MRU layout; created lazily and
        /// discarded by ResetIdentifyEAZoneWindow.
        /// </summary>
        private IdentifyEAZoneWindow? identifyEAZoneWindow = null;
        #endregion

        #region Handle job list which Depend on the Shift key to APP.
        /// <summary>
        /// Each entry is { bool Shift state when queued, SnapJob, optional Point }; a stack so the
        /// timer tick can take the newest entry first.
        /// </summary>
        private Stack<object[]> jobsShiftStack = new Stack<object[]>();
        private object jobsShiftStackLock = new object();
        #endregion

        #region Default cfg setting
        /// <summary>
        /// Band size in WPF units; multiplied by a display scale it gives the pixel size used when
        /// placing the band.
        /// </summary>
        private const int DEFAULT_AWSBandWidth = 591;
        private const int DEFAULT_AWSBandHeight = 120;
        /// <summary>
        /// Threshold in GetLayoutsRatio: MRU values up to this are turned into keys by subtracting
        /// 1, larger values are used unchanged.
        /// </summary>
        private const int DEFAULT_PredefinedEALayoutCount = 49;
        #endregion

        #region Init Hooks
        /// <summary>
        /// Installs three out-of-process WinEvent hooks, for foreground changes and for the start
        /// and end of move/size, all routed to the dele callback; does nothing while snapping is
        /// disabled.
        /// </summary>
        public void InitHooks()
        {
            if (GetIsSnapEnabled())
            {
                //-------------------------------
                // EVENT_SYSTEM_FOREGROUND
                //-------------------------------
                // Handle changes of active window
                _ForegroundHook = IntPtr.Zero;
                // idProcess and idThread of 0 ask for events from every process and thread, except
                // this process as the flag notes.
                _ForegroundHook = NativeMethods.SetWinEventHook(
                    NativeConstRef.EVENT_SYSTEM_FOREGROUND,
                    NativeConstRef.EVENT_SYSTEM_FOREGROUND,
                    IntPtr.Zero,
                    dele,
                    0,
                    0,
                    NativeConstRef.WINEVENT_SKIPOWNPROCESS // Event is not raised for window events that originate in any thread in the process that called the SetWinEventHook function
                );
                Logger.LogLine(LogLevel.Warning, $"AWSnap [MouseHook] InitHook _ForegroundHook return value:{_ForegroundHook}");
                //-------------------------------
                // EVENT_SYSTEM_MOVESIZESTART & EVENT_SYSTEM_MOVESIZEEND
                //-------------------------------
                // Handle dragging / sizing of window
                _MoveSizeStartHook = IntPtr.Zero;
                _MoveSizeEndHook = IntPtr.Zero;
                _MoveSizeStartHook = NativeMethods.SetWinEventHook(
                    NativeConstRef.EVENT_SYSTEM_MOVESIZESTART,
                    NativeConstRef.EVENT_SYSTEM_MOVESIZESTART,
                    IntPtr.Zero,
                    dele,
                    0,
                    0,
                    NativeConstRef.WINEVENT_SKIPOWNPROCESS // Event is not raised for window events that originate in any thread in the process that called the SetWinEventHook function
                );
                Logger.LogLine(LogLevel.Warning, $"AWSnap [MouseHook] InitHook _MoveSizeStartHook return value:{_MoveSizeStartHook}");

                _MoveSizeEndHook = NativeMethods.SetWinEventHook(
                    NativeConstRef.EVENT_SYSTEM_MOVESIZEEND,
                    NativeConstRef.EVENT_SYSTEM_MOVESIZEEND,
                    IntPtr.Zero,
                    dele,
                    0,
                    0,
                    NativeConstRef.WINEVENT_SKIPOWNPROCESS // Event is not raised for window events that originate in any thread in the process that called the SetWinEventHook function
                );
                Logger.LogLine(LogLevel.Warning, $"AWSnap [MouseHook] InitHook _MoveSizeEndHook return value:{_MoveSizeEndHook}");
            }
        }
        #endregion

        #region Start the object location changed timer
        /// <summary>
        /// Records the newest cursor point and starts the 200 ms timer only if idle, so calls made
        /// while it runs just overwrite the point; the single tick then uses the latest one.
        /// </summary>
        public void StartObjLocationChangedTimer(Point cursorP)
        {
            objLocationChangedPoint = cursorP;

            if (!objLocationChangedTimer.IsEnabled)
                objLocationChangedTimer.IsEnabled = true;
        }
        #endregion

        #region Force hide snap timer
        /// <summary>
        /// Arms the 10 s fallback; a call while it already runs does not restart the countdown.
        /// </summary>
        public void StartForceHideSnapTimer()
        {
            if (!forceHideSnapTimer.IsEnabled)
                forceHideSnapTimer.IsEnabled = true;
        }
        /// <summary>
        /// Does the hide work first, then stops the timer so it fires once per start.
        /// </summary>
        private void ForceHideSnapTimer_Tick(object sender, EventArgs e)
        {
            ForceHideSnapTimer_TickJob();

            forceHideSnapTimer.Stop();
        }
        /// <summary>
        /// Runs synchronously on the UI dispatcher because the band belongs to that thread; the
        /// Shift flag is cleared even when the band was already hidden.
        /// </summary>
        public void ForceHideSnapTimer_TickJob()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, new Action(
                                () =>
                                {
                                    if (appWindowSnapBand?.IsVisible == true)
                                    {
                                        HideAppWindowSnapBand();

                                        Logger.LogLine(LogLevel.Debug, $"AWSnap ForceHideSnapTimer_TickJob() : Force to Hide Snap, because the Snap window is stuck on Display for 10s.");
                                        Debug.WriteLine($"----test----      AWSnap ForceHideSnapTimer_TickJob() : Force to Hide Snap, because the Snap window is stuck on Display for 10s.");
                                    }
                                    SetIsShiftPress(false);
                                }));
        }
        #endregion

        #region To do Shift related job
        /// <summary>
        /// Returns true when the Shift state matches the option: option on with Shift held, or
        /// option off with Shift released; the other two combinations return false.
        /// </summary>
        public bool IsNeedToExecute()
        {
            bool bExecute = false;

            if (GetIsEAWithShiftKey())
            {
                if (GetIsShiftPress())
                    bExecute = true;
            }
            else
            {
                if (!GetIsShiftPress())
                    bExecute = true;
            }

            return bExecute;
        }

        /// <summary>
        /// Queues a Shift-dependent job only when the DDM status is 1, snapping is enabled and no
        /// display rebuild is running; otherwise the request is dropped. Expects parameters[0] as
        /// the Shift state at request time and parameters[1] as the SnapJob.
        /// </summary>
        public void DoShiftJob(object[] parameters)
        {
            try
            {
                SnapJob job = (SnapJob)parameters[1];

                // Cast errors from malformed parameters are logged by the catch below rather than
                // thrown to the caller.
                bool bCondition = IsCurrentDDMStatusIsReady() && GetIsSnapEnabled() && (!GetIsStopSnap());

                if (bCondition)
                {
                    lock (jobsShiftStackLock)
                    {
                        jobsShiftStack.Push(parameters);
                        Debug.WriteLine($"----test----  AWSnap DoShiftJob() : +Push '{job}' with shift key press={(bool)parameters[0]}");

                        // Starts the 500 ms window only for the first push; later pushes join the
                        // running window instead of delaying it.
                        if (!shiftKeyJobTimer.IsEnabled)
                            shiftKeyJobTimer.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogLine(LogLevel.Debug, $"AWSnap DoShiftJob() : {ex}");
            }
        }

        /// <summary>
        /// Runs the job only if the Shift state recorded at push time still equals the current one;
        /// for example a Show pushed with Shift held is skipped if Shift was released before the
        /// tick.
        /// </summary>
        private void ShiftJob(object[] parameters)
        {
            SnapJob job = (SnapJob)parameters[1];

            bool isShiftPressAtPush = (bool)parameters[0];

            if (isShiftPressAtPush == GetIsShiftPress())
            {
                switch (job)
                {
                    case SnapJob.ShowAppWindowSnapBand:
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(
                            () =>
                            {
                                // Shows only when the band has never been created or is hidden, so
                                // an already visible band keeps its position.
                                if (appWindowSnapBand == null || (appWindowSnapBand?.Visibility == Visibility.Hidden))
                                    ShowAppWindowSnapBand((Point)parameters[2]);
                            }));

                        break;

                    case SnapJob.HideAppWindowSnapBand:
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(
                            () =>
                            {
                                // Clears the zone highlight on the band and the display highlight
                                // windows before hiding.
                                appWindowSnapBand?.UpdateZoneHighlightStatus(canvasIntersect, canvasIntersectZoneId, false);
                                HideHighlightOnDisplay();
                            }));

                        // Hides through the dispatcher at Input priority so the highlight updates
                        // queued above are handled first.
                        HideAppWindowSnapBand(isWaitForUiFinishUpdate: true);

                        break;
                }

                Logger.LogLine(LogLevel.Debug, $"AWSnap ShiftJob() : '{job}', GetIsShiftPress()={GetIsShiftPress()}");
                Debug.WriteLine($"----test----      AWSnap ShiftJob() : -Pop '{job}', GetIsShiftPress()={GetIsShiftPress()}");
            }
            else
                Debug.WriteLine($"----test----      AWSnap ShiftJob() : -Pop '{job}' skip! GetIsShiftPress()={GetIsShiftPress()} ; job with shift key press={(bool)parameters[0]}");
        }

        /// <summary>
        /// Takes the newest job and drops the older ones; for example a Show pushed at 0 ms and a
        /// Hide at 300 ms leave only the Hide to run at the 500 ms tick.
        /// </summary>
        private void ShiftKeyJobTimer_Tick(object sender, EventArgs e)
        {
            Debug.WriteLine($"----test----  AWSnap ShiftKeyJobTimer_Tick()");
            lock (jobsShiftStackLock)
            {
                if (jobsShiftStack.Count > 0)
                {
                    object[]? _parameters = jobsShiftStack.Pop();

                    Debug.WriteLine($"----test----  AWSnap ShiftKeyJobTimer_Tick() : job with shift key press={_parameters[0]}");

                    ShiftJob(_parameters);

                    jobsShiftStack.Clear();
                }

                // Stops after one tick, so the next DoShiftJob opens a fresh 500 ms window.
                shiftKeyJobTimer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Cancels any pending Shift job before hiding, so a queued Show cannot reopen the band
        /// after this hide.
        /// </summary>
        private void FinallyHideAppWindowSnapBand()
        {
            lock (jobsShiftStackLock) // Delete all the shift job jobs in the Stack and timer.
            {
                if (jobsShiftStack.Count > 0)
                {
                    jobsShiftStack.Clear();
                    Debug.WriteLine($"----test----  FinallyHideAppWindowSnapBand() : clear jobsShiftStack and stop shiftKeyJobTimer");
                }

                shiftKeyJobTimer.IsEnabled = false;
            }

            if (appWindowSnapBand?.Visibility == Visibility.Visible)
            {
                appWindowSnapBand?.UpdateZoneHighlightStatus(canvasIntersect, canvasIntersectZoneId, false);

                // When isCursorInZone is true the hide goes through the dispatcher at Input
                // priority; otherwise it runs directly on the current thread.
                HideAppWindowSnapBand(isCursorInZone);
            }
        }
        #endregion

        #region There are two conditions to be able to trigger the action of highlight on display.
        /// <summary>
        /// True once more than 3 seconds have passed since the last MRU refresh job; the first true
        /// result is latched in isHandlePressMRUHotkey, so later calls skip the time check until
        /// the next refresh job clears it.
        /// </summary>
        private bool IsShowHighlightOnDisplay()
        {
            if (isHandlePressMRUHotkey)
                return true;

            if (DateTime.Now - pressMRUHotkeyTime > new TimeSpan(0, 0, 3))
            {
                isHandlePressMRUHotkey = true;
                return true;
            }
            return false;
        }
        #endregion

        #region Enumerate all Monitors info
        /// <summary>
        /// Builds one DisplayInfo per device, expecting the device list, the MV serial list and the
        /// monitor area array to share the same index order. Scale and the display number come from
        /// the first WinForms screen whose device name is contained in the device name; a device
        /// with no such screen keeps scale 1 and number 0.
        /// </summary>
        private void InitDisplays()
        {
            Logger.LogLine(LogLevel.Debug, "   AWSnap [Handler].InitDisplays()");

            // All four arrays are snapshots from the monitor controller; if any is null nothing is
            // built and isInitDisplaysDone is left unchanged.
            DISPLAY_DEVICE[]? devices = ClassMonitorControllerBase.GetInstance()?.DeviceList?.ToArray();
            List<MonitorInfo>? monitorInfos = ClassMonitorControllerBase.GetInstance()?.MonitorInfos?.ToList();
            string?[]? mvSerials = ClassMonitorControllerBase.GetInstance()?.Monitors_MV_Serial?.ToArray();
            ClassMonitorControllerBase.MonitorInfoEx[]? rcMonitor_WorkingAreaArray = ClassMonitorControllerBase.GetInstance()?.MonitorHandle_info_ForAM?.ToArray();

            if (devices == null || monitorInfos == null || mvSerials == null || rcMonitor_WorkingAreaArray == null)
            {
                Logger.LogLine(LogLevel.Debug, "   AWSnap [Handler].InitDisplays(): do not work : Record of monitor is null.");
                return;
            }

            {
                Dictionary<string, float> scaleRecord = new Dictionary<string, float>();
                Dictionary<string, int> numForShowRecord = new Dictionary<string, int>();

                // Numbers shown to the user start at 1 and follow the order of Screen.AllScreens.
                int osIndex = 1;
                foreach (System.Windows.Forms.Screen scr in System.Windows.Forms.Screen.AllScreens)
                {
                    // Dictionary.Add throws if two screens report the same device name.
                    scaleRecord.Add(scr.DeviceName, MISC.GetDisplayScale(scr));
                    numForShowRecord.Add(scr.DeviceName, osIndex++);
                }

                for (int deviceIndex = 0; deviceIndex < devices.Length; deviceIndex++)
                {
                    // Links the device to a MonitorInfo whose MVID and DeviceID appear in its
                    // serial; FindIndex gives -1 when none matches.
                    int matchedMonitorInfoIndex = monitorInfos.FindIndex(x => mvSerials[deviceIndex].Contains(x.MVID + "." + x.DeviceID));
                    var scaleSelected = scaleRecord.Keys.Where(x => devices[deviceIndex].DeviceName.Contains(x));
                    float scale = 1;
                    int osIndexForShow = 0;
                    foreach (string key in scaleSelected)
                    {
                        scale = scaleRecord[key];
                        osIndexForShow = numForShowRecord[key];
                        break;
                    }

                    DisplayInfo displayInfo = new DisplayInfo(devices[deviceIndex].DeviceName, rcMonitor_WorkingAreaArray[deviceIndex].rcMonitor, rcMonitor_WorkingAreaArray[deviceIndex].rcWork, mvSerials[deviceIndex], osIndexForShow)
                    { MonitorInfosIndex = matchedMonitorInfoIndex, DisplayScale = scale };

                    // MRU layouts are computed here and refreshed later per display by
                    // UpdateDisplayInfoAndMRULayouts.
                    displayInfo.RatioEALayouts = GetMRULayoutsRatioOfDisplay(displayInfo);

                    displays.Add(displayInfo);

                    Logger.LogLine(LogLevel.Debug, $"   AWSnap [Handler].InitDisplays(): Display {displayInfo.OSDisplayIndex} : workingArea=(X,Y)=({displayInfo.WorkingArea.X},{displayInfo.WorkingArea.Y}) ; (W,H)=({displayInfo.WorkingArea.Width},{displayInfo.WorkingArea.Height}) ; matched monitorInfos Index={displayInfo.MonitorInfosIndex} ; Orientation={displayInfo.DisplayOrientation} ; SupportType={displayInfo.SupportType} ; MVSerial={displayInfo.ManufactureVenderSerial} ; Number for Show ={displayInfo.NumberForShow}");
                }
            }

            // Identify windows are created inside Dispatcher.Invoke so they belong to the UI
            // thread that later shows and hides them.
            Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    foreach (DisplayInfo displayInfo in displays)
                    {
                        IdentifyWindows.Add(new IdentifyDisplayWindow(
                            new IdentifyDisplayWindowViewModel()
                            {
                                ID = int.Parse(displayInfo.OSDisplayIndex),
                                NumberForShow = int.Parse(displayInfo.NumberForShow),
                                X = Convert.ToInt32(displayInfo.MonitorArea.X),
                                Y = Convert.ToInt32(displayInfo.MonitorArea.Y),
                                Width = Convert.ToInt32(displayInfo.MonitorArea.Width),
                                Height = Convert.ToInt32(displayInfo.MonitorArea.Height),
                            }
                            ));
                    }
                }));

            // Set only after both the records and the identify windows exist, so span updates that
            // check this flag see a complete list.
            SetIsInitDisplaysDone(true);
        }
        #endregion

        #region Reset
        /// <summary>
        /// Empties the display records and closes their identify windows and the zone window, ready
        /// for InitDisplays to rebuild them.
        /// </summary>
        private void Reset()
        {
            Logger.LogLine(LogLevel.Debug, "   AWSnap [Handler].Reset()");

            currentShowedDisplay = null;

            displays.Clear();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var identifyWindow in IdentifyWindows)
                {
                    // Close is preceded by SetIsAllowClose(true) for each identify window.
                    identifyWindow.SetIsAllowClose(true);
                    identifyWindow.Close();
                }
                IdentifyWindows.Clear();
            }));

            ResetIdentifyEAZoneWindow();
        }

        /// <summary>
        /// Closing and nulling happen together on the UI thread, so the next MRU hover creates and
        /// repaints a new zone window.
        /// </summary>
        private void ResetIdentifyEAZoneWindow()
        {
            if (identifyEAZoneWindow != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    identifyEAZoneWindow.SetIsAllowClose(true);
                    identifyEAZoneWindow.Close();
                    identifyEAZoneWindow = null;
                }));
            }
        }

        #endregion

        #region ShowAppWindowSnapBand
        /// <summary>
        /// When a band is already shown and the cursor has moved onto another display, hides the
        /// band and shows it again on the new display; a cursor on no known display only logs.
        /// </summary>
        private void objLocationChangedTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (currentShowedDisplay != null)
                {
                    DisplayInfo? displayInfo = MISC.GetDisplayCursorOn(objLocationChangedPoint, displays);

                    if (displayInfo != null)
                    {
                        if (currentShowedDisplay != displayInfo)
                        {
                            HideAppWindowSnapBand();
                            ShowAppWindowSnapBand(objLocationChangedPoint);

                            Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] objLocationChangedTimer_Tick(): currentShowedDisplay.MonitorInfosIndex={currentShowedDisplay.MonitorInfosIndex},ManufactureVenderSerial={currentShowedDisplay.ManufactureVenderSerial},  Scaled Cursor Point=({objLocationChangedPoint.X},{objLocationChangedPoint.Y})");
                        }
                    }
                    else
                        Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] objLocationChangedTimer_Tick(): GetDisplayCursorOn()= null.");
                }

                objLocationChangedTimer.Stop();
            }
            catch (Exception ex)
            {
                Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] objLocationChangedTimer_Tick(): {ex}");
            }
        }

        /// <summary>
        /// Shows the band on the display under the cursor in three stages: reset to the default
        /// size, a hidden pre-show at the scaled size and clamped position, then a final show with
        /// a size checked against the display scale. The band is created on first use and otherwise
        /// just told about a display change.
        /// </summary>
        private void ShowAppWindowSnapBand(Point cursorP)
        {
            Logger.LogLine(LogLevel.Debug, $"   AWSnap [Handler].ShowAppWindowSnapBand()");

            DisplayInfo? displayInfo = MISC.GetDisplayCursorOn(cursorP, displays);
            if (displayInfo != null)
            {
                DisplayInfo? prevDisplayInfo = currentShowedDisplay;
                currentShowedDisplay = displayInfo;

                if (currentShowedDisplay != null)
                {
                    if (appWindowSnapBand == null)
                        appWindowSnapBand = new AppWindowSnapBand(displays, currentShowedDisplay);
                    else if (prevDisplayInfo != currentShowedDisplay)
                        appWindowSnapBand.UpdateCurrentShowedDisplay(currentShowedDisplay);

                    // Undoes any size that CorrectAWSBandShowSize applied on an earlier show.
                    CheckIsAWSBandSizeDefault();

                    // Show once in advance at the corrected position, so that the window takes the size expected on this display.
                    Point showPosition = ShowOnceInAdvance(cursorP, currentShowedDisplay.WorkingArea, currentShowedDisplay.DisplayScale);

                    #region Show
                    appWindowSnapBand.Show();
                    #endregion

                    #region Move appWindowSnapBand's window size to fit the Display
                    // Reposition and Resize to remain in the working area.
                    CorrectAWSBandShowSize(showPosition, currentShowedDisplay.WorkingArea, currentShowedDisplay.DisplayScale, out Size resultSize);

                    // Moves the band to its final pixel rectangle after it is visible.
                    appWindowSnapBand.MoveThisWindow(new Rectangle(showPosition, resultSize));

                    Debug.WriteLine(LogLevel.Debug, $"     After second Show(): AWS Band (W,H)=({appWindowSnapBand.Width},{appWindowSnapBand.Height}); (actualW,actualH)=({appWindowSnapBand.ActualWidth},{appWindowSnapBand.ActualHeight})");
                    #endregion
                }

                Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] ShowAppWindowSnapBand(): currentShowedDisplay.MonitorInfosIndex={currentShowedDisplay.MonitorInfosIndex}, ManufactureVenderSerial={currentShowedDisplay.ManufactureVenderSerial}, Scaled Cursor Point=({cursorP.X},{cursorP.Y})");
            }
            else
                Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] The expected ShowAppWindowSnapBand() was not completed successfully, because 'currentShowedDisplay'= null.");
        }

        /// <summary>
        /// Restores the WPF Width and Height to the default size before each show, since
        /// CorrectAWSBandShowSize may have changed them.
        /// </summary>
        private void CheckIsAWSBandSizeDefault()
        {
            if (appWindowSnapBand.Width != DEFAULT_AWSBandWidth)
                appWindowSnapBand.Width = DEFAULT_AWSBandWidth;


            if (appWindowSnapBand.Height != DEFAULT_AWSBandHeight)
                appWindowSnapBand.Height = DEFAULT_AWSBandHeight;
        }

        /// <summary>
        /// Places the band centred horizontally above the cursor, clamped into the working area. At
        /// scale 1.5 the size is 886 x 180 (886.5 rounds to even), so a cursor at (1000, 500) on a
        /// (0, 0, 1920, 1040) area gives (557, 320), while a cursor at (100, 100) gives (-343,
        /// -80), which is clamped to (0, 0). Returns the point after one show and hide at that
        /// rectangle.
        /// </summary>
        private Point ShowOnceInAdvance(Point cursor, Rect workArea, float scale)
        {
            int scaledW = Convert.ToInt32(DEFAULT_AWSBandWidth * scale);
            int scaledH = Convert.ToInt32(DEFAULT_AWSBandHeight * scale);

            // scaledW / 2 is integer division, so an odd width loses its half pixel.
            double resultX = Convert.ToInt32(cursor.X - (scaledW / 2));
            double resultY = Convert.ToInt32(cursor.Y - scaledH);

            // The left edge is checked first; only a band that is not past the left edge is tested
            // against the right edge, and the same order holds for top and bottom.
            if (resultX < workArea.Left)
            {
                Debug.WriteLine($"      --------------- resultX={resultX:F2} < workArea.Left={workArea.Left}, correct resultX to {workArea.Left}");
                resultX = workArea.Left;
            }
            else if (resultX + scaledW > workArea.Right)
            {
                Debug.WriteLine($"      --------------- resultX+ scaledW={resultX:F2} + {scaledW:F2} > workArea.Right={workArea.Right}, correct resultX to {workArea.Right - scaledW:F2} (= {workArea.Right} - {scaledW:F2})");
                resultX = workArea.Right - scaledW;
            }

            if (resultY < workArea.Top)
            {
                Debug.WriteLine($"      --------------- resultY={resultY:F2} < workArea.Top={workArea.Top}, correct resultY to {workArea.Top}");
                resultY = workArea.Top;
            }
            else if (resultY + scaledH > workArea.Bottom)
            {
                Debug.WriteLine($"      --------------- resultY + scaledH={resultY:F2} + {scaledH:F2} > workArea.Bottom={workArea.Bottom}, correct resultY to {workArea.Bottom - scaledH:F2} (= {workArea.Bottom} - {scaledH:F2})");
                resultY = workArea.Bottom - scaledH;
            }

            Point resultP = new Point(Convert.ToInt32(resultX), Convert.ToInt32(resultY));
            appWindowSnapBand.MoveThisWindow(new Rectangle(resultP.X, resultP.Y, scaledW, scaledH));

            Debug.WriteLine(LogLevel.Debug, $"   AWSnap [Handler] ShowOnceInAdvance(): After check the position of AWS Band, MoveWindow AWS Band (X, Y)=({resultX:F2},{resultY:F2}) and size= ({scaledW},{scaledH}) ; scale={scale}");

            appWindowSnapBand.Show();

            Debug.WriteLine(LogLevel.Debug, $"   AWSnap [Handler] ShowOnceInAdvance(): After Show() AWS Band (W,H)=({appWindowSnapBand.Width},{appWindowSnapBand.Height}); (actualW,actualH)=({appWindowSnapBand.ActualWidth},{appWindowSnapBand.ActualHeight})");

            // Left hidden so that ShowAppWindowSnapBand makes the visible Show call.
            appWindowSnapBand.Hide();

            return resultP;
        }

        /// <summary>
        /// Checks the band against the scaled default size with a tolerance of 0.5 % of its current
        /// Width and sets Width and Height to the scaled size when they differ. If the band at the
        /// given position would go past the working area, it is scaled so its width equals the area
        /// width with the aspect kept: 886.5 x 180 in an 800-wide area becomes 800 x 162.
        /// </summary>
        private void CorrectAWSBandShowSize(Point position, Rect workArea, float scale, out Size resultSize)
        {
            float expectedW = DEFAULT_AWSBandWidth * scale;
            float expectedH = DEFAULT_AWSBandHeight * scale;

            Debug.WriteLine($"      --------------- expected scaledW={expectedW:F2},scaledH={expectedH:F2}");

            double diff = appWindowSnapBand.Width * 0.005;

            double actualScaledW = appWindowSnapBand.Width * scale;
            // Match test: Width * scale must lie strictly within diff of the expected pixel width.
            if (!((actualScaledW - diff < expectedW) && (expectedW < actualScaledW + diff)))
            {
                Debug.WriteLine($"      --------------- 第一次預先顯示後，Window大小和所在螢幕Scale不匹配:");

                appWindowSnapBand.Width = expectedW;
                appWindowSnapBand.Height = expectedH;

                Debug.WriteLine($"          ---------------  校正後期望符合螢幕Scale的 scaledW={expectedW:F2},scaledH={expectedH:F2}");
            }

            // A left edge before the area or a right edge beyond the area plus the tolerance
            // causes the shrink.
            if (position.X < workArea.Left || position.X + expectedW > workArea.Right + diff)
            {
                // Dividing both sides by expectedW / area width makes the width equal to the area
                // width and scales the height by the same factor.
                double ratioW = expectedW / workArea.Width;

                expectedW = Convert.ToInt32(expectedW / ratioW);
                expectedH = Convert.ToInt32(expectedH / ratioW);

                Debug.WriteLine($"      --------------- 強制依比例縮小=> scaledW={expectedW:F2}, scaledH={expectedH:F2}");
            }

            resultSize = new Size(Convert.ToInt32(expectedW), Convert.ToInt32(expectedH));

            Debug.WriteLine($"      --------------- 顯示大小: W={resultSize.Width}, H={resultSize.Height}");

            Logger.LogLine(LogLevel.Debug, $"   AWSnap [Handler] CorrectAWSBandShowSize(): move AWS Band window, use(X, Y)=({position.X},{position.Y}) ; W={resultSize.Width}, H={resultSize.Height}");
        }
        #endregion

        #region HideAppWindowSnapBand
        /// <summary>
        /// With the flag set, Hide runs synchronously on the UI dispatcher at Input priority, so
        /// pending input work is handled first; without it, Hide is called on the current thread,
        /// which must own the band.
        /// </summary>
        private void HideAppWindowSnapBand(bool isWaitForUiFinishUpdate = false)
        {
            Logger.LogLine(LogLevel.Debug, $"   AWSnap [Handler].HideAppWindowSnapBand() isWaitForUiFinishUpdate={isWaitForUiFinishUpdate}");

            if (isWaitForUiFinishUpdate)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, new Action(
                    () =>
                    {
                        appWindowSnapBand?.Hide();
                    }));
            }
            else
            {
                appWindowSnapBand?.Hide();
            }

            Debug.WriteLine($"----test----  AWSnap [Handler].HideAppWindowSnapBand() End");
        }
        #endregion

        #region Need to collaborate on Display Settings and Snap setup info for DDM.

        #region Init Data
        // Background initialization
        private void HandlerBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs one queued job on the worker thread; parameters[0] is the SnapJob and
            // parameters[1] carries a cursor Point or monitor info index where the job needs one.
            // Exceptions are logged so the completion handler still runs and can start the next
            // queued job.
            try
            {
                object[] parameters = (object[])e.Argument;
                currentJob = ((SnapJob)parameters[0]).ToString();

                Logger.LogLine(LogLevel.Debug, "AWSnap [Handler] HandlerBGW_DoWork run '" + currentJob + "'");

                switch (parameters[0])
                {
                    case SnapJob.UpdateDisplaysInfo:
                        #region Initialize all Monitors Information
                        //-----------------------------------------------------------------------------
                        // Initialize all Monitors Information
                        //-----------------------------------------------------------------------------
                        SetIsStopSnap(true);
                        // isStopSnap stays true through Reset and InitDisplays, so DoShiftJob
                        // ignores requests while the display list is empty or partly built. It is
                        // cleared even when the rebuild throws, or no later Shift job would run.
                        try
                        {
                            Reset();
                            InitDisplays();
                            // The new display records start outside the span, so their flags are
                            // set again from the span record.
                            UpdateAllDisplaysSpanArea();
                            Application.Current.Dispatcher.Invoke(new Action(() => appWindowSnapBand?.UpdateDisplaysInfo(displays)));

                            #region Calculate the scale ratio of the first display
                            // WPF reports the primary width in device-independent units while WinForms
                            // Screen reports pixels, so the quotient is the primary scale.
                            double scaledPrimaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                            int primaryScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

                            primaryScreenScale = primaryScreenWidth / scaledPrimaryScreenWidth;
                            #endregion
                        }
                        finally
                        {
                            SetIsStopSnap(false);
                        }
                        #endregion
                        break;

                    // Band work is marshalled to the UI dispatcher at Send priority because the
                    // band may only be used on its own thread.
                    case SnapJob.ShowAppWindowSnapBand:
                        #region DoJob ShowAppWindowSnapBand
                        //-----------------------------------------------------------------------------
                        // Show AppWindowSnapBand
                        //-----------------------------------------------------------------------------
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(
                            () =>
                            {
                                ShowAppWindowSnapBand((Point)parameters[1]);
                            }));
                        #endregion
                        break;

                    case SnapJob.HideAppWindowSnapBand:
                        #region DoJob Hide AppWindowSnapBand
                        //-----------------------------------------------------------------------------
                        // Hide AppWindowSnapBand
                        //-----------------------------------------------------------------------------
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(
                            () =>
                            {
                                appWindowSnapBand?.UpdateZoneHighlightStatus(canvasIntersect, canvasIntersectZoneId, false);
                                HideHighlightOnDisplay();
                            }));

                        HideAppWindowSnapBand(isWaitForUiFinishUpdate: true);
                        #endregion
                        break;

                    case SnapJob.UpdateDisplayInfoAndMRULayouts:
                        #region Update Display Record And MRU Layouts
                        //-----------------------------------------------------------------------------
                        // Update Display Record And MRU Layouts
                        //-----------------------------------------------------------------------------
                        isHandlePressMRUHotkey = false;
                        // Clearing the latch and stamping the time make IsShowHighlightOnDisplay
                        // return false for the next 3 seconds.
                        pressMRUHotkeyTime = DateTime.Now;
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(
                            () =>
                            {
                                HideHighlightOnDisplay();
                            }));

                        UpdateDisplayInfoAndMRULayouts((int)parameters[1]);
                        #endregion
                        break;
                    case SnapJob.UpdateAllDisplaysSpanArea:
                        #region Update All Displays Span Area.
                        // Runs on the worker thread and changes DisplayInfo fields without the
                        // dispatcher.
                        UpdateAllDisplaysSpanArea();
                        #endregion
                        break;
                }
            }
            catch (Exception ex) { Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] HandlerBGW_DoWork() Exception: {ex}"); }
        }

        /// <summary>
        /// Starts the next queued job once the current one ends. It waits up to 99 polls of 50 ms
        /// for the worker to become idle; if it is still busy after that, all queued jobs are
        /// discarded. DoJob callers block on jobsQueueLock during the wait.
        /// </summary>
        private void HandlerBGW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] HandlerBGW_RunWorkerCompleted finish '" + currentJob + "'");

            lock (jobsQueueLock)
            {
                if (jobsQueue.Count > 0)
                {
                    Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] HandlerBGW_RunWorkerCompleted() : there are {jobsQueue.Count} job(s) in queue.");

                    int waitingCount = 1;

                    // waitingCount starts at 1 and grows after each busy poll, so reaching 100
                    // means 99 polls of about 5 seconds in total.
                    while (handlerBGW.IsBusy)
                    {
                        Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler] HandlerBGW_RunWorkerCompleted() : handlerBGW.IsBusy=true, wait 50 ms for {waitingCount++} times.");

                        Thread.Sleep(50);
                        if (waitingCount == 100)
                            break;
                    }

                    if (waitingCount < 100)
                        handlerBGW.RunWorkerAsync(jobsQueue.Dequeue());
                    else
                        jobsQueue.Clear();
                }
            }
        }
        #endregion

        #region Send Signal Job to do
        /// <summary>
        /// Appends the job and starts the worker only when it is idle; otherwise the job waits for
        /// HandlerBGW_RunWorkerCompleted. Jobs run in arrival order, so a Show queued behind
        /// UpdateDisplaysInfo sees the rebuilt display list.
        /// </summary>
        public void DoJob(object[] parameters)
        {
            lock (jobsQueueLock)
            {
                jobsQueue.Enqueue(parameters);
                Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler].DoJob() : Enqueue " + ((SnapJob)parameters[0]).ToString());

                if (!handlerBGW.IsBusy)
                {
                    if (jobsQueue.Count > 0)
                        handlerBGW.RunWorkerAsync(jobsQueue.Dequeue());
                }
                else
                    Logger.LogLine(LogLevel.Debug, $"AWSnap [Handler].handlerBGW IsBusy=true. Will do job '" + ((SnapJob)parameters[0]).ToString() + "' later.");
            }
        }
        #endregion

        #region Update Display Information And MRU Layouts

        /// <summary>
        /// Recomputes the MRU ratio layouts of the display whose MonitorInfosIndex matches, writes
        /// the record back into displays at its position and, if the band currently shows that
        /// display, has the band redraw its MRU layouts on the UI thread. An unknown index changes
        /// nothing.
        /// </summary>
        private void UpdateDisplayInfoAndMRULayouts(int mInfoIndex)
        {
            Logger.LogLine(LogLevel.Debug, $"   AWSnap [Handler].UpdateDisplayInfoAndMRULayouts()");

            DisplayInfo? displayInfo = displays.Find(x => x.MonitorInfosIndex == mInfoIndex);

            if (displayInfo != null)
            {
                displayInfo.RatioEALayouts = GetMRULayoutsRatioOfDisplay(displayInfo);

                int searchIndex = displays.FindIndex(x => x.Equals(displayInfo));
                if (searchIndex != -1)
                    displays[searchIndex] = displayInfo;

                if (displayInfo == currentShowedDisplay)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        appWindowSnapBand!.UpdateMRULayouts(currentShowedDisplay);
                    }));
                }

                Logger.LogLine(LogLevel.Debug, $"   AWSnap [Handler].UpdateDisplayInfoAndMRULayouts() update MonitorInfosIndex={displayInfo.MonitorInfosIndex}, ManufactureVenderSerial={displayInfo.ManufactureVenderSerial}");
            }
        }
        #endregion

        #region Get MRU Layouts Ratio
        /// <summary>
        /// Torritix displays use the stored MRU list for their model name, service tag and virtual
        /// desktop, or { 1, 2, 3, 4 } when no MonitorInfo is found; NonTorritix displays use { 1,
        /// 2, 3, 4 }; any other support type gets an empty list.
        /// </summary>
        private List<EALayout> GetMRULayoutsRatioOfDisplay(DisplayInfo displayInfo)
        {
            List<EALayout> _result = new List<EALayout>();

            List<int>? ratioList;
            switch (displayInfo.SupportType)
            {
                case SupportType.Torritix:
                    {
                        MonitorInfo? _monitorInfo = MISC.GetMonitorInfo(displayInfo.MonitorInfosIndex);

                        if (_monitorInfo != null)
                        {
                            string modelName = _monitorInfo.name!;
                            string serviceTag = _monitorInfo.ServiceTag!;
                            int vDIndex = ClassEASetting.getVirtualDesktopID(_monitorInfo.iMST, displayInfo.MonitorInfosIndex);
                            ratioList = DDMMonitorSettings.getLayoutMRU(modelName, serviceTag, vDIndex);
                        }
                        else
                            ratioList = new List<int>() { 1, 2, 3, 4 };

                        return GetLayoutsRatio(displayInfo.DisplayOrientation, ratioList);
                    }
                case SupportType.NonTorritix:
                    ratioList = new List<int>() { 1, 2, 3, 4 };
                    return GetLayoutsRatio(displayInfo.DisplayOrientation, ratioList);
            }

            return _result;
        }

        /// <summary>
        /// Turns MRU values into layouts from the horizontal or vertical dictionary, by
        /// orientation. Values up to DEFAULT_PredefinedEALayoutCount lose 1 to form the key, larger
        /// ones are used unchanged, so [3, 1, 1005, 7] looks up keys "2", "0", "1005" and "6". A
        /// value of 0 gives -1, and that value or a missing key is skipped.
        /// </summary>
        private List<EALayout> GetLayoutsRatio(WorkingAreaOrientation workingAreaOrientation, List<int> _MRUList)
        {
            List<EALayout> _result = new List<EALayout>();

            if (_MRUList.Count > 0)
            {
                var dataDic = EADataDictionary.EADataDic_H;
                if (workingAreaOrientation == WorkingAreaOrientation.Vertical)
                    dataDic = EADataDictionary.EADataDic_V;

                if (dataDic != null && dataDic.Count > 0)
                {
                    // Only the last entry is removed, and it is removed from the caller's list.
                    if (_MRUList.Count > 4)
                        _MRUList.RemoveAt(_MRUList.Count - 1); // Delete extra redundant data from DDM (logoZone should be excluded)

                    for (int MRUIndex = 0; MRUIndex < _MRUList.Count; MRUIndex++)
                    {
                        // For example 49 becomes key "48", while 50 stays "50".
                        int selectedLayout = (_MRUList[MRUIndex] > DEFAULT_PredefinedEALayoutCount) ? _MRUList[MRUIndex] : _MRUList[MRUIndex] - 1;
                        if (selectedLayout != -1 && dataDic.ContainsKey(selectedLayout.ToString()))
                        {
                            dataDic.TryGetValue(selectedLayout.ToString(), out EADataObject? zoneData);

                            if (zoneData != null && zoneData.EAData.Count > 0)
                            {
                                // Get EALayout info of ratio
                                List<EALayoutZoneRatio> zoneRatioList = new List<EALayoutZoneRatio>();

                                // Zones are read by the keys "0" to Count-1 in order, and each
                                // zone keeps that key as its ID.
                                for (int zoneIndex = 0; zoneIndex < zoneData.EAData.Count; zoneIndex++)
                                {
                                    zoneData.EAData.TryGetValue(zoneIndex.ToString(), out string? value);
                                    zoneRatioList.Add(GetEALayoutZoneRatio(zoneIndex, value!));
                                }

                                // Layouts with IDs of 1000 and above list their zones largest area
                                // first, because the comparison is negated; zone IDs keep their
                                // original values after the sort.
                                if (selectedLayout >= 1000)
                                {
                                    zoneRatioList.Sort((x, y) => -x.Area().CompareTo(y.Area()));
                                }

                                // The name records the result position, not the MRU position: if
                                // the first MRU entry is skipped, the first layout added is still
                                // named MRU_1. These names match the band canvas each layout is
                                // painted on, which the highlight and snap code look up.
                                _result.Add(new EALayout() { LayoutID = selectedLayout, LayoutName = $"MRU_{_result.Count + 1}", RatioZones = zoneRatioList });
                            }
                        }
                    }
                }
            }

            return _result;
        }

        /// <summary>
        /// Parses "x,y,w,h" with the en-US culture so '.' is the decimal point whatever the system
        /// locale. The third and fourth values go to Right and Bottom, which
        /// SnapAppWindowToEALayout uses as edge fractions, so "0.5,0,1,1" covers the right half.
        /// </summary>
        private EALayoutZoneRatio GetEALayoutZoneRatio(int zoneIndex, string value)
        {
            string[] valueArray = value.Split(",");

            double ratioX = Double.Parse(valueArray[0], culture);
            double ratioY = Double.Parse(valueArray[1], culture);
            double ratioW = Double.Parse(valueArray[2], culture);
            double ratioH = Double.Parse(valueArray[3], culture);

            return new EALayoutZoneRatio()
            {
                ID = zoneIndex,
                Left = ratioX,
                Top = ratioY,
                Right = ratioW,
                Bottom = ratioH,
            };
        }

        #endregion
        #endregion

        #region Snap App Window
        /// <summary>
        /// Moves the window to the display picked on the band, keeping its relative place. The part
        /// of the window inside the current working area is expressed as fractions of that area and
        /// scaled onto the target's working area. Example: window (480, 260, 1440, 780) in area (0,
        /// 0, 1920, 1040) gives 0.25, 0.25, 0.75, 0.75; on a target at X 1920 sized 2560 x 1400
        /// this becomes (2560, 350, 3840, 1050).
        /// </summary>
        private void SnapAppWindowToDisplay(IntPtr hwnd)
        {
            // Dropping on the display the band is already on does nothing.
            if (canvasIntersectZoneId.ToString() != currentShowedDisplay.OSDisplayIndex)
            {
                SnapWpfLibrary.Win32API.NativeStructures.RECT r;
                // Get Window Rect
                NativeMethods.GetWindowRect(hwnd, out r);

                Rectangle srcRect = currentShowedDisplay.GetWorkingAreaDrawingRectangle();
                Rectangle windowRect = Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);

                Rectangle screenIntersectRect = Rectangle.Intersect(windowRect, srcRect);
                // A window with no overlap with the current working area is left where it is.
                if (!screenIntersectRect.IsEmpty)
                {
                    // 取得相交區域相對於所在螢幕 WorkingArea 的比例值

                    double lRatio = (double)(screenIntersectRect.Left - srcRect.Left) / srcRect.Width;
                    double tRatio = (double)(screenIntersectRect.Top - srcRect.Top) / srcRect.Height;

                    double rRatio = (double)(screenIntersectRect.Right - srcRect.Left) / srcRect.Width;
                    double bRatio = (double)(screenIntersectRect.Bottom - srcRect.Top) / srcRect.Height;

                    // 依比例在目標螢幕的 WorkingArea 形成對應的區域，再轉換成實際尺寸
                    var findRecord = displays.Find(x => x.OSDisplayIndex == canvasIntersectZoneId.ToString());
                    // A zone id that matches no display's OSDisplayIndex leaves the window
                    // unmoved.
                    if (findRecord != null)
                    {
                        Rect destDpiRect = findRecord.WorkingArea;
                        Rectangle destRect = Rectangle.FromLTRB(
                            Convert.ToInt32((lRatio * destDpiRect.Width) + destDpiRect.Left),
                            Convert.ToInt32((tRatio * destDpiRect.Height) + destDpiRect.Top),
                            Convert.ToInt32((rRatio * destDpiRect.Width) + destDpiRect.Left),
                            Convert.ToInt32((bRatio * destDpiRect.Height) + destDpiRect.Top));

                        foreach (var item in displays)
                        {
                            Logger.LogLine(LogLevel.Debug, $"AWSnap displays[{item.OSDisplayIndex}] Left:{item.WorkingArea.Left},Top:{item.WorkingArea.Top},Right:{item.WorkingArea.Right},Bottom:{item.WorkingArea.Bottom}");
                        }

                        RECT rect = MoveWindowHelper.AdjustRectForSizeWindowToRect(hwnd, new(destRect), findRecord.WorkingArea, true);

                        MoveWindowHelper.SizeWindowToRect(hwnd, rect);
                    }
                }
            }
        }

        /// <summary>
        /// Places the window in the hovered zone of the MRU layout named by canvasName, using the
        /// span rectangle when the display is in a span and span mode is on. Zone fractions (0.5,
        /// 0, 1, 1) on area (0, 0, 1920, 1040) give (960, 0, 1920, 1040). An unknown layout name or
        /// zone id leaves the window as it is.
        /// </summary>
        private void SnapAppWindowToEALayout(IntPtr hwnd, string canvasName)
        {
            EALayout? layout = currentShowedDisplay?.RatioEALayouts.Find(x => x.LayoutName == canvasName);
            if (layout != null)
            {
                EALayoutZoneRatio? ratio = layout.RatioZones.Find(x => x.ID == canvasIntersectZoneId);
                if (ratio != null)
                {
                    Rect r = (currentShowedDisplay.IsInSpan && GetIsSpanModeEnabled()) ? GetSpanModeWorkArea() : currentShowedDisplay.WorkingArea;

                    Rectangle expectedRect = Rectangle.FromLTRB(
                        Convert.ToInt32(ratio.Left * r.Width + r.Left), Convert.ToInt32(ratio.Top * r.Height + r.Top),
                        Convert.ToInt32(ratio.Right * r.Width + r.Left), Convert.ToInt32(ratio.Bottom * r.Height + r.Top));

                    RECT rect = MoveWindowHelper.AdjustRectForSizeWindowToRect(hwnd, new(expectedRect), r, false);
                    MoveWindowHelper.SizeWindowToRect(hwnd, rect);
                }
            }
        }
        #endregion

        #region Show or Hide Highlight on display

        /// <summary>
        /// Highlights the drop target under the cursor. The DisplaysSettings canvas shows every
        /// identify window and colours only the one whose ID equals the zone id; an MRU canvas
        /// shows the zone window over the display's area with that zone marked. A change of canvas,
        /// a zone id of -1 or no canvas first removes the previous highlight.
        /// </summary>
        private void ShowHighlightOnDisplay()
        {
            if (canvasIntersect != null)
            {
                if (lastIntersectCanvasName != null)
                {
                    //if canvasIntersect changed, call HideHighlightOnDisplay()
                    if (!canvasIntersect.Name.Equals(lastIntersectCanvasName))
                        HideHighlightOnDisplay();
                }

                switch (canvasIntersect.Name)
                {
                    case "DisplaysSettings":
                        if (canvasIntersectZoneId != -1)
                        {
                            // These windows are shown from the calling thread, without the
                            // dispatcher used in the MRU branch.
                            foreach (var window in IdentifyWindows)
                            {
                                window.Show();
                                if (window.GetID() == canvasIntersectZoneId)
                                    window.UpdateAppearanceColor(true);
                                else
                                    window.UpdateAppearanceColor(false);
                            }
                        }
                        else
                            HideHighlightOnDisplay();

                        break;
                    case "MRU_1":
                    case "MRU_2":
                    case "MRU_3":
                    case "MRU_4":
                        if (canvasIntersectZoneId != -1)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // The zone window is built only once per hover; later moves within
                                // the same layout just change the marked zone.
                                if (identifyEAZoneWindow == null)
                                {
                                    // "MRU_3" gives index 2 into RatioEALayouts.
                                    int EALayoutIndex = Convert.ToInt32(canvasIntersect.Name.Split("_")[1]) - 1;
                                    Rect r = (currentShowedDisplay.IsInSpan && GetIsSpanModeEnabled()) ? GetSpanModeWorkArea() : currentShowedDisplay.WorkingArea;

                                    identifyEAZoneWindow = new IdentifyEAZoneWindow();
                                    NativeMethods.MoveWindow(identifyEAZoneWindow.GetWindowHandle(), Convert.ToInt32(r.X), Convert.ToInt32(r.Y), Convert.ToInt32(r.Width), Convert.ToInt32(r.Height), true);
                                    // To properly show the EA Zone identify Window, it is necessary to preset the correct Width and Height values in advance.
                                    identifyEAZoneWindow.Show();
                                    identifyEAZoneWindow.Hide();
                                    // Moved again after the show and hide so the final size
                                    // applies to the prepared window.
                                    NativeMethods.MoveWindow(identifyEAZoneWindow.GetWindowHandle(), Convert.ToInt32(r.X), Convert.ToInt32(r.Y), Convert.ToInt32(r.Width), Convert.ToInt32(r.Height), true);
                                    identifyEAZoneWindow.PaintEAZones(currentShowedDisplay.RatioEALayouts[EALayoutIndex]);
                                }
                                identifyEAZoneWindow.UpdateHighlightZone(canvasIntersectZoneId);
                                identifyEAZoneWindow.Show();
                            }));
                        }
                        else
                            HideHighlightOnDisplay();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                HideHighlightOnDisplay();
            }

            // Saved at the end so the next call and HideHighlightOnDisplay know which kind of
            // highlight is up.
            lastIntersectCanvasName = canvasIntersect?.Name;
        }


        /// <summary>
        /// Removes the highlight chosen by the last canvas name: it hides and uncolours all
        /// identify windows, or closes the zone window. The name itself is kept, so a second call
        /// repeats the same work.
        /// </summary>
        private void HideHighlightOnDisplay()
        {
            if (lastIntersectCanvasName != null)
            {
                switch (lastIntersectCanvasName)
                {
                    case "DisplaysSettings":
                        foreach (var window in IdentifyWindows)
                        {
                            window.Hide();
                            window.UpdateAppearanceColor(false);
                        }
                        break;
                    case "MRU_1":
                    case "MRU_2":
                    case "MRU_3":
                    case "MRU_4":
                        ResetIdentifyEAZoneWindow();
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Span Mode
        /// <summary>
        /// Once displays exist, marks each display whose serial is in the span record as in-span
        /// with the current span rectangle and clears the others to a zero rectangle. Before that,
        /// the job is queued once, skipping duplicates, without starting the worker; it runs when a
        /// later DoJob or completion dequeues it. It waits behind other queued jobs only: with none
        /// queued it would be restarted at once, without end, so it is dropped.
        /// </summary>
        private void UpdateAllDisplaysSpanArea()
        {
            if (GetIsInitDisplaysDone())
            {
                Rect spanArea = GetSpanModeWorkArea();
                foreach (var display in displays)
                {
                    // Span display area record match
                    if (MonitorsRecordInSpanMode.Find(x => x.ManufactureVenderSerial == display.ManufactureVenderSerial) != null)
                    {
                        display.IsInSpan = true;
                        display.SpanModeWorkArea = spanArea;
                    }
                    else
                    {
                        display.IsInSpan = false;
                        display.SpanModeWorkArea = new(0.0, 0.0, 0.0, 0.0);
                    }
                }
            }
            else
            {
                lock (jobsQueueLock)
                {
                    if (jobsQueue.Count > 0 && !jobsQueue.Any(x => x.Length > 0 && x[0] is SnapJob queuedJob && queuedJob == SnapJob.UpdateAllDisplaysSpanArea))
                        jobsQueue.Enqueue(new object[] { SnapJob.UpdateAllDisplaysSpanArea });
                }
            }
        }
        #endregion

        #region Getter,Setter

        public bool GetIsSnapEnabled()
        {
            return isSnapEnabled;
        }

        /// <summary>
        /// Enabling installs the hooks and disabling removes them; the flag is stored first so
        /// InitHooks sees the new value.
        /// </summary>
        public void SetIsSnapEnabled(bool b)
        {
            isSnapEnabled = b;

            if (b)
                InitHooks();
            else
                UnHooks();
        }

        public bool GetIsStopSnap()
        {
            return isStopSnap;
        }

        public void SetIsStopSnap(bool b)
        {
            isStopSnap = b;
        }

        public bool GetIsEAWithShiftKey()
        {
            return isEAWithShiftKey;
        }

        public void SetIsEAWithShiftKey(bool b)
        {
            isEAWithShiftKey = b;
        }

        public bool GetIsShiftPress()
        {
            return isShiftPress;
        }

        public void SetIsShiftPress(bool b)
        {
            isShiftPress = b;
        }

        public bool IsCurrentDDMStatusIsReady()
        {
            return (currentDDMStatus == 1);
        }

        /// <summary>
        /// Any value convertible with Convert.ToInt32 is accepted; only 1 counts as ready.
        /// </summary>
        public void SetCurrentDDMStatus(object v)
        {
            currentDDMStatus = Convert.ToInt32(v);
        }

        public bool GetIsSpanModeEnabled()
        {
            return isSpanModeEnabled;
        }

        public void SetIsSpanModeEnabled(bool b)
        {
            if (isSpanModeEnabled != b)
                isSpanModeEnabled = b;
        }

        public Rect GetSpanModeWorkArea()
        {
            return spanModeWorkArea;
        }

        /// <summary>
        /// Span flags on the displays are recomputed only when the rectangle actually changes. This
        /// is a job, so it never runs while the worker rebuilds the list; a rebuild sets the flags
        /// of the new displays itself.
        /// </summary>
        public void SetSpanModeWorkArea(Rect r)
        {
            if (!spanModeWorkArea.Equals(r))
            {
                spanModeWorkArea = r;

                DoJob(new object[] { SnapJob.UpdateAllDisplaysSpanArea });
            }
        }

        public bool GetIsInitDisplaysDone()
        {
            return isInitDisplaysDone;
        }

        public void SetIsInitDisplaysDone(bool b)
        {
            isInitDisplaysDone = b;
        }

        /// <summary>
        /// Stores a copy of the list, so later changes to the caller's list have no effect; display
        /// span flags are not refreshed here.
        /// </summary>
        public void SetMonitorsRecordInSpanMode(List<MonitorRecordInSpanMode> m)
        {
            MonitorsRecordInSpanMode.Clear();

            MonitorsRecordInSpanMode = new List<MonitorRecordInSpanMode>(m);
        }
        #endregion
    }
}
