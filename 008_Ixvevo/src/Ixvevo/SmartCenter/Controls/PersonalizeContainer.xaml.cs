using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvevo.PelnoRex.UI.Model.Lib;

namespace ixvevo.SmartCenter.Controls
{
    public partial class PersonalizeContainer : UserControl
    {
        /// <summary>
        /// Static so the XAML binding and the radio buttons can refer to it through x:Static.
        /// </summary>
        public static readonly RoutedCommand ShowTabCommand = new RoutedCommand();

        public PersonalizeContainer()
        {
            InitializeComponent();
            InitializeEvents();

            //if the ctrl key is pressed when creating this page, show the advanced settings
            ButtonAdvanced.Visibility = Visibility.Hidden;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ButtonAdvanced.Visibility = Visibility.Visible;
            }
        }

        internal void InitializeEvents()
        {
            // Each popup's OK and Cancel also route here, so closing any of them undims the tab
            // bar; the popups' own handlers run separately.
            PersonalizeUI.TileDetailControl.ButtonChange.Click += ButtonChange_Click;
            PersonalizeUI.TileDetailControl.ButtonDelete.Click += ButtonDelete_Click;
            PersonalizeUI.EditTileControl.ButtonOK.Click += ButtonOK_Click;
            PersonalizeUI.EditTileControl.ButtonCancel.Click += ButtonCancel_Click;
            //delete popup
            PersonalizeUI.DeleteConfirmationControl.ButtonYes.Click += ButtonYes_Click;
            PersonalizeUI.DeleteConfirmationControl.ButtonNo.Click += ButtonNo_Click;

            //addwebsite popup
            PersonalizeUI.ButtonAddWebsite.Click += ButtonAddWebsite_Click;
            PersonalizeUI.CreateWebsiteControl.ButtonOK.Click += ButtonOK_Click;
            PersonalizeUI.CreateWebsiteControl.ButtonCancel.Click += ButtonCancel_Click;

            //restore deleted apps
            PersonalizeUI.ButtonRestoreDeletedApp.Click += ButtonRestoreDeletedApp_Click;
            PersonalizeUI.RestoreDeletedAppControl.ButtonOK.Click += ButtonOK_Click;
            PersonalizeUI.RestoreDeletedAppControl.ButtonCancel.Click += ButtonCancel_Click;
        }

        private void ButtonRestoreDeletedApp_Click(object sender, RoutedEventArgs e)
        {
            // The blocker covers only the tab bar row, so tabs cannot be switched while a popup is
            // open.
            ShowRecangleModalBlocker();
        }

        private void ButtonAddWebsite_Click(object sender, RoutedEventArgs e)
        {
            ShowRecangleModalBlocker();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            HideRectangleModalBlocker();
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            HideRectangleModalBlocker();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            HideRectangleModalBlocker();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            HideRectangleModalBlocker();
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            //don't show the delete popup if the keyboard is shift
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
            {
                ShowRecangleModalBlocker();
            }
        }

        private void ButtonChange_Click(object sender, RoutedEventArgs e)
        {
            ShowRecangleModalBlocker();
        }

        private void HideRectangleModalBlocker()
        {
            RectangleModalBlocker.Visibility = Visibility.Hidden;
        }

        private void ShowRecangleModalBlocker()
        {
            RectangleModalBlocker.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called when the windows is going to close, to abort operations
        /// </summary>
        internal void Closing ()
        {
            BackgroundUI.EndPhotoEditMode();
            PersonalizeUI.PersonalizeUiControl_Exit();
            BackgroundUI.Background_Exit();
        }

        public void ShowTab (SettingsTab tabType)
        {
            // Executing with this control as target lets the CommandBinding declared on it handle
            // the call, the same path the tab radio buttons take.
            ShowTabCommand.Execute(tabType, this);
        }

        private void PersonalizeContainer_ShowTabCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //parameter is the tab enum value
            SettingsTab tabType = SettingsTab.ManageTiles;
            if (e != null && e.Parameter is SettingsTab)
            {
                tabType = (SettingsTab)e.Parameter;
            }

            // Each case shows exactly one page and checks its radio button, so calls from ShowTab
            // keep the tab bar in step; a new tab needs its own case here.
            switch (tabType)
            {
                case SettingsTab.ManageTiles:
                    ContentControlPersonalize.Visibility = Visibility.Visible;
                    ContentControlBackground.Visibility = Visibility.Hidden;
                    ContentControlPreferences.Visibility = Visibility.Hidden;
                    ContentControlAdvancedSettings.Visibility = Visibility.Hidden;
                    ContentControlAbout.Visibility = Visibility.Hidden;

                    ButtonManageTiles.IsChecked = true;
                    break;
                case SettingsTab.Backgrounds:
                    ContentControlPersonalize.Visibility = Visibility.Hidden;
                    ContentControlBackground.Visibility = Visibility.Visible;
                    ContentControlPreferences.Visibility = Visibility.Hidden;
                    ContentControlAdvancedSettings.Visibility = Visibility.Hidden;
                    ContentControlAbout.Visibility = Visibility.Hidden;

                    ButtonChangeBackground.IsChecked = true;
                    break;
                case SettingsTab.Preferences:
                    ContentControlPersonalize.Visibility = Visibility.Hidden;
                    ContentControlBackground.Visibility = Visibility.Hidden;
                    ContentControlPreferences.Visibility = Visibility.Visible;
                    ContentControlAdvancedSettings.Visibility = Visibility.Hidden;
                    ContentControlAbout.Visibility = Visibility.Hidden;

                    ButtonPreferences.IsChecked = true;
                    break;
                case SettingsTab.Advanced:
                    ContentControlPersonalize.Visibility = Visibility.Hidden;
                    ContentControlBackground.Visibility = Visibility.Hidden;
                    ContentControlPreferences.Visibility = Visibility.Hidden;
                    ContentControlAdvancedSettings.Visibility = Visibility.Visible;
                    ContentControlAbout.Visibility = Visibility.Hidden;

                    ButtonAdvanced.IsChecked = true;
                    break;
                case SettingsTab.About:
                    ContentControlPersonalize.Visibility = Visibility.Hidden;
                    ContentControlBackground.Visibility = Visibility.Hidden;
                    ContentControlPreferences.Visibility = Visibility.Hidden;
                    ContentControlAdvancedSettings.Visibility = Visibility.Hidden;
                    ContentControlAbout.Visibility = Visibility.Visible;

                    ButtonAbout.IsChecked = true;
                    break;
            }

            //if the ctrl key is pressed when switching to this page, show the advanced settings
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ButtonAdvanced.Visibility = Visibility.Visible;
            }

            //we need to send the event to the main window because in this object
            //the controls are made visible and hidden so we need the main window to reposition them
            if(OnExecuteComplete != null)
            {
                OnExecuteComplete();
            }
        }

        public event Action OnExecuteComplete;

        /// <summary>
        /// The transparent background makes the whole bar hit-testable; marking the events handled
        /// keeps clicks on it from bubbling to parent elements.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
