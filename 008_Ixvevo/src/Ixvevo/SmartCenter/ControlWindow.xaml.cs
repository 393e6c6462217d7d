using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Ixvevo.PelnoRex.SmartletShared;
using Ixvevo.PelnoRex.UI.Commands;
using Ixvevo.PelnoRex.UI.Controls;
using Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome;
using Ixvevo.PelnoRex.UI.Controls.MagicMenu;
using Ixvevo.PelnoRex.UI.Controls.MediaSmartlet;
using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
using Ixvevo.PelnoRex.UI.Controls.TouchCarousel;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Model.Messages;
using Ixvevo.PelnoRex.UI.Utility;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.AmsRuntime;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.Controls.PixelShader;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Win32;
using IXVEVO.PelnoRex.Library.SCHelpers;
using Microsoft.Win32;
using Screen = System.Windows.Forms.Screen;
using SmartletShared = Ixvevo.PelnoRex.SmartletShared;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// Interaction logic for ControlWindow.xaml
    /// </summary>
    public partial class ControlWindow : Window
    {
        readonly ITaskbarList.ITaskbarListImpl iTaskbarList2 = new ITaskbarList.ITaskbarListImpl();
        private bool _bCanAddToHostedApplicationsRunning = true;

        // Variables for Constants declaration
        private const Int32 SC_RESTORE = 0xF120;           // restore the window
        private const Int32 SC_SCREENSAVE = 0xF140;        // activate the screensaver

        // Used to Control the media Detection
        private MediaDeviceDetection _mediaDeviceDetection;

        // Reads the requests hosted applications write through SmartCenter.Request
        private RequestFileHandler _requestFileHandler;

        //used WSTSessionChange message 
        private WTSSessionChangeHandler _wtsSession;

        // wait indicator shown on the block layer
        private WaitIndicator _waitIndicator;

        public AmsRuntimeManager AmsRuntimeMgr;

        AppTransitionWindow transitionWindow;

        private IntPtr _windowHandle;

        private CollectionViewSource _topAppCollectionViewSource;
        private CollectionViewSource _midAppCollectionViewSource;
        private CollectionViewSource _botAppCollectionViewSource;
        private CollectionViewSource _ultimateAappCollectionViewSource;

        #region Background Members
        private SerBackgroundList _backgroundList = null;
        public string _backgroundPhoto = null;
        public string _backgroundPhotoTransform = null;
        #endregion

        #region density trace switches
        private static readonly TraceSwitch traceWM_SHNOTIFY = new TraceSwitch("WM_SHNOTIFY", "WM_SHNOTIFY tracing", "0");
        private TraceSwitch traceProcessManager = new TraceSwitch("ProcessManager", "Process manager tracing", "0");
        private static readonly TraceSwitch traceApp = new TraceSwitch("App", "Application tracing", "0");
        private static readonly TraceSwitch traceCmdLine = new TraceSwitch("CmdLine", "Command line tracing", "0");
        private static readonly TraceSwitch traceCreateHostedApp = new TraceSwitch("CreateHostedApp", "Create Hosted App tracing", "0");
        private static readonly TraceSwitch traceSystemEvents = new TraceSwitch("SystemEvents", "System events tracing", "0");
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty FilterDictionaryProperty = DependencyProperty.Register(
            "FilterDictionary",
            typeof(IDictionary<SmartletCategory, IList<SmartletContent>>),
            typeof(ControlWindow));
        public IDictionary<SmartletCategory, IList<SmartletContent>> FilterDictionary
        {
            get
            {
                return (IDictionary<SmartletCategory, IList<SmartletContent>>)GetValue(FilterDictionaryProperty);
            }
            set
            {
                SetValue(FilterDictionaryProperty, value);
            }
        }

        /// <summary>
        /// The list is created on first use and is re-initialized whenever its collection is empty.
        /// </summary>
        public SerBackgroundList BackgroundList
        {
            get
            {
                if ((null == _backgroundList) || (0 == _backgroundList.Collection.Count))
                {
                    if (null == _backgroundList)
                    { _backgroundList = new SerBackgroundList(); }

                    _backgroundList.Initialize();
                }
                return _backgroundList;
            }
            private set
            { }
        }

        public string BackgroundName
        {
            get
            {
                return (string)GetValue(BackgroundNameProperty);
            }
            set
            {
                SetValue(BackgroundNameProperty, value);
            }
        }
        /// <summary>
        /// The default "-- Select --" stands until a real name is assigned at load.
        /// </summary>
        public static readonly DependencyProperty BackgroundNameProperty = DependencyProperty.Register(
            "BackgroundName",
            typeof(string),
            typeof(ControlWindow),
            new UIPropertyMetadata("-- Select --", BackgroundNamePropertyChanged));

        /// <summary>
        /// Changing the name redraws the background with whatever photo and transform are currently
        /// stored.
        /// </summary>
        private static void BackgroundNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ControlWindow control = d as ControlWindow;
            if (control != null)
            {
                string name = (string)e.NewValue;
                control.UpdateDisplayedBackground(
                    name, control.BackgroundPhoto, control.BackgroundPhotoTransform);
            }
        }

        public string BackgroundPhoto
        {
            get { return _backgroundPhoto; }
            set
            {
                _backgroundPhoto = value;
            }
        }

        public string BackgroundPhotoTransform
        {
            get { return _backgroundPhotoTransform; }
            set { _backgroundPhotoTransform = value; }
        }

        public static readonly DependencyProperty HostedApplicationsRunningProperty = DependencyProperty.Register(
            "HostedApplications",
            typeof(ObservableCollection<IHostedApplicationInfo>),
            typeof(ControlWindow),
            new UIPropertyMetadata(new ObservableCollection<IHostedApplicationInfo>()));

        public ObservableCollection<IHostedApplicationInfo> HostedApplicationsRunning
        {
            get
            {
                return (ObservableCollection<IHostedApplicationInfo>)GetValue(HostedApplicationsRunningProperty);
            }
            set
            {
                SetValue(HostedApplicationsRunningProperty, value);
            }
        }

        #endregion Dependency Properties

        bool _allStartupSmartletsLoaded = false;

        public ControlWindow()
        {
            ControlWindowEx();
        }

        public void ControlWindowEx()
        {
            this.Loaded += ControlWindow_Loaded;
            this.Closing += ControlWindow_Closing;
            this.StateChanged += ControlWindow_StateChanged;
            this.TouchMove += ControlWindow_TouchMove;
            this.MouseMove += ControlWindow_MouseMove;
            this.KeyDown += ControlWindow_KeyDown;
            InitializeComponent();
            // The dictionary has no registered default, so it must be assigned here, before
            // RefreshMagicMenuAndFilterButtons reads its Count.
            FilterDictionary = new Dictionary<SmartletCategory, IList<SmartletContent>>();
            SmartletCategory defaultCat = SmartletCategory.Other;
            defaultCat.PopulateLocalizedNames();
        }

        private void ControlWindow_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void ControlWindow_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void ControlWindow_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
        }

        private void ControlWindow_StateChanged(object sender, EventArgs e)
        {
            // The window is only ever minimized or maximized. A restore to Normal is turned
            // straight back into Maximized, and the Maximized case then runs the full restore of
            // the hosted apps.
            switch (this.WindowState)
            {
                case WindowState.Normal:
                    this.WindowState = WindowState.Maximized;
                    break;
                case WindowState.Maximized:
                    // new style windows don't remember their positions when being restored from min/max states as old ones
                    ResetAppTileDimensions();
                    MakeWindowTopmostStyle(_windowHandle);
                    // For each app, PrepareToRestore runs first, then the Restored notification is
                    // posted, and only then is the app moved on screen, so it knows about the
                    // restore before it becomes visible.
                    foreach (IHostedApplicationInfo hostedAppInfo in HostedApplicationsRunning)
                    {
                        if (hostedAppInfo != null)
                        {
                            ((HostedApplicationInfo)hostedAppInfo).PrepareToRestore();
                            //first, to tell the applications, we are going to restore them.
                            AppNotifyMessages.PostTsMinimizedStateMessage(hostedAppInfo.Handle, TsMinimizeStates.Normal);
                            // then move applications onscreen
                            var onCanvas = true;
                            SetOnOffScreenAndSendMessage((HostedApplicationInfo)hostedAppInfo, onCanvas);
                        }
                    }
                    // give a little delay to let drag and drop get re-registered
                    double delay = 10;  // milliseconds
                    Action action = delegate()
                    {
                        foreach (IHostedApplicationInfo hostedAppInfo in HostedApplicationsRunning)
                        {
                            if (hostedAppInfo != null)
                            {
                                ((HostedApplicationInfo)hostedAppInfo).IsHidden = PART_LifeCenterChrome.IsInModalView;
                            }
                        }
                    };
                    TsUtility.DelayExecute(delay, action);
                    #region restore the large layer
                    if (PART_LifeCenterChrome.LargeViewChrome != null)
                    {
                        if (PART_LifeCenterChrome.LargeViewChrome.CurrentState == ApplicationChromeState.Large)
                        {
                            bool isOnScreen = true;
                            SetOnOffScreenAndSendMessage(
                            (HostedApplicationInfo)PART_LifeCenterChrome.LargeViewChrome.HostedApplicationInfo,
                            isOnScreen);
                            PART_LifeCenterChrome.LargeViewChrome.PositionAtLargeView(true);
                        }
                    }
                    #endregion
                    break;
                case WindowState.Minimized:
                    // Apps are flagged hidden and moved off screen before the Minimized
                    // notification is posted. This mirrors the restore order in reverse.
                    foreach (IHostedApplicationInfo hostedAppInfo in HostedApplicationsRunning)
                    {
                        if (hostedAppInfo != null)
                        {
                            ((HostedApplicationInfo)hostedAppInfo).IsHidden = true;
                            SetOnOffScreenAndSendMessage((HostedApplicationInfo)hostedAppInfo, false);
                            AppNotifyMessages.PostTsMinimizedStateMessage(hostedAppInfo.Handle, TsMinimizeStates.Minimized);
                        }
                    }

                    #region hide the large layer
                    if (PART_LifeCenterChrome.LargeViewChrome != null)
                    {
                        if (PART_LifeCenterChrome.LargeViewChrome.CurrentState == ApplicationChromeState.Large)
                        {
                            bool isOnScreen = false;
                            SetOnOffScreenAndSendMessage(
                            (HostedApplicationInfo)PART_LifeCenterChrome.LargeViewChrome.HostedApplicationInfo,
                            isOnScreen);
                            PART_LifeCenterChrome.LargeViewChrome.MoveWindowOffScreen(true);
                        }
                    }
                    #endregion
                    break;
            }
        }

        private void UnhookWndProc()
        {
            if (_windowHandle != IntPtr.Zero)
            {
                HwndSource source = HwndSource.FromHwnd(_windowHandle);
                if (source != null)
                    source.RemoveHook(this.WndProc);
            }
        }

        private void HookWndProc()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            HwndSource source = HwndSource.FromHwnd(helper.Handle);
            if (source != null)
            {
                source.AddHook(this.WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            #region (processing WM_APPCOMMAND is disabled)
            // Messages stay unhandled unless a branch below sets handled, so WPF still processes
            // them.
            handled = false;
            if (Win32.Win32.WM_APPCOMMAND == msg)
            {
                // extract APPCOMMAND out of lParam and zero the device info in the upper 16 bits
                APPCOMMANDS appCommand = (APPCOMMANDS)(((int)lParam >> 16) & ~Win32.Win32.FAPPCOMMAND_MASK);

                switch (appCommand)
                {
                    case APPCOMMANDS.MEDIA_VOLUME_MUTE:
                        break;

                    case APPCOMMANDS.MEDIA_VOLUME_DOWN:
                        break;

                    case APPCOMMANDS.MEDIA_VOLUME_UP:
                        break;

                    case APPCOMMANDS.MEDIA_NEXTTRACK:
                        break;

                    case APPCOMMANDS.MEDIA_PREVIOUSTRACK:
                        break;

                    case APPCOMMANDS.MEDIA_STOP:
                        break;

                    case APPCOMMANDS.MEDIA_PLAY_PAUSE:
                        break;

                    case APPCOMMANDS.MEDIA_PLAY:
                        break;

                    case APPCOMMANDS.MEDIA_PAUSE:
                        break;
                    case APPCOMMANDS.MEDIA_REWIND:
                        break;
                    case APPCOMMANDS.MEDIA_FASTFORWARD:
                        break;
                }
            }
            #endregion
            // Catch media insertion messages here and consume them, not sending further LAUNCHHOSTEDAPPONEVENT
            #region catch media events
            // WM_SHNOTIFY
            if ((Int32)msg == 0x0401)
            {
                if (traceWM_SHNOTIFY.TraceInfo)
                {
                    Trace.WriteLine(string.Format("WM_SHNOTIFY: {0}", lParam.ToInt32()));
                }
                // A drive or media insertion is handled here, so the shell minimizes before the
                // system's own handling of the new media.
                if ((lParam.ToInt32() == Win32.Win32.SHCNE_DRIVEADD) || (lParam.ToInt32() == Win32.Win32.SHCNE_MEDIAINSERTED))
                {
                    HandleMediaArrival();
                }
            }
            #endregion

            if (Win32.Win32.WM_SYSCOMMAND == msg)
            {
                // system commands are passed on unhandled
            }
            else if (Win32.Win32.WM_DWMCOMPOSITIONCHANGED == msg)
            {

                HandleDMWCompositionChanged(wParam, lParam);
            }
            else if (Win32.Win32.WM_POWERBROADCAST == msg)
            {
                HandlePowerBroadcast(wParam, lParam);
            }
            else if (msg == Win32.Win32.WM_TABLET_QUERYSYSTEMGESTURESTATUS)
            {
                // disable flicks and the touch UI on the ControlWindow only
                handled = true;
                // Returning these flags with handled set to true turns off flicks and the touch UI
                // for this window only.
                return new IntPtr((long)(Win32.Win32.TABLET_DISABLE_FLICKS | Win32.Win32.TABLET_DISABLE_TOUCHUIFORCEOFF));
            }
            #region OnEndSessionHandler
            if (msg == Win32.Win32.WM_QUERYENDSESSION)
            {
                if (((uint)((Int32)lParam) & Win32.Win32.ENDSESSION_CLOSEAPP) > 0)
                {
                    return new IntPtr(1);
                }
                else if (((uint)((Int32)lParam) & Win32.Win32.ENDSESSION_LOGOFF) > 0)
                {
                    return new IntPtr(1);
                }
            }
            else if (msg == Win32.Win32.WM_ENDSESSION)
            {
                if (((uint)((Int32)lParam) & Win32.Win32.ENDSESSION_CLOSEAPP) > 0)
                {
                    // Only a session end of the close-app kind closes the window. Close runs the
                    // Closing handler, so settings are saved.
                    Close();
                }
            }
            #endregion OnEndSessionHandler
            if (msg == Win32.Win32.WM_ACTIVATEAPP)
            {
                // A wParam of 1 means this application is being activated, so the shell window is
                // brought to the top.
                if (((int)wParam) == 0x1)
                {
                    Win32.Win32.BringWindowToTop(_windowHandle);
                }
            }
            return IntPtr.Zero;
        }

        private void HandleMediaArrival()
        {
            if (traceSystemEvents.TraceInfo)
            {
                Trace.WriteLine("Media arrived");
            }
            // Nothing happens while minimized or hidden. With a large-view app open, the shell
            // minimizes only if that app uses the default autoplay.
            if ((WindowState != WindowState.Minimized) && (Visibility == Visibility.Visible))
            {
                if (PART_LifeCenterChrome.LargeViewChrome != null)
                {
                    HostedApplicationInfo hostedApp = PART_LifeCenterChrome.LargeViewChrome.HostedApplicationInfo as HostedApplicationInfo;
                    if (hostedApp != null)
                    {
                        if (hostedApp.Ams.UseDefaultAutoPlay)
                        {
                            MinimizeAndSendMessages();
                        }
                    }
                }
                else
                {
                    MinimizeAndSendMessages();
                }
            }
        }

        private void HandlePowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            // On suspend the shell minimizes. Resume is only traced; restoring is left to a later
            // maximize.
            if (Win32.Win32.PBT_APMSUSPEND == (int)wParam)
            {
                if (traceSystemEvents.TraceInfo)
                {
                    Trace.WriteLine("Power broadcast: suspend");
                }
                MinimizeAndSendMessages();
            }
            // PBT_APMRESUMESUSPEND
            if (7 == (int)wParam)
            {
                if (traceSystemEvents.TraceInfo)
                {
                    Trace.WriteLine("Power broadcast: resume");
                }
            }
        }

        internal void ShowHideBlockLayer(bool bShowFlag, FrameworkElement contentElement)
        {
            // The block layer is always emptied first. An element can have only one visual parent,
            // so re-adding the same message panel or wait indicator would fail if it were still in
            // the layer.
            PART_BlockLayer.Children.Clear();
            if (bShowFlag == true)
            {
                //showing block layer
                PART_BlockLayer.Children.Add(new Border()
                {
                    Opacity = 0.6,
                    Background = Brushes.Black
                });
                PART_BlockLayer.Children.Add(contentElement);
                SetMainControlsVisibility(false);
                // While blocked, the chrome is disabled. The large-view window, which has its own
                // HWND, is moved off screen so it does not show above the block layer.
                PART_LifeCenterChrome.IsEnabled = false;
                if (PART_LifeCenterChrome.LargeViewChrome != null)
                {
                    // bBlocked is set before the large-view window is moved, and cleared before it
                    // is put back.
                    PART_LifeCenterChrome.LargeViewChrome.bBlocked = true;
                    bool bShowFlagLarge = true;
                    PART_LifeCenterChrome.LargeViewChrome.MoveWindowOffScreen(bShowFlagLarge);
                }
                PART_BlockLayer.Visibility = Visibility.Visible;
            }
            else
            {
                // hide block layer
                SetMainControlsVisibility(true);
                PART_BlockLayer.Visibility = Visibility.Collapsed;
                PART_LifeCenterChrome.IsEnabled = true;
                if (PART_LifeCenterChrome.LargeViewChrome != null)
                {
                    PART_LifeCenterChrome.LargeViewChrome.bBlocked = false;
                    bool bShowFlagLarge = true;
                    PART_LifeCenterChrome.LargeViewChrome.PositionAtLargeView(bShowFlagLarge);
                }
            }
            UpdateLayout();
        }

        private void HandleDMWCompositionChanged(IntPtr param, IntPtr lParam)
        {
            if (DwmCompositionHelper.Enabled == false)
            {
                if (traceSystemEvents.TraceInfo)
                {
                    Trace.WriteLine("DWM composition disabled");
                }
                DisableHostingApplications();
                if (userMesgPanel == null)
                {
                    userMesgPanel = new UserMesgPanel();
                }
                userMesgPanel.PrepareToShow((string)Application.Current.Resources["str_notAeroEnabled"]);
                userMesgPanel.Visibility = Visibility.Visible;
            }
            else
            {
                if (traceSystemEvents.TraceInfo)
                {
                    Trace.WriteLine("DWM composition enabled");
                }
                if (userMesgPanel != null)
                {
                    userMesgPanel.Visibility = Visibility.Collapsed;
                }
                EnableHostingApplications();
            }
            if (userMesgPanel != null)
            {
                // The block layer is shown exactly while composition is off. It is skipped if no
                // panel has ever been created, which happens when composition turns on before it
                // was ever off.
                ShowHideBlockLayer(!DwmCompositionHelper.Enabled, userMesgPanel);
            }
        }

        UserMesgPanel userMesgPanel;
        bool bUsingExtendedMonitor = false;
        bool bDisplayRotated = false;
        int _counterForDisableHostApplicationRequest = 0; //when hosting app been disabled due to some special situation. try to count the request.
        private void ShowExtendedMonitorMessage()
        {
            if (UserInterfaceOverridesAndCustomizations.IgnoreExtendedMonitorSetting)
                return;

            if (Screen.AllScreens.Length > 1)
            {
                // The flag guards the disable count, so entering the extended-monitor state counts
                // once however often this runs. Leaving the state undoes it exactly once.
                if (!bUsingExtendedMonitor)
                {
                    bUsingExtendedMonitor = true;
                    DisableHostingApplications();
                    if (userMesgPanel == null)
                    {
                        userMesgPanel = new UserMesgPanel();
                    }
                    userMesgPanel.PrepareToShow("Hp PelnoRex cannot work with extended monitor setting. Please either change the settings to single monitor or close the application");
                    userMesgPanel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (bUsingExtendedMonitor)
                {
                    bUsingExtendedMonitor = false;
                    userMesgPanel.Visibility = Visibility.Collapsed;
                    EnableHostingApplications();

                }
            }
            // This is called on every pass, so the block layer also follows the flag when nothing
            // changed. userMesgPanel is created on the first entry into the extended state.
            ShowHideBlockLayer(bUsingExtendedMonitor, userMesgPanel);
        }
        public void ShowPlatformDisplayOrientationMessage(bool inLandScapeMode, FrameworkElement msgElement)
        {
            if (!inLandScapeMode)
            {
                if (!bDisplayRotated)
                {
                    bDisplayRotated = true;
                    DisableHostingApplications();
                }
            }
            else
            {
                if (bDisplayRotated)
                {
                    EnableHostingApplications();
                    bDisplayRotated = false;
                }
            }
            ShowHideBlockLayer(!inLandScapeMode, msgElement);
        }
        private void wtsSession_WTS_Event(object sender, EventArgs e)
        {
            SessionEventArgs session = (SessionEventArgs)e;
            WTSSessionChangeHandler.WTSMessage message = session.message;
            if (traceSystemEvents.TraceInfo)
            {
                Trace.WriteLine(string.Format("WTS event: {0}", message.ToString()));
            }
            // Any console, remote, logon, logoff, lock or unlock change minimizes the shell and
            // hides the hosted apps.
            switch (message)
            {
                case WTSSessionChangeHandler.WTSMessage.WTS_CONSOLE_CONNECT:
                case WTSSessionChangeHandler.WTSMessage.WTS_CONSOLE_DISCONNECT:
                case WTSSessionChangeHandler.WTSMessage.WTS_REMOTE_CONNECT:
                case WTSSessionChangeHandler.WTSMessage.WTS_REMOTE_DISCONNECT:
                case WTSSessionChangeHandler.WTSMessage.WTS_SESSION_LOGON:
                case WTSSessionChangeHandler.WTSMessage.WTS_SESSION_LOGOFF:
                case WTSSessionChangeHandler.WTSMessage.WTS_SESSION_LOCK:
                case WTSSessionChangeHandler.WTSMessage.WTS_SESSION_UNLOCK:
                case WTSSessionChangeHandler.WTSMessage.WTS_SESSION_REMOTE_CONTROL:
                    {
                        // minimize LifeCenter here
                        MinimizeAndSendMessages();
                    }
                    break;
            }
        }

        #region Handle ControlWindow Close
        /// <summary>
        /// Settings are saved before the hosted apps are closed. The smartlet manager is shut down,
        /// and the hook and StateChanged handler are removed, so shutdown does not trigger restore
        /// or minimize handling.
        /// </summary>
        private void ControlWindow_Closing(object sender, CancelEventArgs e)
        {
            AmsRuntimeMgr.CloseFreeApps();

            //persisting magnets and background and order to XML
            UpdateAppSettingIndexToReflectCarouselOrder();
            AmsRuntimeMgr.StoreManager.AppStoreSettings.LastLanguageCountry = ((SmartCenterApp)Application.Current).SmartCenterLocalizationCulture;
            AmsRuntimeMgr.StoreManager.AppStoreSettings.Save();

            if (_smartletMgr != null)
            {
                _smartletMgr.UnInitialize();
                _smartletMgr.AppIsClosing = true;
            }
            UnhookWndProc();
            this.StateChanged -= ControlWindow_StateChanged;

            // remove the hosted apps
            while (HostedApplicationsRunning.Count > 0)
            {
                HostedApplicationInfo hostedApplicationInfo = HostedApplicationsRunning[0] as HostedApplicationInfo;
                if (hostedApplicationInfo != null)
                {
                    hostedApplicationInfo.Close(Properties.Settings.Default.CloseTimeBeforeKill);
                    if (hostedApplicationInfo.State == HostedAppInfoState.Closed ||
                        hostedApplicationInfo.InfoViewControl == null ||
                        hostedApplicationInfo.InfoViewControl.IsRunning == false)
                    {
                        RemoveFromHostedApplicationsRunning(hostedApplicationInfo);
                    }
                }
            }
            HostedApplicationInfo.GetSmartQueueBackgroundProcessor().Terminate();
        }

        #endregion Handle ControlWindow Close

        #region Block With Wait Indicator
        public void BlockWithWaitIndicator()
        {
            PrepareToShowWaitIndicator();
            ShowHideBlockLayer(true, _waitIndicator);
        }
        private void PrepareToShowWaitIndicator()
        {
            this._waitIndicator = new WaitIndicator
            {
                Background = Brushes.Transparent
            };
            this._waitIndicator.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            this._waitIndicator.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            this._waitIndicator.StartAnimation();
        }
        public void UnBlockWithWaitIndicator()
        {
            ShowHideBlockLayer(false, null);
            _waitIndicator.StopAnimation();
        }
        #endregion
        
        #region Magic Menu Actions
        private void Menu_MagicMenuSelected(object sender, MagicMenuSelectedEventArgs e)
        {
            MagicMenuAction action = e.MenuItem.MenuAction;
            if (e.MenuItem.CloseMenuOnSelection == true)
            {
                DismissMagicMenu();
            }
            switch (action)
            {
                case MagicMenuAction.Create:
                    break;
                case MagicMenuAction.Find:
                    EnterFilterMode(SmartletCategory.All);
                    break;
                case MagicMenuAction.Graffiti:
                    LaunchGraffiti(true);
                    break;
                case MagicMenuAction.Background:
                    LifeCenterCommands.Personalize_Show.Execute(
                        SettingsTab.Backgrounds, this);
                    break;

                case MagicMenuAction.Video:
                    LaunchVideoNote();
                    break;

                case MagicMenuAction.Photo:
                    LaunchSnapshot();
                    break;

                case MagicMenuAction.MiniApp:
                    // A Graffiti target opens the editor directly. Video, photo and note targets
                    // post a Create action with a context and then launch the app. Any other
                    // target does nothing.
                    if (e.MenuItem.Target == SmartletCategory.Graffiti)
                    {
                        LaunchGraffiti(true);
                        return;
                    }

                    TsAction action1 = new TsAction()
                    {
                        AppId = "f572aad0-8de8-4d2a-8947-5911ea8a8d65",
                        Response = UserResponse.Yes,
                        Task = TsTask.Create,
                        Type = ActionType.Toast
                    };
                    bool launchApp = false;

                    if (e.MenuItem.Target == SmartletCategory.Video)
                    {
                        action1.Context = "quicksmartlet:video";
                        launchApp = true;
                    }

                    if (e.MenuItem.Target == SmartletCategory.Photo)
                    {
                        action1.Context = "quicksmartlet:photo";
                        launchApp = true;
                    }

                    if (e.MenuItem.Target == SmartletCategory.Note)
                    {
                        action1.Context = "quicksmartlet:note";
                        launchApp = true;
                    }

                    if (launchApp)
                    {
                        MessageResponseManager.OnWritingMessage(action1);
                        bool activateAfterLaunch = true;
                        LaunchHostedAppFromAppId(action1.AppId, activateAfterLaunch);
                    }
                    break;
            }
        }
        private void DismissMagicMenu()
        {
            PART_LifeCenterChrome.MainMenuPopup.Menu.DismissAnim(false);
            PART_LifeCenterChrome.IsJustDismissed = true;
        }

        #endregion

        #region Filter Mode Actions

        private bool _filtered = false;

        private void EnterFilterMode(SmartletCategory smartletCategory)
        {
            FilterControl.Visibility = Visibility.Visible;
            TouchCarousel.Visibility = Visibility.Collapsed;
            AppsHost.Visibility = Visibility.Collapsed;
            SmartletHost.Visibility = Visibility.Collapsed;

            DoubleAnimation uiFadeInAnim = new DoubleAnimation();
            Storyboard.SetTarget(uiFadeInAnim, FilterControl);
            Storyboard.SetTargetProperty(uiFadeInAnim, new PropertyPath(UIElement.OpacityProperty));
            uiFadeInAnim.To = 1;
            uiFadeInAnim.Duration = TimeSpan.FromMilliseconds(200);
            Storyboard uiFadeInStoryboard = new Storyboard()
            {
                Children = { uiFadeInAnim }
            };
            uiFadeInStoryboard.Begin();
            _filtered = true;
            PART_LifeCenterChrome.IsInModalView = true;
            PART_LifeCenterChrome.AllowMenu = false;
            FilterBy(SmartletCategory.All);
            HideHostedAppsVisibility(true);
        }

        private void FilterBy(SmartletCategory smartletCategory)
        {
            // Choosing the filter already applied is a no-op. ExitFilterStoryboard_Completed
            // resets CurrentFilter to null, so the same category applies again the next time
            // filter mode is entered.
            if (FilterControl.CurrentFilter == smartletCategory) return;
            FilterControl.CurrentFilter = smartletCategory;
            // Setting false before true makes the assignment of true a real change even when
            // IsFiltered was already true, so anything watching it sees a new filter pass.
            FilterControl.IsFiltered = false;
            FilterControl.IsFiltered = true;
            // All items are first moved back out of the filter control, so switching from one
            // category to another does not leave the old category's items behind.
            ClearFilter();
            List<FrameworkElement> itemsToMove = new List<FrameworkElement>();

            ItemCollection items = SmartletHelper.GetSmartletContentIcSort(SmartletHost);

            for (int i = 0; i < items.Count; i++)
            {
                if (smartletCategory == SmartletCategory.All)
                {
                    itemsToMove.Add((FrameworkElement)(items[i] as SmartletContent));
                }
                else if (((SmartletContent)items[i]).Category == FilterControl.CurrentFilter)
                {
                    itemsToMove.Add((FrameworkElement)(items[i] as SmartletContent));
                }
            }
            // Items are gathered into a separate list first, because removing from
            // SmartletHost.Items while enumerating it would invalidate the enumeration.
            foreach (SmartletContent item in itemsToMove)
            {
                SmartletHost.Items.Remove(item);
                FilterControl.Items.Add(item);
            }
        }
        private void ClearFilter()
        {
            List<FrameworkElement> items = new List<FrameworkElement>();
            // The items are copied out before Items.Clear, so the loop does not enumerate a
            // collection that is being changed.
            foreach (SmartletContent item in FilterControl.Items)
            {
                items.Add((FrameworkElement)item);
            }
            FilterControl.Items.Clear();
            foreach (SmartletContent item in items)
            {
                SmartletHost.Items.Add(item);
            }
        }

        private void ExitFilterMode()
        {
            ClearFilter();
            _filtered = false;
            PART_LifeCenterChrome.IsInModalView = false;
            if (UserInterfaceOverridesAndCustomizations.UiMode != UiMode.PelnoRexBasic)
            {
                PART_LifeCenterChrome.AllowMenu = true;
            }

            TouchCarousel.Visibility = Visibility.Visible;
            AppsHost.Visibility = Visibility.Visible;
            SmartletHost.Visibility = Visibility.Visible;

            DoubleAnimation uiFadeOutAnim = new DoubleAnimation();
            Storyboard.SetTarget(uiFadeOutAnim, FilterControl);
            Storyboard.SetTargetProperty(uiFadeOutAnim, new PropertyPath(UIElement.OpacityProperty));
            uiFadeOutAnim.To = 0;
            uiFadeOutAnim.Duration = TimeSpan.FromMilliseconds(100);
            Storyboard uiFadeOutStoryboard = new Storyboard();
            uiFadeOutStoryboard.Children.Add(uiFadeOutAnim);
            uiFadeOutStoryboard.Completed += new EventHandler(ExitFilterStoryboard_Completed);
            uiFadeOutStoryboard.Begin();
            HideHostedAppsVisibility(false);
        }

        private void ExitFilterStoryboard_Completed(object sender, EventArgs e)
        {
            FilterControl.Visibility = Visibility.Collapsed;
            // CurrentFilter is cleared only after the fade-out, so the FilterBy early return does
            // not skip the next filter request for the same category.
            FilterControl.CurrentFilter = null;
        }
        #endregion Filter Mode Actions

        #region Graffiti Actions

        private bool _graffitiShown = false;

        private void LaunchGraffiti(bool reset)
        {
            // Reset starts with empty strokes. The edit path passes false, so the strokes just
            // loaded for the smartlet are kept.
            if (reset)
            {
                GraffitiControl.DrawingArea.Strokes = new StrokeCollection();
            }
            _graffitiShown = true;
            GraffitiControl.Visibility = Visibility.Visible;
            SetMainControlsVisibility(false);
            DoubleAnimation anim = new DoubleAnimation();
            Storyboard.SetTarget(anim, GraffitiControl);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
            anim.To = 1;
            anim.Duration = TimeSpan.FromMilliseconds(200);
            Storyboard storyboard = new Storyboard() { Children = { anim } };
            storyboard.Begin();

            this.GraffitiControl.Marker.IsChecked = true;
            // The point is given in the 1920x1080 layout and divided by the coefficients. With
            // both coefficients at 2, for example, it becomes (557.5, 255).
            this.GraffitiControl.MouseLocation = new System.Windows.Point(1115d / ResolutionHelper.Instance.WidthCoefficient, 
                510d / ResolutionHelper.Instance.HeightCoefficient);
        }
        private void LaunchVideoNote()
        {
            VideoNoteControl.Visibility = Visibility.Visible;
            VideoNoteControl.StartVideoNote();
        }

        private void LaunchSnapshot()
        {
            SnapshotControl.Visibility = Visibility.Visible;
            SnapshotControl.StartPhoto();
        }
        private void SetMainControlsVisibility(bool showFlag)
        {
            if (showFlag)
            {
                TouchCarousel.Visibility = Visibility.Visible;
                AppsHost.Visibility = Visibility.Visible;
                SmartletHost.Visibility = Visibility.Visible;
                if (UserInterfaceOverridesAndCustomizations.UiMode != UiMode.PelnoRexBasic)
                {
                    PART_LifeCenterChrome.AllowMenu = true;
                }
                PART_LifeCenterChrome.IsInModalView = false;
                HideHostedAppsVisibility(false);
            }
            else
            {
                HideHostedAppsVisibility(true);
                AppsHost.Visibility = Visibility.Collapsed;
                SmartletHost.Visibility = Visibility.Collapsed;
                PART_LifeCenterChrome.AllowMenu = false;
                PART_LifeCenterChrome.IsInModalView = true;
                TouchCarousel.Visibility = Visibility.Collapsed;
            }
        }
        private void ExitGraffiti()
        {
            _graffitiShown = false;
            // The loaded smartlet is cleared, so the next menu launch does not edit the previous
            // graffiti.
            GraffitiControl.LoadedSmartlet = null;
            GraffitiControl.Visibility = Visibility.Collapsed;
            SetMainControlsVisibility(true);
            DoubleAnimation anim = new DoubleAnimation();
            Storyboard.SetTarget(anim, GraffitiControl);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
            anim.To = 0;
            anim.Duration = TimeSpan.FromMilliseconds(100);
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(anim);
            storyboard.Completed += new EventHandler(ExitGraffiti_Completed);
            storyboard.Begin();
        }
        private void ExitGraffiti_Completed(object sender, EventArgs e)
        {
            GraffitiControl.Visibility = Visibility.Collapsed;
        }
        #endregion Graffiti Actions

        #region Background Actions

        /// <summary>
        /// An empty name falls back to the current BackgroundName, and an empty BackgroundName
        /// falls back to "None".
        /// </summary>
        internal void UpdateDisplayedBackground(string selectedParallaxBackgroundName, string selectedBackgroundPhotoPath, string selectedBackgroundPhotoTransform)
        {
            if (String.IsNullOrEmpty(selectedParallaxBackgroundName))
            {
                selectedParallaxBackgroundName = String.IsNullOrEmpty(BackgroundName) ? "None" : BackgroundName;
            }
            ParallaxBackground newParallaxBackground = BackgroundList[selectedParallaxBackgroundName];
            if (newParallaxBackground != null)
            {
                // Only decorator backgrounds take the user's photo. A saved transform is applied
                // when present, and the transform control's content is released afterwards.
                if (newParallaxBackground.IsDecorator)
                {
                    if (String.IsNullOrEmpty(selectedBackgroundPhotoTransform))
                    {
                        newParallaxBackground.SetPrimaryBackground(selectedBackgroundPhotoPath);
                    }
                    else
                    {
                        ImageTransformControl r = ImageTransformControl.GetImageTransformControl(selectedBackgroundPhotoTransform);

                        newParallaxBackground.SetPrimaryBackground(selectedBackgroundPhotoPath, r.CurrentTransforms);
                        r.Content = null;
                    }
                }
                // The outgoing background in layer 0 releases its references before it is
                // replaced.
                if (PART_TouchCanvas.Layers.Count > 0)
                {
                    ParallaxBackground currentBackground = PART_TouchCanvas.Layers[0] as ParallaxBackground;
                    if (currentBackground != null)
                    {
                        currentBackground.CleanReferences();
                    }
                }
                PART_TouchCanvas.Layers[0] = newParallaxBackground;
            }
        }
        #endregion Background Events

        private void ControlWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Temporarily overriding app.settings.xml AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundCollectionFile because the default points to the wrong location
            String root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundCollectionFile =
                TsUtility.ConvertToFullPath(root, AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundCollectionFile, ReturnType.FileOrDirectory);

            LifeCenterChrome.IsMagicMenuOnFirstClickActive = Properties.Settings.Default.FirstClickShowsMagicMenu;

            GraffitiControl.Visibility = Visibility.Collapsed;
            GraffitiControl.Opacity = 0;
            FilterControl.Visibility = Visibility.Collapsed;
            FilterControl.Opacity = 0;
            QuickLaunchControl.Visibility = Visibility.Collapsed;
            QuickLaunchControl.Opacity = 0;
            
            WaitIndicatorElement.StopAnimation();
            Test();
            // Called here, after load, the anchor bar and bottom bar have real heights to measure.
            ResetAppTileDimensions(); // so that the anchor bar and bottom bar have been loaded
            MoveOldAppConfigsToNewConfigFolder();
            AmsRuntimeMgr.Initialize();

            AmsRuntimeMgr.OnHostedAppInfoStateChangedEvent += new HostedAppInfoStateChangedEvent(AmsRunTimeManagerHostedAppInfoStateChangedEvent);
            AmsRuntimeMgr.OnHostedAppInfoActionRequest += new CanvasItemActionRequest(AmsRuntimeMgr_OnHostedAppInfoActionRequest);
            this.AddHandler(TouchCanvasItemBase.CanvasItemBaseActionEvent, new CanvasItemBaseActionEventHandler(OnCanvasItemBaseAction));
            this.AddHandler(TouchCarouselTile.CarouselTileClickedEvent, new CarouselTileClickedEventHandler(OnCarouselTileClicked));
            this.AddHandler(TouchCarousel.MultiCarouselDraggedItemDroppedEvent,
                new RoutedEventHandler(OnMultiCarouselDraggedItemDropped));

            if ((UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexPro) ||
                (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexRx6))
            {
                InitSmartletMgr();
            }
            CheckBackgroundList();
            // Photo and transform must be set before BackgroundName. Setting the name triggers
            // UpdateDisplayedBackground, which reads both.
            BackgroundPhoto = AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundPicture;
            BackgroundPhotoTransform = AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundPictureTransform;
            // Check and correct for the default values
            if (String.IsNullOrEmpty(AmsRuntimeMgr.StoreManager.AppStoreSettings.ParallaxBackgroundName))
            {
                // Set the 'no settings' background name:
                AmsRuntimeMgr.StoreManager.AppStoreSettings.ParallaxBackgroundName = "Islands";
                // Then, use the factory settings name:
                if (!string.IsNullOrEmpty(UserInterfaceOverridesAndCustomizations.FactorySelectedParallaxBackground))
                {
                    AmsRuntimeMgr.StoreManager.AppStoreSettings.ParallaxBackgroundName = UserInterfaceOverridesAndCustomizations.FactorySelectedParallaxBackground;
                }
            }
            BackgroundName = AmsRuntimeMgr.StoreManager.AppStoreSettings.ParallaxBackgroundName;
            AmsRuntimeMgr.SetAmsFileWatcher(new UpdateAMSConfigFile(UpdateHandlerOnUpdateAmsConfigFile));
            _requestFileHandler = new RequestFileHandler();
            _requestFileHandler.OnRequestReceived += new RequestReceivedDelegate(RequestHandlerOnRequestReceived);
            SmartletShared.DragDropWindowHelper.ExtensionSupportAllowDrop(this);
            PART_LifeCenterChrome.MainMenuPopup.Menu.MagicMenuSelected += new EventHandler<MagicMenuSelectedEventArgs>(Menu_MagicMenuSelected);
            KeyUp += new KeyEventHandler(ControlWindow_KeyUp);

            // The window handle exists only once the window is loaded. It must be captured before
            // the hook, media detection and the topmost call below use it.
            WindowInteropHelper winHelper = new WindowInteropHelper(this);
            HwndSource source = HwndSource.FromHwnd(winHelper.Handle);
            if (source != null)
                _windowHandle = (source.Handle);
            HookWndProc();
            _mediaDeviceDetection = new MediaDeviceDetection(_windowHandle);

            iTaskbarList2.MakeWindowTopmost(_windowHandle);
            _wtsSession = new WTSSessionChangeHandler();
            _wtsSession.WTS_Event += new EventHandler(wtsSession_WTS_Event);

            AddHandler(ApplicationChrome.ApplicationModeChangedEvent, new ApplicationModeChangedEventHandler(ApplicationModeChanged));
            AddHandler(DragRegion.AutoScrollStartedEvent, new RoutedEventHandler(OnDragRegionAutoScrollStarted));
            PART_TouchCanvas.AddHandler(DragRegion.DragCompletedEvent, new RoutedEventHandler(OnDragOrScrollCompleted));
            AddHandler(TouchCanvas.ScrollCompletedEvent, new RoutedEventHandler(OnDragOrScrollCompleted));
            AddHandler(Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome.Alert.AlertActionEvent, new AlertActionHandler(OnAlertAction));

            
            // Processes of apps that do not allow attaching are ended before the runtime
            // collection is built and free apps are started, so stale instances are not picked up.
            CloseAllProcessesNonAttach(AmsRuntimeMgr.StoreManager.AppStoreSettings.Coll.AppManagementSettingsBottom);
            AmsRuntimeMgr.CreateRuntimeCollection();
            AmsRuntimeMgr.StartFreeApps();
            // The menu finds its Create tile in HostedAppColl, which is filled only now.
            RefreshMagicMenuAndFilterButtons();
            PART_LifeCenterChrome.CarouselLoadCompleted = true;

            int totalItems = AmsRuntimeMgr.HostedAppColl.Count;
            // Dividing by 3 and rounding gives the row length for the three-row basic carousel.
            // Because the total is a whole number, the quotient ends in .0, .33 or .67, so
            // Math.Round never meets a .5 tie.
            double itemsPerRow = (double)totalItems / 3;
            itemsPerRow = Math.Round(itemsPerRow);
            _ultimateAappCollectionViewSource =
                                new CollectionViewSource() { Source = AmsRuntimeMgr.HostedAppColl };
            _ultimateAappCollectionViewSource.SortDescriptions.Add(
                new SortDescription("InitialCollectionIndex", ListSortDirection.Ascending));
            if (UserInterfaceOverridesAndCustomizations.UiMode != UiMode.PelnoRexBasic)
            {
                TouchCarousel.ItemsSource = _ultimateAappCollectionViewSource.View;
            }
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic)
            {
                SetupBasicUiModeView(totalItems, itemsPerRow);
            }

            CollectionViewSource quickLaunchLayerSource =
                new CollectionViewSource() { Source = AmsRuntimeMgr.HostedAppColl };
            quickLaunchLayerSource.SortDescriptions.Add(new SortDescription("Caption", ListSortDirection.Ascending));
            QuickLaunchControl.ItemsSource = quickLaunchLayerSource.View;

            SystemEvents.DisplaySettingsChanging += new EventHandler(SystemEvents_DisplaySettingsChanging);
            SystemEvents.DisplaySettingsChanged += new EventHandler(DisplayResolutionChanged);

            if (DwmCompositionHelper.Enabled == false && !Properties.Settings.Default.AllowRunningWithoutAeroAndDwm)
            {
                // The composition-off path is reused at startup, with zero parameters, so the
                // shell starts blocked when Aero or DWM is unavailable and the setting does not
                // allow that.
                HandleDMWCompositionChanged(IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                if (Screen.AllScreens.Length > 1)
                {
                    if (!UserInterfaceOverridesAndCustomizations.IgnoreExtendedMonitorSetting)
                    {
                        ShowExtendedMonitorMessage();
                    }
                }
            }

            //set the CW wide/contracted mode
            MultiBinding mb1 = new MultiBinding() { Converter = new ApplicationChromeCoefficientConverter() };
            // The layout is a fixed 1920x1080 grid scaled by the Viewbox. The coefficients relate
            // that logical size to the size the Viewbox actually takes.
            mb1.Bindings.Add(new Binding() { Source = LayoutRoot.Width });
            mb1.Bindings.Add(new Binding() { Source = OuterContainer.ActualWidth });

            MultiBinding mb2 = new MultiBinding() { Converter = new ApplicationChromeCoefficientConverter() };
            mb2.Bindings.Add(new Binding() { Source = LayoutRoot.Height });
            mb2.Bindings.Add(new Binding() { Source = OuterContainer.ActualHeight });

            ResolutionHelper.Instance.SetBinding(ResolutionHelper.WidthCoefficientProperty, mb1);
            ResolutionHelper.Instance.SetBinding(ResolutionHelper.HeightCoefficientProperty, mb2);

            SoundManager.PlaySound(SoundEvent.Startup);
            // The shell is made topmost only at the end of startup, after all hosting and blocking
            // has been set up.
            Topmost = true;
        }
    
        private void MoveOldAppConfigsToNewConfigFolder()
        {
            // Each file is copied only if it is not already in the new folder, so existing files
            // win and a second run copies nothing.
            string sourceDir = string.Format("{0}{1}MellaDor\\PelnoRex\\SmartCenter 2.0\\DefaultAppSettings",
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        Path.DirectorySeparatorChar
                        );
            string targetDir = string.Format("{0}{1}MellaDor\\PelnoRex\\SmartCenter\\DefaultAppSettings",
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        Path.DirectorySeparatorChar
                        );
            CopyConfigs(sourceDir, targetDir);
            sourceDir = string.Format("{0}{1}MellaDor\\PelnoRex\\SmartCenter 2.0\\UpdateAppSettings",
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        Path.DirectorySeparatorChar
                        );
            targetDir = string.Format("{0}{1}MellaDor\\PelnoRex\\SmartCenter\\UpdateAppSettings",
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        Path.DirectorySeparatorChar
                        );
            CopyConfigs(sourceDir, targetDir);
        }

        private void CopyConfigs(string sourceDir, string targetDir)
        {
            //Create the target directory if it does not already exist.
            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);

            // Now Copy old settings to new location
            if (Directory.Exists(sourceDir))
            {
                List<string> source_Files = new List<string>(Directory.GetFiles(sourceDir, @"*.xml"));
                foreach (string source_Copy_File_Location in source_Files)
                {
                    if (File.Exists(source_Copy_File_Location))
                    {
                        try
                        {
                            string target_Copy_File_Location = targetDir + Path.DirectorySeparatorChar +
                                                               Path.GetFileName(source_Copy_File_Location);
                            if (!File.Exists(target_Copy_File_Location))
                            {
                                if (traceCreateHostedApp.TraceInfo)
                                {
                                    Trace.WriteLine("CopyConfigs: Copying file " + source_Copy_File_Location +
                                                    " to " + target_Copy_File_Location);
                                }
                                File.Copy(source_Copy_File_Location, target_Copy_File_Location);
                            }
                            else
                            {
                                if (traceCreateHostedApp.TraceInfo)
                                {
                                    Trace.WriteLine("CopyConfigs: File already exists, doing nothing: " +
                                                    target_Copy_File_Location);
                                }
                            }
                        }
                        catch (Exception e_File)
                        {
                            if (traceCreateHostedApp.TraceInfo)
                            {
                                Trace.WriteLine(string.Format(
                                                    "CopyConfigs: Exception caught attempting to copy file: {0} {1}",
                                                    source_Copy_File_Location, e_File.Message));
                            }
                        }
                    }
                }
            }
        }

        private void SetupBasicUiModeView(int totalItems, double itemsPerRow)
        {
            PART_LifeCenterChrome.AllowMenu = false;

            IList<HostedApplicationInfo> restoredHostedApps = new List<HostedApplicationInfo>();
            HostedApplicationInfo appInfo;
            foreach (HostedApplicationInfo applicationInfo in AmsRuntimeMgr.HostedAppColl)
            {
                // Each app group stays as loaded unless the split below changes it.
                appInfo = applicationInfo as HostedApplicationInfo;

                if (appInfo.CarouselAppGroup == MultiCarouselGroup.Restored)
                {
                    restoredHostedApps.Add(appInfo);
                }
            }
            // Only when every app is still in the Restored group, meaning no row has been assigned
            // yet, are the apps split into thirds in collection order. Otherwise the saved rows
            // are kept and only the Restored apps are put in the middle row.
            if (restoredHostedApps.Count == AmsRuntimeMgr.HostedAppColl.Count)
            {
                int i;
                for (i = 0; i < itemsPerRow; i++)
                {
                    AmsRuntimeMgr.HostedAppColl[i].CarouselAppGroup = MultiCarouselGroup.TopMulti;
                }

                // Worked example: 8 apps gives 8 / 3 = 2.67, which rounds to 3. Indices 0 to 2 go
                // to the top row, 3 to 5 to the middle row, and 6 to 7 to the bottom row. With 10
                // apps the rounded value is also 3, so the bottom row gets indices 6 to 9.
                for (i = Convert.ToInt32(itemsPerRow); i < itemsPerRow * 2; i++)
                {
                    AmsRuntimeMgr.HostedAppColl[i].CarouselAppGroup = MultiCarouselGroup.Middle;
                }

                for (i = Convert.ToInt32(itemsPerRow) * 2; i < totalItems; i++)
                {
                    AmsRuntimeMgr.HostedAppColl[i].CarouselAppGroup = MultiCarouselGroup.Bottom;
                }
            }
            else
            {
                foreach (HostedApplicationInfo hostedApplicationInfo in restoredHostedApps)
                {
                    appInfo = hostedApplicationInfo;
                    appInfo.CarouselAppGroup = MultiCarouselGroup.Middle;
                }
            }

            _topAppCollectionViewSource =
                                new CollectionViewSource() { Source = AmsRuntimeMgr.HostedAppColl };
            _topAppCollectionViewSource.Filter += new FilterEventHandler(FilterTopCarouselItems);
            _topAppCollectionViewSource.SortDescriptions.Add(
                new SortDescription("MultiCollectionIndex", ListSortDirection.Ascending));

            _midAppCollectionViewSource =
                                new CollectionViewSource() { Source = AmsRuntimeMgr.HostedAppColl };
            _midAppCollectionViewSource.Filter += new FilterEventHandler(FilterMidCarouselItems);
            _midAppCollectionViewSource.SortDescriptions.Add(
                new SortDescription("MultiCollectionIndex", ListSortDirection.Ascending));

            _botAppCollectionViewSource =
                                new CollectionViewSource() { Source = AmsRuntimeMgr.HostedAppColl };
            _botAppCollectionViewSource.Filter += new FilterEventHandler(FilterBotCarouselItems);
            _botAppCollectionViewSource.SortDescriptions.Add(
                new SortDescription("MultiCollectionIndex", ListSortDirection.Ascending));

            TouchCarouselTop.ItemsSource = _topAppCollectionViewSource.View;
            TouchCarouselMiddle.ItemsSource = _midAppCollectionViewSource.View;
            TouchCarouselBottom.ItemsSource = _botAppCollectionViewSource.View;
            TouchCarouselSingle.ItemsSource = _ultimateAappCollectionViewSource.View;

            if (UserInterfaceOverridesAndCustomizations.CarouselRowMode ==
                  CarouselRowMode.One)
            {
                SingleCarousel.Visibility = Visibility.Visible;
                MultiCarousel.Visibility = Visibility.Collapsed;
            }
            else
            {
                SingleCarousel.Visibility = Visibility.Collapsed;
                MultiCarousel.Visibility = Visibility.Visible;
            }
        }

        private void OnMultiCarouselDraggedItemDropped(object sender, RoutedEventArgs e)
        {
            UpdateAppSettingIndexToReflectCarouselOrder();
        }

        private static void FilterTopCarouselItems(object sender, FilterEventArgs e)
        {
            HostedApplicationInfo hostedAppInfo = e.Item as HostedApplicationInfo;
            if (hostedAppInfo != null)
            {
                // Items that are not HostedApplicationInfo keep the default Accepted value.
                e.Accepted = hostedAppInfo.Ams.CarouselAppGroup ==
                             MultiCarouselGroup.TopMulti;
            }
        }
        private static void FilterMidCarouselItems(object sender, FilterEventArgs e)
        {
            HostedApplicationInfo hostedAppInfo = e.Item as HostedApplicationInfo;
            if (hostedAppInfo != null)
            {
                e.Accepted = hostedAppInfo.Ams.CarouselAppGroup ==
                             MultiCarouselGroup.Middle;
            }
        }
        private static void FilterBotCarouselItems(object sender, FilterEventArgs e)
        {
            HostedApplicationInfo hostedAppInfo = e.Item as HostedApplicationInfo;
            if (hostedAppInfo != null)
            {
                e.Accepted = hostedAppInfo.Ams.CarouselAppGroup ==
                             MultiCarouselGroup.Bottom;
            }
        }

        /// <summary>
        /// Hosting is switched off for the duration of a display change. DisplayResolutionChanged
        /// supplies the matching enable, and the two are paired through the disable count.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanging(object sender, EventArgs e)
        {
            //display resolution is clean at this momemt, we can here to check one more time that the display set isn't extended.
            if (Screen.AllScreens.Length > 1 &&
                !UserInterfaceOverridesAndCustomizations.IgnoreExtendedMonitorSetting)
            {
                ShowExtendedMonitorMessage();
            }
            else
            {
                if (bUsingExtendedMonitor)
                {
                    ShowExtendedMonitorMessage();
                }
                DisableHostingApplications();
            }
        }

        private void DisplayResolutionChanged(object sender, EventArgs e)
        {
            //display resolution is clean at this momemt, we can here to check one more time that the display set isn't extended.
            if (Screen.AllScreens.Length > 1 &&
                !UserInterfaceOverridesAndCustomizations.IgnoreExtendedMonitorSetting)
            {
                ShowExtendedMonitorMessage();
            }
            else
            {
                if (bUsingExtendedMonitor)
                {
                    ShowExtendedMonitorMessage();
                }
                EnableHostingApplications();
            }

            // A turn of the primary display to or from portrait shows or removes the rotated-display
            // message; the panel is turned a quarter so it reads along the landscape screen.
            bool inLandScapeMode = Screen.PrimaryScreen.Bounds.Width >= Screen.PrimaryScreen.Bounds.Height;
            if (inLandScapeMode == bDisplayRotated)
            {
                if (displayResolutionMesgPanel == null)
                {
                    displayResolutionMesgPanel = new DisplayResolutionMesgPanel();
                }
                displayResolutionMesgPanel.PrepareToShow(90);
                ShowPlatformDisplayOrientationMessage(inLandScapeMode, displayResolutionMesgPanel);
            }
        }
        DisplayResolutionMesgPanel displayResolutionMesgPanel;

        /// <summary>
        /// Each call adds one to the disable count, which EnableHostingApplications must undo. The
        /// flag cleared here makes AddToHostedApplicationsRunning ignore state-change events while
        /// hosting is off, so apps are not re-added behind the block layer.
        /// </summary>
        private void DisableHostingApplications()
        {
            _counterForDisableHostApplicationRequest++;
            HostedApplicationsRunning.Clear();
            AppsHost.ItemsSource = null;
            AppsHost.Items.Clear();
            _bCanAddToHostedApplicationsRunning = false;
            UpdateLayout();
        }
        /// <summary>
        /// Disable requests nest and are counted. Only the enable that brings the count back to
        /// zero re-hosts the apps. For example, if an extended monitor and a DWM change both
        /// disable, the count is 2; the first enable leaves it at 1 and the apps stay off. An
        /// enable that arrives with the count already at zero is ignored.
        /// </summary>
        private void EnableHostingApplications()
        {
            if (_counterForDisableHostApplicationRequest == 0)
                return;
            _counterForDisableHostApplicationRequest--;
            if (_counterForDisableHostApplicationRequest > 0)
                return;

            this.Arrange(new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));
            this.Measure(new System.Windows.Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));

            // ItemsSource is re-attached before the running apps are added back, so every added
            // app gets a container in AppsHost.
            AppsHost.ItemsSource = HostedApplicationsRunning;
            this.UpdateLayout();
            ResetAppTileDimensions();
            double aspectRatio = AppTileDimensions.AspectRatioDivisor;
            // This flag must be set before the loop below, because AddToHostedApplicationsRunning
            // refuses to add while it is false.
            _bCanAddToHostedApplicationsRunning = true;

            foreach (HostedApplicationInfo hostedApp in AmsRuntimeMgr.HostedAppColl)
            {
                // The running flag is refreshed from the info view, because apps may have started
                // or stopped while hosting was off.
                hostedApp.IsRunning = hostedApp.InfoViewControl.IsRunning;
                if (hostedApp.IsRunning)
                {
                    AddToHostedApplicationsRunning(hostedApp);
                }
            }
            AppsHost.UpdateLayout();
            UpdateLayout();
        }

        private void ResetAppTileDimensions()
        {
            if (UserInterfaceOverridesAndCustomizations.UseMaxInteractiveSize)
            {
                AppTileDimensions.UseMaxWideSize = true;
            }
            AppTileDimensions.AnchorBarHeight = PART_LifeCenterChrome.AnchorBarActualHeight;
            AppTileDimensions.BottomBarHeight = BottomBar.ActualHeight;
            // Initialized is cleared after the new bar heights are stored. WideWidth is then read;
            // its value is not used.
            AppTileDimensions.Initialized = false;
            double dummy = AppTileDimensions.WideWidth;
        }
        #region Handle Dragging Hosted Apps by Messages
        void OnAlertAction(object sender, AlertActionEventArgs e)
        {
            if (e.TsAction != null)
            {
                if (e.TsAction.Task == TsTask.Open)
                {
                    WriteActionAndLaunchHostedApp(e.TsAction);
                }
                // A close request is answered Yes whether or not the app was found.
                if (e.TsAction.Task == TsTask.Close)
                {
                    HostedApplicationInfo hostedApp = AmsRuntimeMgr.FindHostedApplicationInfo(e.TsAction.AppId);
                    if (hostedApp != null)
                    {
                        hostedApp.Close(Properties.Settings.Default.CloseTimeBeforeKill);
                    }
                    e.TsAction.Response = UserResponse.Yes;
                    MessageResponseManager.OnWritingMessage(e.TsAction);
                }
                if (e.TsAction.Task == TsTask.Create)
                {
                    e.TsAction.Response = UserResponse.Yes;
                    MessageResponseManager.OnWritingMessage(e.TsAction);
                }
            }
        }

        public void WriteActionAndLaunchHostedApp(TsAction action)
        {
            bool activateAfterLaunch = true;
            HostedApplicationInfo hostedApp = AmsRuntimeMgr.FindHostedApplicationInfo(action.AppId);
            if (hostedApp != null)
            {
                MessageResponseManager.WritingMessage(action);
                LaunchHostedAppFromAppId(action.AppId, activateAfterLaunch);
            }
        }

        public void LaunchHostedAppFromAppId(string appId, bool activateAfterLaunch, bool launchToLargeView = false)
        {
            HostedApplicationInfo hostedApp = AmsRuntimeMgr.FindHostedApplicationInfo(appId);
            if (hostedApp != null)
            {
                hostedApp.Launch(activateAfterLaunch, launchToLargeView);
            }
        }

        void OnDragRegionAutoScrollStarted(object o2, RoutedEventArgs e)
        {
            SendMessagesForAutoScroll();
        }
        void OnDragOrScrollCompleted(object o2, EventArgs e)
        {
            SendMessagesForAutoScroll();
        }

        private void SendMessagesForAutoScroll()
        {
            foreach (HostedApplicationInfo hostedApplication in HostedApplicationsRunning)
            {
                hostedApplication.IsScrolling = false;
                SetOnOffScreenAndSendMessageForAppsHostItem(hostedApplication);
            }
        }

        private void SetOnOffScreenAndSendMessageForAppsHostItem(HostedApplicationInfo hostedApplication)
        {
            FrameworkElement container = AppsHost.ItemContainerGenerator.ContainerFromItem(hostedApplication) as FrameworkElement;
            if (container != null)
            {
                double leftItem = Canvas.GetLeft(container);
                double wItem = container.ActualWidth;
                double wCanvasHost = AppsHost.ActualWidth;
                // A tile counts as on screen while any part of it overlaps the host width. With a
                // 400 wide tile and a 1920 wide host, a left of -399 or 1919 is on screen, but a
                // left of -400 or 1920 is not.
                bool isOnScreen = (leftItem > -wItem) && (leftItem < wCanvasHost);

                SetOnOffScreenAndSendMessage(hostedApplication, isOnScreen);
            }
        }

        /// <summary>
        /// A message is posted only when the on-screen state actually changes. Repeated scroll
        /// events therefore do not flood the app with on-screen or off-screen messages.
        /// </summary>
        private static void SetOnOffScreenAndSendMessage(HostedApplicationInfo hostedApplication, bool willBeOnScreen)
        {
            if (willBeOnScreen != hostedApplication.IsOnScreen)
            {
                hostedApplication.IsOnScreen = willBeOnScreen;
                if (willBeOnScreen)
                {
                    AppNotifyMessages.PostAppVisualOnScreenMessage(hostedApplication.Handle);
                }
                else
                {
                    AppNotifyMessages.PostAppVisualOffScreenMessage(hostedApplication.Handle);
                }
            }
        }

        #endregion
        #region Command Handlers
        private void ControlWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes every overlay that is open.
            if (e.Key == Key.Escape)
            {
                if (_filtered)
                {
                    this.ExitFilterMode();
                }
                if (_graffitiShown)
                {
                    this.ExitGraffiti();
                }
                if (_quickLaunchShown)
                {
                    this.QuickLaunch_Hide_Executed(null, null);
                }
                if (_personalizeContainerShown)
                {
                    this.PersonalizeContainer_Hide_Executed(null, null);
                }
            }
        }

        private void ApplicationModeChanged(object sender, ApplicationModeChangedEventArgs args)
        {
            if (args != null)
            {
                switch (args.CurrentState)
                {
                    case ApplicationChromeState.Close:
                        // When an app closes out of large view, the remaining apps are shown
                        // again.
                        if (args.OldState == ApplicationChromeState.Large)
                        {
                            foreach (IHostedApplicationInfo hostedAppInfo in HostedApplicationsRunning)
                            {
                                if (args.OriginalSource != hostedAppInfo)
                                {
                                    ((HostedApplicationInfo)hostedAppInfo).IsHidden = false;
                                }
                            }
                        }
                        break;
                    case ApplicationChromeState.Minimized:
                        Action action = null;
                        IHostedApplicationInfo changedHostedApp = ((ApplicationChrome)args.OriginalSource).HostedApplicationInfo;
                        // Leaving large view shows the other apps at once. The changed app is
                        // shown after a 50 ms delay.
                        if (args.OldState == ApplicationChromeState.Large)
                        {
                            foreach (IHostedApplicationInfo hostedAppInfo in HostedApplicationsRunning)
                            {
                                if (hostedAppInfo != changedHostedApp)
                                {
                                    ((HostedApplicationInfo)hostedAppInfo).IsHidden = false;
                                }
                            }
                            // give a little delay to let drag and drop get re-registered
                            double delay = 50;  // milliseconds
                            if (action == null)
                            {
                                action = delegate()
                                {
                                    ((HostedApplicationInfo)changedHostedApp).IsHidden = false;
                                };
                            }
                            TsUtility.DelayExecute(delay, action);
                        }

                        AppNotifyMessages.PostAppInteractiveStateMessage(((ApplicationChrome)args.OriginalSource).HostedApplicationInfo.Handle, AppInteractiveStates.Open);
                        break;
                    case ApplicationChromeState.Wide:
                        if (args.OldState == ApplicationChromeState.Large)
                        {
                            foreach (IHostedApplicationInfo hostedAppInfo in HostedApplicationsRunning)
                            {
                                if (hostedAppInfo != null)
                                {
                                    ((HostedApplicationInfo)hostedAppInfo).IsHidden = false;
                                    AppNotifyMessages.PostHomeViewMessage(hostedAppInfo.Handle);
                                }
                            }
                        }
                        else
                        {
                            AppNotifyMessages.PostAppInteractiveStateMessage(((ApplicationChrome)args.OriginalSource).HostedApplicationInfo.Handle, AppInteractiveStates.Maximized);
                        }
                        break;
                    // Every other app is hidden, and every running app, the large-view one
                    // included, is told which app is in large view.
                    case ApplicationChromeState.Large:
                        IHostedApplicationInfo largeViewApp = ((ApplicationChrome)args.OriginalSource).HostedApplicationInfo;
                        foreach (IHostedApplicationInfo hostedAppInfo in HostedApplicationsRunning)
                        {
                            if (hostedAppInfo != largeViewApp)
                            {
                                ((HostedApplicationInfo)hostedAppInfo).IsHidden = true;
                            }
                            AppNotifyMessages.PostLargeViewMessage(hostedAppInfo.Handle, largeViewApp.Handle);
                        }
                        break;
                }
            }
        }

        private void OnCarouselTileClicked(object sender, CarouselTileClickedEventArgs args)
        {
            if (args.HostedAppInfo is HostedApplicationInfo)
            {
                HostedApplicationInfo hostedAppInfo = args.HostedAppInfo as HostedApplicationInfo;
                if (hostedAppInfo != null)
                {
                    hostedAppInfo.Launch(true, false);
                    // A native app runs outside the shell, so the shell minimizes to let it be
                    // seen.
                    if (hostedAppInfo.Ams.AmsType == AppType.Native)
                    {
                        LifeCenterCommands.MinimizeLifeCenter.Execute(null, null);
                    }
                }
            }

            // A tile click also closes the quick launch and personalize overlays.
            if (_quickLaunchShown)
            {
                this.QuickLaunch_Hide_Executed(null, null);
            }
            if (_personalizeContainerShown)
            {
                this.PersonalizeContainer_Hide_Executed(null, null);
            }
        }

        private void OnCanvasItemBaseAction(object sender, CanvasItemBaseActionEventArgs args)
        {
            if (args != null)
            {
                switch (args.ActionType)
                {
                    case CanvasItemActionType.Directive:
                        if ((bool)args.Parameters == true)
                        {
                            break;
                        }
                        else
                        { break; }
                    case CanvasItemActionType.Action:
                        if (args.CanvasItem is SmartletContent)
                        {
                            SmartletContent smartlet = args.CanvasItem as SmartletContent;
                            // Graffiti smartlets are matched by category name and open in the
                            // editor. Other smartlets run their action and then launch the target
                            // app.
                            if (smartlet.Category.Name == "Graffiti")
                            {
                                PerformGraffitiAction(smartlet);
                            }
                            else
                            {
                                TsAction action = args.Parameters as TsAction;
                                if (action != null)
                                {
                                    smartlet.OnExecute(action);
                                    WriteActionAndLaunchHostedApp(action);
                                }
                            }
                        }
                        break;
                    case CanvasItemActionType.Remove:
                        HostedApplicationInfo hostedApplicationInfo = args.CanvasItem as HostedApplicationInfo;
                        if (hostedApplicationInfo != null)
                        {
                            hostedApplicationInfo.Close(Properties.Settings.Default.CloseTimeBeforeKill);
                        }
                        else
                        {
                            SmartletContent smartlet = args.CanvasItem as SmartletContent;
                            if (smartlet != null)
                            {
                                smartlet.Remove();
                            }
                        }
                        break;
                }
            }
        }

        private void AmsRuntimeMgr_OnHostedAppInfoActionRequest(ICanvasItem sender, CanvasItemActionType request, object args)
        {
            switch (request)
            {
                case CanvasItemActionType.RequestActivate:
                    // The flag is true once layout is updated. Only then does the container have a
                    // width for centering.
                    if ((bool)args)// Layout updated
                    {
                        if (HostedApplicationsRunning.Contains((IHostedApplicationInfo)sender))
                        {
                            FrameworkElement container = AppsHost.ItemContainerGenerator.ContainerFromItem(sender) as FrameworkElement;
                            if (container != null)
                            {
                                double wItem = container.ActualWidth;
                                // This centres the tile in the fixed 1920 wide layout. For
                                // example, an 800 wide tile is scrolled to an offset of (1920 -
                                // 800) / 2 = 560.
                                PART_TouchCanvas.ScrollTo(sender, (1920 - wItem) / 2);

                                HostedApplicationInfo hostedApplicationInfo = sender as HostedApplicationInfo;
                                if (hostedApplicationInfo != null)
                                {
                                    bool isOnScreen = true;
                                    SetOnOffScreenAndSendMessage(hostedApplicationInfo, isOnScreen);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Background
        public void UpdateHandlerOnUpdateAmsConfigFile(String file)
        {
            Application.Current.Dispatcher.Invoke(
                (Action)delegate()
                {
                    AmsRuntimeMgr.GetSettingAndProcessIt(file);

                }, new object[0]);
        }

        /// <summary>
        /// A hosted application's request: a tile's app id launches that tile as a tap on it does,
        /// a web address opens as a web tile does; any other Action is dropped.
        /// </summary>
        public void RequestHandlerOnRequestReceived(RequestClass request)
        {
            Application.Current.Dispatcher.Invoke(
                (Action)delegate()
                {
                    string url;
                    if (AmsRuntimeMgr.FindHostedApplicationInfo(request.Action) != null)
                    {
                        LaunchHostedAppFromAppId(request.Action, true);
                    }
                    else if (UriValidator.ValidateAndStandardizeUrl(request.Action, out url))
                    {
                        AmsRuntimeMgr.OpenWebPage(url);
                    }
                }, new object[0]);
        }
        private void Test()
        {
        }
        private void CheckBackgroundList()
        {

        }
        #endregion Background 

        /// <summary>
        /// App state events are marshalled synchronously onto the UI thread, because they change
        /// HostedApplicationsRunning, which AppsHost is bound to.
        /// </summary>
        private void AmsRunTimeManagerHostedAppInfoStateChangedEvent(IHostedApplicationInfo sender)
        {
            Application.Current.Dispatcher.Invoke
            (
                (Action)delegate()
                {
                    var hostedAppInfo = sender as HostedApplicationInfo;
                    if (hostedAppInfo != null)
                    {
                        if (traceApp.TraceInfo)
                        {
                            Trace.WriteLine(hostedAppInfo.Caption + " :" + hostedAppInfo.State);
                        }
                        //transtion window:
                        if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic ||
                            UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexRx6)
                        {
                            // avoid conflicts: some apps open many windows on startup
                            if (transitionWindow == null ||
                                !transitionWindow.IsVisible)
                                transitionWindow = new AppTransitionWindow(hostedAppInfo, this._windowHandle);
                        }

                        switch (hostedAppInfo.State)
                        {
                            case HostedAppInfoState.StateLoading:
                                if (!hostedAppInfo.IsRunning)
                                {
                                    hostedAppInfo.IsRunning = true;
                                }
                                AddToHostedApplicationsRunning(hostedAppInfo);

                                if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic ||
                                    UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexRx6)
                                {
                                    hostedAppInfo.IsHidden = true;
                                    transitionWindow.Show();
                                    transitionWindow.FadeOut();
                                }

                                return;
                            case HostedAppInfoState.CreatedHidden:
                            case HostedAppInfoState.Init:
                                int idx = HostedApplicationsRunning.IndexOf(hostedAppInfo);
                                if (idx != -1)
                                {
                                    return;
                                }
                                // In plain Basic mode an app that starts hidden gets no tile. In
                                // BasicWithMagnetSupport it still does.
                                if (hostedAppInfo.State == HostedAppInfoState.CreatedHidden &&
                                    UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic)
                                {
                                    return;
                                }
                                if (!hostedAppInfo.IsRunning)
                                {
                                    hostedAppInfo.IsRunning = true;
                                }
                                AddToHostedApplicationsRunning(hostedAppInfo);
                                break;
                            case HostedAppInfoState.Stopped:
                                RemoveFromHostedApplicationsRunning(hostedAppInfo);
                                hostedAppInfo.IsRunning = false;
                                break;
                            case HostedAppInfoState.Closed:
                                if (HostedApplicationsRunning.IndexOf(hostedAppInfo) != -1)
                                {
                                    hostedAppInfo.IsRunning = false;
                                    RemoveFromHostedApplicationsRunning(hostedAppInfo);
                                }
                                if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic ||
                                    UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexRx6)
                                {
                                    transitionWindow.FadeIn();
                                }
                                break;
                            case HostedAppInfoState.InfoViewReady:
                                // The order matters: the hosted window is made topmost and a
                                // popup, it is owned by the shell, and only then is it told it is
                                // attached.
                                MakeWindowTopmostStyle(hostedAppInfo.Handle);
                                MakeWindowStylePopup(hostedAppInfo.Handle);
                                SetWindowOwner(hostedAppInfo.Handle, this._windowHandle);
                                AppNotifyMessages.PostAppAttachedMessage(hostedAppInfo.Handle);
                                hostedAppInfo.PrepareToRestore();
                                if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic ||
                                    UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexRx6)
                                {
                                    transitionWindow.FadeIn();
                                    // The short delay lets the transition fade start before the
                                    // app is shown again.
                                    double delay = 10;  // milliseconds
                                    Action action = delegate()
                                    {
                                        hostedAppInfo.IsHidden = false;
                                    };
                                    TsUtility.DelayExecute(delay, action);
                                }
                                break;
                        }
                    }
                }, new object[0]
            );
        }

        private void AddToHostedApplicationsRunning(HostedApplicationInfo hostedAppInfo)
        {
            Win32.Win32.BringWindowToTop(this._windowHandle);
            // Duplicates are ignored. Nothing is added while hosting is disabled or DWM
            // composition is off, so the running list stays empty while blocked. The shell is
            // still brought to top in every case.
            if (HostedApplicationsRunning.Contains(hostedAppInfo) == false && _bCanAddToHostedApplicationsRunning && DwmCompositionHelper.Enabled)
            {
                HostedApplicationsRunning.Add(hostedAppInfo);
            }
        }
        private void RemoveFromHostedApplicationsRunning(HostedApplicationInfo hostedAppInfo)
        {
            Win32.Win32.BringWindowToTop(this._windowHandle);
            if (HostedApplicationsRunning.Contains(hostedAppInfo))
            {
                // must be an HostedApplication
                HostedApplicationsRunning.Remove(hostedAppInfo);
            }
        }

        private static void MakeWindowTopmostStyle(IntPtr handle)
        {
            // Windows that do not respond are skipped, so a hung app is not touched.
            if (Win32.Win32.CanWindowRespond(handle) == false)
                return;
            // Get existing styles
            int oldExtendedWindowStyle = Win32.Win32.GetWindowLong(handle, Win32.Win32.GWL_EXSTYLE);

            // If we don't already have WS_EX_TOPMOST as part of the style
            if ((oldExtendedWindowStyle & (int)Win32.Win32.WS_EX_TOPMOST) != (int)Win32.Win32.WS_EX_TOPMOST)
            {
                // Changing the style bit alone does not move the window in the z-order.
                // SetWindowPos with HWND_TOPMOST (-1) does, and SWP_FRAMECHANGED applies the new
                // style.
                int newExtendedWindowStyle = oldExtendedWindowStyle | (int)Win32.Win32.WS_EX_TOPMOST;
                Win32.Win32.SetWindowLongPtr(handle, Win32.Win32.GWL_EXSTYLE, new IntPtr(newExtendedWindowStyle));
                // Set it as topmost
                Win32.Win32.SetWindowPos(handle, (IntPtr)(-1), 0, 0, 0, 0, Win32.Win32.SWP_NOMOVE | Win32.Win32.SWP_NOSIZE | Win32.Win32.SWP_FRAMECHANGED);
            }
        }

        private static void MakeWindowStylePopup(IntPtr handle)
        {
            if (Win32.Win32.CanWindowRespond(handle) == false)
                return;
            int oldWindowStyle = Win32.Win32.GetWindowLong(handle, Win32.Win32.GWL_STYLE);
            // The style is written only when WS_POPUP is missing. SWP_NOZORDER keeps the topmost
            // placement set just before.
            if ((oldWindowStyle & (int)Win32.Win32.WS_POPUP) != (int)Win32.Win32.WS_POPUP)
            {
                int newWindowStyle = oldWindowStyle | (int)Win32.Win32.WS_POPUP;
                Win32.Win32.SetWindowLong(handle, Win32.Win32.GWL_STYLE, newWindowStyle);
                // apply the changed frame style
                Win32.Win32.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, Win32.Win32.SWP_NOMOVE | Win32.Win32.SWP_NOSIZE | Win32.Win32.SWP_FRAMECHANGED | Win32.Win32.SWP_NOZORDER);
            }
        }

        private void SetWindowOwner(IntPtr hWnd, IntPtr parentHandle)
        {
            if (Win32.Win32.CanWindowRespond(hWnd) == false)
                return;

            // Setting GWL_HWNDPARENT makes the shell the owner window. An owned window stays above
            // its owner and is hidden while the owner is minimized. SWP_FRAMECHANGED makes the new
            // frame take effect.
            Win32.Win32.SetWindowLongPtr(hWnd, Win32.Win32.GWL_HWNDPARENT, parentHandle);
            Win32.Win32.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0,
                      Win32.Win32.SWP_NOMOVE | Win32.Win32.SWP_NOSIZE | Win32.Win32.SWP_NOZORDER | Win32.Win32.SWP_NOREDRAW | Win32.Win32.SWP_FRAMECHANGED);
        }

        private void ExitLifeCenter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.BlockWithWaitIndicator();
            TsUtility.DelayExecute(1000, this.Close);
            DoubleAnimation anim = new DoubleAnimation()
            {
                To = 0,
                Duration = System.TimeSpan.FromMilliseconds(2000),
                EasingFunction = new CubicEase()
                {
                    EasingMode = EasingMode.EaseOut
                }
            };
            // Clearing the animation after setting Opacity to 0 lets the local value hold. The
            // close is scheduled after 1000 ms, while the fade takes 2000 ms.
            anim.Completed += delegate(object s, EventArgs e1)
            {
                this.Opacity = 0;
                this.BeginAnimation(OpacityProperty, null);
            };
            this.BeginAnimation(OpacityProperty, anim);
        }

        private void MinimizeLifeCenter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MinimizeAndSendMessages();
        }

        /// <summary>
        /// The apps are hidden before the state change. Setting Minimized raises StateChanged,
        /// which then moves every app off screen and posts the Minimized notification.
        /// </summary>
        public void MinimizeAndSendMessages()
        {
            foreach (IHostedApplicationInfo hostedAppInfo in this.HostedApplicationsRunning)
            {
                ((HostedApplicationInfo)hostedAppInfo).IsHidden = true;
            }
            WindowState = WindowState.Minimized;
        }

        private void ExitFilterMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExitFilterMode();
        }

        private void DoFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SmartletCategory category = (SmartletCategory)e.Parameter;
            FilterBy(category);
        }

        private void SelectFromFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Filter mode is left first so the smartlet is moved back into SmartletHost. Only
            // after that can SmartletHost produce its container for BringToTop.
            ExitFilterMode();
            SmartletContent smartlet = (SmartletContent)e.Parameter;
            if (smartlet == null) return;
            // This centres the smartlet horizontally in the 1920 wide layout. For example, a 300
            // wide smartlet gets x = 810.
            double x = (1920 - smartlet.ActualWidth) / 2;
            PART_TouchCanvas.ScrollTo(smartlet, x, 500);
            DependencyObject container = SmartletHost.ItemContainerGenerator.ContainerFromItem(smartlet);
            SmartletHost.BringToTop(container);
            smartlet.ActivateAfterInitialized = true;
        }

        private void RemoveFromFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SmartletContent smartlet = (SmartletContent)(e.Parameter);
            FilteredItemContainer container = smartlet.TryFindParent<FilteredItemContainer>();
            if (container != null)
            {
                DoubleAnimation uiFadeOutAnim = new DoubleAnimation()
                {
                    To = 0,
                    Duration = System.TimeSpan.FromMilliseconds(250)
                };
                Storyboard.SetTarget(uiFadeOutAnim, container);
                Storyboard.SetTargetProperty(uiFadeOutAnim, new PropertyPath(UIElement.OpacityProperty));
                Storyboard storyboard = new Storyboard();
                storyboard.Children.Add(uiFadeOutAnim);
                storyboard.Completed += delegate(object s, EventArgs e1)
                {
                    // The item is removed only after the 250 ms fade. When the last filter
                    // category is gone, filter mode closes by itself.
                    FilterControl.Items.Remove(smartlet);
                    smartlet.Remove();
                    BindingOperations.ClearAllBindings(smartlet);
                    if (FilterControl.Filters.Count == 0)
                    {
                        ExitFilterMode();
                    }
                };
                storyboard.Begin();
            }
            else
            {
                // Without a container there is nothing to fade, so the item is removed at once.
                FilterControl.Items.Remove(smartlet);
                smartlet.Remove();
                BindingOperations.ClearAllBindings(smartlet);
                if (FilterControl.Filters.Count == 0)
                {
                    ExitFilterMode();
                }
            }
        }
        #region Uncategorized Commands
        private void EditPersonalize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion Uncategorized Commands

        private void SaveGraffiti_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExitGraffiti();
            GraffitiControl.Graffiti_Clear(this, new RoutedEventArgs());
        }

        private void CancelGraffiti_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExitGraffiti();
        }

        private void EditGraffiti_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PerformGraffitiAction(e.Parameter as SmartletContent);
        }
        private void PerformGraffitiAction(SmartletContent smartlet)
        {
            GraffitiControl.LoadedSmartlet = smartlet;
            GraffitiControl.Graffiti_LoadStrokes();
            LaunchGraffiti(false);
        }

        Boolean _quickLaunchShown = false;

        private void QuickLaunch_Show_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _quickLaunchShown = true;
            // Both basic carousels are hidden, because SetMainControlsVisibility only covers
            // TouchCarousel.
            this.MultiCarousel.Visibility = Visibility.Collapsed;
            this.SingleCarousel.Visibility = Visibility.Collapsed;
            SetMainControlsVisibility(false);
            QuickLaunchControl.Visibility = Visibility.Visible;
            DoubleAnimation anim = new DoubleAnimation();
            Storyboard.SetTarget(anim, QuickLaunchControl);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
            anim.To = 1;
            anim.Duration = TimeSpan.FromMilliseconds(200);
            Storyboard storyboard = new Storyboard() { Children = { anim } };
            storyboard.Begin();
        }

        private void QuickLaunch_Hide_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _quickLaunchShown = false;
            SetMainControlsVisibility(true);
            QuickLaunchControl.Visibility = Visibility.Collapsed;
            // Only Basic mode uses the single and multi carousels, so only there does hiding
            // restore the one that matches the row mode.
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic)
            {
            
                if (UserInterfaceOverridesAndCustomizations.CarouselRowMode ==
                      CarouselRowMode.One)
                {
                    SingleCarousel.Visibility = Visibility.Visible;
                }
                else
                {
                    MultiCarousel.Visibility = Visibility.Visible;
                }
            }
            DoubleAnimation anim = new DoubleAnimation();
            Storyboard.SetTarget(anim, QuickLaunchControl);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
            anim.To = 0;
            anim.Duration = TimeSpan.FromMilliseconds(100);
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(anim);
            storyboard.Completed += new EventHandler(QuickLaunchHide_Completed);
            storyboard.Begin();
        }

        private void BasicOneRow_Show_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.MultiCarousel.Visibility = Visibility.Collapsed;
            this.SingleCarousel.Visibility = Visibility.Visible;
            UserInterfaceOverridesAndCustomizations.CarouselRowMode = CarouselRowMode.One;
        }

        private void BasicThreeRow_Show_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.MultiCarousel.Visibility = Visibility.Visible;
            this.SingleCarousel.Visibility = Visibility.Collapsed;
            UserInterfaceOverridesAndCustomizations.CarouselRowMode = CarouselRowMode.Three;
        }

        bool _personalizeContainerShown = false;
        PersonalizeContainer _personalizeContainerControl;
        private void PersonalizeContainer_Show_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (QuickLaunchControl.Visibility == Visibility.Visible)
            {
                QuickLaunch_Hide_Executed(null, null);
            }
            WaitIndicatorElement.StartAnimationBlock(false, true);
            SetMainControlsVisibility(false);
            // The carousel stays visible behind the personalize panel, even though the other main
            // controls are hidden.
            TouchCarousel.Visibility = Visibility.Visible;

            _personalizeContainerShown = true;

            if (_personalizeContainerControl == null)
            {
                _personalizeContainerControl = new PersonalizeContainer();
            }

            // A null parameter opens the ManageTiles tab. Holding left Ctrl opens Advanced
            // instead.
            SettingsTab whichTab = (SettingsTab)(e.Parameter ?? SettingsTab.ManageTiles);
            
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                whichTab = SettingsTab.Advanced;
            }            
            _personalizeContainerControl.ShowTab(whichTab);
            _personalizeContainerControl.Visibility = Visibility.Visible;
            LazyLoadedPersonalizeContainer.Content = _personalizeContainerControl;
        }

        private void PersonalizeContainer_Hide_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // The panel is discarded on hide and built again on the next show.
            if (this._personalizeContainerControl != null)
            {
                this._personalizeContainerControl.Closing();
                this._personalizeContainerControl.Visibility = Visibility.Collapsed;
                BindingOperations.ClearAllBindings(_personalizeContainerControl);
                this._personalizeContainerControl = null;
                LazyLoadedPersonalizeContainer.Content = null;
            }
            // Built after the hide, when the Advanced tab has written its menu settings.
            RefreshMagicMenuAndFilterButtons();

            // The carousel order is written into the settings before they are saved.
            UpdateAppSettingIndexToReflectCarouselOrder();

            AmsRuntimeMgr.StoreManager.AppStoreSettings.Save();

            _personalizeContainerShown = false;
            PART_LifeCenterChrome.IsInModalView = false;
            if (UserInterfaceOverridesAndCustomizations.UiMode != UiMode.PelnoRexBasic)
            {
                PART_LifeCenterChrome.AllowMenu = true;
            }
            SetMainControlsVisibility(true);
        }

        public void SetTilePosition(AppManagementSetting ams)
        {
            // Basic mode has both the single carousel and the middle row, so both get the
            // position.
            if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic)
            {
                TouchCarouselSingle.SetTilePosition(ams, false);
                TouchCarouselMiddle.SetTilePosition(ams, true);
            }
            else
            {
                TouchCarousel.SetTilePosition(ams, false);
            }
        }

        /// <summary>
        /// The carousel views are sorted by these same indices, so writing 1000, 1100, 1200, ... in
        /// the current view order keeps the order the user sees. The 100 step leaves room between
        /// neighbours. The indices reach disk on the next AppStoreSettings.Save.
        /// </summary>
        private void UpdateAppSettingIndexToReflectCarouselOrder()
        {
            int index = 1000;
            if (this._ultimateAappCollectionViewSource != null)
            {
                foreach (HostedApplicationInfo hostedApp in this._ultimateAappCollectionViewSource.View)
                {
                    hostedApp.Ams.InitialCollectionIndex = index;
                    index += 100;
                }
            }

            if (this._topAppCollectionViewSource != null)
            {
                UpdateMultiCollectionIndices(this._topAppCollectionViewSource.View);
            }

            if (this._midAppCollectionViewSource != null)
            {
                UpdateMultiCollectionIndices(this._midAppCollectionViewSource.View);
            }

            if (this._botAppCollectionViewSource != null)
            {
                UpdateMultiCollectionIndices(this._botAppCollectionViewSource.View);
            }
        }

        /// <summary>
        /// Each row is numbered on its own, starting at 1000. For example, a row of three apps gets
        /// 1000, 1100 and 1200, whatever the other rows hold.
        /// </summary>
        private static void UpdateMultiCollectionIndices(ICollectionView collection)
        {
            int index = 1000;
            foreach (HostedApplicationInfo hostedApp in collection)
            {
                hostedApp.Ams.MultiCollectionIndex = index;
                index += 100;
            }
        }

        private void QuickLaunchHide_Completed(object sender, EventArgs e)
        {
            QuickLaunchControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The menu and filter buttons are rebuilt from scratch, so this can be called after every
        /// add or remove. Find and the filter buttons appear only while FilterDictionary has at
        /// least one category.
        /// </summary>
        void RefreshMagicMenuAndFilterButtons()
        {
            PART_LifeCenterChrome.MainMenuPopup.Menu.MenuItems.Clear();
            this.FilterControl.Filters.Clear();

            MagicMenuItem graffitiMenu = new MagicMenuItem()
            {
                Icon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/handwriting_icon.png")),
                ClickedIcon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/handwriting_icon_glow.png")),
                Text = (string)Application.Current.Resources["str_Graffiti"],
                MenuAction = MagicMenuAction.Graffiti,
                CloseMenuOnSelection = true
            };
            PART_LifeCenterChrome.MainMenuPopup.Menu.MenuItems.Add(graffitiMenu);

            if (Properties.Settings.Default.MagicMenuShowMiniApps)
            {
                MagicMenuItem videoMenu = new MagicMenuItem()
                    {
                        Icon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/sub_menu_videos.png")),
                        ClickedIcon = null,
                        Text = (string)Application.Current.Resources["str_Video"],
                        MenuAction = MagicMenuAction.Video,
                        CloseMenuOnSelection = true
                    };
                PART_LifeCenterChrome.MainMenuPopup.Menu.MenuItems.Add(videoMenu);

                MagicMenuItem photoMenu = new MagicMenuItem()
                    {
                        Icon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/sub_menu_photos.png")),
                        ClickedIcon = null,
                        Text = (string)Application.Current.Resources["str_Photo"],
                        MenuAction = MagicMenuAction.Photo,
                        CloseMenuOnSelection = true
                    };
                PART_LifeCenterChrome.MainMenuPopup.Menu.MenuItems.Add(photoMenu);
            }

            HostedApplicationInfo hostedApp = AmsRuntimeMgr.FindHostedApplicationInfo("f572aad0-8de8-4d2a-8947-5911ea8a8d65");
            // The Create submenu is added only when an app with this id is configured and the
            // setting allows it.
            if (hostedApp != null &&
                Properties.Settings.Default.MagicMenuShowCreateSubmenu)
            {
                MiniApp[] miniApps = new MiniApp[]{
                    new MiniApp()
                    {
                        Name=(string)Application.Current.Resources["str_QuickNote"],
                        Category=SmartletCategory.Note,
                        IconUri="Resources/Images/MagicMenu/sub_menu_notes.png"
                    },
                    new MiniApp()
                    {
                        Name=(string)Application.Current.Resources["str_QuickVideo"],
                        Category=SmartletCategory.Video,
                        IconUri="Resources/Images/MagicMenu/sub_menu_videos.png"
                    },
                    new MiniApp()
                    {
                        Name=(string)Application.Current.Resources["str_QuickPhoto"],
                        Category=SmartletCategory.Photo,
                        IconUri="Resources/Images/MagicMenu/sub_menu_photos.png"
                    }
                };
                MagicMenuItem createMenu = new MagicMenuItem()
                {
                    Icon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/new_icon.png")),
                    ClickedIcon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/new_icon_glow.png")),
                    Text = (string)Application.Current.Resources["str_Create"],
                    MenuAction = MagicMenuAction.Create,
                    CloseMenuOnSelection = false
                };
                foreach (MiniApp app in miniApps)
                {
                    MagicMenuItem item = new MagicMenuItem()
                    {
                        Icon = new BitmapImage(UriHelper.MakePackUri(app.IconUri)),
                        Category = (string)Application.Current.Resources["str_Create"],
                        Target = app.Category,
                        Text = app.Name,
                        MenuAction = MagicMenuAction.MiniApp,
                        CloseMenuOnSelection = true
                    };
                    createMenu.SubMenuItems.Add(item);
                }
                PART_LifeCenterChrome.MainMenuPopup.Menu.MenuItems.Add(createMenu);
            }

            MagicMenuItem findMenu = new MagicMenuItem()
            {
                Icon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/Find_icon.png")),
                ClickedIcon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/Find_icon_glow.png")),
                Text = (string)Application.Current.Resources["str_Find"],
                MenuAction = MagicMenuAction.Find,
            };
            if (this.FilterDictionary.Count > 0)
            {
                PART_LifeCenterChrome.MainMenuPopup.Menu.MenuItems.Add(findMenu);
            }
            MagicMenuItem backgroundMenu = new MagicMenuItem()
            {
                Icon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/background_icon.png")),
                ClickedIcon = new BitmapImage(UriHelper.MakePackUri("Resources/Images/MagicMenu/background_icon_glow.png")),
                Text = (string)Application.Current.Resources["str_Background"],
                MenuAction = MagicMenuAction.Background,
            };
            PART_LifeCenterChrome.MainMenuPopup.Menu.MenuItems.Add(backgroundMenu);

            if (this.FilterDictionary.Count > 0)
            {
                // use category dictionary to populate available filters.
                foreach (KeyValuePair<SmartletCategory, IList<SmartletContent>> pair in this.FilterDictionary)
                {
                    FilterControl.Filters.Add(pair.Key);
                }
            }
        }
        SmartletMgr _smartletMgr = null;
        void InitSmartletMgr()
        {
            _smartletMgr = new SmartletMgr(this);
            _smartletMgr.OnAddSmartlet += new AddSmartletEvent(SmartletMgrOnAddSmartlet);
            _smartletMgr.OnRemoveSmartlet += new RemoveSmartletEvent(SmartletMgrOnRemoveSmartlet);
            _smartletMgr.OnSmartletMgrMessage += new SmartletMessage(SmartletMgrOnSmartletMgrMessage);
            _smartletMgr.OnAllSmartletsLoaded += new AllSmartletsLoaded(SmartletMgr_OnAllSmartletsLoaded);
            _smartletMgr.InitSmartletComponents();
        }

        public void SmartletMgr_OnAllSmartletsLoaded()
        {
            _allStartupSmartletsLoaded = true;
        }

        #region Smartlet Mgr events

        public void SmartletMgrOnSmartletMgrMessage(MainAppProxyImpl sender, string cmdId, string cmdArgs)
        {
            if (sender != null)
            {
                Console.Write(cmdId + " " + cmdArgs);
            }
        }

        private void SmartletMgrOnRemoveSmartlet(object sender, FrameworkElement element)
        {
            // Invoke is synchronous, so the item is gone from SmartletHost before the canvas
            // extents are updated.
            this.Dispatcher.Invoke(
                (Action)delegate()
                {
                    // the item may not be there in here, in the case of tile removal, the item has already been removed.
                    // the item gets notified to clean up when it receives Unload event.
                    if (SmartletHost.Items.IndexOf(element) != -1)
                    {
                        SmartletHost.Items.Remove(element);
                        BindingOperations.ClearAllBindings(element);
                    }
                    SmartletContent item = (SmartletContent)element;
                    item.NotifyUnloaded();

                    SmartletCategory cat = item.Category;
                    if (this.FilterDictionary.ContainsKey(cat))
                    {
                        // remove the exact item
                        FilterDictionary[cat].Remove(item);
                        // if the category is empty, remove the category
                        if (FilterDictionary[cat].Count == 0)
                        {
                            // There may not be any more of this category in the dictionary, tidy the filter list up here:
                            FilterDictionary.Remove(cat);
                        }
                    }
                    RefreshMagicMenuAndFilterButtons();
                }, new object[0]);
            PART_TouchCanvas.UpdateExtents();

        }

        private bool SmartletMgrOnAddSmartlet(SmartletContent smartletContent, Point position, bool pointIsScreen)
        {
            bool bRet = false;
            // Invoke is synchronous, so bRet is set before it is returned.
            this.Dispatcher.Invoke(
                (Action)delegate()
                {
                    // Opacity starts at 0 before the item is added, so it does not appear before
                    // the fade-in.
                    smartletContent.Opacity = 0;
                    SmartletHost.Items.Add(smartletContent);
                    if (pointIsScreen)
                    {
                        // center the smartlet on the screen-space position
                        smartletContent.UpdateLayout();
                        position.X -= smartletContent.ActualWidth / 2;
                        position.Y -= smartletContent.ActualHeight / 2;
                        SetSmartletPosition(position, smartletContent);
                    }
                    else
                    {
                        smartletContent.Left = position.X;
                        smartletContent.Top = position.Y;
                    }
                    DoubleAnimation anim = new DoubleAnimation()
                    {
                        From = 0,
                        To = 1,
                        Duration = System.TimeSpan.FromMilliseconds(750)
                    };
                    Storyboard.SetTarget(anim, smartletContent);
                    Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
                    Storyboard storyboard = new Storyboard();
                    storyboard.Children.Add(anim);
                    storyboard.Begin();
                    bRet = true;
                }, new object[0]);
            PART_TouchCanvas.UpdateExtents();
            SmartletCategory cat = smartletContent.Category;
            if (FilterDictionary.ContainsKey(cat))
            {
                FilterDictionary[cat].Add(smartletContent);
            }
            else
            {
                FilterDictionary.Add(cat, new List<SmartletContent>() { smartletContent });
            }
            RefreshMagicMenuAndFilterButtons();
            // The sound and the alert are skipped during startup loading, so already saved
            // smartlets raise neither.
            if (_allStartupSmartletsLoaded)
            {
                SoundManager.PlaySound(SoundEvent.NewContent);
            }
            if (_allStartupSmartletsLoaded &&
                Properties.Settings.Default.SmartletAlertsEnabled)
            {
                AlertMessage message = new AlertMessage();
                message.AlertAction = null;
                // The alert expires 60 seconds after creation.
                message.Expiration = System.DateTime.UtcNow + System.TimeSpan.FromSeconds(60);
                message.Priority = AlertPriority.High;
                message.Content = (string)Application.Current.Resources["str_ANewMagnetHasBeenCreated"];
                message.Title = (string)Application.Current.Resources["str_CreateMagnet"];
                message.IconPath = (StreamGeometry)Application.Current.Resources["Icon_CircleCheck"];
                message.FullName = "SmartletAlert";
                PART_LifeCenterChrome.SpawnAnAlert(message);
            }
            return bRet;
        }

        /// <summary>
        /// Convert screen coordinates into virutal screen space so the smartlet is placed where:
        /// The upper-left corner of the window is the upper-left corner
        /// of the canvas and thereafter takes the proper coordinates
        /// relative to the screen
        /// </summary>
        /// <param name="screenPosition"></param>
        /// <param name="smartlet"></param>
        public void SetSmartletPosition(Point screenPosition, SmartletContent smartlet)
        {
            Point pointInTouchCanvas = PART_TouchCanvas.PointFromScreen(screenPosition);
            // The canvas scroll offset is subtracted. For example, a point at x 500 in the canvas
            // view with ScrollPosition 300 is stored as Left 200.
            pointInTouchCanvas.X -= PART_TouchCanvas.ScrollPosition;

            smartlet.Left = pointInTouchCanvas.X;
            smartlet.Top = pointInTouchCanvas.Y;
        }
        #endregion Smartlet Mgr events


        #region HostedApp visiblity

        /// <summary>
        /// This sets the hidden state on both the hosted apps and the smartlets.
        /// </summary>
        private void HideHostedAppsVisibility(Boolean hideFlag)
        {
            SmartletContent smartletContent;

            if (HostedApplicationsRunning != null)
            {
                foreach (IHostedApplicationInfo hostedApplicationInfo in HostedApplicationsRunning)
                {
                    if (hostedApplicationInfo != null)
                    {
                        ((HostedApplicationInfo)hostedApplicationInfo).IsHidden = hideFlag;
                    }
                }
            }

            if (SmartletHost != null)
            {
                foreach (object obj in SmartletHost.Items)
                {
                    smartletContent = obj as SmartletContent;
                    if (smartletContent != null)
                    {
                        smartletContent.SmartletStrategy.IsHidden = hideFlag;
                    }
                }
            }
        }
        #endregion Smartlet Visibility

        internal void GoToDesktop()
        {
            MinimizeAndSendMessages();
        }

        internal void PrepareToClose()
        {
        }

        internal void Reactivate()
        {
            Activate();
            WindowState = WindowState.Maximized;
        }

        internal void CreateAllWindows()
        {
            this.Visibility = Visibility.Visible;
        }

        internal void StartupNavigate(string p)
        {
        }

        public bool HasLanguageChangedSinceLastRun()
        {
            SmartCenterApp app = (SmartCenterApp)Application.Current;
            string lastLanguageCountry = AmsRuntimeMgr.StoreManager.AppStoreSettings.LastLanguageCountry;
            string currentCulture = app.SmartCenterLocalizationCulture;
            // A null saved value, as on the first run, counts as no change. The comparison ignores
            // case.
            if (lastLanguageCountry != null)
            {
                return !currentCulture.Equals(lastLanguageCountry, StringComparison.InvariantCultureIgnoreCase);
            }
            return false;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (UserInterfaceOverridesAndCustomizations.SuppressAutomation)
            {
                return new _FakeWindowsPeer(this);
            }
            else
            {
                return new WindowAutomationPeer(this);
            }
        }
        private void ForceProcessesClosedByName(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            foreach (Process p in processes)
            {
                try
                {
                    // Reading MainModule can throw, for example for processes of another bitness
                    // or with higher rights. Such processes are traced and skipped.
                    if (p.MainModule != null)
                    {
                        string fileName = p.MainModule.FileName.ToLower();
                        // Only processes whose executable lies under a pelnorex folder are
                        // closed. The path is lower-cased, so the match ignores case.
                        if (fileName.Contains(@"\mellador\pelnorex\"))
                        {
                            ForceProcessClosed(p);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (traceProcessManager.TraceWarning)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
        }
        private void ForceProcessClosed(Process p)
        {
            // A graceful close is tried first. Kill is used only when no close message could be
            // sent. Close then releases the Process handle and does not end the process.
            bool bClosed = p.CloseMainWindow();
            if (!bClosed)
            {
                p.Kill();
            }
            p.Close();
        }
        private void CloseAllProcessesNonAttach(
            System.Collections.ObjectModel.ObservableCollection<AppManagementSetting> hostedAppCollection)
        {
            foreach (AppManagementSetting appManagementSetting in hostedAppCollection)
            {
                if (!appManagementSetting.AllowAttach)
                {
                    // Processes are matched by executable name without extension. For example, an
                    // AppPath ending in Notes.exe matches processes named Notes.
                    ForceProcessesClosedByName(Path.GetFileNameWithoutExtension(appManagementSetting.AppPath));
                }
            }
        }

        private class _FakeWindowsPeer : WindowAutomationPeer
        {
            public _FakeWindowsPeer(Window window)
                : base(window)
            {
            }

            /// <summary>
            /// No children are reported, so automation clients see only the window itself.
            /// </summary>
            protected override List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }
        }

        private enum APPCOMMANDS : int
        {
            MEDIA_PLAY = 46,
            MEDIA_PAUSE = 47,
            MEDIA_PLAY_PAUSE = 14,
            MEDIA_STOP = 13,
            MEDIA_FASTFORWARD = 49,
            MEDIA_REWIND = 50,
            MEDIA_NEXTTRACK = 11,
            MEDIA_PREVIOUSTRACK = 12,
            MEDIA_VOLUME_DOWN = 9,
            MEDIA_VOLUME_UP = 10,
            MEDIA_VOLUME_MUTE = 8,
        }
    }
}
