/*
 * Hosts the add-tile flow: a menu with three choices and one sub-panel per choice, and the click
 * handlers keep exactly one of these four parts visible. OK checks which sub-panel is visible,
 * gets an AppManagementSetting from it, passes that to the control window's collection manager and
 * then collapses the whole control; Cancel only collapses it. Collapsing triggers the visibility
 * handler, which hides every sub-panel so the next show starts at the menu. The handlers wired in
 * the constructor are removed again on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.InfoViews;

namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for CreateNewTileControl.xaml
    /// </summary>
    public partial class CreateNewTileControl : UserControl
    {
        /// <summary>
        /// Resolved from Application.Current so the create methods can reach
        /// ControlWindow.AmsCollectionManager.
        /// </summary>
        SmartCenterApp smartCenterApp;

        public CreateNewTileControl()
        {
            InitializeComponent();
            smartCenterApp = Application.Current as SmartCenterApp;
            Loaded += CreateNewTileControl_Loaded;
            Unloaded += CreateNewTileControl_Unloaded;
            // When the website panel reports that collecting favorites failed, the website choice
            // is disabled; nothing in this control enables it again.
            CreateWebsite.FavoritesCollectionFailed += CreateWebsite_FavoritesCollectionFailed;
            CreateTileMenu.ButtonWindowsProgram.Click += ButtonWindowsProgram_Click;
            CreateTileMenu.ButtonWebsite.Click += ButtonWebsite_Click;
            CreateTileMenu.ButtonHPTouchProgram.Click += ButtonHPTouchProgram_Click;
            ButtonCancel.Click += ButtonCancel_Click;
            ButtonOK.Click += ButtonOK_Click;
            IsVisibleChanged += CreateNewTileControl_IsVisibleChanged;
        }

        /// <summary>
        /// Detaches every handler attached in the constructor except Loaded and Unloaded
        /// themselves.
        /// </summary>
        void CreateNewTileControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CreateWebsite.FavoritesCollectionFailed -= CreateWebsite_FavoritesCollectionFailed;
            CreateTileMenu.ButtonWindowsProgram.Click -= ButtonWindowsProgram_Click;
            CreateTileMenu.ButtonWebsite.Click -= ButtonWebsite_Click;
            CreateTileMenu.ButtonHPTouchProgram.Click -= ButtonHPTouchProgram_Click;
            ButtonCancel.Click -= ButtonCancel_Click;
            ButtonOK.Click -= ButtonOK_Click;
            IsVisibleChanged -= CreateNewTileControl_IsVisibleChanged;
        }

        private void CreateNewTileControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing reveals only the menu; the hide branch has already collapsed every
            // sub-panel, so each show starts from the menu alone.
            if ((bool)e.NewValue)
            {
                CreateTileMenu.Visibility = Visibility.Visible;
            }
            else
            {
                TurnVisibilityOff();
            }
        }

        /// <summary>
        /// ButtonOK_Click picks its action from whichever sub-panel is visible, so collapsing all
        /// of them here keeps a panel from an earlier visit from being chosen.
        /// </summary>
        private void TurnVisibilityOff()
        {
            CreateProgram.Visibility = Visibility.Collapsed;
            CreateWebsite.Visibility = Visibility.Collapsed;
            CreateHPTouchProgram.Visibility = Visibility.Collapsed;
            CreateTileMenu.Visibility = Visibility.Collapsed;
        }

        private void TurnVisibilityOn()
        {
            CreateProgram.Visibility = Visibility.Visible;
            CreateWebsite.Visibility = Visibility.Visible;
            CreateHPTouchProgram.Visibility = Visibility.Visible;
            CreateTileMenu.Visibility = Visibility.Visible;
            
        }

        /// <summary>
        /// The order of the checks sets priority: program, then website, then touch program. If
        /// only the menu is visible, none of them match and the control just closes without adding
        /// a tile.
        /// </summary>
        void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (CreateProgram.Visibility == Visibility.Visible)
            {
                CreateNewProgramTile();
            }
            else if (CreateWebsite.Visibility == Visibility.Visible)
            {
                CreateNewWebsite();
            }
            else if (CreateHPTouchProgram.Visibility == Visibility.Visible)
            {
                CreateNewHPTouchProgram();
            }
            // Collapsing fires this control's hide handler and also the hide handlers of the
            // sub-panels, because their IsVisible depends on this ancestor; for example the
            // touch-program list clears its selection. That is why the create call above must run
            // first.
            Visibility = Visibility.Collapsed;
        }

        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

      

        /// <summary>
        /// Each choice shows its own panel and collapses the other two and the menu, so that
        /// ButtonOK_Click finds exactly one visible panel.
        /// </summary>
        void ButtonHPTouchProgram_Click(object sender, RoutedEventArgs e)
        {
            CreateHPTouchProgram.Visibility = Visibility.Visible;
            CreateProgram.Visibility = Visibility.Collapsed;
            CreateWebsite.Visibility = Visibility.Collapsed;
            CreateTileMenu.Visibility = Visibility.Collapsed;
        }

        

        void ButtonWebsite_Click(object sender, RoutedEventArgs e)
        {
            CreateWebsite.Visibility = Visibility.Visible;
            CreateProgram.Visibility = Visibility.Collapsed;
            CreateHPTouchProgram.Visibility = Visibility.Collapsed;
            CreateTileMenu.Visibility = Visibility.Collapsed;
        }

        void ButtonWindowsProgram_Click(object sender, RoutedEventArgs e)
        {
            CreateProgram.Visibility = Visibility.Visible;
            CreateWebsite.Visibility = Visibility.Collapsed;
            CreateHPTouchProgram.Visibility = Visibility.Collapsed;
            CreateTileMenu.Visibility = Visibility.Collapsed;
        }

        void CreateNewTileControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void CreateWebsite_FavoritesCollectionFailed(object sender, EventArgs e)
        {
            CreateTileMenu.ButtonWebsite.IsEnabled = false;
        }

        /// <summary>
        /// Creates the new program tile
        /// </summary>
        private void CreateNewProgramTile()
        {
            // CreateAms returns null when nothing is selected or building fails, and then no tile
            // is added; otherwise the tile gets a fixed chrome color and goes to the bottom
            // section through AddVisible.
            Ams = CreateProgram.CreateAms();
            if (Ams != null)
            {
                Ams.ChromeColor = System.Windows.Media.Color.FromArgb(255, 151, 151, 151);
                smartCenterApp.ControlWindow.AmsCollectionManager.AddVisible(Ams, InfoViewSection.Bottom);
            }
        }

        /// <summary>
        /// Creates the new website
        /// </summary>
        private void CreateNewWebsite()
        {
            Ams = CreateWebsite.CreateAms();
            if (Ams != null)
            {
                Ams.ChromeColor = System.Windows.Media.Color.FromArgb(255, 73, 194, 253);
                smartCenterApp.ControlWindow.AmsCollectionManager.AddVisible(Ams, InfoViewSection.Bottom);
            }
            // The URL box is cleared whether or not a tile was made, so the next visit starts
            // empty even if CreateAms returned null.
            CreateWebsite.TextBoxUrl.Text = string.Empty;
        }

        private void CreateNewHPTouchProgram()
        {
            // Unlike the other two paths, no new setting is built: the deleted entry selected in
            // the list is passed as-is to UndeleteAms, and no chrome color is set.
            Ams = CreateHPTouchProgram.HPTouchProgramListItemSelector.SelectedItem as AppManagementSetting;
            if (Ams != null)
            {
                smartCenterApp.ControlWindow.AmsCollectionManager.UndeleteAms(Ams);
            }

        }

        /// <summary>
        /// Holds the setting from the most recent OK, which is null when creation failed; it is
        /// overwritten on each OK and left unchanged on Cancel.
        /// </summary>
        public AppManagementSetting Ams { get; set; }
    }
}
