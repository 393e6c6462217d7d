/*
 * Exposes the list of application settings for the bar as a bindable dependency property. A mouse
 * press on a small tile gives that tile keyboard focus.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Interaction logic for ShortcutBar.xaml
    /// </summary>
    public partial class ShortcutBar : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// With empty PropertyMetadata the default is null and there is no change callback.
        /// </summary>
        public static readonly DependencyProperty
            ShortcutBarItemsProperty =
                DependencyProperty.Register(
                    "ShortcutBarItems", typeof (IList<AppManagementSetting>),
                    typeof (ShortcutBar), new PropertyMetadata());

        public IList<AppManagementSetting> ShortcutBarItems
        {
            get { return (IList<AppManagementSetting>) GetValue(ShortcutBarItemsProperty); }

            set { SetValue(ShortcutBarItemsProperty, value); }
        }

        public ShortcutBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender is cast to IInputElement, so the handler must only be attached to focusable
        /// elements.
        /// </summary>
        private void SmallStaticTileControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus((IInputElement) sender);
        }
    }
}
