using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

using ixvevo.SmartCenter.Win32;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.AmsCollectionManager;

using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.InfoViews;
using WinSATDetails;
using MediaControlCtl;
using Microsoft.Win32;

namespace ixvevo.SmartCenter.Windows
{
    // ControlWindow is the Main Window that hosts the Scroller and house buttons to
    // Home, and Shutdown the SmartCenter app.
    public partial class ControlWindow : Window
    {
        private static readonly TraceSwitch traceWin32 = new TraceSwitch("Win32", "Win32 calls tracing", "0");  // Win32 Info=3
        private static readonly TraceSwitch traceWM_SHNOTIFY = new TraceSwitch("WM_SHNOTIFY", "WM_SHNOTIFY tracing", "0");  // WM_SHNOTIFY Info=3

        // Multimedia key definitions
        private enum APPCOMMANDS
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
            MEDIA_VOLUME_MUTE = 8
        }

        private const int SC_RESTORE = 0xf120;
        private const int SC_SCREENSAVE = 0xf140;
        private const int WM_APPCOMMAND = 0x0319;
        private const int WM_SHNOTIFY = 0x0401;

        public static readonly RoutedEvent BeforeWindowMinimizeEvent = EventManager.RegisterRoutedEvent(
            "BeforeWindowMinimize", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent BeforeWindowRestoreEvent = EventManager.RegisterRoutedEvent(
            "BeforeWindowRestore", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent CloseVisibleTileAppEvent = EventManager.RegisterRoutedEvent(
            "CloseVisibleTileApp", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent GoLargeViewEvent = EventManager.RegisterRoutedEvent(
            "GoLargeView", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent MinimizedWindowEvent = EventManager.RegisterRoutedEvent(
            "MinimizedWindow", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent NormalWindowEvent = EventManager.RegisterRoutedEvent(
            "NormalWindow", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent PostGoHomeEvent = EventManager.RegisterRoutedEvent(
            "PostGoHome", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent PreGoHomeEvent = EventManager.RegisterRoutedEvent(
            "PreGoHome", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent ShowDwmGoHomeEvent = EventManager.RegisterRoutedEvent(
            "ShowDwmGoHome", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public static readonly RoutedEvent ScreenResolutionChangedEvent = EventManager.RegisterRoutedEvent(
            "ScreenResolutionChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ControlWindow));

        public event RoutedEventHandler ScreenResolutionChanged
        {
            add { AddHandler(ScreenResolutionChangedEvent, value); }
            remove { RemoveHandler(ScreenResolutionChangedEvent, value); }
        }

        public event RoutedEventHandler CloseVisibleTileApp
        {
            add { AddHandler(CloseVisibleTileAppEvent, value); }
            remove { RemoveHandler(CloseVisibleTileAppEvent, value); }
        }

        public event RoutedEventHandler PreGoHome
        {
            add { AddHandler(PreGoHomeEvent, value); }
            remove { RemoveHandler(PreGoHomeEvent, value); }
        }

        public event RoutedEventHandler PostGoHome
        {
            add { AddHandler(PostGoHomeEvent, value); }
            remove { RemoveHandler(PostGoHomeEvent, value); }
        }

        public event RoutedEventHandler ShowDwmGoHome
        {
            add { AddHandler(ShowDwmGoHomeEvent, value); }
            remove { RemoveHandler(ShowDwmGoHomeEvent, value); }
        }

        public event RoutedEventHandler GoLargeView
        {
            add { AddHandler(GoLargeViewEvent, value); }
            remove { RemoveHandler(GoLargeViewEvent, value); }
        }

        public event RoutedEventHandler MinimizedWindow
        {
            add { AddHandler(MinimizedWindowEvent, value); }
            remove { RemoveHandler(MinimizedWindowEvent, value); }
        }

        public event RoutedEventHandler BeforeWindowMinimize
        {
            add { AddHandler(BeforeWindowMinimizeEvent, value); }
            remove { RemoveHandler(BeforeWindowMinimizeEvent, value); }
        }

        public event RoutedEventHandler BeforeWindowRestore
        {
            add { AddHandler(BeforeWindowRestoreEvent, value); }
            remove { RemoveHandler(BeforeWindowRestoreEvent, value); }
        }

        public event RoutedEventHandler NormalWindow
        {
            add { AddHandler(NormalWindowEvent, value); }
            remove { RemoveHandler(NormalWindowEvent, value); }
        }

        [DllImport("user32.dll")]
        public static extern bool SetProp(IntPtr hWnd, String lpString, IntPtr hData);

        private readonly SmartCenterApp _smartCenterApp;
        public IntPtr WindowHandle { get; set; }
        public IntPtr PersonalizeWindowHandle { get; set; }
        public bool CloseRequested { get; set; }

        // Provides access to our containing application class.
        public AmsCollectionManager.AmsCollectionManager AmsCollectionManager { get; set; }
        public Size UltimateTileSize
        {
            get { return _ultimateTileSize; }
        }
        private Size _ultimateTileSize = new Size(1190, 669);
        public Size ClassicBasicTileSize
        {
            get { return _classicBasicTileSize; }
        }
        private Size _classicBasicTileSize = new Size(641, 640);
        private MediaDeviceDetection _mediaDeviceDetection;
        private bool personalizeButtonHiddenByRegistry;
        Win32.Win32.WTSSessionChangeHandler wtsSession = null;
        private Dictionary<int, Point> TouchIdPoint = new Dictionary<int, Point>();

        #region ctor

        // ctor
        public ControlWindow()
        {
            // always call this first to tell WPF to create all the components specified in XAML
            InitializeComponent();

            // check whether the PersonalizeButton was hidden by registry key
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Velvito-Calmelix\TALSALIA\SmartCenter");
            if (rk != null)
            {
                object value = rk.GetValue("HidePersonalizeButton");
                if (value != null)
                {
                    String hidePersonalizeButtonValue = value as String;
                    if (hidePersonalizeButtonValue != null)
                    {
                        if (hidePersonalizeButtonValue.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                        {
                            personalizeButtonHiddenByRegistry = true;
                            PersonalizeButton.Visibility = Visibility.Collapsed;
                            PersonalizeButtonFrame.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                rk.Close();
            }

            // We'll reference the SmartCenterApp Singleton quite often.
            _smartCenterApp = Application.Current as SmartCenterApp;

            // Assign event handler for after window content is composed.
            Loaded += ControlWindow_Loaded;

            Closing += ControlWindow_Closing;
            StateChanged += ControlWindow_StateChanged;

            ApplyBackgroundPicture(_smartCenterApp.SmartCenterSettings.BackgroundPicture);

            try
            {
                InitializeWinSATGraphics();
            }
            catch (FileNotFoundException ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        #endregion ctor

        #region ControlWindow Event Handler

        #region Loaded

        // Hook things up after Control Window content is composed.
        private void ControlWindow_Loaded(object sender, RoutedEventArgs e)
        {
            wtsSession = new Win32.Win32.WTSSessionChangeHandler();
            IntPtr handle = new WindowInteropHelper(this).Handle;
            SetProp(handle, "MicrosoftTabletPenServiceProperty", new IntPtr(0x01000000));

            wtsSession.WTS_Event += wtsSession_WTS_Event;

            InitDPI();

            _smartCenterApp.DisplaySettingsChange();
            _smartCenterApp.CurrentInfoViewMode = InfoViewMode.Normal;
            AnchorBarUC.OnGoHome += OnGoHome;
            AnchorBarUC.OnGoDesktop += OnGoDesktop;
            AnchorBarUC.OnShutdownApp += AnchorBarUC_OnShutdownApp;
            AnchorBarUC.OnLogoButton += AnchorBarUC_OnLogo;

            // Hook up a WndProc to use for message processing.
            WindowInteropHelper wih = new WindowInteropHelper(this);
            HwndSource hwndSource = HwndSource.FromHwnd(wih.Handle);
            if (hwndSource != null)
            {
                WindowHandle = hwndSource.Handle;
                hwndSource.AddHook(WndProc);
            }

            // Make this window TOP MOST.
            if (_smartCenterApp.ITaskbarList2 != null)
            {
                _smartCenterApp.ITaskbarList2.MakeWindowTopmost(WindowHandle);
            }

            SizeToNormalViewControlWindow();

            _mediaDeviceDetection = new MediaDeviceDetection(WindowHandle);

            Win32.Win32.SetWindowLongPtr(WindowHandle, Win32.Win32.GWL_EXSTYLE,
                (IntPtr)(0x08000000L /*WS_EX_NOACTIVATE*/ |
                    Win32.Win32.GetWindowLong(WindowHandle, Win32.Win32.GWL_EXSTYLE)));

            // the hosted apps are instantiated in InfoView - they get loaded in the Personalize window.

            BottomShortcutBar.BottomScrollerItemsControl.ChildSize = new Size(105, 105);
            TopScrollerItemsControl.ChildSize = _smartCenterApp.CurrentOperationMode == SmartCenterApp.OperationMode.ULTIMATE ? UltimateTileSize : ClassicBasicTileSize;

            AmsCollectionManager = new AmsCollectionManager.AmsCollectionManager(_smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop, _smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom);
            TopScrollerItemsControl.AmsItemsControl.ItemsSource = AmsCollectionManager.TopCollection.VisibleSettings;
            BottomShortcutBar.BottomScrollerItemsControl.AmsItemsControl.ItemsSource = AmsCollectionManager.BottomCollection.VisibleSettings;

            // start background thread to load infoview and run the apps.
            var amsBackgroundWorker = new BackgroundWorker();
            amsBackgroundWorker.DoWork += amsBackgroundWorker_DoWork;
            amsBackgroundWorker.WorkerReportsProgress = true;
            amsBackgroundWorker.WorkerSupportsCancellation = true;
            amsBackgroundWorker.ProgressChanged += amsBackgroundWorker_ProgressChanged;
            amsBackgroundWorker.RunWorkerCompleted += amsBackgroundWorker_RunWorkerCompleted;
            amsBackgroundWorker.RunWorkerAsync();

            PersonalizeButton.Click += PersonalizeButton_Click;
        }

        private void wtsSession_WTS_Event(object sender, EventArgs e)
        {
            var arg = e as Win32.Win32.SessionEventArgs;
            var message = arg.message;

#if DEBUG
            Debug.WriteLine("wtsSession_WTS_Event" + message.ToString());
#endif
            switch (message)
            {
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_CONSOLE_CONNECT:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_CONSOLE_DISCONNECT:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_REMOTE_CONNECT:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_REMOTE_DISCONNECT:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_SESSION_LOGON:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_SESSION_LOGOFF:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_SESSION_LOCK:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_SESSION_UNLOCK:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_SESSION_REMOTE_CONTROL:
                    OnGoDesktop();
                    break;
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_SESSION_LOCK_FROM_STANDBY:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_SESSION_UNLOCK_FROM_STANDBY:
                case Win32.Win32.WTSSessionChangeHandler.WTSMessage.WTS_CONSOLE_CONNECT_FROM_STANDBY:
                default:
                        break;
            }
        }

        // Set a window so that it appears as a child window, even though only the ownership is set.
        public void SetWindowOwner(IntPtr hWnd)
        {
            if (!Win32.Win32.CanWindowRespond(hWnd))
            {
                return;
            }
            Win32.Win32.SetWindowLongPtr(hWnd, Win32.Win32.GWL_HWNDPARENT, WindowHandle);
            Win32.Win32.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, 0x0001 + 0x0002 + 0x0004 + 0x0008 + 0x0020);
        }

        private void AnchorBarUC_OnLogo()
        {
            // handle visual debugging - show/hide bird view
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.U))
            {
                ShowBirdEyeView();
            }
            // handle switch to DWM - show/hide glass window
            else if ((Keyboard.IsKeyDown(Key.LeftShift)))
            {
                OnGoDesktop();
            }
        }

        private void PersonalizeButton_Click(object sender, RoutedEventArgs e)
        {
            PersonalizeWindow personalizeWindow = new PersonalizeWindow();

            //Check if the control key is pressed. If it is then display the edit button.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                personalizeWindow.ButtonAdvanced.Visibility = Visibility.Visible;
            }

            personalizeWindow.Show();

            WindowInteropHelper wih = new WindowInteropHelper(personalizeWindow);
            HwndSource handle = HwndSource.FromHwnd(wih.Handle);
            if (handle != null)
            {
                PersonalizeWindowHandle = handle.Handle;
            }
        }

        private void AnchorBarUC_OnShutdownApp()
        {
            // handle visual debugging - show/hide info bar
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.U))
            {
                UtilityButtons.Visibility = UtilityButtons.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                //First thing. Move the app off screen.
                AmsCollectionManager.TopCollection.VisibleSettings.ToList().ForEach(delegate(AppManagementSetting ams)
                {
                    ams.MoveAppWindowOffscreen();
                });

                if (_smartCenterApp.GetAppLauncher(false) != null)
                {
                    _smartCenterApp.Launcher.EndThread();
                }

                //Check settings
                if (_smartCenterApp.SmartCenterSettings.CloseHostedAppsAtShutdown)
                {
                    //Shutdown Immediately
                    if (_smartCenterApp.AppsReadyForInteraction)
                    {
                        _smartCenterApp.Shutdown();
                    }
                    else
                    {
                        //Wait and shutdown when all the apps have closed
                        CloseRequested = true;
                        _smartCenterApp.SmartCenterClosing = true;

                        RaiseEvent(new RoutedEventArgs(MinimizedWindowEvent, this));
                        _smartCenterApp.GoHidden();
                    }
                }
                else
                {
                    _smartCenterApp.GoHidden();
                }
            }
        }

        private void ControlWindow_Closing(object sender, CancelEventArgs e)
        {
            if (WindowHandle != IntPtr.Zero)
            {
                HwndSource hwndSource = HwndSource.FromHwnd(WindowHandle);
                if (hwndSource != null)
                {
                    hwndSource.RemoveHook(WndProc);
                }
            }

            if (_mediaDeviceDetection != null)
            {
                _mediaDeviceDetection.StopDeviceDetection();
                _mediaDeviceDetection.Dispose();
            }

            if (_smartCenterApp != null)
            {
                if (_smartCenterApp.GetAppLauncher(false) != null)
                {
                    _smartCenterApp.Launcher.EndThread();
                }
                _smartCenterApp.SmartCenterClosing = true;
            }

            RaiseEvent(new RoutedEventArgs(CloseVisibleTileAppEvent));

            if (_smartCenterApp != null)
            {
                _smartCenterApp.CloseHostedApplications();
                _smartCenterApp.Shutdown();
            }
        }

        private void ControlWindow_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    OnRestoreWindowState();
                    break;

                case WindowState.Minimized:
                    RaiseEvent(new RoutedEventArgs(MinimizedWindowEvent, this));
                    break;
            }
        }

        private void OnRestoreWindowState()
        {
            if (_smartCenterApp.CurrentOperationMode == SmartCenterApp.OperationMode.NONE)
            {
                _smartCenterApp.SelectOperationMode(String.Empty);
                UpdateVTP(_smartCenterApp.CurrentOperationMode);
            }

            RaiseEvent(new RoutedEventArgs(BeforeWindowRestoreEvent, this));

            SizeToNormalViewControlWindow();

            Utility.DelayExecute(100, delegate()
            {
                RaiseEvent(new RoutedEventArgs(NormalWindowEvent, this));
            });

            AmsCollectionManager.ResetTopVisibleAmsCollection(_smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop);
            AmsCollectionManager.ResetBottomVisibleAmsCollection(_smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom);
        }
        #endregion Loaded

        #region WndProc
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			handled = false;

			if(msg == WM_APPCOMMAND)
            {
                APPCOMMANDS cmd = (APPCOMMANDS)(((int)lParam >> 16) & ~0xF000);

                switch (cmd)
                {
                    case APPCOMMANDS.MEDIA_VOLUME_MUTE:
                    case APPCOMMANDS.MEDIA_VOLUME_DOWN:
                    case APPCOMMANDS.MEDIA_VOLUME_UP: break;
                    case APPCOMMANDS.MEDIA_PLAY_PAUSE:
                        if (AnchorBarUC.MediaPlateUC.IsPlaying)
                        {
                            AnchorBarUC.MediaPlateUC.IsPlaying = false;
                            MediaControlSerializer.ChangeMediaControlStatus("Pause");
                        }
                        else
                        {
                            AnchorBarUC.MediaPlateUC.IsPlaying = true;
                            MediaControlSerializer.ChangeMediaControlStatus("Play");
                        }
                        break;
                    case APPCOMMANDS.MEDIA_PLAY:
                        if (!AnchorBarUC.MediaPlateUC.IsPlaying)
                        {
                            AnchorBarUC.MediaPlateUC.IsPlaying = true;
                            MediaControlSerializer.ChangeMediaControlStatus("Play");
                        }
                        break;
                    case APPCOMMANDS.MEDIA_PAUSE:
                        if (AnchorBarUC.MediaPlateUC.IsPlaying)
                        {
                            AnchorBarUC.MediaPlateUC.IsPlaying = false;
                            MediaControlSerializer.ChangeMediaControlStatus("Pause");
                        }
                        break;
                    case APPCOMMANDS.MEDIA_STOP:
                        if (AnchorBarUC.MediaPlateUC.IsPlaying)
                        {
                            AnchorBarUC.MediaPlateUC.IsPlaying = false;
                            MediaControlSerializer.ChangeMediaControlStatus("Pause");
                        }
                        break;
                    case APPCOMMANDS.MEDIA_FASTFORWARD:
                        if (AnchorBarUC.MediaPlateUC.IsPlaying)
                        {
                            MediaControlSerializer.ChangeMediaControlStatus("FastForward");
                        }
                        break;
                    case APPCOMMANDS.MEDIA_REWIND:
                        if (AnchorBarUC.MediaPlateUC.IsPlaying)
                        {
                            MediaControlSerializer.ChangeMediaControlStatus("Rewind");
                        }
                        break;
                    case APPCOMMANDS.MEDIA_NEXTTRACK:
                        MediaControlSerializer.ChangeMediaControlStatus("Next");
                        break;
                    case APPCOMMANDS.MEDIA_PREVIOUSTRACK:
                        MediaControlSerializer.ChangeMediaControlStatus("Previous");
                        break;
                }
            }

			// When inserting a media device (or not)
			// a lParam of 32 indicates new device, 256 seems to indicate a "late" first insertion.
			if(msg == WM_SHNOTIFY)
			{
                if (traceWM_SHNOTIFY.TraceInfo)
                    Trace.WriteLine(String.Format("WM_SHNOTIFY: {0}", lParam.ToInt32()));

                // SHCNE_MEDIAINSERTED, SHCNE_DRIVEADDED
                if (lParam.ToInt32() == 0x20 || lParam.ToInt32() == 0x100)
				{
					HandleMediaArrival();
				}
			}
			else if (msg == Win32.Win32.WM_SYSCOMMAND)
			{
				if (wParam.ToInt32() == SC_SCREENSAVE)
				{
					OnGoDesktop();
				}
			}
			else if (msg == Win32.Win32.WM_DWMCOMPOSITIONCHANGED)
			{
				HandleDMWCompositionChanged(wParam, lParam);
			}
			else if (msg == Win32.Win32.WM_POWERBROADCAST)
			{
				HandlePowerBroadcast(wParam, lParam);
			}

            #region Handle Tablet PC Windows/ink gestures
            else if (msg == Win32.Win32.WM_TABLET_QUERYSYSTEMGESTURESTATUS)
            {
                handled = true;
                return new IntPtr(Win32.Win32.TABLET_DISABLE_FLICKS | Win32.Win32.TABLET_DISABLE_PRESSANDHOLD | Win32.Win32.TABLET_DISABLE_TOUCHUIFORCEOFF);
            }
            #endregion Handle Tablet PC Windows/ink gestures

            #region Hangle power off or logoff
            else if (msg == Win32.Win32.WM_QUERYENDSESSION)
            {
                uint flags = (uint)lParam.ToInt64();
                if ((flags & Win32.Win32.ENDSESSION_CLOSEAPP) > 0)
                {
                    return new IntPtr(1);
                }
                else if ((flags & Win32.Win32.ENDSESSION_LOGOFF) > 0)
                {
                    return new IntPtr(1);
                }
            }
            else if (msg == Win32.Win32.WM_ENDSESSION)
            {
                uint flags = (uint)lParam.ToInt64();
                // forced close due to imminent Windows logoff or power off so that we must close all embedded apps now
                if ((flags & Win32.Win32.ENDSESSION_CLOSEAPP) > 0 && _smartCenterApp != null && !_smartCenterApp.SmartCenterClosing)
                {
                    Close();
                }
            }
            #endregion Handle power off or logoff
            else if (msg == Win32.Win32.WM_ACTIVATEAPP)
            {
                if (wParam.ToInt32() == 1)
                {
                    BringToTop(_smartCenterApp.ControlWindow.WindowHandle, new IntPtr(-1));
                }
            }

            return IntPtr.Zero;
        }//WndProc

        // Bring the specified hWnd to the Top after the specified hWnd.
        public void BringToTop(IntPtr hWnd, IntPtr afterWnd)
        {
            Win32.Win32.SetWindowPos(hWnd, afterWnd, 0, 0, 0, 0, 0x0002 | 0x0001 | 0x0040);        // SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW
        }

        private void HandleMediaArrival()
        {
            if (WindowState != WindowState.Minimized && Visibility == Visibility.Visible)
            {
                if (_smartCenterApp.CurrentInfoViewMode == InfoViewMode.Large)
                {
                    if (_smartCenterApp.CurrentAppManagementSetting != null)
                    {
                        if (_smartCenterApp.CurrentAppManagementSetting.UseDefaultAutoPlay)
                        {
                            OnGoDesktop();
                        }
                    }
                }
                else
                {
                    OnGoDesktop();
                }
            }
        }
        private void HandlePowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            if (wParam.ToInt32() == 4) // PBT_APMSUSPEND
            {
                OnGoDesktop();
            }
        }

        private void HandleDMWCompositionChanged(IntPtr param, IntPtr lParam)
        {
            _smartCenterApp.CurrentOperationMode = SmartCenterApp.OperationMode.NONE;
            OnGoDesktop();
            return;
        }
        #endregion WndProc

        #region amsBackgroundWorker

        private void amsBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _smartCenterApp.AppsReadyForInteraction = true;
            if (CloseRequested)
            {
                _smartCenterApp.Shutdown();
            }
        }

        private void amsBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (CloseRequested)
            {
                _smartCenterApp.CloseHostedApplications();
            }
        }

        private void amsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var amsList = new ObservableCollection<AppManagementSetting>();

            //First read the free settings
            _smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsFree.ToList().ForEach(delegate(AppManagementSetting ams)
            {
                if (ams.RunAtStartup)
                {
                    amsList.Add(ams);
                }
            });

            //Second read the top collection
            AmsCollectionManager.TopCollection.VisibleSettings.ToList().ForEach(delegate(AppManagementSetting ams)
            {
                if (ams.RunAtStartup && ams.IsHostedApp)
                {
                    amsList.Add(ams);
                }
            });

            if (_smartCenterApp.Launcher == null)
            {
                _smartCenterApp.Launcher = new AppLauncher(amsList);
            }
            else
            {
                _smartCenterApp.Launcher.UpdateList(amsList);
            }

            Action<AppManagementSetting> ia = delegate(AppManagementSetting ams)
            {
                ams.InitializeInfoView();
                BitmapSource icon = ams.Icon;
                if (icon != null)
                {
                    icon.Freeze(); //To allow it be used by different threads must be frozen first
                }
                Dispatcher.Invoke(new Action(() => { ams.InfoviewBitmapSource = icon; }));
            };

            //Initialize the Info View of the free settings
            _smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsFree.ToList().ForEach(delegate(AppManagementSetting ams)
            {
                ams.InitializeInfoView();
            });

            //Third ask the app to initialize its Info View for both the top and bottom controls. Need to do this on MTA thread.
            _smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.ToList().ForEach(ia);

            _smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.ToList().ForEach(ia);

            //Fourth: Run the apps with Run At Startup when done with all InitializeInfoView.
            if (_smartCenterApp.GetAppLauncher(false) != null)
            {
                _smartCenterApp.Launcher.RunLoop();
            }
        }

        #endregion amsBackgroundWorker

        #endregion ControlWindow Event Handler

        #region Other Event Handlers

        private void InitDPI()
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null && source.CompositionTarget != null)
            {
                Matrix matrix = source.CompositionTarget.TransformToDevice;
                _smartCenterApp.DPIScale = new Size(matrix.M11, matrix.M22);
            }
        }

        public void LaunchAppearanceControlPanel(object sender, RoutedEventArgs e)
        {
            //No code
        }
        public void OnGoHome()
        {
            _smartCenterApp.WaitIndicatorWindow.StartWait();
            if (_smartCenterApp.CurrentAppManagementSetting != null)
            {
                if (_smartCenterApp.CurrentAppManagementSetting.WindowHandle != IntPtr.Zero)
                {
                    AppManagementSetting.AsyncUpdateWindowSizeAndPos(
                        _smartCenterApp.CurrentAppManagementSetting.WindowHandle,
                        IntPtr.Zero,
                        SmartCenterApp.OffScreenPos,
                        SmartCenterApp.OffScreenPos, 0, 0, ((uint)(0x0001 | 0x0004 | 0x0010))); // SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE
                }
            }

            AnchorBarUC.ClearValue(AnchorBar.TitleTextProperty);
            RaiseEvent(new RoutedEventArgs(ControlWindow.PreGoHomeEvent, this));

            if (_smartCenterApp.CurrentAppManagementSetting != null)
            {
                if (_smartCenterApp.CurrentAppManagementSetting.CurrentDataTemplate == "SmallStaticTemplate")
                {
                    ShowBirdEyeView();
                }
            }
            _smartCenterApp.CurrentInfoViewMode = InfoViewMode.Normal;

            Utility.DelayExecute(1000.0, delegate
            {
                if (!_smartCenterApp.IsInLargeViewMode && !_smartCenterApp.IsInPersonalizeMode)
                {
                    SizeToNormalViewControlWindow();
                    _smartCenterApp.CurrentAppManagementSetting = null;
                    RaiseEvent(new RoutedEventArgs(ControlWindow.PostGoHomeEvent, this));
                }
                _smartCenterApp.WaitIndicatorWindow.StopWait();

            });

            _smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.ToList().ForEach(delegate(AppManagementSetting ams)
            {
                if (ams.WindowHandle != IntPtr.Zero)
                {
                    AppNotifyMessages.PostHomeViewMessage(ams.WindowHandle);
                }
            });
        }
        public void OnGoToLargeView()
        {
            AnchorBarUC.TitleText = _smartCenterApp.CurrentAppManagementSetting.DisplayName;

            OnLaunchHostedApplication();
            RaiseEvent(new RoutedEventArgs(GoLargeViewEvent, this));
        }

        public void OnLaunchHostedApplication()
        {
            _smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.ToList().ForEach(delegate(AppManagementSetting ams)
            {
                if (ams.WindowHandle != IntPtr.Zero)
                {
                    AppNotifyMessages.PostLargeViewMessage(ams.WindowHandle, _smartCenterApp.CurrentAppManagementSetting.WindowHandle);
                }
            });
        }

        public void OnGoDesktop()
        {
            RaiseEvent(new RoutedEventArgs(BeforeWindowMinimizeEvent, this));
            Utility.DelayExecute(100.0, delegate
            {
                _smartCenterApp.GoMinimized();
            });
        }
        #endregion Other Event Handler

        #region Helpers

        // Size Control Window to normal view.
        public Size SizeToNormalViewControlWindow()
        {
            LayoutCanvas.Height = _smartCenterApp.DEFAULT_HEIGHT;
            Width = _smartCenterApp.FullScreenWidth;
            Height = _smartCenterApp.FullScreenHeight;

            Left = 0;
            Top = 0;

            if (!_smartCenterApp.IsMinimized && !_smartCenterApp.IsHidden)
            {
                Win32.Win32.SetWindowPos(WindowHandle, new IntPtr(-1), 0, 0, (int)Width, (int)Height, 0x0040 | 0x0020);
            }

            if (!_smartCenterApp.IsMinimized && _smartCenterApp.IsInPersonalizeMode && PersonalizeWindowHandle != IntPtr.Zero)
            {
                Win32.Win32.SetWindowPos(PersonalizeWindowHandle, new IntPtr(-1), 0, 0, (int)Width, (int)Height, 0x0040 | 0x0020);
            }

            if (traceWin32.TraceInfo)
                Trace.WriteLine(String.Format("ControlWindow SizeToNormalViewControlWindow SetWindowPos() handle {0} after {1} left {2} top {3} width {4} height {5} flags {6}", WindowHandle, new IntPtr(-1), 0, 0, Width, Height, 0x0040));
            return new Size(Width, Height);
        }
        public Size GetLargeViewControlWindowSize()
        {
            //Only need the height from "MainGrid.RowDefinitions[0].Height.Value"
            Size largeViewControlWindowSize = new Size(Width, MainGrid.RowDefinitions[0].Height.Value * _smartCenterApp.ScaleHeight);
            return largeViewControlWindowSize;
        }
        public Rect GetLargeViewControlWindowRect()
        {
            Size size = _smartCenterApp.ControlWindow.GetLargeViewControlWindowSize();
            Rect ret = new Rect(0, size.Height, _smartCenterApp.FullScreenWidth, _smartCenterApp.FullScreenHeight - size.Height + 1);
            return ret;
        }

        #endregion Helpers

        #region Handle InfoView Events

        // ams will issue this notification when it closes
        public void AllHostedAppsReadyNotification()
        {
            if (CloseRequested)
            {
                Close();
            }
        }
        #endregion Handle InfoView Events

        #region Background image handling
        public void ApplyBackgroundPicture(string imagePath)
        {
            if (!String.IsNullOrEmpty(imagePath))
            {
                try
                {
                    var bitmapImage = BitmapImageLoader.LoadBitmapImageByStreamSource(imagePath);
                    if (bitmapImage != null)
                    {
                        if (bitmapImage.Height != 0)
                        {
                            double ratio = bitmapImage.Width / bitmapImage.Height;
                            imageBackground.Stretch = ratio > 1.6 ? Stretch.Uniform : Stretch.UniformToFill;
                            imageBackground.Source = bitmapImage;
                            imageBackground.Visibility = Visibility.Visible;
                        }
                    }
                }
                catch
                {
                    imageBackground.Source = null;
                    imageBackground.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                imageBackground.Source = null;
                imageBackground.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Debug Use

        public Boolean ShowUtility
        {
            get
            {
                return (Boolean)GetValue(ShowUtilityProperty);
            }
            set
            {
                SetValue(ShowUtilityProperty, value);
            }
        }

        public static readonly DependencyProperty ShowUtilityProperty =
            DependencyProperty.Register("ShowUtility", typeof(Boolean), typeof(ControlWindow));


        #region Frame Rate tests for Vista
        // This may or may not work on Vista.

        public int FrameRateAverage
        {
            get
            {
                return (int)GetValue(FrameRateAverageProperty);
            }
            set
            {
                SetValue(FrameRateAverageProperty, value);
            }
        }
        public static readonly DependencyProperty FrameRateAverageProperty =
            DependencyProperty.Register("FrameRateAverage", typeof(int), typeof(ControlWindow));

        public double FrameRateLow
        {
            get
            {
                return (double)GetValue(FrameRateLowProperty);
            }
            set
            {
                SetValue(FrameRateLowProperty, value);
            }
        }
        public static readonly DependencyProperty FrameRateLowProperty =
            DependencyProperty.Register("FrameRateLow", typeof(double), typeof(ControlWindow));

        public double FrameRateHigh
        {
            get
            {
                return (double)GetValue(FrameRateHighProperty);
            }
            set
            {
                SetValue(FrameRateHighProperty, value);
            }
        }
        public static readonly DependencyProperty FrameRateHighProperty =
            DependencyProperty.Register("FrameRateHigh", typeof(double), typeof(ControlWindow));

        private void vtp_CheckFrameRate(object sender, RoutedEventArgs e)
        {
            GetFrameRate();
        }

        private double _frameRateCount = 1;
        private double _frameRateTotal = 0;

        public FrameRateFinder frameRateFinder;

        private Boolean bWiredup = false;


        public MediaControl mediaControl;

        WinSATGraphics metrics;
        private void InitializeWinSATGraphics()
        {
            try
            {
                metrics = new WinSATGraphics();

                Process process = Process.GetCurrentProcess();

                mediaControl = null;
                if (MediaControl.CanAttach(process.Id))
                {
                    MediaControl.IsDebugControlEnabled = true;
                    mediaControl = MediaControl.Attach(process.Id);

                    // Prepare a new frame rate finder to read/write the frame rate
                    frameRateFinder = new FrameRateFinder();
                    FrameRateInfoText.DataContext = frameRateFinder;

                    double bandwidth = metrics.FindMetricValue("VideoMemBandwidth");
                    _videoMemBandwidth.Text = "Video Memory Bandwidth: " + bandwidth.ToString("0");

                    _screenWidth.Text = "Screen - " + _smartCenterApp.FullScreenWidth.ToString("0") + "x";
                    _screenHeight.Text = _smartCenterApp.FullScreenHeight.ToString("0");
                }
            }
            catch
            {
                // do nothing
            }
        }

        #endregion // Frame Rate tests

        #region Move StartUp between Top and Bottom Scrollers

        // Should animate the tile.
        private void MoveItemUp(object sender, RoutedEventArgs e)
        {
            if (AmsCollectionManager != null && BottomShortcutBar.BottomScrollerItemsControl != null && BottomShortcutBar.BottomScrollerItemsControl.AmsItemsControl.Items.Count > 0)
            {
                var ams = BottomShortcutBar.BottomScrollerItemsControl.AmsItemsControl.Items[0] as AppManagementSetting;
                if (ams != null)
                {
                    AmsCollectionManager.Remove(ams, InfoViewSection.Bottom);
                    AmsCollectionManager.Add(ams, InfoViewSection.Top);

                    // If move Hosted App start it
                    if (ams.IsHostedApp)
                    {
                        if (ams.WindowHandle == IntPtr.Zero || !Win32.Win32.IsWindow(ams.WindowHandle) || ams.InfoViewControl.HasProcessExited)
                        {
                            if (_smartCenterApp.GetAppLauncher(true) != null)
                            {
                                _smartCenterApp.Launcher.AddQueue(ams);
                            }
                        }
                    }
                }
                AmsCollectionManager.SyncWithMainColl();
                _smartCenterApp.SmartCenterSettings.Save();
            }
        }

        // Should animate the tile
        private void MoveItemDown(object sender, RoutedEventArgs e)
        {
            if (AmsCollectionManager != null && TopScrollerItemsControl != null && TopScrollerItemsControl.AmsItemsControl.Items.Count > 0)
            {
                var ams = TopScrollerItemsControl.AmsItemsControl.Items[0] as AppManagementSetting;
                AmsCollectionManager.Remove(ams, InfoViewSection.Top);
                AmsCollectionManager.Add(ams, InfoViewSection.Bottom);
                AmsCollectionManager.SyncWithMainColl();
                _smartCenterApp.SmartCenterSettings.Save();
            }
        }
        #endregion

        #region Move Tile Left and Right

        private void PageScroll(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if(btn != null)
            {
			    if (TopScrollerItemsControl != null)
			    {
				    if (!bWiredup)
				    {
				        TopScrollerItemsControl.vtp.CheckFrameRate += vtp_CheckFrameRate;
				        bWiredup = true;
				    }

				    if (btn.Name.ToLower () == "pageleft")
                    {
					    TopScrollerItemsControl.vtp.AnimateLeft();
                    }
                    else if (btn.Name.ToLower() == "pageright")
                    {
                        TopScrollerItemsControl.vtp.AnimateRight();
                    }
                    else if (btn.Name.ToLower() == "autoscroll")
                    {
						TopScrollerItemsControl.vtp.AutoLeftAndRight();
				    }
                }
            }
        }

        private void StopScroll(object sender, RoutedEventArgs e)
        {
            if (TopScrollerItemsControl != null && TopScrollerItemsControl.vtp != null)
            {
                if (bWiredup)
                {
                    bWiredup = false;
                    TopScrollerItemsControl.vtp.CheckFrameRate -= vtp_CheckFrameRate;
                }

                TopScrollerItemsControl.vtp.StopAnimation();
            }
        }
        #endregion

        #region Size control for VTP and AMS

        private void SwitchToUltimate(object sender, RoutedEventArgs e)
        {
            UpdateVTP(SmartCenterApp.OperationMode.ULTIMATE);
        }

        private void SwitchToBasic(object sender, RoutedEventArgs e)
        {
            UpdateVTP(SmartCenterApp.OperationMode.BASIC);
        }

        private void SwitchToClassic(object sender, RoutedEventArgs e)
        {
            UpdateVTP(SmartCenterApp.OperationMode.CLASSIC);
        }

        private void ShowBirdEyeView()
        {
        }

        private void ReduceTopScrollerTileSize(object sender, RoutedEventArgs e)
        {
            ShowBirdEyeView();
        }
        private void UpdateVTP(SmartCenterApp.OperationMode mode)
        {
            try
            {
                if (TopScrollerItemsControl.AmsItemsControl != null)
                {
                    TopScrollerItemsControl.AmsItemsControl.ItemsSource = null;

                    var amsCollToUpdate = AmsCollectionManager.TopCollection.VisibleSettings;
                    _smartCenterApp.CurrentOperationMode = mode;
                    if (amsCollToUpdate != null)
                    {
                        switch (mode)
                        {
                            case SmartCenterApp.OperationMode.BASIC:
                                if (_smartCenterApp.GetAppLauncher(true) != null)
                                {
                                    _smartCenterApp.Launcher.UpdateList(null);
                                }

                                amsCollToUpdate.ToList().ForEach(delegate(AppManagementSetting ams)
                                {
                                    ams.MoveAppWindowOffscreen();
                                    ams.DetermineDataTemplate();
                                    ams.CloseApplication(false);
                                });
                                break;

                            case SmartCenterApp.OperationMode.CLASSIC:
                            case SmartCenterApp.OperationMode.ULTIMATE:
                                amsCollToUpdate.ToList().ForEach(delegate(AppManagementSetting ams)
                                {
                                    ams.DetermineDataTemplate();
                                });

                                // queue Run at StartUp apps
                                var amsList = new ObservableCollection<AppManagementSetting>();
                                amsCollToUpdate.ToList().ForEach(ams =>
                                {
                                    if (ams.RunAtStartup && ams.IsHostedApp)
                                    {
                                        amsList.Add(ams);
                                    }
                                });

                                if (_smartCenterApp.GetAppLauncher(true) != null)
                                {
                                    _smartCenterApp.Launcher.UpdateList(amsList);
                                }

                                break;
                        }
                    }

                    if (TopScrollerItemsControl.vtp != null)
                    {
                        TopScrollerItemsControl.ChildSize = _smartCenterApp.CurrentOperationMode == SmartCenterApp.OperationMode.ULTIMATE ? UltimateTileSize : ClassicBasicTileSize;

                        TopScrollerItemsControl.vtp.SetHorizontalOffset(0);
                        TopScrollerItemsControl.vtp.UpdateLayout();
                        if (AmsCollectionManager.TopCollection != null)
                        {
                            TopScrollerItemsControl.AmsItemsControl.ItemsSource = AmsCollectionManager.TopCollection.VisibleSettings;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(MethodInfo.GetCurrentMethod().ReflectedType.FullName + "." + MethodInfo.GetCurrentMethod().Name + "\n" + ex.Message + "\n\n" + ex.StackTrace);
                if (TopScrollerItemsControl.AmsItemsControl != null && AmsCollectionManager != null && AmsCollectionManager.TopCollection != null)
                {
                    TopScrollerItemsControl.AmsItemsControl.ItemsSource = AmsCollectionManager.TopCollection.VisibleSettings;
                }
            }
        }
        #endregion

        public void GetFrameRate()
        {
            if (mediaControl != null && frameRateFinder != null)
            {
                frameRateFinder.FrameRate = mediaControl.FrameRate;

                _frameRateTotal += mediaControl.FrameRate;
                FrameRateAverage = (int)((int)_frameRateTotal / _frameRateCount);

                if (mediaControl.FrameRate > FrameRateHigh)
                {
                    FrameRateHigh = mediaControl.FrameRate;
                }
                if (FrameRateLow == 0 || mediaControl.FrameRate < FrameRateLow)
                {
                    FrameRateLow = mediaControl.FrameRate;
                }

                if (++_frameRateCount > 6000)
                {
                    FrameRateAverage = 0;
                    _frameRateCount = 1;
                    _frameRateTotal = 0;
                }
            }
        }
        #endregion Debug Use
        internal void UpdateForScreenResolutionChange()
        {
            Utility.DelayExecute(3, delegate
            {
                RaiseEvent(new RoutedEventArgs(ScreenResolutionChangedEvent, this));
            });
            SizeToNormalViewControlWindow();
        }

        #region Win32
        //This class is to handle touch flicks and press and hold gestures to
        //switch to desktop which cause SmartCenter to takeown the maximized window causing the system to hard fault.

        //Stylus down event 
        protected override void OnStylusButtonDown(StylusButtonEventArgs e)
        {
            base.OnStylusButtonDown(e);
            Stylus_DownEvent(e);
        }

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            base.OnStylusDown(e);
            Stylus_DownEvent(e);
        }

        private void Stylus_DownEvent(StylusEventArgs e) //Handling both Stylus button and stylus down 
        {
            TouchIdPoint[e.StylusDevice.Id] = PointToScreen(e.GetPosition(this));
        }

        //Stylus up event 
        protected override void OnStylusButtonUp(StylusButtonEventArgs e)
        {
            base.OnStylusButtonUp(e);
            Stylus_UpEvent(e);
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            base.OnStylusUp(e);
            Stylus_UpEvent(e);
        }

        private void Stylus_UpEvent(StylusEventArgs e) //Handling both Stylus button and stylus up 
        {
            TouchIdPoint[e.StylusDevice.Id] = PointToScreen(e.GetPosition(this));
            CheckPoint(AnchorBarUC.HomeButton);

            if (TouchIdPoint.ContainsKey(e.StylusDevice.Id))
            {
                TouchIdPoint.Remove(e.StylusDevice.Id);
            }
        }

        private void CheckPoint(Button HomeBtn)
        {
            Point pt;
            pt = new Point();
            if (_smartCenterApp.CurrentInfoViewMode != InfoViewMode.Large && HomeBtn.Visibility != Visibility.Visible)
                return;

            Point tmpTouchPoint;
            tmpTouchPoint = new Point();
            int ptCount = 0;
            Boolean flag = false;

            foreach (KeyValuePair<int, Point> entry in TouchIdPoint)
            {
                Point value = entry.Value;
                pt = value;
                if (!pt.Equals(new Point()))
                {
                    tmpTouchPoint.X += pt.X;
                    tmpTouchPoint.Y += pt.Y;
                    ptCount++;
                    if (IsPointOnElement(pt, HomeBtn))
                    {
                        flag = true;
                        break;
                    }
                }
            }

            if (ptCount > 0)
            {
                tmpTouchPoint.X = tmpTouchPoint.X / ptCount;
                tmpTouchPoint.Y = tmpTouchPoint.Y / ptCount;
            }
            
            if (!flag && IsPointOnElement(tmpTouchPoint, HomeBtn))
                flag = true;

            if (flag)
            {
                HomeBtn.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                TouchIdPoint.Clear();
            }
        }

        /// <summary>
        /// Check if the mouse pointer is on specified element. 
        /// </summary> 
        /// <param name="elem">UIElement</param> 
        /// <returns></returns> 
        private bool IsPointOnElement(Point pt, UIElement elem)
        {
           Point flagPt;
           flagPt = new Point();
           Boolean isPointOn = false;

           if (elem != null && !pt.Equals(flagPt))
            {
                Rect elemRect = GetScreenRect(elem);
                if (!elemRect.IsEmpty)
                {
                    if (elemRect.Contains(pt))
                        isPointOn = true;
                }
            }
            return isPointOn;
        }

        /// <summary> 
        /// Gets the actual (physical, unscaled) bounding rectangle of a UIElement relative to the screen.
        /// </summary>  
        /// <param name="element">The framework element to retrieve the scaled bounding rectangle for.</param> 
        /// <returns>The actual physical bounding rectangle of this element relative to the screen.</returns> 
        private Rect GetScreenRect(UIElement element)
        {
            // Get the root visual (e.g. Window) 
            Visual rootVisual = PresentationSource.FromVisual(element).RootVisual;

            GeneralTransform gt = element.TransformToAncestor(rootVisual);  // must be sure "root" is root/ancestor of toScreen! 

            Point screenTopLeft = gt.Transform(new Point(0, 0));  // left, top 

            Point toScreen = element.PointToScreen(new Point(0, 0));

            Rect rect = new System.Windows.Rect(toScreen.X, toScreen.Y, ((FrameworkElement)element).ActualWidth, ((FrameworkElement)element).ActualHeight);

            return rect;
        }
        #endregion
}
}
