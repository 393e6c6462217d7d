using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    /// <summary>
    /// Button with a second Visual besides Content. Because a Visual can have only one parent, the
    /// same instance cannot be shown in two places.
    /// </summary>
    public class DualContentButton : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty SecondContentProperty =
            DependencyProperty.Register("SecondContent", typeof(Visual), typeof(DualContentButton), new FrameworkPropertyMetadata((object)null));

        public Visual SecondContent
        {
            get { return (Visual)GetValue(SecondContentProperty); }
            set { SetValue(SecondContentProperty, value); }
        }

        public static readonly DependencyProperty BackgroundImageSourceProperty =
            DependencyProperty.Register("BackgroundImageSource",
                                        typeof(BitmapImage),
                                        typeof(DualContentButton),
                                        new FrameworkPropertyMetadata(null));

        public BitmapImage BackgroundImageSource
        {
            get { return (BitmapImage)GetValue(BackgroundImageSourceProperty); }
            set { SetValue(BackgroundImageSourceProperty, value); }
        }

        static DualContentButton()
        {
            // Keyed on its own type so the theme's default style is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DualContentButton), new FrameworkPropertyMetadata(typeof(DualContentButton)));   
        }

        public DualContentButton()
        {
            // Not focusable, so tapping it leaves keyboard focus where it was.
            Focusable = false;
        }
    }
}
