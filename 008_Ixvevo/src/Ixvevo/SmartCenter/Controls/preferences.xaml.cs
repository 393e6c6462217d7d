using System.Windows;
using System.Windows.Controls;
using ixvevo.SmartCenter.Properties;
using System.Windows.Controls.Primitives;
using Ixvevo.PelnoRex.UI;

namespace ixvevo.SmartCenter.Controls
{
	/// <summary>
	/// Interaction logic for Preferences.xaml
	/// </summary>
	public partial class Preferences : UserControl
	{
		/// <summary>
		/// This is the shared Settings.Default instance, so the Save call on hide writes these
		/// values.
		/// </summary>
		private Settings _settings = Settings.Default;

		public Preferences()
		{
			this.InitializeComponent();

			// Set display values based on persisted settings
			CheckBoxMagicMenuOnFirstClick.IsChecked = _settings.FirstClickShowsMagicMenu;
      CheckBoxSmartletAlertsEnabled.IsChecked = _settings.SmartletAlertsEnabled;
      this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Preferences_IsVisibleChanged);

      // Wire up command buttons
      ButtonDefaults.Click += new RoutedEventHandler(ButtonDefaults_Click);
		}

    void ButtonDefaults_Click(object sender, RoutedEventArgs e)
    {
      // Defaults are both options enabled; nothing is persisted until hidden.
      this.CheckBoxMagicMenuOnFirstClick.IsChecked = true;
      this.CheckBoxSmartletAlertsEnabled.IsChecked = true;
    }

    void Preferences_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // if we're not visible then write the values back
      if (!this.IsVisible)
      {
        // IsChecked is nullable, so an indeterminate box is saved as false.
        this._settings.FirstClickShowsMagicMenu = this.CheckBoxMagicMenuOnFirstClick.IsChecked ?? false;
        _settings.SmartletAlertsEnabled = this.CheckBoxSmartletAlertsEnabled.IsChecked ?? false;

        ixvevo.SmartCenter.Properties.Settings.Default.Save();
      }
      else
      {
        // stop animation
        ixvevo.SmartCenter.ControlWindow mw = Application.Current.MainWindow as ixvevo.SmartCenter.ControlWindow;
        // Becoming visible ends the busy indicator.
        mw.WaitIndicatorElement.StopAnimation();
      }
    }

    /// <summary>
    /// Returns oldValue when the text is empty, non-numeric or outside the int range.
    /// </summary>
    private int ParseTextBoxToInt(TextBox box, int oldValue)
    {
      int integer;
      if (int.TryParse(box.Text, out integer))
      {
        return integer;
      }
      else
      {
        return oldValue;
      }
    }
	}
}
