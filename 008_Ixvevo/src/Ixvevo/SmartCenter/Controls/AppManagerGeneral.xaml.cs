namespace ixvevo.SmartCenter.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.ComponentModel;


    /// <summary>
    /// A DependencyObject belongs to the thread that created it. GetValue and SetValue check
    /// access, so instances must be created and used on the UI thread.
    /// </summary>
    public class AMSForEdit : DependencyObject {

        /// <summary>
        /// Each registered default (empty strings, false visibility, WebPage, Pink and PaleGreen)
        /// applies only until CopyFromAms overwrites it.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(AMSForEdit), new UIPropertyMetadata(""));

        public string DisplayName {
            get {
                return (string)GetValue(AMSForEdit.DisplayNameProperty);
            }
            set {
                SetValue(AMSForEdit.DisplayNameProperty, value);
            }
        }

        public static readonly DependencyProperty AppPathProperty = DependencyProperty.Register("AppPath", typeof(string), typeof(AMSForEdit), new UIPropertyMetadata(""));

        public string AppPath {
            get {
                return (string)GetValue(AMSForEdit.AppPathProperty);
            }
            set {
                SetValue(AMSForEdit.AppPathProperty, value);
            }
        }

        public static readonly DependencyProperty AppParametersProperty = DependencyProperty.Register("AppParameters", typeof(string), typeof(AMSForEdit), new UIPropertyMetadata(""));

        public string AppParameters {
            get {
                return (string)GetValue(AMSForEdit.AppParametersProperty);
            }
            set {
                SetValue(AMSForEdit.AppParametersProperty, value);
            }
        }


        public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(AMSForEdit), new UIPropertyMetadata(""));

        public string IconName {
            get {
                return (string)GetValue(AMSForEdit.IconNameProperty);
            }
            set {
                SetValue(AMSForEdit.IconNameProperty, value);
            }
        }

        /// <summary>
        /// This is a plain registered flag. It is not UIElement visibility and does not hide
        /// anything in the editor.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(Boolean), typeof(AMSForEdit), new UIPropertyMetadata(false));

        public bool IsVisible {
            get {
                return (bool)GetValue(AMSForEdit.IsVisibleProperty);
            }
            set {
                SetValue(AMSForEdit.IsVisibleProperty, value);
            }
        }

        public static readonly DependencyProperty AmsTypeProperty = DependencyProperty.Register("AmsType", typeof(ixvevo.SmartCenter.AmsConfig.AppType), typeof(AMSForEdit), new UIPropertyMetadata(ixvevo.SmartCenter.AmsConfig.AppType.WebPage));

        public ixvevo.SmartCenter.AmsConfig.AppType AmsType {
            get {
                return (ixvevo.SmartCenter.AmsConfig.AppType)GetValue(AMSForEdit.AmsTypeProperty);
            }
            set {
                SetValue(AMSForEdit.AmsTypeProperty, value);
            }
        }

        public static readonly DependencyProperty ChromeColorProperty = DependencyProperty.Register("ChromeColor", typeof(Color), typeof(AMSForEdit), new UIPropertyMetadata(Colors.Pink));

        public Color ChromeColor {
            get {
                return (Color)GetValue(AMSForEdit.ChromeColorProperty);
            }
            set {
                SetValue(AMSForEdit.ChromeColorProperty, value);
            }
        }

        public static readonly DependencyProperty CustomColorSelectedProperty = DependencyProperty.Register("CustomColorSelected", typeof(Boolean), typeof(AMSForEdit), new UIPropertyMetadata(true));

        public bool CustomColorSelected {
            get {
                return (bool)GetValue(AMSForEdit.CustomColorSelectedProperty);
            }
            set {
                SetValue(AMSForEdit.CustomColorSelectedProperty, value);
            }
        }

        public static readonly DependencyProperty UserEditableProperty = DependencyProperty.Register("UserEditable", typeof(Boolean), typeof(AMSForEdit), new UIPropertyMetadata(true));

        public bool UserEditable {
            get {
                return (bool)GetValue(AMSForEdit.UserEditableProperty);
            }
            set {
                SetValue(AMSForEdit.UserEditableProperty, value);
            }
        }

        /// <summary>
        /// Registered as BitmapSource although the property is typed ImageSource, so SetValue
        /// accepts only a BitmapSource or null; any other ImageSource throws ArgumentException.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(BitmapSource), typeof(AMSForEdit), new UIPropertyMetadata((PropertyChangedCallback)null));

        public ImageSource Icon {
            get {
                return (ImageSource)GetValue(AMSForEdit.IconProperty);
            }
            set {
                SetValue(AMSForEdit.IconProperty, value);
            }
        }
        public static readonly DependencyProperty CustomChromeColorProperty = DependencyProperty.Register("CustomChromeColor", typeof(Color), typeof(AMSForEdit), new UIPropertyMetadata(Colors.PaleGreen));

        public Color CustomChromeColor {
            get {
                return (Color)GetValue(AMSForEdit.CustomChromeColorProperty);
            }
            set {
                SetValue(AMSForEdit.CustomChromeColorProperty, value);
            }
        }

        /// <summary>
        /// The order matters: the setting overload clears Icon, so the hosted icon has to be
        /// assigned after it or it would be wiped. A null argument throws NullReferenceException.
        /// </summary>
        public void CopyFromAms(ixvevo.SmartCenter.AmsRuntime.HostedApplicationInfo hostedAppInfo) {
            this.CopyFromAms(hostedAppInfo.Ams);
            this.Icon = hostedAppInfo.Icon;
        }

        /// <summary>
        /// Copies every setting field except CustomColorSelected, which keeps whatever value it
        /// held before. A null setting throws NullReferenceException.
        /// </summary>
        public void CopyFromAms(ixvevo.SmartCenter.AmsConfig.AppManagementSetting ams) {
            this.AmsType = ams.AmsType;
            this.AppParameters = ams.AppParameters;
            this.AppPath = ams.AppPath;
            this.DisplayName = ams.DisplayName;
            this.IconName = ams.IconName;
            this.IsVisible = ams.IsVisible;
            this.ChromeColor = ams.ChromeColor;
            this.UserEditable = ams.UserEditable;
            // Clears any image left over from a previously loaded entry, so a setting without a
            // running application shows no icon.
            this.Icon = null;
            this.CustomChromeColor = ams.CustomChromeColor;
        }
    }
}
