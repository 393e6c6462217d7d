using System.Windows;
using System.Windows.Media.Imaging;

namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Toggle button carrying two icons, Icon and ToggledIcon, for its template to show.
    /// </summary>
    public class ChromeButton : ToggleButton
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(BitmapImage), typeof(ChromeButton), new FrameworkPropertyMetadata(null));

        public BitmapImage Icon
        {
            get { return (BitmapImage)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty ToggledIconProperty =
            DependencyProperty.Register("ToggledIcon", typeof(BitmapImage), typeof(ChromeButton), new FrameworkPropertyMetadata(null));
        
        public BitmapImage ToggledIcon
        {
            get { return (BitmapImage)GetValue(ToggledIconProperty); }
            set { SetValue(ToggledIconProperty, value); }
        }

        /// <summary>
        /// DefaultStyleKey metadata is required so that the control's default style is applied.
        /// </summary>
        static  ChromeButton()
        {
            // Keyed on its own type so the theme's default style is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromeButton), new FrameworkPropertyMetadata(typeof(ChromeButton)));
        }

        public ChromeButton()
        {
            // Not focusable, so tapping it does not take keyboard focus from other elements.
            Focusable = false;
        }
    }
}
