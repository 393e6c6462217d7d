using System.Windows;

namespace ixvevo.SmartCenter.Windows
{
    /// <summary>
    /// Interaction logic for NotifyUserWindow.xaml
    /// </summary>
    public partial class NotifyUserWindow : Window
    {
        /// <summary>
        /// Defaults to an empty string so the bound title and text show blank, not null, until set.
        /// </summary>
        public static readonly DependencyProperty ContentMessageProperty = DependencyProperty.Register(
            "ContentMessage",
            typeof (string),
            typeof (NotifyUserWindow),
            new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty TitleMessageProperty = DependencyProperty.Register(
            "TitleMessage",
            typeof (string),
            typeof (NotifyUserWindow),
            new UIPropertyMetadata(string.Empty));

        public NotifyUserWindow()
        {
            this.InitializeComponent();

            // IsDefault on the button in XAML makes Enter raise this same click, so Enter also
            // closes the window.
            this.ButtonOK.Click += this.ButtonOK_Click;
        }

        public string ContentMessage
        {
            get { return (string)GetValue(ContentMessageProperty); }
            set { SetValue(ContentMessageProperty, value); }
        }

        public string TitleMessage
        {
            get { return (string)GetValue(TitleMessageProperty); }
            set { SetValue(TitleMessageProperty, value); }
        }

        #region Private Functions

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

    }
}
