/*
 * Shows a tile whose content is a Chrome window, mirrored into the control window through a DWM
 * thumbnail, with the hosted application's window optionally resized into the chrome's inner
 * border and its DWM image placed there. Control-window navigation events (pre-home, show-DWM
 * home, post-home, large view), layout passes, scrolling and window-state overrides all lead to
 * UpdateContentEx, RemoveDWMThumbs or the off-screen moves. UpdateContentEx draws only when the
 * launcher is at home and visible. The bShowingAppThumbOnChrome flag records that the app image is
 * already placed, so repeated layout passes skip placing it again; anything that invalidates the
 * placement clears the flag. CleanUp detaches every handler and closes the chrome once, because it
 * sets _chrome to null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Helper;
using ixvevo.SmartCenter.TrustedProcessHelpers;
using ixvevo.SmartCenter.Win32;
using ixvevo.SmartCenter.InfoViews;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Providers;
using ixvevo.SmartCenter.Windows;

namespace ixvevo.SmartCenter.Controls.TileControls {
    public class ClassicTileControl : TileControlBase
    {
        /// <summary>
        /// Opacity given to the tile's border once the chrome thumbnail is up, so the DWM image is
        /// what shows; minimizing sets the border back to 1.
        /// </summary>
        private const double OPACITY_OVERRIDE = 0;
        /// <summary>
        /// Thumbnail of the chrome window drawn into the control window; it is created once and
        /// initialized lazily on the first successful UpdateContentEx.
        /// </summary>
        private readonly DwmInfoViewThumb _chromeDWMInfoViewThumb;
        public Chrome _chrome;
        /// <summary>
        /// True once the hosted app's window and DWM image have been placed on the chrome; while
        /// true, forced updates only move the chrome thumbnail and leave the app alone.
        /// </summary>
        private bool bShowingAppThumbOnChrome;
        protected VirtualizingTilePanel vtp;

        /// <summary>
        /// Subscribes to application-wide ControlWindow events, which keep this tile referenced
        /// until CleanUp unsubscribes them.
        /// </summary>
        public ClassicTileControl() {
            Style = (Style) _smartCenterApp.Resources["TileControlBaseStyle"];
            _chromeDWMInfoViewThumb = new DwmInfoViewThumb();
            _chrome = new Chrome();
            _chrome.ChromeWindowReady += _chromeWindow_ChromeWindowReady;
            _smartCenterApp.ControlWindow.PreGoHome += ControlWindow_PreGoHome;
            _smartCenterApp.ControlWindow.ShowDwmGoHome += ControlWindow_ShowDwmGoHome;
            _smartCenterApp.ControlWindow.PostGoHome += ControlWindow_PostGoHome;
            _smartCenterApp.ControlWindow.GoLargeView += ControlWindow_GoLargeView;
            LayoutUpdated += UpdateLocation;
        }

        /// <summary>
        /// The _chrome check makes handler removal and closing happen once even when both unload
        /// and window close call this; thumbnails are removed on every call.
        /// </summary>
        private void CleanUp() {
            if (_chrome != null) {
                _smartCenterApp.ControlWindow.PreGoHome -= ControlWindow_PreGoHome;
                _smartCenterApp.ControlWindow.ShowDwmGoHome -= ControlWindow_ShowDwmGoHome;
                _smartCenterApp.ControlWindow.PostGoHome -= ControlWindow_PostGoHome;
                _smartCenterApp.ControlWindow.GoLargeView -= ControlWindow_GoLargeView;
                LayoutUpdated -= UpdateLocation;
                _chrome.ChromeWindowReady -= _chromeWindow_ChromeWindowReady;
                _chrome.Close();
                _chrome = null;
            }
            RemoveDWMThumbs();
        }

        protected override void OnUnloaded() {
            base.OnUnloaded();
            if (Dispatcher != null) {
                // Runs CleanUp synchronously on this control's dispatcher, since it closes a WPF
                // window and touches event handlers.
                Dispatcher.Invoke(CleanUp);
            }
        }

        /// <summary>
        /// Thumbnails placed for the old screen are dropped and a fresh draw is scheduled 10 ms
        /// later, after the chrome has been resized.
        /// </summary>
        protected override void OnScreenResolutionChanged() {
            if (_chrome != null) {
                _chrome.UpdateChromeWindowSize();
            }
            RemoveDWMThumbs();
            DelayUpdateWindow(true);
        }

        protected override void OnBeforeWindowClose() {
            base.OnBeforeWindowClose();
            if (Ams != null) {
                Ams.CloseApplication(false);
            }
            // The hosted application is closed before the chrome it was drawn on is released.
            CleanUp();
        }

        /// <summary>
        /// Keeps the panel and sizes the chrome to the panel's child size; the bindings make the
        /// chrome follow this tile's Ams and IsPressedTile.
        /// </summary>
        public override void OnInitializeVTilePanel(VirtualizingTilePanel tilePanel) {
            vtp = tilePanel;
            if (_chrome != null) {
                _chrome.SetBinding(Chrome.AmsProperty, new Binding {Source = this, Path = new PropertyPath("Ams")});
                _chrome.SetBinding(Chrome.IsPressedTileProperty,
                                   new Binding {Source = this, Path = new PropertyPath("IsPressedTile")});
                _chrome.BordySize = vtp.ChildSize;
                _chrome.Height = vtp.ChildSize.Height;
                _chrome.Width = vtp.ChildSize.Width;
                _chrome.Visibility = Visibility.Visible;
            }
        }

        protected override void OnUnInitializeVTilePanel(VirtualizingTilePanel tilePanel) {
            base.OnUnInitializeVTilePanel(tilePanel);
            RemoveDWMThumbs();
        }

        protected override void OnBeforeWindowMinimize() {
            base.OnBeforeWindowMinimize();
            Border bordy = GetBordy();
            if (bordy != null) {
                // The border becomes fully opaque again so the tile shows its own content while
                // the thumbnails are gone.
                bordy.Opacity = 1;
            }
           
            if (_chrome != null) _chrome.Visibility = Visibility.Hidden;
            AppWindowToMinimizedMode();
            if (Ams != null && Ams.WindowHandle != IntPtr.Zero) {
                // Posts the minimal-resource notice to the app window; restore posts the matching
                // normal-resource notice.
                AppNotifyMessages.PostMinimalResourceMessage(Ams.WindowHandle);
            }
            RemoveDWMThumbs();
        }

        /// <summary>
        /// For a new setting, the old app window is moved off screen and its thumbnails are dropped
        /// before the base applies the setting; then content is drawn for the new one.
        /// </summary>
        public override void OnAmsDataUpdated(AppManagementSetting ams) {
            MoveAppWindowOffscreen();
            RemoveDWMThumbs();
            base.OnAmsDataUpdated(ams);
            UpdateContent(true);
        }

        protected override void MainWindowHandlePropertyEvent(bool flag) {
            base.MainWindowHandlePropertyEvent(flag);
            // No redraw is scheduled while the app is still queued for launch.
            if (!_appOnLaunchQueue) {
                DelayUpdateWindow(true);
            }
        }
        /// <summary>
        /// Entering large view drops thumbnails on every tile, and every tile except the one being
        /// opened parks its app window off screen.
        /// </summary>
        private void ControlWindow_GoLargeView(object sender, RoutedEventArgs e) {
            RemoveDWMThumbs();
            if (Ams != null && Ams != _smartCenterApp.CurrentAppManagementSetting) {
                MoveAppWindowOffscreen();
            }
        }
        private void ControlWindow_PreGoHome(object sender, RoutedEventArgs e) {
            OnControlWindowPreGoHome(sender, e);
        }

        private void ControlWindow_ShowDwmGoHome(object sender, RoutedEventArgs e) {
            UpdateContent(true);
        }

        /// <summary>
        /// Only the tile of the app that was open large drops its thumbnails before going home;
        /// other tiles keep theirs.
        /// </summary>
        protected virtual void OnControlWindowPreGoHome(object sender, RoutedEventArgs e) {
            if (Ams != null && Ams == _smartCenterApp.CurrentAppManagementSetting) {
                RemoveDWMThumbs();
            }
        }

        private void ControlWindow_PostGoHome(object sender, RoutedEventArgs e) {
            OnControlWindowPostGoHome(sender, e);
        }

        protected virtual void OnControlWindowPostGoHome(object sender, RoutedEventArgs e) {
            UpdateContent(true);
        }

        protected override void OnBeforeWindowRestore() {
            base.OnBeforeWindowRestore();
            if (Ams != null && Ams.WindowHandle != IntPtr.Zero) {
                AppNotifyMessages.PostNormalResourceMessage(Ams.WindowHandle);
            }
        }

        protected override void OnNormalWindow() {
            // While the control window is still minimized, the app window only goes off screen and
            // the rest of the restore is skipped.
            if (_smartCenterApp.ControlWindow.WindowState == WindowState.Minimized) {
                MoveAppWindowOffscreen();
                return;
            }
            base.OnNormalWindow();
            Border bordy = GetBordy();
            if (bordy != null) {
                bordy.Opacity = OPACITY_OVERRIDE;
            }

            // At home in classic mode, the window is parked off screen and redrawn 10 ms later; if
            // this tile's app is the one open large, it is relaunched into large view instead.
            if (_smartCenterApp.CurrentAppManagementSetting == null &&
                _smartCenterApp.CurrentInfoViewMode == InfoViewMode.Classic) {
                MoveAppWindowOffscreen();
                DelayUpdateWindow(true);
            } else if (_smartCenterApp.CurrentAppManagementSetting == Ams &&
                       _smartCenterApp.CurrentInfoViewMode == InfoViewMode.Large) {
                LaunchToLargeView();
            }
            if (_chrome != null) _chrome.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears bShowingAppThumbOnChrome before redrawing, so the app image is placed again
        /// rather than kept at its old spot; false does nothing.
        /// </summary>
        protected virtual void DelayUpdateWindow(bool bUpdate) {
            if (bUpdate) {
                const double delayDuration = 10;
                Utility.DelayExecute(delayDuration, () =>
                                                    {
                                                        bShowingAppThumbOnChrome = false;
                                                        UpdateContent(true);
                                                    });
            }
        }

        /// <summary>
        /// Clearing the flag first makes the forced redraw place the app image again for the tile's
        /// new position.
        /// </summary>
        protected override void OnStartScrolling() {
            bShowingAppThumbOnChrome = false;
            UpdateContent(true);
            base.OnStartScrolling();
        }

        protected override void InitiateLargeViewSequence() {
            if (Ams != null) {
                base.InitiateLargeViewSequence();
                RemoveDWMThumbs();
            }
        }

        public override void OnStartingNonHostedApp() {
            AsyncMoveAppWindowOffscreen();
        }

        /// <summary>
        /// Virtual so LiveTileControl can add its live-window handling on top; this version always
        /// draws at opacity 255.
        /// </summary>
        protected virtual bool UpdateContent(bool bForce) {
            return UpdateContentEx(bForce, 255);
        }

        /// <summary>
        /// Returns true only when the app image is on the chrome. It returns false while
        /// personalizing, minimized, hidden or in large view, when any drawing condition is
        /// missing, or when anything throws, because the catch swallows every exception.
        /// </summary>
        protected bool UpdateContentEx(bool bForce, int opacity) {
            try {
                if (_smartCenterApp.IsInPersonalizeMode || _smartCenterApp.IsMinimized || _smartCenterApp.IsHidden ||
                    _smartCenterApp.IsInLargeViewMode) {
                    // In those states, only the tile of the current app leaves its window where it
                    // is.
                    if (Ams != _smartCenterApp.CurrentAppManagementSetting) {
                        //This moves the DWM windows off screen, there is no need to do that if we are going to remove anyway
                        Ams.MoveAppWindowOffscreen(); 
                    }
                    return false;
                }
                // Drawing needs the tile in a visual tree (PointToScreen throws otherwise), a
                // setting, and a chrome that is owned, ready and visible.
                if (PresentationSource.FromVisual(this) != null && Ams != null && _chrome != null &&
                    _chrome.Owner != null && _chrome.IsChromeWindowReady && _chrome.Visibility == Visibility.Visible) {
                    Point thumbPos = PointToScreen(new Point());
                    if (!_chromeDWMInfoViewThumb.IsInitalized) {
                        _chromeDWMInfoViewThumb.Initialize(_smartCenterApp.ControlWindow.WindowHandle,
                                                           _chrome.ChromeWindowHandle);
                    }
                    // The position comes from PointToScreen in screen pixels, while the size is
                    // scaled from WPF units: for example, a 200 by 150 tile at scale 1.5 gives a
                    // 300 by 225 thumbnail.
                    _chromeDWMInfoViewThumb.ShowDWMWindow((int) thumbPos.X, (int) thumbPos.Y,
                                                          (int) (ActualWidth*_smartCenterApp.ScaleWidth),
                                                          (int) (ActualHeight*_smartCenterApp.ScaleHeight), false,
                                                          opacity);
                    // If the app's Type2 window is not initialized, the flag is cleared so
                    // placement is tried again on this call.
                    if (!Ams.InfoViewControl.IsType2WindowInitialized()) {
                        bShowingAppThumbOnChrome = false;
                    }
                    if (!bShowingAppThumbOnChrome) {
                        // Only forced calls with both inner borders present place the app;
                        // unforced calls return the current flag.
                        if (bForce && (_chrome.ChromeLiveInnerBorder != null) && (LiveInnerBorder != null)) {
                            if (Ams.IsHostedApp && Ams.WindowHandle != IntPtr.Zero) {
                                // Chrome location forced to [0, 0] as it is moved to [2000, 2000] which cause the FOL thumbnail initial position wrong.
                                GeneralTransform relativePosition =
                                    _chrome.ChromeLiveInnerBorder.TransformToAncestor(_chrome);
                                // The inner border's offset inside the chrome is scaled by
                                // DPIScale for the DWM placement; for example, an offset of (10,
                                // 20) at scale 1.25 becomes (12.5, 25).
                                Point pos = relativePosition.Transform(new Point(0, 0));
                                Size size = GetLiveInnerBorderSize();
                                Ams.UpdateWindowSizeAndPos(0, 0, size.Width, size.Height, 6u);
                                Ams.UpdateDWMSizeAndPos(_chrome.ChromeWindowHandle, pos.X*_smartCenterApp.DPIScale.Width,
                                                        pos.Y*_smartCenterApp.DPIScale.Height, size.Width, size.Height);
                                // Set only after both updates succeed, so an exception above
                                // leaves the flag false and the next forced call retries.
                                bShowingAppThumbOnChrome = true;
                                _smartCenterApp.ControlWindow.BringToTop(Ams.WindowHandle, new IntPtr(-1));
                            }
                        }
                    }
                    return bShowingAppThumbOnChrome;
                }
            } catch {}
            return false;
        }

        /// <summary>
        /// Clears the flag so the next forced update must place the app image again, then removes
        /// both the chrome's and the app's DWM images; either may be absent.
        /// </summary>
        protected void RemoveDWMThumbs() {
            bShowingAppThumbOnChrome = false;
            if (_chromeDWMInfoViewThumb != null) {
                _chromeDWMInfoViewThumb.RemoveDWMWindow();
            }
            if (Ams != null) {
                Ams.RemoveDWMWindow();
            }
        }

        /// <summary>
        /// Skipped when the window's top-left already sits at OffScreenPos; only hosted apps with a
        /// live handle are moved, to OffScreenPos on both axes at zero size.
        /// </summary>
        protected override void AsyncMoveAppWindowOffscreen() {
            if (Ams != null && Ams.WindowHandle != IntPtr.Zero && Ams.IsHostedApp) {
                Win32.Win32.RECT rectApp;
                Win32.Win32.GetWindowRect(Ams.WindowHandle, out rectApp);
                if (rectApp.Left != SmartCenterApp.OffScreenPos || rectApp.Top != SmartCenterApp.OffScreenPos) {
                    AppManagementSetting.AsyncUpdateWindowSizeAndPos(Ams.WindowHandle, IntPtr.Zero,
                                                                     SmartCenterApp.OffScreenPos,
                                                                     SmartCenterApp.OffScreenPos, 0, 0,
                                                                     85u);
                }
            }
        }

        /// <summary>
        /// Moves the hosted window synchronously to the off-screen point, without first checking
        /// where it already is.
        /// </summary>
        public void AppWindowToIdleMode() {
            if (Ams != null && Ams.WindowHandle != IntPtr.Zero && Ams.IsHostedApp) {
                Ams.UpdateWindowSizeAndPos(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos,
                                           0, 0, 21u);
            }
        }

        /// <summary>
        /// Same move as AppWindowToIdleMode; called from OnBeforeWindowMinimize.
        /// </summary>
        public void AppWindowToMinimizedMode() {
            if (Ams != null && Ams.WindowHandle != IntPtr.Zero && Ams.IsHostedApp) {
                Ams.UpdateWindowSizeAndPos(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos,
                                           0, 0, 21u);
            }
        }

        /// <summary>
        /// Because AsyncMoveAppWindowOffscreen is virtual, LiveTileControl's version first tries to
        /// show the app on the tile before parking it.
        /// </summary>
        protected virtual void OnChromeWindowReady() {
            AsyncMoveAppWindowOffscreen();
        }

        protected override void UpdateLocation(object sender, EventArgs e) {
            // A null sender forces the update only while the parent panel is still animating or
            // the tile is scrolling; any other sender always forces.
            UpdateContent(sender == null ? (_parentTilePanel != null && !_parentTilePanel._bStopAnimation) || _isScrolling : true); 
        }

        private void _chromeWindow_ChromeWindowReady(object sender, RoutedEventArgs e) {
            // The owner must be set first, because UpdateContentEx draws only for an owned chrome;
            // the border is then made transparent so the thumbnail shows.
            _chrome.Owner = (Window) _smartCenterApp.ControlWindow;
            OnChromeWindowReady();
            UpdateContentEx(true, 255);
            Border bordy = GetBordy();
            if (bordy != null) {
                bordy.Opacity = OPACITY_OVERRIDE;
            }
        }
    }
}
