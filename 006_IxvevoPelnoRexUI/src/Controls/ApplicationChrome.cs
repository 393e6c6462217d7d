using System;
using System.Runtime.InteropServices;
using System.Windows;
using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Canvas item that frames one hosted application; its content is the IHostedApplicationInfo.
    /// The application's own window lives off screen while the application is on the canvas and is
    /// brought over the screen below the anchor bar in Large view. Every state change is raised as
    /// the bubbling ApplicationModeChanged event.
    /// </summary>
    public class ApplicationChrome : TouchCanvasItemBase
    {
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const uint SWP_HIDEWINDOW = 0x0080;

        /// <summary>
        /// Off-screen position Windows itself uses for windows that are out of sight.
        /// </summary>
        private const int OffScreenPosition = -32000;

        /// <summary>
        /// Set while the shell shows its block layer; the window then stays off screen and
        /// PositionAtLargeView does nothing.
        /// </summary>
        public bool bBlocked;

        public static readonly RoutedEvent ApplicationModeChangedEvent = EventManager.RegisterRoutedEvent(
            "ApplicationModeChanged", RoutingStrategy.Bubble, typeof(ApplicationModeChangedEventHandler), typeof(ApplicationChrome));

        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register(
            "CurrentState", typeof(ApplicationChromeState), typeof(ApplicationChrome),
            new FrameworkPropertyMetadata(ApplicationChromeState.Passive, OnCurrentStateChanged));

        static ApplicationChrome()
        {
            UiResources.ApplyDefaultStyle<ApplicationChrome>();
        }

        public ApplicationChromeState CurrentState
        {
            get { return (ApplicationChromeState)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        public IHostedApplicationInfo HostedApplicationInfo
        {
            get { return Content as IHostedApplicationInfo; }
        }

        /// <summary>
        /// Layout units to screen pixels across the width. The whole window shares one value, the
        /// one ResolutionHelper holds.
        /// </summary>
        public static double GetWidthCoefficient(DependencyObject element)
        {
            return ResolutionHelper.Instance.WidthCoefficient;
        }

        public static double GetHeightCoefficient(DependencyObject element)
        {
            return ResolutionHelper.Instance.HeightCoefficient;
        }

        /// <summary>
        /// Puts the application's window over the screen below the anchor bar, shown or hidden.
        /// </summary>
        public void PositionAtLargeView(bool show)
        {
            if (bBlocked)
            {
                return;
            }
            double top = AppTileDimensions.AnchorBarHeight;
            MoveHostedWindow(0, top, AppTileDimensions.LargeWidth, AppTileDimensions.LargeHeight - top, show);
        }

        /// <summary>
        /// Moves the application's window out of sight, at the wide tile size, shown or hidden.
        /// </summary>
        public void MoveWindowOffScreen(bool show)
        {
            MoveHostedWindow(OffScreenPosition, OffScreenPosition, AppTileDimensions.WideWidth, AppTileDimensions.WideHeight, show);
        }

        private void MoveHostedWindow(double left, double top, double width, double height, bool show)
        {
            IHostedApplicationInfo info = HostedApplicationInfo;
            if (info == null || info.Handle == IntPtr.Zero)
            {
                return;
            }
            uint flags = SWP_NOZORDER | SWP_NOACTIVATE | (show ? SWP_SHOWWINDOW : SWP_HIDEWINDOW);
            SetWindowPos(info.Handle, IntPtr.Zero, (int)left, (int)top, (int)width, (int)height, flags);
        }

        /// <summary>
        /// A tap on the application on the canvas takes it to Large view; the large view buttons
        /// of LifeCenterChrome take it back.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            if (CurrentState != ApplicationChromeState.Large)
            {
                CurrentState = ApplicationChromeState.Large;
            }
        }

        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ApplicationChrome)d).OnCurrentStateChanged((ApplicationChromeState)e.OldValue, (ApplicationChromeState)e.NewValue);
        }

        /// <summary>
        /// The window is placed first and the canvas told next (Large view, or a close request for
        /// the hosted application); the ApplicationModeChanged event comes last.
        /// </summary>
        private void OnCurrentStateChanged(ApplicationChromeState oldState, ApplicationChromeState newState)
        {
            try
            {
                VisualStateManager.GoToState(this, newState.ToString(), true);
            }
            catch
            {
            }

            switch (newState)
            {
                case ApplicationChromeState.Large:
                    PositionAtLargeView(true);
                    RaiseCanvasItemBaseActionEvent(HostedApplicationInfo, CanvasItemActionType.ToLargeView, null);
                    break;
                case ApplicationChromeState.Close:
                    RaiseCanvasItemBaseActionEvent(HostedApplicationInfo, CanvasItemActionType.Remove, null);
                    break;
                default:
                    if (oldState == ApplicationChromeState.Large)
                    {
                        MoveWindowOffScreen(true);
                    }
                    break;
            }

            RaiseEvent(new ApplicationModeChangedEventArgs(ApplicationModeChangedEvent, oldState, newState));
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
