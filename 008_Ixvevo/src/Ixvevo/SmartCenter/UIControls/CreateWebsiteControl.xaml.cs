/*
 * Creates a website tile from either a browser favorite or a typed web address. When the control
 * loads, a BackgroundWorker reads all favorites, sorts them by name and stores them in
 * FavoritesList. If the list comes back empty, FavoritesCollectionFailed is raised. Showing the
 * control clears the typed address and selects the first favorite, and hiding it clears the
 * selection. Typing a letter jumps to a matching favorite, and focusing the address box clears the
 * selection. That means CreateAms uses the selected favorite if there is one, otherwise the
 * validated typed address, and otherwise returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.EvolvableSmartCenter;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;



namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for CreateWebsiteControl.xaml
    /// </summary>
    public partial class CreateWebsiteControl : UserControl
    {
        /// <summary>
        /// A dependency property, so anything bound to it sees the new collection when the worker
        /// replaces it. It stays null until loading finishes.
        /// </summary>
        public static readonly DependencyProperty FavoritesListProperty = 
            DependencyProperty.Register("FavoritesList", typeof(ObservableCollection<FavoriteWrapper>), typeof(CreateWebsiteControl), new UIPropertyMetadata(null));

        /// <summary>
        /// List of favorites
        /// </summary>
        public ObservableCollection<FavoriteWrapper> FavoritesList
        {
            get { return (ObservableCollection<FavoriteWrapper>)GetValue(FavoritesListProperty); }
            set { SetValue(FavoritesListProperty, value); }
        }

        BackgroundWorker backgroundWorker;
        SmartCenterApp smartCenterApp;

        /// <summary>
        /// Raised only when loading the favorites produced zero entries.
        /// </summary>
        public event EventHandler FavoritesCollectionFailed;

        private void WebsiteListItemSelector_SelectionChanged(object sender, Controls.SelectionChangedEventArgs e)
        {
            // Copies the selected favorite's URL into TextBlockUrl. That block is shown only if
            // Ctrl was held when the control became visible.
            Lib.FavoriteWrapper selectedFav = this.WebsiteListItemSelector.SelectedItem as Lib.FavoriteWrapper;
            this.TextBlockUrl.Text = selectedFav != null ? selectedFav.URL : string.Empty;
        }
        /// <summary>
        /// Initializes a new instance of the CreateWebsiteControl class.
        /// </summary>
        public CreateWebsiteControl()
        {
            InitializeComponent();
            // Created in the constructor, so the worker already exists when the Loaded handler
            // starts it.
            InitializeBackgroundWorker();

            this.Loaded += new RoutedEventHandler(CreateWebsiteControl_Loaded);
            this.Unloaded += new RoutedEventHandler(CreateWebsiteControl_Unloaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CreateWebsiteControl_IsVisibleChanged);
            this.KeyDown += new KeyEventHandler(CreateWebsiteControl_KeyDown);
            this.WebsiteListItemSelector.SelectionChanged += new DirectManipulationListSelector.SelectionChangedEventHandler(WebsiteListItemSelector_SelectionChanged);
            // Bindings on the selector resolve against this control, which is where FavoritesList
            // is found.
            this.WebsiteListItemSelector.DataContext = this;
            smartCenterApp = Application.Current as SmartCenterApp;
        }

        void CreateWebsiteControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Letter jumping is skipped while the user types an address, so keystrokes go into the
            // text box.
            if (this.Visibility == System.Windows.Visibility.Visible && !this.TextBoxUrl.IsFocused)
            {
                ObservableCollection<FavoriteWrapper> favList = this.WebsiteListItemSelector.ItemsSource as ObservableCollection<FavoriteWrapper>;

                if (favList != null)
                {
                    for (int i = 0; i < favList.Count; i++)
                    {
                        // e.Key.ToString() gives the key's name, such as "G" for Key.G. Pressing G
                        // selects the first favorite whose name starts with g, ignoring case.
                        // Because the list is sorted by name, that is the alphabetically first
                        // match. Keys named "Space" or "D1" only match names that begin with that
                        // text.
                        if (favList[i].Name.StartsWith(e.Key.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            WebsiteListItemSelector.SelectedIndex = i;
                            e.Handled = true;
                            break;
                        }
                    }
                }
            }
        }

        void CreateWebsiteControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool newIsVisibleValue = (bool)e.NewValue;
            if (newIsVisibleValue)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    TextBlockUrl.Visibility = Visibility.Visible;
                }

                // Takes focus so KeyDown receives letters, and clears any address left from an
                // earlier showing.
                this.Focus();
                this.TextBoxUrl.Text = string.Empty;


                if (WebsiteListItemSelector != null && WebsiteListItemSelector.Items.Count > 0)
                {
                    // Preselects the first favorite so CreateAms has a choice even if the user
                    // taps nothing.
                    WebsiteListItemSelector.SelectedIndex = 0;
                }
            }
            else
            {
                TextBlockUrl.Visibility = Visibility.Collapsed;
                if (WebsiteListItemSelector != null && WebsiteListItemSelector.Items.Count > 0)
                {                    
                    // Clears the selection on hide so a stale favorite is not used the next time.
                    WebsiteListItemSelector.SelectedIndex = -1;
                }
            }
        }

        private void CreateWebsiteControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching Loaded means a later reload will not start the favorites worker again. The
            // IsVisibleChanged and KeyDown handlers stay attached.
            this.Loaded -= new RoutedEventHandler(CreateWebsiteControl_Loaded);
            this.Unloaded -= new RoutedEventHandler(CreateWebsiteControl_Unloaded);
        }

        void CreateWebsiteControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.WebsiteListItemSelector.Focusable = true;
            // When the user focuses the address box, the selection is cleared, so CreateAms falls
            // through to the typed text.
            this.TextBoxUrl.GotFocus += new RoutedEventHandler(TextBoxUrl_GotFocus);

            if (this.backgroundWorker != null)
            {
                // BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker
                // is still busy from an earlier run.
                this.backgroundWorker.RunWorkerAsync();
            }
        }

        void TextBoxUrl_GotFocus(object sender, RoutedEventArgs e)
        {
            WebsiteListItemSelector.SelectedIndex = -1;
            WebsiteListItemSelector.SelectedItem = null;
        }

        #region BackgroundWorker
        /// <summary>
        /// Each call adds the DoWork and RunWorkerCompleted handlers again. It is called once, from
        /// the constructor.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            if (this.backgroundWorker == null)
            {
                this.backgroundWorker = new BackgroundWorker();
            }

            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it touches no UI elements. It sorts favorites by Name in
            // ascending order and returns them through e.Result.
            List<FavoriteWrapper> favoritesList = Favorites.GetAllFavorites().ToList().OrderBy(favt => favt.Name).ToList();
            e.Result = new ObservableCollection<FavoriteWrapper>(favoritesList.ToList());

        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs back on the thread that started the worker, which is the UI thread here, so
            // setting the dependency property is allowed.
            FavoritesList = e.Error == null ? e.Result as ObservableCollection<FavoriteWrapper> : null;

            if (FavoritesList != null && FavoritesList.Count == 0)
            {
                if (FavoritesCollectionFailed != null)
                {
                    FavoritesCollectionFailed(this, new EventArgs());
                }
            }
        }
        #endregion //BackgroundWorker

        /// <summary>
        /// Builds a browser shortcut setting. Any exception, or having neither a selected favorite
        /// nor a valid typed address, gives null.
        /// </summary>
        public AppManagementSetting CreateAms()
        {
            try
            {
                AppManagementSetting ams = new AppManagementSetting();
                ams.AppId = SmartCenterApplicationIds.BrowserAppId;
                ams.IconName = "internet_nr";
                ams.IsVisible = true;
                ams.UserEditable = true;
                ams.AmsType = AppType.ShortcutToWeb;
                ams.InitializeInfoView();
                ams.InfoviewBitmapSource = ams.Icon;
                ams.RunAtStartup = true;

                string strPath = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILESX86)
                    + @"\MellaDor\PelnoRex\Browser\Browser.exe";

                // AppPath is set only when the browser executable exists. Otherwise it keeps the
                // value given by the AppManagementSetting constructor.
                if (File.Exists(strPath))
                {
                    ams.AppPath = strPath;
                }

                FavoriteWrapper fav = this.WebsiteListItemSelector.SelectedItem as FavoriteWrapper;
                if (fav != null)
                {
                    ams.DisplayName = fav.Name;
                    // The browser gets "chromeless " followed by the address. For a favorite, its
                    // name becomes the tile's display name.
                    ams.AppParameters = "chromeless " + fav.URL;

                    return ams;
                }
                else if (!String.IsNullOrEmpty(TextBoxUrl.Text))
                {
                    bool valid;
                    string validatedUri;
                    ValidateAndStandardizeUrl(TextBoxUrl.Text, out valid, out validatedUri);

                    if (valid)
                    {
                        // For a typed address, the normalized absolute URI serves as both the
                        // display name and the browser argument.
                        ams.DisplayName = validatedUri;
                        ams.AppParameters = "chromeless " + validatedUri;

                        return ams;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        private void ValidateAndStandardizeUrl(string url, out bool valid, out string validatedUri)
        {

            // On every failing path, validatedUri keeps the raw input and valid becomes false.
            validatedUri = url;
            valid = true;

            if (Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                UriBuilder ub;
                try
                {
                    ub = new UriBuilder(url);
                }
                catch
                {
                    valid = false;
                    return;
                }

                // Any scheme that begins with "http" passes, which covers https as well.
                if (!ub.Scheme.StartsWith(Uri.UriSchemeHttp) && !ub.Scheme.StartsWith(Uri.UriSchemeHttps))
                {
                    valid = false;
                    return;
                }
                validatedUri = ub.Uri.AbsoluteUri;
                return;
            }
            else
            {
                valid = false;
                return;
            }
        }
    }
}
