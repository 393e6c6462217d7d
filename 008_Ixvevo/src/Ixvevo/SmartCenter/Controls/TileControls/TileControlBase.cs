/*
 * Each tile control binds one application's settings object and reacts to taps, scrolling, data
 * swaps and the control window's minimize, restore and resolution events. A tap arrives from the
 * parent tile panel as StartLaunch: the tile scrolls itself to the screen centre, then either
 * queues the launch or runs the large-view sequence. The large-view sequence positions the app
 * window over the control window through a chain of delayed steps. It then arms a one-shot timer
 * that checks the z-order and retries on a fixed interval until a budget runs out, when it goes
 * home. The settings object's PropertyChanged events carry the rest of the launch forward: a new
 * main window handle restyles the window and resumes a queued launch, and an exited process
 * returns home.
 */
namespace ixvevo.SmartCenter.Controls.TileControls
{
    using ixvevo.SmartCenter.AppManagement;
    using ixvevo.SmartCenter.Lib;
    using ixvevo.SmartCenter.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Threading;
    using System.Windows.Threading;
    using ixvevo.SmartCenter.IBehavior;

    public class TileControlBase : ContentControl
    {
        /// <summary>
        /// Registered as an attached property but read and written through the Ams wrapper below;
        /// it holds the application settings object this tile stands for.
        /// </summary>
        public static readonly DependencyProperty AmsProperty =
            DependencyProperty.RegisterAttached("Ams", typeof (AppManagementSetting), typeof (TileControlBase));

        /// <summary>
        /// Starts false; set on any mouse press over the tile and cleared when the parent panel
        /// stops scrolling.
        /// </summary>
        public static readonly DependencyProperty IsPressedTileProperty =
          DependencyProperty.Register("IsPressedTile", typeof(bool), typeof(TileControlBase), new PropertyMetadata(false, null));

        /// <summary>
        /// Retry budget for the z-order check, which re-arms every 500 ms, so the wait setting
        /// divided by 500 gives the attempt count; for example 5000 gives 10 and 1200 gives 2,
        /// because integer division drops the remainder.
        /// </summary>
        private static readonly int VerifyZOrderAttempts = ixvevo.SmartCenter.Properties.Settings.Default.LargeWindowPositioningWaitTime / 500;
        /// <summary>
        /// True while a launch has been queued but the app's main window handle has not arrived
        /// yet. It is cleared when the handle arrives, when the process exits, or when
        /// LaunchToLargeView finds the process already gone.
        /// </summary>
        protected bool _appOnLaunchQueue;

        /// <summary>
        /// Tracks the parent panel's StartScrolling and StopScrolling events; it is protected so
        /// derived tiles can read it.
        /// </summary>
        protected bool _isScrolling;
        private Border _liveInnerBorder;
        protected VirtualizingTilePanel _parentTilePanel;
        protected SmartCenterApp _smartCenterApp;
        /// <summary>
        /// The presenter one level above the templated parent; StartLaunch and SwapDataSource
        /// events are matched against it to tell whether they concern this tile.
        /// </summary>
        protected ContentPresenter CurrentContentPresenter;
        protected IntPtr TileWindowHandle;

        public TileControlBase()
        {
            // Stays null when the running application is not a SmartCenterApp, and then no control
            // window events are hooked.
            _smartCenterApp = (Application.Current as SmartCenterApp);

            Loaded += TileControl_Loaded;
            Unloaded += TileControl_Unloaded;

            PreviewMouseDown += new MouseButtonEventHandler(TileControlBase_PreviewMouseDown);

            if (_smartCenterApp != null)
            {
                // These control window handlers are removed in OnUnloaded, which runs both on
                // Unloaded and from the finalizer.
                _smartCenterApp.ControlWindow.NormalWindow += ControlWindow_NormalWindow;
                _smartCenterApp.ControlWindow.BeforeWindowMinimize += ControlWindow_BeforeWindowMinimize;
                _smartCenterApp.ControlWindow.BeforeWindowRestore += ControlWindow_BeforeWindowRestore;
                _smartCenterApp.ControlWindow.CloseVisibleTileApp += ControlWindow_CloseVisibleTileApp;
                _smartCenterApp.ControlWindow.ScreenResolutionChanged += ControlWindow_ScreenResolutionChanged;
            }
        }

        public bool IsPressedTile
        {
            get
            {
                return (bool)this.GetValue(IsPressedTileProperty);
            }
            set
            {
                this.SetValue(IsPressedTileProperty, value);
            }
        }

        public Border LiveInnerBorder
        {
            // The border is cached only once it has a non-zero size, so before layout this returns
            // null and looks it up again on the next access.
            get
            {
                if (_liveInnerBorder == null)
                {
                    Border innerBorder = GetLiveInnerBorder();
                    if (innerBorder != null && innerBorder.ActualHeight > 0 && innerBorder.ActualWidth > 0)
                    {
                        _liveInnerBorder = innerBorder;
                    }
                }

                return _liveInnerBorder;
            }
        }

        public AppManagementSetting Ams
        {
            get { return (AppManagementSetting) GetValue(AmsProperty); }
            set { SetValue(AmsProperty, value); }
        }

        ~TileControlBase()
        {
            OnUnloaded();
        }

        private void ControlWindow_BeforeWindowRestore(object sender, RoutedEventArgs e)
        {
            OnBeforeWindowRestore();
        }

        /// <summary>
        /// Every tile receives the restore event, but only the tile whose settings are the current
        /// ones, while in large mode, reruns the positioning sequence.
        /// </summary>
        protected virtual void OnBeforeWindowRestore()
        {
            if (_smartCenterApp.CurrentInfoViewMode == InfoViewMode.Large &&
                _smartCenterApp.CurrentAppManagementSetting == Ams)
            {
                InitiateLargeViewSequence();
            }
        }

        /// <summary>
        /// TraceSwitch level "0" is Off, so the swap trace is written only when the configuration
        /// raises this switch.
        /// </summary>
        readonly System.Diagnostics.TraceSwitch traceVTPanelSwapping =
            new System.Diagnostics.TraceSwitch("VTPanelSwapping", "VirtualizingTilePanel swap tracing", "0");

        private void TileControlBase_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Leaving the event unhandled lets the press keep routing to the panel so scrolling
            // and launching still work.
            e.Handled = false;
            IsPressedTile = true;
        }        

        protected virtual void UpdateLocation(object sender, EventArgs e)
        {}

        public virtual void OnInitializeVTilePanel(VirtualizingTilePanel tilePanel)
        {}

        /// <summary>
        /// The expected visual tree is panel, then presenter, then presenter (the templated
        /// parent), then this tile.
        /// </summary>
        private void TileControl_Loaded(object sender, RoutedEventArgs e)
        {
            // CurrentContentPresenter becomes the parent of the templated parent, or null when the
            // templated parent is not a presenter.
            var containerController = TemplatedParent as ContentPresenter;
            if (containerController != null)
                containerController = VisualTreeHelper.GetParent(containerController) as ContentPresenter;

            CurrentContentPresenter = containerController;

            Ams = DataContext as AppManagementSetting;

            // The data context is taken as the settings object here and subscribed to; unloading
            // removes that subscription.
            ConnectAmsPropertyChanged();

            HookControlWindowEvents();

            try
            {

                // VisualTreeHelper.GetParent throws on a null element, so a tile outside the
                // expected tree ends in the empty catch and stays unattached to any panel.
                var parentContainerController = VisualTreeHelper.GetParent(TemplatedParent) as ContentPresenter;
                // The panel is hooked only when none is held yet; Unloaded clears it so a reload
                // hooks it again.
                if (parentContainerController != null && _parentTilePanel == null)
                {
                    _parentTilePanel =
                        VisualTreeHelper.GetParent(parentContainerController) as VirtualizingTilePanel;
                    if (_parentTilePanel != null)
                    {
                        _parentTilePanel.StartLaunch += tilePanel_StartLaunch;
                        _parentTilePanel.SwapDataSource += _parentTilePanel_SwapDataSource;
                        _parentTilePanel.StartScrolling +=
                               _parentTilePanel_StartScrolling;
                        _parentTilePanel.StopScrolling +=
                           _parentTilePanel_StopScrolling;


                    }

                    // Derived tiles are notified even when the grandparent is not a
                    // VirtualizingTilePanel, in which case they receive null.
                    OnInitializeVTilePanel(_parentTilePanel);

                }
            }
            catch { }
        }


        private void HookControlWindowEvents()
        {
            if (_smartCenterApp == null)
                return;

            _smartCenterApp.ControlWindow.NormalWindow -= ControlWindow_NormalWindow;
            _smartCenterApp.ControlWindow.BeforeWindowMinimize -= ControlWindow_BeforeWindowMinimize;
            _smartCenterApp.ControlWindow.BeforeWindowRestore -= ControlWindow_BeforeWindowRestore;
            _smartCenterApp.ControlWindow.CloseVisibleTileApp -= ControlWindow_CloseVisibleTileApp;
            _smartCenterApp.ControlWindow.ScreenResolutionChanged -= ControlWindow_ScreenResolutionChanged;
            _smartCenterApp.ControlWindow.NormalWindow += ControlWindow_NormalWindow;
            _smartCenterApp.ControlWindow.BeforeWindowMinimize += ControlWindow_BeforeWindowMinimize;
            _smartCenterApp.ControlWindow.BeforeWindowRestore += ControlWindow_BeforeWindowRestore;
            _smartCenterApp.ControlWindow.CloseVisibleTileApp += ControlWindow_CloseVisibleTileApp;
            _smartCenterApp.ControlWindow.ScreenResolutionChanged += ControlWindow_ScreenResolutionChanged;
        }

        public void ConnectAmsPropertyChanged()
        {
            if (this.Ams != null)
            {
                Ams.PropertyChanged += _ams_PropertyChanged;
            }
        }

        public void DisconnectAmsPropertyChanged()
        {
            if (this.Ams != null)
            {
                Ams.PropertyChanged -= _ams_PropertyChanged;
            }
        }

        void _parentTilePanel_StopScrolling(object sender, RoutedEventArgs e)
        {
            _isScrolling = false;
            OnStopScrolling();
        }

        void _parentTilePanel_StartScrolling(object sender, RoutedEventArgs e)
        {
            _isScrolling = true;
            OnStartScrolling();           
        }

        protected virtual void OnStartScrolling()
        {
        }


        /// <summary>
        /// Ending a scroll clears the pressed state that PreviewMouseDown set, so a press that
        /// turned into a drag does not leave the tile looking pressed.
        /// </summary>
        protected virtual void OnStopScrolling()
        {

            IsPressedTile = false;
        }

        /// <summary>
        /// The virtualizing panel reuses presenters. When the event's source is this tile's
        /// presenter and it carries a different settings object, the tile rebinds to that object.
        /// </summary>
        void _parentTilePanel_SwapDataSource(object sender, ExtendedRoutedEventArgs e)
        {
            if ((e!=null) && (e.OriginalSource != null))
            {
                var src = e.OriginalSource as ContentPresenter;
                if ((src != null) && (src.Equals(CurrentContentPresenter)))
                {
                    var swapAms = e.ExtendedArg as AppManagementSetting;
                    if (swapAms != null)
                    {
                        if ((Ams != swapAms))
                        {
                            if (traceVTPanelSwapping.TraceInfo)
                            {
                                Trace.WriteLine(String.Format(@"Swapping: Ams '{0}' ams '{1}'", Ams != null ? Ams.DisplayName : null,
                                                              swapAms.DisplayName));
                            }

                            OnAmsDataUpdated(swapAms);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the old settings object is unsubscribed before the field changes, or it
        /// would keep raising events into this tile. Its live window is told to use minimal
        /// resources, then the new one's live window is told to resume normal resources.
        /// </summary>
        public virtual void OnAmsDataUpdated(AppManagementSetting ams)
        {
            DisconnectAmsPropertyChanged();

            if ((Ams != null) && (Ams.WindowHandle != IntPtr.Zero))
            {
                AppNotifyMessages.PostMinimalResourceMessage(Ams.WindowHandle);

            }

            Ams = ams;
            ConnectAmsPropertyChanged();


            if ((Ams != null) && (Ams.WindowHandle != IntPtr.Zero))
            {
                AppNotifyMessages.PostNormalResourceMessage(Ams.WindowHandle);
            }

        }

        /// <summary>
        /// Every attached tile gets this event. The walk starts at the source's parent and stops at
        /// the first ContentPresenter ancestor or at the root.
        /// </summary>
        private void tilePanel_StartLaunch(object sender, RoutedEventArgs e)
        {
            if ((e != null) && (e.OriginalSource != null))
            {
                FrameworkElement src = e.OriginalSource as FrameworkElement;

                ContentPresenter controllerContainer = null;

                while (true)
                {
                    if (src == null)
                        break;
                    src = VisualTreeHelper.GetParent(src) as FrameworkElement;


                    controllerContainer = src as ContentPresenter;
                    if (controllerContainer != null)
                        break;
                }


                // Going one presenter higher gives the same level that Loaded stored in
                // CurrentContentPresenter. A match means the tap hit this tile; any other tile
                // takes the non-hosted path, which does nothing in the base class.
                if (controllerContainer != null)
                    controllerContainer = VisualTreeHelper.GetParent(controllerContainer) as ContentPresenter;
                if (controllerContainer != null)
                {
                    if (controllerContainer.Equals(CurrentContentPresenter))
                    {
                        OnStartingHostedApp();
                    }
                    else
                    {
                        OnStartingNonHostedApp();
                    }
                }
            }
        }

        public virtual void OnStartingNonHostedApp()
        {

        }

        public virtual void OnSectionChange()
        {
            UpdateLocation(this, null);
        }



        protected void _ams_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler is queued onto the UI thread, so the settings object may raise
            // PropertyChanged from any thread and the window calls below still run on the
            // dispatcher.
            this.Dispatcher.BeginInvoke(new MethodNoParam(delegate
            {
                switch (e.PropertyName)
                {
                    case "MainWindowHandle":
                        {
                            // For a hosted app, the new window gets the topmost extended style and
                            // the popup style, and is owned by the control window. Then any queued
                            // large-view launch continues.
                            if (Ams.IsHostedApp)
                            {
                                MakeWindowTopmostStyle(Ams.WindowHandle);

                                MakeWindowStylePopup(Ams.WindowHandle);

                                _smartCenterApp.ControlWindow.SetWindowOwner(Ams.WindowHandle);

                                MainWindowHandlePropertyEvent(true);

                               
                            }
                        }
                        break;
                    case "Process":
                        {
                            AmsPropertyChangedEventArgs argsEx = e as AmsPropertyChangedEventArgs;

                            if (argsEx != null && (argsEx.Data is Process))
                            {
                                // If reading HasExited throws, the process is treated as exited.
                                bool hasExited = true;
                                try
                                {
                                    hasExited = ((Process)(argsEx.Data)).HasExited;
                                }
                                catch { }

                                if (hasExited)
                                {
                                    // Only the tile whose app is showing in large view sends the
                                    // control window home when its process ends.
                                    if (_smartCenterApp.IsInLargeViewMode &&
                                        _smartCenterApp.CurrentAppManagementSetting == Ams)
                                    {
                                        _smartCenterApp.ControlWindow.OnGoHome();
                                        if (_appOnLaunchQueue)
                                        {
                                            _appOnLaunchQueue = false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // A template change is treated as a section change, which reruns
                    // UpdateLocation; that does nothing in the base class.
                    case "CurrentDataTemplate":
                        {
                            OnSectionChange();
                        }
                        break;

                }
            }));
        }

        protected void MakeWindowTopmostStyle(IntPtr hWnd)
        {
            if (!Win32.Win32.CanWindowRespond(hWnd)) return;


            // ORs WS_EX_TOPMOST into the existing extended style bits and leaves the other bits as
            // they were.
            int windowLong = Win32.Win32.GetWindowLong(hWnd, Win32.Win32.GWL_EXSTYLE);

            int newStyles = (windowLong | (int)Win32.Win32.WS_EX_TOPMOST);

            Win32.Win32.SetWindowLongPtr(hWnd, Win32.Win32.GWL_EXSTYLE, new IntPtr(newStyles));



            // SWP_FRAMECHANGED makes Windows apply the changed style. NOMOVE and NOSIZE make it
            // ignore the zero position and size, and HWND_TOPMOST moves the window to the top,
            // which the style bit alone does not.
            Win32.Win32.SetWindowPos(hWnd, (IntPtr)Win32.Win32.HWND_TOPMOST,
                                    0, 0,
                                    0, 0,
                                    Win32.Win32.SWP_DRAWFRAME |
                                    Win32.Win32.SWP_FRAMECHANGED |
                                    Win32.Win32.SWP_NOMOVE |
                                    Win32.Win32.SWP_NOSIZE);

        }

        protected void MakeWindowStylePopup(IntPtr hWnd)
        {
            if (!Win32.Win32.CanWindowRespond(hWnd)) return;

            int windowLong = Win32.Win32.GetWindowLong(hWnd, Win32.Win32.GWL_STYLE);

            // Adds WS_POPUP to the window style without clearing the other style bits, then
            // refreshes the frame the same way as above.
            windowLong |= (int)Win32.Win32.WS_POPUP;

            Win32.Win32.SetWindowLong(hWnd, Win32.Win32.GWL_STYLE, windowLong);

            Win32.Win32.SetWindowPos(hWnd, IntPtr.Zero,
                                    0, 0,
                                    0, 0,
                                    Win32.Win32.SWP_DRAWFRAME |
                                    Win32.Win32.SWP_FRAMECHANGED |
                                    Win32.Win32.SWP_NOMOVE |
                                    Win32.Win32.SWP_NOSIZE |
                                    Win32.Win32.SWP_NOZORDER);

        }

        /// <summary>
        /// The flag argument is not read here. The app's info view is taken off the taskbar, and a
        /// launch that was waiting for this window handle now runs the large-view sequence.
        /// </summary>
        protected virtual void MainWindowHandlePropertyEvent(bool flag)
        {
            if ((Ams != null) && (Ams.InfoViewControl != null))
            {
                Ams.InfoViewControl.RemoveFromTaskbar();
            }
            if (_appOnLaunchQueue)
            {
                _appOnLaunchQueue = false;
                InitiateLargeViewSequence();
            }

        }

        /// <summary>
        /// When large mode is not active yet, this selects this tile's settings, switches to large
        /// mode, shows the wait indicator, parks the app window offscreen and switches the control
        /// window to large view. When large mode is already active it goes straight to positioning.
        /// </summary>
        protected virtual void InitiateLargeViewSequence()
        {

            if (Ams == null)
            {
                return;
            }

            if (_smartCenterApp.CurrentInfoViewMode != InfoViewMode.Large)
            {
                if (_smartCenterApp.CurrentAppManagementSetting != Ams)
                {
                    _smartCenterApp.CurrentAppManagementSetting = Ams;
                }
                _smartCenterApp.CurrentInfoViewMode = InfoViewMode.Large;
                _smartCenterApp.WaitIndicatorWindow.StartWait();
                AsyncMoveAppWindowOffscreen();
                _smartCenterApp.ControlWindow.OnGoToLargeView();
            }

            // The target rectangle is read now, before the delays, so every later step uses the
            // same bounds.
            Rect rectPosition = _smartCenterApp.ControlWindow.GetLargeViewControlWindowRect();

            // Delays add up to about 500 + 10 + 500 + 200 = 1210 ms before the z-order timer is
            // armed, and another 250 ms before the first check. Nothing happens if the mode has
            // left large and personalize by the first step.
            Utility.DelayExecute(500, new System.Action(() =>
            {
                if (_smartCenterApp.IsInLargeViewMode || _smartCenterApp.IsInPersonalizeMode)
                {
                    // 2776: SmartCenter Icon Does Not Show in Blue with the First Tap
                    // we need to ensure that the app moves over the SmartCenter control 
                    // window. Moving it both up and down forces the UI to fall back on
                    // the zorder predictably
                    Ams.UpdateWindowSizeAndPos(
                        rectPosition.Left,
                        rectPosition.Top,
                        rectPosition.Width,
                        rectPosition.Height,
                        70u);


                    Utility.DelayExecute(10, new Action(() =>
                    {
                        Ams.UpdateWindowSizeAndPos(
                            rectPosition.Left,
                            rectPosition.Top,
                            rectPosition.Width,
                            rectPosition.Height,
                            65u
                            );


                        // The wait indicator is stopped only after both moves have had time to
                        // take effect.
                        Utility.DelayExecute(500, new System.Action(() =>
                            {
                                if (_smartCenterApp.WaitIndicatorWindow != null)
                                {
                                    _smartCenterApp.WaitIndicatorWindow.StopWait();
                                }

                                Utility.DelayExecute(200, new System.Action(() =>
                                {
                                    // The control window is raised first and the app second, so
                                    // the app ends up above it.
                                    _smartCenterApp.ControlWindow.BringToTop(_smartCenterApp.ControlWindow.WindowHandle, new IntPtr(-1));
                                    _smartCenterApp.ControlWindow.BringToTop(Ams.WindowHandle, new IntPtr(-1));

                                    // A leftover timer is disposed and the retry counter zeroed
                                    // before a fresh one-shot timer is armed.
                                    if (_timer != null)
                                    {
                                        _timer.Dispose();
                                        currentZorderAttemp = 0;
                                    }


                                    // With the single-argument Timer constructor the timer passes
                                    // itself as the callback state, which is how the callback
                                    // below gets the timer to dispose.
                                    _timer = new Timer(new
                                        TimerCallback(VerifyLargeViewWindowZOrderTimerProc));

                                    // Due in 250 ms with period 0, so the timer fires once; each
                                    // retry arms a new one.
                                    _timer.Change(250, 0);
                                }));

                            }));


                    }));

                }


            }));
        }
        private Timer _timer;

        /// <summary>
        /// Runs on a thread-pool thread. It disposes the timer that fired, then blocks while the
        /// check runs on the UI thread.
        /// </summary>
        private void VerifyLargeViewWindowZOrderTimerProc(object state)
        {
            Timer stateTimer = state as Timer;
            if (stateTimer == null)
                return;



            stateTimer.Dispose();

            Dispatcher.Invoke(DispatcherPriority.Normal, new SmartCenterApp.MethodNoParameters(VerifyLargeViewWindowZOrder));
        }



        /// <summary>
        /// Number of failed z-order checks so far in the current sequence; compared against
        /// VerifyZOrderAttempts.
        /// </summary>
        private int currentZorderAttemp;

        private void VerifyLargeViewWindowZOrder()
        {
            // The check works on the app currently selected in the shell, not on this tile's own
            // settings object.
            var ams = _smartCenterApp.CurrentAppManagementSetting;


            if ((_smartCenterApp.IsInLargeViewMode) && (ams != null)
                && (_smartCenterApp.ControlWindow.WindowState != WindowState.Minimized)
                )
            {
                Rect rectPosition = _smartCenterApp.ControlWindow.GetLargeViewControlWindowRect();


                // Each coordinate is the centre of the rectangle, truncated. For example, Left 100
                // and Width 1920 give x = 1060.
                var point = new ixvevo.SmartCenter.Win32.Win32.POINTAPI
                {
                    x = (int)(rectPosition.Left + rectPosition.Width / 2),
                    y = (int)(rectPosition.Top + rectPosition.Height / 2)
                };


                // ChildWindowFromPointEx wants client coordinates of the parent, so the screen
                // point is converted against the app window first.
                Win32.Win32.ScreenToClient(ams.WindowHandle, ref point);

                // CWP_ALL includes hidden, disabled and transparent children, so any child of the
                // app at that point counts as a hit.
                IntPtr point1 = Win32.Win32.ChildWindowFromPointEx(ams.WindowHandle, point, Win32.Win32.ChildWindowFromPointFlags.CWP_ALL);

                if (point1 != IntPtr.Zero)
                {
                    IntPtr parent = Win32.Win32.GetParent(point1);
                    // The hit counts only if it is the app window itself or a direct child of it.
                    if (ams.WindowHandle.Equals(point1) || ams.WindowHandle.Equals(parent))
                    {
                        _smartCenterApp.ControlWindow.BringToTop(ams.WindowHandle, new IntPtr(-1));

                        Win32.Win32.SwitchToThisWindow(ams.WindowHandle, true);

                        //Check z-order 

                        var lwnd = (_smartCenterApp.ControlWindow.WindowHandle);

                        // GW_HWNDPREV steps to the window above in z-order. Walking up from the
                        // control window ends at the app if it is above, or at zero if it is not.
                        while (!lwnd.Equals(IntPtr.Zero))
                        {
                            lwnd = Win32.Win32.GetWindow(lwnd, Win32.Win32.GW_HWNDPREV);

                            if (lwnd.Equals(ams.WindowHandle))
                                break;
                        }


                        _smartCenterApp.ControlWindow.BringToTop(ams.WindowHandle, new IntPtr(-1));

                        // Success ends the checks without arming another timer.
                        if (lwnd.Equals(ams.WindowHandle))
                            return; //we should be ok to return
                    }
                }

                //Otherwise, just put the window over the modified window.
                ams.UpdateWindowSizeAndPos(rectPosition.Left,
                   rectPosition.Top,
                   rectPosition.Width,
                   rectPosition.Height,
                    65u
                    );

                _smartCenterApp.ControlWindow.BringToTop(ams.WindowHandle, new IntPtr(-1));

                // Post-increment means that with a budget of 10, counts 0 through 9 re-arm the
                // timer. The 11th failed check sends the control window home.
                if ((currentZorderAttemp++) < VerifyZOrderAttempts)
                {
                    _timer = new Timer(new
                        TimerCallback(VerifyLargeViewWindowZOrderTimerProc));

                    _timer.Change(500, 0);
                }
                else
                {
                    _smartCenterApp.ControlWindow.OnGoHome();
                }


            }

            //If the app goes minimized and SmartCenter still has the focus that means that
            //the app went minimized w/o going through the goHome() scenario (eg. it went really fast)
            if (_smartCenterApp.ControlWindow.WindowState == WindowState.Minimized)
            {
                Ams.MoveAppWindowOffscreen();
            }

        }

        protected virtual void InitiateNonHostedAppSequence()
        {
            // The control window goes to the desktop first. The app is queued only when
            // GetAppLauncher(true) returns a launcher.
            _smartCenterApp.ControlWindow.OnGoDesktop();

            if (Ams != null)
            {
                if (_smartCenterApp.GetAppLauncher(true) != null)
                    _smartCenterApp.Launcher.AddQueue(Ams);
            }
        }

        public virtual void OnStartingHostedApp()
        {
            // Scrolling finishes before the launch starts, because the launch is passed as the
            // animation's post action.
            MoveToCenter(new Action(LaunchToLargeView));
        }

        /// <summary>
        /// The shift is computed in unscaled panel units. For example, ActualWidth 200 at scale 1.5
        /// is 300 px wide; on a 1920 px screen the centred left edge is 810; a tile at X 1200 gives
        /// (810 − 1200) / 1.5 = −260. Nothing happens without settings or a panel.
        /// </summary>
        private void MoveToCenter(Action postAction)
        {
            if ((Ams != null) && (_parentTilePanel != null))
            {

                Point appLoc = this.PointToScreen(new Point(0, 0));

                double totalWidth = this.ActualWidth * _smartCenterApp.ScaleWidth;

                double centered = (_smartCenterApp.FullScreenWidth - totalWidth) / 2;

                double newOffset1 = (centered - appLoc.X) / _smartCenterApp.ScaleWidth;

                _parentTilePanel.AnimateToPosition(newOffset1,
                                                   postAction);
            }
        }
        public void LaunchToLargeView()
        {
            if ((Ams != null) && (Ams.IsHostedApp))
            {
                // A queued launch whose process has already exited is dropped, so the tap below
                // starts it again.
                if ((Ams.InfoViewControl.HasProcessExited) && (_appOnLaunchQueue))
                {
                    _appOnLaunchQueue = false;
                }

                // A still-queued launch or a live window goes straight to positioning. Otherwise
                // the app is queued, and the sequence resumes when its MainWindowHandle change
                // arrives.
                if ((_appOnLaunchQueue) ||
                    ((Ams.WindowHandle != IntPtr.Zero) && (Win32.Win32.IsWindow(Ams.WindowHandle))))
                {
                    InitiateLargeViewSequence();

                }
                else
                {
                    // Large mode and the current settings are set before the launch, so the handle
                    // and process events that follow are matched against this tile.
                    _smartCenterApp.CurrentAppManagementSetting = Ams;
                    _smartCenterApp.CurrentInfoViewMode = InfoViewMode.Large;
                    _smartCenterApp.Launcher.AddQueue(Ams);
                    _appOnLaunchQueue = true;
                    _smartCenterApp.WaitIndicatorWindow.StartWait();
                    AsyncMoveAppWindowOffscreen();
                    _smartCenterApp.ControlWindow.OnGoToLargeView();
                }
                
            }
            else
            {
                InitiateNonHostedAppSequence();
            }
        }

        /// <summary>
        /// Undoes every subscription made in Loaded and nulls the panel, so the next Loaded hooks
        /// the panel again.
        /// </summary>
        private new void TileControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Ams != null)
                Ams.PropertyChanged -= _ams_PropertyChanged;



            if (_parentTilePanel != null)
            {
                _parentTilePanel.StartLaunch -= tilePanel_StartLaunch;
                _parentTilePanel.StartScrolling -=
                    _parentTilePanel_StartScrolling;
                _parentTilePanel.StopScrolling -=
                    _parentTilePanel_StopScrolling;

                _parentTilePanel.SwapDataSource -=
                    _parentTilePanel_SwapDataSource;

                OnUnInitializeVTilePanel(_parentTilePanel);

                _parentTilePanel = null;
            }

            OnUnloaded();



        }

        /// <summary>
        /// Dispatcher.Invoke runs the removal on the UI thread, which matters when the finalizer
        /// calls this from the finalizer thread.
        /// </summary>
        protected virtual void OnUnloaded()
        {
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    _smartCenterApp.ControlWindow.NormalWindow -= ControlWindow_NormalWindow;
                    _smartCenterApp.ControlWindow.BeforeWindowMinimize -= ControlWindow_BeforeWindowMinimize;
                    _smartCenterApp.ControlWindow.BeforeWindowRestore -= ControlWindow_BeforeWindowRestore;
                    _smartCenterApp.ControlWindow.CloseVisibleTileApp -= ControlWindow_CloseVisibleTileApp;
                    _smartCenterApp.ControlWindow.ScreenResolutionChanged -= ControlWindow_ScreenResolutionChanged;

                }));
            }
        }

        /// <summary>
        /// The base version moves the window synchronously; overrides may change how.
        /// </summary>
        protected virtual void AsyncMoveAppWindowOffscreen()
        {
            MoveAppWindowOffscreen();
        }

        public void MoveAppWindowOffscreen()
        {
            if (Ams != null)
            {
                Ams.MoveAppWindowOffscreen();
            }
        }

        protected virtual void OnUnInitializeVTilePanel(VirtualizingTilePanel tilePanel)
        {
        }

        /// <summary>
        /// The border size is converted to screen pixels with the app's scale factors. For example,
        /// 100×50 at scales 1.5 and 1.2 gives 150×60; Size.Empty is returned while the border is
        /// not yet laid out.
        /// </summary>
        protected Size GetLiveInnerBorderSize()
        {
            if (LiveInnerBorder != null)
            {
                return new Size(
                    LiveInnerBorder.ActualWidth * _smartCenterApp.ScaleWidth,
                    LiveInnerBorder.ActualHeight * _smartCenterApp.ScaleHeight);
            }

            return Size.Empty;
        }

        private static PropertyChangedCallback cb;

        /// <summary>
        /// Returns null when the applied template has no element of that name or the element is not
        /// a Border.
        /// </summary>
        protected Border GetBordy()
        {
            Border border = this.Template.FindName("Bordy", this) as Border;
            return border;
        }

        protected Border GetLiveInnerBorder()
        {
            Border border = this.Template.FindName("LiveInnerBorder", this) as Border;
            return border;
        }

        private void ControlWindow_BeforeWindowMinimize(object sender, RoutedEventArgs e)
        {
            OnBeforeWindowMinimize();
        }

        /// <summary>
        /// Every tile receives this event, and each moves whichever app is current in large mode
        /// offscreen, not only its own.
        /// </summary>
        protected virtual void OnBeforeWindowMinimize()
        {

            if (_smartCenterApp.CurrentInfoViewMode == InfoViewMode.Large &&
                   _smartCenterApp.CurrentAppManagementSetting != null)
            {
                _smartCenterApp.CurrentAppManagementSetting.MoveAppWindowOffscreen();
            }
        }

        private void ControlWindow_CloseVisibleTileApp(object sender, RoutedEventArgs e)
        {
            OnBeforeWindowClose();
        }

        protected virtual void OnBeforeWindowClose()
        {

        }

        private void ControlWindow_ScreenResolutionChanged(object sender, RoutedEventArgs e)
        {
            OnScreenResolutionChanged();
        }

        protected virtual void OnScreenResolutionChanged()
        {

        }

        private void ControlWindow_NormalWindow(object sender, RoutedEventArgs e)
        {
            OnNormalWindow();
        }

        protected virtual void OnNormalWindow()
        {

        }

    }
}
