/*
 * A bindable, editable copy of one app tile's settings. Each field is a WPF dependency property,
 * so controls bound to it update when it changes; property names such as Icon, DisplayName and
 * CustomColorSelected match bindings in TileDetailControl's XAML. CopyFromAms fills every field
 * except CustomColorSelected from an AppManagementSetting. CustomColorSelected therefore keeps
 * whatever value it already had, which is true on a new instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using ixvevo.SmartCenter.AppManagement;

namespace ixvevo.SmartCenter.UIControls
{
    public class AMSForEdit : DependencyObject
    {
        /// <summary>
        /// Registered with an empty-string default, so a binding to an unfilled instance shows
        /// blank text instead of null; AppPath, AppParameters and IconName follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(
              "DisplayName", typeof(string), typeof(AMSForEdit),
              new UIPropertyMetadata(""));
        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }


        public static readonly DependencyProperty AppPathProperty = DependencyProperty.Register(
              "AppPath", typeof(string), typeof(AMSForEdit),
              new UIPropertyMetadata(""));
        public string AppPath
        {
            get { return (string)GetValue(AppPathProperty); }
            set { SetValue(AppPathProperty, value); }
        }


        public static readonly DependencyProperty AppParametersProperty = DependencyProperty.Register(
              "AppParameters", typeof(string), typeof(AMSForEdit),
              new UIPropertyMetadata(""));
        public string AppParameters
        {
            get { return (string)GetValue(AppParametersProperty); }
            set { SetValue(AppParametersProperty, value); }
        }


        public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register(
              "IconName", typeof(string), typeof(AMSForEdit),
              new UIPropertyMetadata(""));
        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }


        /// <summary>
        /// Defaults to false, so a new instance counts as hidden until CopyFromAms or a caller sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
              "IsVisible", typeof(bool), typeof(AMSForEdit),
              new UIPropertyMetadata(false));
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }


        /// <summary>
        /// A new instance reports ShortcutToExe until CopyFromAms replaces it with the source's
        /// type.
        /// </summary>
        public static readonly DependencyProperty AmsTypeProperty = DependencyProperty.Register(
              "AmsType", typeof(AppType), typeof(AMSForEdit),
              new UIPropertyMetadata(AppType.ShortcutToExe));
        public AppType AmsType
        {
            get { return (AppType)GetValue(AmsTypeProperty); }
            set { SetValue(AmsTypeProperty, value); }
        }


        /// <summary>
        /// The Pink default here and the PaleGreen default of CustomChromeColor are both colours of
        /// swatches in TileDetailControl's colour panel.
        /// </summary>
        public static readonly DependencyProperty ChromeColorProperty = DependencyProperty.Register(
              "ChromeColor", typeof(Color), typeof(AMSForEdit),
              new UIPropertyMetadata(Colors.Pink));
        public Color ChromeColor
        {
            get { return (Color)GetValue(ChromeColorProperty); }
            set { SetValue(ChromeColorProperty, value); }
        }


        /// <summary>
        /// CopyFromAms never assigns this, so a caller must set it to reflect whether the tile uses
        /// a custom colour; the XAML binds the "Custom color" radio button's IsChecked to it.
        /// </summary>
        public static readonly DependencyProperty CustomColorSelectedProperty = DependencyProperty.Register(
              "CustomColorSelected", typeof(bool), typeof(AMSForEdit),
              new UIPropertyMetadata(true));
        public bool CustomColorSelected
        {
            get { return (bool)GetValue(CustomColorSelectedProperty); }
            set { SetValue(CustomColorSelectedProperty, value); }
        }


        public static readonly DependencyProperty UserEditableProperty = DependencyProperty.Register(
              "UserEditable", typeof(bool), typeof(AMSForEdit),
              new UIPropertyMetadata(true));
        public bool UserEditable
        {
            get { return (bool)GetValue(UserEditableProperty); }
            set { SetValue(UserEditableProperty, value); }
        }


        /// <summary>
        /// A null default leaves a bound Image with no source until an icon is assigned.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
              "Icon", typeof(BitmapSource), typeof(AMSForEdit),
              new UIPropertyMetadata(null));
        public BitmapSource Icon
        {
            get { return (BitmapSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }


        public static readonly DependencyProperty CustomChromeColorProperty = DependencyProperty.Register(
              "CustomChromeColor", typeof(Color), typeof(AMSForEdit),
              new UIPropertyMetadata(Colors.PaleGreen));
        public Color CustomChromeColor
        {
            get { return (Color)GetValue(CustomChromeColorProperty); }
            set { SetValue(CustomChromeColorProperty, value); }
        }

        /// <summary>
        /// Each assignment goes through SetValue, so every property whose value actually changes
        /// raises its own change notification and any bound control refreshes right away; the
        /// source must not be null, since its members are read directly.
        /// </summary>
        public void CopyFromAms(AppManagementSetting ams)
        {
            AmsType = ams.AmsType;
            AppParameters = ams.AppParameters;
            AppPath = ams.AppPath;
            DisplayName = ams.DisplayName;
            IconName = ams.IconName;
            IsVisible = ams.IsVisible;
            ChromeColor = ams.ChromeColor;
            UserEditable = ams.UserEditable;
            Icon = ams.Icon;
            CustomChromeColor = ams.CustomChromeColor;
        }
    }

}
