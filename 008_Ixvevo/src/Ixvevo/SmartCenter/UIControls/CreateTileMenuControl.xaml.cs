/*
 * Sets which options on the create-tile menu can be tapped. When the control loads, the website
 * button is disabled if the browser executable is not present under the 32-bit Program Files
 * folder. Each time the menu is shown, the program button is disabled if the sorted list of
 * user-deleted tiles is empty or null. Hiding the menu turns that button back on, so the check
 * runs fresh on the next showing.
 */
using System.Windows.Controls;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.EvolvableSmartCenter;
using System.Windows;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;



namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for CreateTileMenuControl.xaml
    /// </summary>
    public partial class CreateTileMenuControl : UserControl
    {
        /// <summary>
        /// Set from Application.Current. It is null if the running application is not a
        /// SmartCenterApp.
        /// </summary>
        SmartCenterApp smartCenterApp;

        /// <summary>
        /// Initializes a new instance of the CreateTileMenuControl class.
        /// </summary>
        public CreateTileMenuControl()
        {
            InitializeComponent();
            smartCenterApp = Application.Current as SmartCenterApp;
            // The browser check and the visibility subscription wait for Loaded, when the named
            // buttons and the application window are ready to use.
            this.Loaded += new RoutedEventHandler(CreateTileMenuControl_Loaded);
        }

        void CreateTileMenuControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CreateTileMenuControl_IsVisibleChanged);
            if (!BrowserInstalled())
            {
                ButtonWebsite.IsEnabled = false;
            }
        }

        void CreateTileMenuControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // These are tiles the user has deleted. If none exist, there is nothing to bring
                // back, so the program button is turned off.
                ObservableCollection<AppManagementSetting> userDeletedSettings = smartCenterApp.ControlWindow.AmsCollectionManager.GetSortedCombinedTopBottomUserDeleted();
                if (userDeletedSettings == null || userDeletedSettings.Count == 0)
                {
                    ButtonHPTouchProgram.IsEnabled = false;
                }
                else
                {
                    // Leaves the button as it is. It is already enabled because the hide branch
                    // turned it on.
                    return;
                }
            }
            else
            {
                // Reset on hide, so the next showing starts from enabled and only turns the button
                // off when the list is empty.
                ButtonHPTouchProgram.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true only when File.Exists finds the browser executable. An unreadable path also
        /// counts as not installed.
        /// </summary>
        private bool BrowserInstalled()
        {
            string strPath = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILESX86)
                    + @"\MellaDor\PelnoRex\Browser\Browser.exe";

            if (File.Exists(strPath))
            {
                return true;
            }
            else
            {
                return false;
            }
        } 
    }
}
