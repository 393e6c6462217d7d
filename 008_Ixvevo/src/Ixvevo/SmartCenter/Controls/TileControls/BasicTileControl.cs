/*
 * A tile with no chrome or DWM thumbnails: it switches its border's opacity around large view and
 * home, and closes the hosted app when going home or when a main window handle appears while no
 * app is open large. Handlers are attached in the constructor and detached on unload.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixvevo.SmartCenter.Controls.TileControls {
    public class BasicTileControl : TileControlBase
    {
        public BasicTileControl() {
            Style = (Style) _smartCenterApp.Resources["TileControlBaseStyle"];
            _smartCenterApp.ControlWindow.PreGoHome += OnControlWindowPreGoHome;
            _smartCenterApp.ControlWindow.GoLargeView += ControlWindowGoLargeView;
        }

        /// <summary>
        /// The app that is open large is closed on going home; a tile with no content presenter
        /// also unloads, which detaches these handlers, and drops its setting.
        /// </summary>
        private void OnControlWindowPreGoHome(object sender, RoutedEventArgs e) {
            if (_smartCenterApp.CurrentAppManagementSetting == Ams) {
                Ams.CloseApplication(false);
            }

            if (CurrentContentPresenter == null) {
                OnUnloaded();
                Ams = null;
            }
            Border bordy = GetBordy();
            if (bordy != null) {
                bordy.Opacity = 1;
            }
        }

        private void ControlWindowGoLargeView(object sender, RoutedEventArgs e)
        {
            Border bordy = GetBordy();
            if (bordy != null)
            {
                bordy.Opacity = 0;
            }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            _smartCenterApp.ControlWindow.PreGoHome -= OnControlWindowPreGoHome;
            _smartCenterApp.ControlWindow.GoLargeView -= ControlWindowGoLargeView;
        }

        // Different from ClassicTile and LiveTile - it also need a Process to determine if the FLO available or not.
        protected override void MainWindowHandlePropertyEvent(bool flag) {
            // With no app open and large view inactive, the app is closed before the base handles
            // the handle change.
            if (!_smartCenterApp.IsInLargeViewMode && _smartCenterApp.CurrentAppManagementSetting == null) {
                Ams.CloseApplication(false);
            }
            base.MainWindowHandlePropertyEvent(flag);
        }
    }
}
