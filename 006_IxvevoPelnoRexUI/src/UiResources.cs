using System.Windows;

namespace Ixvevo.PelnoRex.UI
{
    /// <summary>
    /// Default styles of the library's controls. A control calls ApplyDefaultStyle for its own type
    /// from its static constructor, so WPF looks its style up under that type in the theme
    /// dictionary instead of under the base control's type.
    /// </summary>
    public static class UiResources
    {
        public static void ApplyDefaultStyle<T>() where T : FrameworkElement
        {
            DefaultStyleKey.Property.OverrideMetadata(typeof(T), new FrameworkPropertyMetadata(typeof(T)));
        }

        /// <summary>
        /// DefaultStyleKeyProperty is protected on FrameworkElement, so it is reached through a
        /// class derived from it.
        /// </summary>
        private sealed class DefaultStyleKey : FrameworkElement
        {
            internal static DependencyProperty Property
            {
                get { return DefaultStyleKeyProperty; }
            }
        }
    }
}
