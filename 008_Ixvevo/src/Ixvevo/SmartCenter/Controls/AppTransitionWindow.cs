using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ixvevo.SmartCenter.AmsRuntime;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// The window that covers the shell while a hosted application loads in the basic modes: the
    /// application's splash colour with its icon in the middle, over the primary screen and owned
    /// by the shell's window. FadeOut fades the shell out behind it; FadeIn fades the window away
    /// and closes it, so IsVisible is false again once the application is ready or closed.
    /// </summary>
    public class AppTransitionWindow : Window
    {
        private static readonly TimeSpan FadeDuration = TimeSpan.FromMilliseconds(300);

        public AppTransitionWindow(HostedApplicationInfo hostedAppInfo, IntPtr ownerHandle)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
            Opacity = 0;
            Background = new SolidColorBrush(hostedAppInfo.SplashColor);
            Content = new Image
            {
                Source = hostedAppInfo.Icon,
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            new WindowInteropHelper(this).Owner = ownerHandle;
        }

        public void FadeOut()
        {
            BeginAnimation(OpacityProperty, new DoubleAnimation(1, FadeDuration));
        }

        public void FadeIn()
        {
            DoubleAnimation fade = new DoubleAnimation(0, FadeDuration);
            fade.Completed += delegate(object sender, EventArgs e)
            {
                Close();
            };
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
