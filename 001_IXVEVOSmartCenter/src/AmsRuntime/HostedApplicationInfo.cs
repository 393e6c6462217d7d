using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.ComponentModel;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Model.Lib;
using Ixvevo.PelnoRex.SmartletShared;
using System.Diagnostics;
using ixvevo.SmartCenter.AmsConfig;
using System.Windows.Interop;
using ixvevo.SmartCenter.Win32;
using ixvevo.SmartCenter.Lib;
using Ixvevo.PelnoRex.UI.Controls;
using System.Timers;

namespace ixvevo.SmartCenter.AmsRuntime
{
    /// <summary>
    /// Managed hosted application Info
    /// </summary>
    public class HostedApplicationInfo : IHostedApplicationInfo
    {
        /// <summary>
        /// app mgmt setting
        /// </summary>
        public AppManagementSetting Ams { get; set; }

        /// <summary>
        /// Resource usage status
        /// </summary>
        public ResourceUsageStates ResourceUsageState { get; set; }

        bool _isRunning;

        /// <summary>
        /// Makes the window topmost style.
        /// </summary>
        /// <param name="handle">The handle.</param>
        public static void MakeWindowTopmostStyle(IntPtr handle)
        {
            // Each window helper does nothing when the window cannot respond. A hung or destroyed
            // window therefore never gets a style write or a SetWindowPos call.
            if (!Win32.Win32.CanWindowRespond(handle))
            {
                return;
            }
            // WS_EX_TOPMOST is ORed into the existing extended style, so every other extended bit
            // is kept.
            Int32 oldStyle = Win32.Win32.GetWindowLong(handle, Win32.Win32.GWL_EXSTYLE);
            Int32 newStyle = oldStyle | (int)Win32.Win32.WS_EX_TOPMOST;
            Win32.Win32.SetWindowLongPtr(handle, Win32.Win32.GWL_EXSTYLE, (IntPtr)newStyle);
            // The style bit alone does not move the window in the z-order. SetWindowPos with
            // HWND_TOPMOST does, with the other two helpers' flags less SWP_NOZORDER, and it also
            // applies the changed style.
            Win32.Win32.SetWindowPos(handle, (IntPtr)Win32.Win32.HWND_TOPMOST, 0, 0, 0, 0, 1071u & ~Win32.Win32.SWP_NOZORDER);
        }

        /// <summary>
        /// Makes the window style popup.
        /// </summary>
        /// <param name="handle">The handle.</param>
        public static void MakeWindowStylePopup(IntPtr handle)
        {
            if (!Win32.Win32.CanWindowRespond(handle))
            {
                return;
            }
            int oldWindowStyle = Win32.Win32.GetWindowLong(handle, Win32.Win32.GWL_STYLE);

            // WS_POPUP is added on top of the current style. No bits are cleared, so any caption
            // or border bits the window already had stay set.
            oldWindowStyle |= (int)Win32.Win32.WS_POPUP;

            Win32.Win32.SetWindowLong(handle, Win32.Win32.GWL_STYLE, oldWindowStyle);
            Win32.Win32.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, 1071u);
        }

        /// <summary>
        /// Sets the window owner.
        /// </summary>
        /// <param name="hWnd">The h WND.</param>
        /// <param name="parentHandle">The parent handle.</param>
        public static void SetWindowOwner(IntPtr hWnd, IntPtr parentHandle)
        {
            if (!Win32.Win32.CanWindowRespond(hWnd))
            {
                return;
            }
            // On a top-level window, writing GWL_HWNDPARENT changes the owner rather than making
            // it a child. The window then stays above parentHandle in z-order.
            Win32.Win32.SetWindowLongPtr(hWnd, Win32.Win32.GWL_HWNDPARENT, parentHandle);

            Win32.Win32.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, 1071u);
        }

        private bool _isHidden;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is hidden.
        /// </summary>
        /// <value><c>true</c> if this instance is hidden; otherwise, <c>false</c>.</value>
        public bool IsHidden
        {
            // The item counts as hidden if either its own flag or the global flag is set. Setting
            // IsHidden to false does not unhide it while the global flag is true.
            get { return _isHidden || _globalIsHidden; }
            set
            {
                _isHidden = value;
                // Raised on every assignment, even an unchanged one, unlike IsOnScreen and
                // IsRunning.
                NotifyPropertyChanged("IsHidden");
            }
        }

        /// <summary>
        /// WARNING: do not changed name or remove this property, is critical for the View Layer
        /// </summary>
        private bool _isScrolling;

        public bool IsScrolling
        {
            get { return _isScrolling; }
            set
            {
                _isScrolling = value;
                NotifyPropertyChanged("IsScrolling");
            }
        }

        private bool _isOnScreen;

        /// <summary>
        /// Gets or sets a value indicating whether the hosted application is in the middle of a screen or not.
        /// Even if no tiles are currently on a screen this should be set to true.
        /// It will be set to false if this hosted application is displayed on a screen but off screen.
        /// </summary>
        /// <value><c>true</c> if this instance is on screen; otherwise, <c>false</c>.</value>
        public bool IsOnScreen
        {
            get { return _isOnScreen; }
            set
            {
                if (_isOnScreen != value)
                {
                    _isOnScreen = value;
                    NotifyPropertyChanged("IsOnScreen");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [smartlet capable].
        /// </summary>
        /// <value><c>true</c> if [smartlet capable]; otherwise, <c>false</c>.</value>
        public bool SmartletCapable
        {
            get
            {
                // Reads and writes go straight through Ams, which the constructor assigns.
                return Ams.SmartletCapable;
            }
            set
            {
                if (Ams.SmartletCapable != value)
                {
                    Ams.SmartletCapable = value;
                    NotifyPropertyChanged("SmartletCapable");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostedApplicationInfo"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public HostedApplicationInfo(AppManagementSetting item, ProcessManagementParameters procMgmtParams)
        {
            Ams = item;
            // The field is set directly, so no state-changed event fires during construction.
            _state = HostedAppInfoState.NotRunning;

            InfoViewControl = new InfoViewBaseControl(this, procMgmtParams);
            InfoViewControl.InfoviewControlEvents += InfoViewControl_InfoviewControlEvents;
            _globalProp = GlobalProperty.GetInstance();
            // Global hidden changes are mirrored into _globalIsHidden by the handler below.
            _globalProp.OnIsHiddenChange += _globalProp_OnIsHiddenChange;
        }

        void _globalProp_OnIsHiddenChange(bool oldValue, bool newValue)
        {
            _globalIsHidden = newValue;
            // IsHidden is raised even when this item's own flag already hides it, so bindings
            // re-read the combined value.
            NotifyPropertyChanged("IsHidden");
        }

        private GlobalProperty _globalProp;
        private bool _globalIsHidden;

        public InfoViewBaseControl InfoViewControl { get; set; }

        HostedAppInfoState _state;

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public HostedAppInfoState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Every assignment fires the state event, including one that sets the current
                // state again. Callers that must avoid a duplicate event compare first.
                _state = value;
                FireHostedApplicationInfoStateChangedEvent();
            }

        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    NotifyPropertyChanged("IsRunning");
                }
            }
        }

        public string Caption
        {
            get
            {
                // With no settings, Caption reads as empty, CarouselAppGroup as Mid and both
                // indexes as 0. The setters write through without that check.
                if (InfoViewControl.Ams != null)
                {
                    return InfoViewControl.Ams.DisplayName;
                }
                return string.Empty;
            }
            set
            {
                InfoViewControl.Ams.DisplayName = value;
                NotifyPropertyChanged("Caption");
            }
        }

        public MultiCarouselGroup CarouselAppGroup
        {
            get
            {
                if (InfoViewControl.Ams != null)
                {
                    return InfoViewControl.Ams.CarouselAppGroup;
                }
                return MultiCarouselGroup.Middle;
            }
            set
            {
                InfoViewControl.Ams.CarouselAppGroup = value;
                NotifyPropertyChanged("CarouselAppGroup");
            }
        }

        public Int32 InitialCollectionIndex
        {
            get
            {
                if (InfoViewControl.Ams != null)
                {
                    return InfoViewControl.Ams.InitialCollectionIndex;
                }
                return 0;
            }
            set
            {
                InfoViewControl.Ams.InitialCollectionIndex = value;
                NotifyPropertyChanged("InitialCollectionIndex");
            }
        }

        public Int32 MultiCollectionIndex
        {
            get
            {
                if (InfoViewControl.Ams != null)
                {
                    return InfoViewControl.Ams.MultiCollectionIndex;
                }
                return 0;
            }
            set
            {
                InfoViewControl.Ams.MultiCollectionIndex = value;
                NotifyPropertyChanged("MultiCollectionIndex");
            }
        }

        public System.Windows.Media.Color SplashColor
        {
            get
            {
                if (InfoViewControl.Ams != null)
                {
                    System.Windows.Media.Color color = InfoViewControl.Ams.ChromeColor;
                    // A fully transparent chrome color counts as unset and is replaced with opaque
                    // grey. The replacement is written back into the settings, so #00000000
                    // becomes #FF979797 there permanently.
                    if (color.A == 0)
                    {
                        color.A = 255;
                        color.R = 0x97;
                        color.G = 0x97;
                        color.B = 0x97;
                        InfoViewControl.Ams.ChromeColor = color;
                    }
                    return InfoViewControl.Ams.ChromeColor;
                }
                return System.Windows.Media.Colors.White;
            }
            set
            {
                if (InfoViewControl.Ams.ChromeColor != value)
                {
                    InfoViewControl.Ams.ChromeColor = value;
                    NotifyPropertyChanged("SplashColor");
                }
            }
        }

        System.Windows.Media.ImageSource icon = null;

        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                try
                {
                    // Once any icon is found it is cached. Later changes to IconName or AppPath
                    // have no effect until Icon is set explicitly.
                    if (icon != null)
                        return icon;
                    // first, check to see if the IconName is set
                    if (InfoViewControl.Ams.IconName != "")
                    {
                        // check the internal resource first
                        icon = IconLoader.LoadInternalPngIcon(InfoViewControl.Ams.IconName);
                        if (icon != null)
                        {
                            return icon;
                        }
                        // check for a local .png file
                        icon = IconLoader.LoadImageFromFile(InfoViewControl.Ams.IconName);
                        if (icon != null)
                        {
                            return icon;
                        }
                    }
                    // If all else failed, fallback to icon in exe name
                    icon = IconLoader.LoadIconFromExe(InfoViewControl.Ams.AppPath);
                    if (icon != null)
                        return icon;
                    // If all else failed fallback to dynamic icon improperly set in configuration
                    icon = IconLoader.LoadInternalPngIcon("custom_nr");
                }
                catch
                {

                }

                // Sources are tried in order: internal PNG, image file, then the exe's own icon,
                // with an internal default last. Any exception is swallowed and leaves whatever
                // was last assigned, possibly null.
                return icon;   // Otherwise, Just return a null object
            }
            set
            {
                icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        public int Pid
        {
            get
            {
                // Pid and Handle come from the process manager behind InfoViewControl. Their
                // setters therefore ignore the value, and both read as zero when nothing is
                // running.
                if (InfoViewControl != null)
                {
                    return InfoViewControl.Pid;
                }
                return 0;
            }
            set
            {

            }
        }

        public IntPtr Handle
        {
            get
            {
                if (InfoViewControl == null)
                    return IntPtr.Zero;
                return InfoViewControl.MainWindowHandle;
            }
            set { }
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public bool IsPinned { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private CanvasItemActionRequest CanvasItemActionRequest;

        /// <summary>
        /// One static queue serves every instance, so launches from all tiles are processed through
        /// the same background processor.
        /// </summary>
        internal static SmartQueueBackgroundProcessor<InfoViewBaseControl> smartQueueBackgroundProcessor = new SmartQueueBackgroundProcessor<InfoViewBaseControl>();
        public static SmartQueueBackgroundProcessor<InfoViewBaseControl> GetSmartQueueBackgroundProcessor()
        {
            return smartQueueBackgroundProcessor;
        }

        /// <summary>
        /// Launches the specified activate after launch.
        /// </summary>
        /// <param name="activateAfterLaunch">if set to <c>true</c> [activate after launch].</param>
        /// <param name="launchToLargeView">if set to <c>true</c> [launch to large view].</param>
        public void Launch(bool activateAfterLaunch = true, bool launchToLargeView = false)
        {
            {
                // Shortcut entries are started and then forgotten. State, IsRunning and the queue
                // are not touched, so such a program is never tracked.
                if (Ams.AmsType == AppType.ShortcutToExe)  // initial launching the process
                {
                    Process.Start(Ams.AppPath, Ams.AppParameters);
                    return;
                }

                // The handler is attached only once to the shared queue. Without the flag, each
                // launch would add another subscription.
                if (!smartQueueBackgroundProcessor.Initialized)
                {
                    smartQueueBackgroundProcessor.OnProcessTask += SmartQueueBackgroundProcessorOnProcessTask;
                    smartQueueBackgroundProcessor.Initialized = true;
                }

                // The flags are set before queuing so the tile shows as running at once. A second
                // Launch while running does not queue again; it only asks the canvas to activate
                // the tile.
                if (!_isRunning)
                {
                    IsRunning = true;
                    IsHidden = false;
                    IsOnScreen = true;
                    // this thread launches the program, checks for the main window handle
                    // and triggers certain actions after the main window handle has been provided
                    smartQueueBackgroundProcessor.AddQueue(InfoViewControl);
                }
                else
                {
                    if (activateAfterLaunch)
                    {
                        NotifyActionRequest(CanvasItemActionType.RequestActivate, true);
                    }
                }
            }
        }

        private static bool SmartQueueBackgroundProcessorOnProcessTask(InfoViewBaseControl infoViewControl, out bool bTryAgain)
        {
            // A failed start is retried only for hosted apps. A non-hosted program that fails to
            // start is dropped from the queue.
            bTryAgain = !infoViewControl.StartApplication();
            if (bTryAgain)
            {
                if (!infoViewControl.Ams.IsHostedApp)
                {
                    bTryAgain = false;
                }
            }
            return true;
        }

        public void Close(double waitTimeBeforeKill)
        {
            InfoViewControl.CloseApplication(waitTimeBeforeKill);
        }

        void InfoViewControl_InfoviewControlEvents(object sender, InfoviewEventHandler e)
        {
            // CurrentDispatcher belongs to the calling thread, so this body runs synchronously on
            // whichever thread raised the event, such as the polling timer's thread.
            Dispatcher.CurrentDispatcher.Invoke((Action)delegate
            {
                if (String.Compare(e.Property, "Process", true) == 0)   // Istead of using switch accomodating some future possible scenario using several properties
                {
                    Process process = e.objectValue as Process;
                    // Starts as true so that a null process, or an exception while querying it, is
                    // treated as exited and ends in NotRunning.
                    bool hasExited = true;
                    try
                    {
                        if (process != null)
                        {
                            hasExited = ProcessExtensionMethods.HasExited(process);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (hasExited)
                        {
                            State = HostedAppInfoState.NotRunning;
                        }
                    }
                }

                if (String.Compare(e.Property, "MainWindowHandle", true) == 0)
                {
                    // A window handle only promotes Starting or a splash state to Running.
                    // ForceClosing and NotRunning are never revived by a late handle.
                    if ((State == HostedAppInfoState.Starting)
                    || (State == HostedAppInfoState.NewSplash)
                    || (State == HostedAppInfoState.OldSplash))
                    {
                        State = HostedAppInfoState.Running;
                    }
                }

            });
        }

        public void FireHostedApplicationInfoStateChangedEvent()
        {
            // As above, handlers run on the thread that assigned State, not necessarily the UI
            // thread.
            Dispatcher.CurrentDispatcher.Invoke((Action)delegate
            {
                if (hostedAppInfoStateChangedEvent != null)
                {
                    hostedAppInfoStateChangedEvent(this);
                }
            });
        }

        public event HostedAppInfoStateChangedEvent OnHostedAppInfoStateChangedEvent
        {
            add { hostedAppInfoStateChangedEvent += value; }
            remove { hostedAppInfoStateChangedEvent -= value; }
        }

        private HostedAppInfoStateChangedEvent hostedAppInfoStateChangedEvent = null;

        protected void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        protected void NotifyActionRequest(CanvasItemActionType requestType, Object args = null)
        {
            if (CanvasItemActionRequest != null)
                CanvasItemActionRequest(this as ICanvasItem, requestType, args);
        }

        /// <summary>
        /// Occurs when [on canvas item action request].
        /// </summary>
        public event CanvasItemActionRequest OnCanvasItemActionRequest
        {
            add { CanvasItemActionRequest += value; }
            remove { CanvasItemActionRequest -= value; }
        }

        /// <summary>
        /// Prepares to restore.
        /// </summary>
        public void PrepareToRestore()
        {
            Win32.Win32.RECT rect;
            bool bRetVal = Win32.Win32.GetWindowRect(Handle, out rect);
            if (bRetVal)
            {
                // This places the window so its right edge sits at x=1 and its bottom at y=100. An
                // 800x600 window goes to (-799, -500). If GetWindowRect fails, nothing moves.
                Win32.Win32.SetWindowPos(Handle, IntPtr.Zero, (1 - rect.Width), (100 - rect.Height), 0, 0, 101u);
            }
        }

    }

    public class AmsRuntimeManagerEventArgs : RoutedEventArgs
    {
        private HostedApplicationInfo HostedAppInfo { get; set; }

    }
}
