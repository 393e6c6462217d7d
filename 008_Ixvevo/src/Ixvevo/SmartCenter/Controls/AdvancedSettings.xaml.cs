namespace ixvevo.SmartCenter.Controls
{
    using ixvevo.SmartCenter.Properties;
    using ixvevo.SmartCenter;
    using System.Windows;
    using System.Windows.Controls;
    using ixvevo.SmartCenter.Windows;

    /// <summary>
    /// Interaction logic for AdvancedSettings.xaml
    /// </summary>
    public partial class AdvancedSettings : UserControl
    {
        /// <summary>
        /// This is the same instance as Settings.Default, which is saved on hide, so edits made
        /// through this field are what get persisted.
        /// </summary>
        Settings settings = Settings.Default;

        public AdvancedSettings()
        {
            this.InitializeComponent();

            this.CheckBoxMagicMenuOnFirstClick.IsChecked = this.settings.FirstClickShowsMagicMenu;
            this.CheckBoxMiniAppMenuEnabled.IsChecked = this.settings.MagicMenuShowMiniApps;
            this.CheckBoxCreateSubMenuEnabled.IsChecked = this.settings.MagicMenuShowCreateSubmenu;
            this.CheckBoxShowRotateControl.IsChecked = this.settings.ShowRotateControl;
            this.CheckBoxShowZoomControl.IsChecked = this.settings.ShowZoomControl;
            this.CheckBoxAllowRunningWithoutAeroAndDwm.IsChecked = this.settings.AllowRunningWithoutAeroAndDwm;
            this.CheckBoxIsManipulationEnabled.IsChecked = this.settings.IsManipulationEnabled;
            this.CheckBoxIsAutoPhotoEditEnabled.IsChecked = this.settings.IsAutoPhotoEditEnabled;
            this.TextBoxBatteryPollInterval.Text = this.settings.BatteryPollInterval.ToString();
            this.TextBoxCloseTimeBeforeKill.Text = this.settings.CloseTimeBeforeKill.ToString();
            this.TextBoxWindowHandleInitialWaitTime.Text = this.settings.WindowHandleInitialWaitTime.ToString();

            this.IsVisibleChanged += this.AdvancedSettings_IsVisibleChanged;
            this.ButtonDefaults.Click += this.ButtonDefaults_Click;
        }

        /// <summary>
        /// This only resets the controls; nothing is stored until the panel is hidden and the save
        /// below runs.
        /// </summary>
        private void ButtonDefaults_Click(object sender, RoutedEventArgs e)
        {
            // reset to defaults
            this.CheckBoxMagicMenuOnFirstClick.IsChecked = true;
            this.CheckBoxMiniAppMenuEnabled.IsChecked = false;
            this.CheckBoxCreateSubMenuEnabled.IsChecked = true;
            this.CheckBoxShowRotateControl.IsChecked = false;
            this.CheckBoxShowZoomControl.IsChecked = true;
            this.CheckBoxAllowRunningWithoutAeroAndDwm.IsChecked = false;
            this.CheckBoxIsManipulationEnabled.IsChecked = true;
            this.CheckBoxIsAutoPhotoEditEnabled.IsChecked = true;
            this.TextBoxBatteryPollInterval.Text = "1000";
            this.TextBoxCloseTimeBeforeKill.Text = "2500";
            this.TextBoxWindowHandleInitialWaitTime.Text = "10000";
        }

        private void AdvancedSettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Settings are saved whenever the panel becomes hidden, with no separate save button.
            // A null (indeterminate) check state is stored as false.
            if (false == this.IsVisible)
            {
                // save setting
                this.settings.FirstClickShowsMagicMenu = this.CheckBoxMagicMenuOnFirstClick.IsChecked ?? false;
                this.settings.ShowRotateControl = this.CheckBoxShowRotateControl.IsChecked ?? false;
                this.settings.ShowZoomControl = this.CheckBoxShowZoomControl.IsChecked ?? false;
                this.settings.AllowRunningWithoutAeroAndDwm = this.CheckBoxAllowRunningWithoutAeroAndDwm.IsChecked ?? false;
                this.settings.IsManipulationEnabled = this.CheckBoxIsManipulationEnabled.IsChecked ?? false;
                this.settings.IsAutoPhotoEditEnabled = this.CheckBoxIsAutoPhotoEditEnabled.IsChecked ?? false;
                this.settings.MagicMenuShowMiniApps = this.CheckBoxMiniAppMenuEnabled.IsChecked ?? false;
                this.settings.MagicMenuShowCreateSubmenu = this.CheckBoxCreateSubMenuEnabled.IsChecked ?? false;
                // Text that does not parse keeps the previous value; for example, "abc" with 1000
                // stored stays 1000. Any int, including 0 or a negative number, is accepted as
                // typed.
                this.settings.BatteryPollInterval = ParseTextBoxToInt(this.TextBoxBatteryPollInterval, this.settings.BatteryPollInterval);
                this.settings.CloseTimeBeforeKill = ParseTextBoxToInt(this.TextBoxCloseTimeBeforeKill, this.settings.CloseTimeBeforeKill);
                this.settings.WindowHandleInitialWaitTime = ParseTextBoxToInt(this.TextBoxWindowHandleInitialWaitTime, this.settings.WindowHandleInitialWaitTime);
                ixvevo.SmartCenter.Properties.Settings.Default.Save();
            }
            else
            {
                // Becoming visible stops the main window's wait animation; the main window must be
                // a ControlWindow.
                var window = Application.Current.MainWindow as ixvevo.SmartCenter.ControlWindow;
                window.WaitIndicatorElement.StopAnimation();
            }
        }

        /// <summary>
        /// Returns oldValue when the text is empty, is not an integer, or is outside the int range.
        /// </summary>
        private int ParseTextBoxToInt(TextBox box, int oldValue)
        {
            int intValue;
            bool success = int.TryParse(box.Text, out intValue);
            if (success)
            {
                return intValue;
            }
            return oldValue;
        }
    }
}
