/*
 * Shows the launcher's numeric tuning values in text boxes and writes them back to the application
 * settings when the panel is hidden. The constructor copies each stored value into its box and
 * wires two handlers. The defaults button only refills the boxes. Nothing reaches the settings
 * until visibility turns off; then each box is parsed on its own and everything is persisted with
 * a single Save, so a reset followed by hiding the panel is what makes the defaults stick.
 */
using System.Windows;
using System.Windows.Controls;
using ixvevo.SmartCenter.Properties;
namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for AdvancedSettings.xaml
    /// </summary>
    public partial class AdvancedSettings : UserControl
    {
        public AdvancedSettings()
        {
            InitializeComponent();

            // init textboxes
            TextBoxBatteryPollInterval.Text = Settings.Default.BatteryPollInterval.ToString();
            TextBoxFlickDistance.Text = Settings.Default.FlickDistance.ToString();
            TextBoxCloseTimeBeforeKill.Text = Settings.Default.CloseTimeBeforeKill.ToString();
            TextBoxMaxFlickTimeSpan.Text = Settings.Default.MaxFlickTimeSpan.ToString();
            TextBoxMaxLaunchTimeSpan.Text = Settings.Default.MaxLaunchTimeSpan.ToString();
            TextBoxMaxLaunchMouseMovement.Text = Settings.Default.MaxLaunchMouseMovement.ToString();
            TextBoxMaxFlickMouseMovement.Text = Settings.Default.MaxFlickMouseMovement.ToString();
            TextBoxMinFlickMouseMovement.Text = Settings.Default.MinFlickMouseMovement.ToString();

            TextBoxDragThresholdHorizontal.Text = Settings.Default.DragThresholdHorizontal.ToString();
            TextBoxDragThresholdVertical.Text = Settings.Default.DragThresholdVertical.ToString();

            IsVisibleChanged += AdvancedSettings_IsVisibleChanged;
            ButtonDefaults.Click += ButtonDefaults_Click;
        }

        

        /// <summary>
        /// Each literal must parse as int, because the hide handler skips any box that fails
        /// int.TryParse; for example "2500" becomes CloseTimeBeforeKill = 2500 the next time the
        /// panel hides.
        /// </summary>
        void ButtonDefaults_Click(object sender, RoutedEventArgs e)
        {
            TextBoxBatteryPollInterval.Text = "1000";
            TextBoxFlickDistance.Text = "1";
            TextBoxCloseTimeBeforeKill.Text = "2500";
            TextBoxMaxFlickTimeSpan.Text = "200";
            TextBoxMaxLaunchTimeSpan.Text = "300";
            TextBoxMaxLaunchMouseMovement.Text = "3";
            TextBoxMaxFlickMouseMovement.Text = "500";
            TextBoxMinFlickMouseMovement.Text = "50";
            TextBoxDragThresholdHorizontal.Text = "20";
            TextBoxDragThresholdVertical.Text = "5";
        }

        void AdvancedSettings_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Runs on both show and hide, but only the change to hidden saves; showing again does
            // not reload the boxes, so they keep whatever was typed, even text that failed to
            // parse.
            if (!IsVisible)
            {
                // on hide, store to settings
                int temp = 0;
                if (int.TryParse(TextBoxBatteryPollInterval.Text, out temp))
                    Settings.Default.BatteryPollInterval = temp;
                if (int.TryParse(TextBoxFlickDistance.Text, out temp))
                    Settings.Default.FlickDistance = temp;
                if (int.TryParse(TextBoxCloseTimeBeforeKill.Text, out temp))
                    Settings.Default.CloseTimeBeforeKill = temp;
                if (int.TryParse(TextBoxMaxFlickTimeSpan.Text, out temp))
                    Settings.Default.MaxFlickTimeSpan = temp;
                if (int.TryParse(TextBoxMaxLaunchTimeSpan.Text, out temp))
                    Settings.Default.MaxLaunchTimeSpan = temp;
                if (int.TryParse(TextBoxMaxLaunchMouseMovement.Text, out temp))
                    Settings.Default.MaxLaunchMouseMovement = temp;
                if (int.TryParse(TextBoxMaxFlickMouseMovement.Text, out temp))
                    Settings.Default.MaxFlickMouseMovement = temp;
                if (int.TryParse(TextBoxMinFlickMouseMovement.Text, out temp))
                    Settings.Default.MinFlickMouseMovement = temp;
                if (int.TryParse(TextBoxDragThresholdVertical.Text, out temp))
                    Settings.Default.DragThresholdVertical = temp;
                if (int.TryParse(TextBoxDragThresholdHorizontal.Text, out temp))
                    Settings.Default.DragThresholdHorizontal = temp;
                // Persists all fields in one call, including the unchanged values of any boxes
                // that did not parse.
                Settings.Default.Save();
            }
        }
    }
}
