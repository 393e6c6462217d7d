/*
 * Extends the classic tile so the hosted application's real window lies over the tile as a topmost
 * window whenever scrolling has stopped and the panel is at rest. UpdateContent first runs the
 * classic drawing. When that succeeds, it makes the app window owned and topmost and, when forced,
 * schedules a placement 20 ms later in UpdateContentEx. The pendingUpdation flag keeps only one
 * placement queued at a time. While the panel moves or the tile scrolls, the window is moved off
 * screen, and the scroll, go-home and close hooks run this path again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Helper;
using ixvevo.SmartCenter.TrustedProcessHelpers;
using ixvevo.SmartCenter.Win32;
using ixvevo.SmartCenter.InfoViews;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Windows;

namespace ixvevo.SmartCenter.Controls.TileControls {
    public class LiveTileControl : ClassicTileControl
    {
        /// <summary>
        /// True while a delayed placement is queued; cleared in UpdateContentEx's finally block
        /// however that method exits.
        /// </summary>
        private bool pendingUpdation;

        /// <summary>
        /// Tries to show the app on the tile first and parks it off screen only when that fails.
        /// </summary>
        protected override void AsyncMoveAppWindowOffscreen() {
            if (!UpdateContent(true)) {
                base.AsyncMoveAppWindowOffscreen();
            }
        }

        /// <summary>
        /// Does not call base.OnStartScrolling; if the redraw fails, the window is parked using the
        /// base move, without the live attempt.
        /// </summary>
        protected override void OnStartScrolling() {
            if (!UpdateContent(true)) {
                base.AsyncMoveAppWindowOffscreen();
            }
        }

        protected override void OnStopScrolling() {
            // The redraw is deferred 10 ms rather than run inline when scrolling stops.
            Utility.DelayExecute(10, () => UpdateContent(true));
            base.OnStopScrolling();
        }

        /// <summary>
        /// Returns true only when the classic drawing succeeded and the live window was handled;
        /// while scrolling or animating, it parks the window off screen and returns false.
        /// </summary>
        protected override bool UpdateContent(bool bForce) {
            try {
                if (!(base.UpdateContent(bForce))) {
                    return false;
                }
                if (!_isScrolling && _parentTilePanel != null && _parentTilePanel._bStopAnimation) {
                    if (Ams != null && Ams.IsHostedApp && Ams.WindowHandle != IntPtr.Zero && !pendingUpdation && LiveInnerBorder != null) {
                        // Gives up when CanWindowRespond reports false, so no window calls are
                        // made to that window.
                        if (!Win32.Win32.CanWindowRespond(Ams.WindowHandle)) {
                            return false;
                        }
                        if (PresentationSource.FromVisual(this) != null) {
                            Point point = LiveInnerBorder.PointToScreen(new Point());

                            // An unforced call becomes forced when the tile is on screen but the
                            // window still sits at OffScreenPos or at left 0, so the first
                            // appearance is always placed.
                            if (!bForce) {
                                Win32.Win32.RECT win32Rect;
                                Win32.Win32.GetWindowRect(Ams.WindowHandle, out win32Rect);
                                //Hackish logic to update window the first time it's not at offscreen
                                if (point.X != SmartCenterApp.OffScreenPos) {
                                    if (win32Rect.Left == SmartCenterApp.OffScreenPos || win32Rect.Left == 0) {
                                        bForce = true;
                                    }                                    
                                }

                            }
                            int exStyles = Win32.Win32.GetWindowLong(Ams.WindowHandle,
                                                                     Win32.Win32.GWL_EXSTYLE);
                            // Only when the window is not yet topmost: it is owned by the control
                            // window, given the topmost style, repositioned and activated; later
                            // calls skip this block.
                            if ((exStyles & (int) Win32.Win32.WS_EX_TOPMOST) != (int) Win32.Win32.WS_EX_TOPMOST) {
                                _smartCenterApp.ControlWindow.SetWindowOwner(Ams.WindowHandle);
                                // Windows 7 HYDBUG-1415980 FOL moved behind other apps unintentionally though clicking Tile    
                                Win32.Win32.SetWindowLongPtr(Ams.WindowHandle, Win32.Win32.GWL_EXSTYLE,
                                                             new IntPtr(exStyles | (int) Win32.Win32.WS_EX_TOPMOST));
                                // IntPtr(-1) = HWND_TOPMOST)
                                Win32.Win32.SetWindowPos(Ams.WindowHandle, new IntPtr(-1), 
                                                         0, 0, 0, 0, 99u);
                                _smartCenterApp.ControlWindow.BringToTop(Ams.WindowHandle, new IntPtr(-1)); //SMC-1491                           
                                Win32.Win32.SwitchToThisWindow(Ams.WindowHandle, false);                                                                     
                            }
                            // Check if window size need to update.
                            if (bForce){
                                // Set before scheduling so calls within the 20 ms fail the outer
                                // pendingUpdation check and queue no second placement.
                                pendingUpdation = true;
                                Utility.DelayExecute(20, UpdateContentEx);
                            }
                            return true;
                        }
                    }
                } else {
                    MoveAppWindowOffscreen();
                }
            } catch { }
            return false;
        }

        /// <summary>
        /// Places the app window over the tile's inner border at its screen point and size. It
        /// checks the resting state again, since that may have changed during the delay, and does
        /// nothing in large view.
        /// </summary>
        private void UpdateContentEx()
        {
            try {
                // ReSharper disable once PossibleNullReferenceException
                if (!_isScrolling && _parentTilePanel != null && _parentTilePanel._bStopAnimation && Ams != null &&
                    Ams.WindowHandle != IntPtr.Zero && LiveInnerBorder != null &&
                    _smartCenterApp.CurrentInfoViewMode != InfoViewMode.Large &&
                    PresentationSource.FromVisual(this) != null) {
                    if (!Win32.Win32.CanWindowRespond(Ams.WindowHandle)) {
                        return;
                    }
                    Point point = LiveInnerBorder.PointToScreen(new Point());
                    Win32.Win32.RECT win32Rect;
                    Win32.Win32.GetWindowRect(Ams.WindowHandle, out win32Rect);
                    Size size = GetLiveInnerBorderSize();
                    uint flags = 64u;
                    // Adds 8u to the flags when the window already has the target size.
                    if (win32Rect.Width == size.Width && win32Rect.Height == size.Height) {
                        flags = flags | 8u;
                    }
                    Win32.Win32.SetWindowPos(Ams.WindowHandle, new IntPtr(-1), (int) point.X, (int) point.Y,
                                             (int) size.Width, (int) size.Height, flags);
                    const double delayDuration = 200;
                    // After 200 ms, the window is parked off screen if the launcher was minimized
                    // in the meantime; otherwise it is brought to top, activated and brought to
                    // top again.
                    Utility.DelayExecute(delayDuration, () =>
                                                        {
                                                            if (_smartCenterApp.IsMinimized) {
                                                                Ams.MoveAppWindowOffscreen();
                                                            } else {
                                                                _smartCenterApp.ControlWindow.BringToTop(
                                                                    Ams.WindowHandle, new IntPtr(-1));
                                                                Win32.Win32.SwitchToThisWindow(Ams.WindowHandle, false);
                                                                _smartCenterApp.ControlWindow.BringToTop(
                                                                    Ams.WindowHandle, new IntPtr(-1));
                                                            }
                                                        });
                }
            }
            finally {
                pendingUpdation = false;
            }
        }

        /// <summary>
        /// Unlike the classic version, does not clear bShowingAppThumbOnChrome before redrawing.
        /// </summary>
        protected override void DelayUpdateWindow(bool bUpdate)
        {
            if (bUpdate) {
                const double delayDuration = 10;
                Utility.DelayExecute(delayDuration, () => UpdateContent(true));
            }
        }

        protected override void OnControlWindowPreGoHome(object sender, RoutedEventArgs e)
        {
            base.OnControlWindowPreGoHome(sender, e);
            // Unlike the classic tile, every live tile parks its app window off screen when going
            // home.
            MoveAppWindowOffscreen();
        }

        protected override void OnBeforeWindowClose()
        {
            // The window goes off screen before the base closes the app and releases the chrome.
            MoveAppWindowOffscreen();
            base.OnBeforeWindowClose();
        }
    }
}
