namespace ixvevo.SmartCenter.Controls
{
    using ixvevo.SmartCenter;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : UserControl
    {
        public AboutBox()
        {
            this.InitializeComponent();
            System.Reflection.AssemblyName an = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            string filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string folderPath = System.IO.Path.GetDirectoryName(filePath);
            // Build.txt is looked for next to the executing assembly, not in the working
            // directory.
            string versionFilePath = System.IO.Path.Combine(folderPath, "Build.txt");

            string buildNumber = string.Empty;
            if (System.IO.File.Exists(versionFilePath))
            {
                using (TextReader tr = new StreamReader(versionFilePath))
                {
                    buildNumber = tr.ReadLine();
                }

                textBlockVersion.Text = string.Format("{0} ({1})", an.Version.ToString(), buildNumber);
            }
            else
            {
                textBlockVersion.Text = string.Format("{0}", an.Version.ToString());
            }

            this.textBlockVersion.MouseUp += new MouseButtonEventHandler(this.textBlockVersion_MouseUp);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.AboutBox_IsVisibleChanged);
        }

        #region Events

        private void AboutBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // The main window must be a ControlWindow here; the cast result is used without a
                // null check.
                var window = Application.Current.MainWindow as ixvevo.SmartCenter.ControlWindow;
                window.WaitIndicatorElement.StopAnimation();
            }
        }

        private void textBlockVersion_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // show current UI culture and current culture
            this.ShowCultureInfo();
        }

        #endregion Events

        #region Private Methods

        /// <summary>
        /// Culture rows stay collapsed until the version text is clicked. Bold marks the culture
        /// the app uses, chosen by UseUICulture, and the weight is never reset afterwards.
        /// </summary>
        private void ShowCultureInfo()
        {
            this.TextBlockCurrentCulture.Text = CultureInfo.CurrentCulture.Name;
            this.TextBlockCurrentUICulture.Text = CultureInfo.CurrentUICulture.Name;

            SmartCenterApp theApplication = Application.Current as SmartCenterApp;

            if (theApplication != null)
            {
                if (theApplication.UseUICulture)
                {
                    this.TextBlockCurrentUICulture.FontWeight = FontWeights.Bold;
                }
                else
                {
                    this.TextBlockCurrentCulture.FontWeight = FontWeights.Bold;
                }
            }

            this.StackPanelCurrentCulture.Visibility = Visibility.Visible;
            this.StackPanelCurrentUICulture.Visibility = Visibility.Visible;
        }

        #endregion Private Methods
    }
}
