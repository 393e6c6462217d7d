using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixvevo.SmartCenter;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.AmsRuntime;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.Lib;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Security;


namespace ixvevo.SmartCenter
{
    public partial class CreateWebsiteControl : UserControl
    {
        private ControlWindow _controlWindowDataContext;

        public ObservableCollection<FavoriteWrapper> FavoritesList
        {
            get { return (ObservableCollection<FavoriteWrapper>)GetValue(FavoritesListProperty); }
            set { SetValue(FavoritesListProperty, value); }
        }
        // Using a DependencyProperty as the backing store for FavoritesList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FavoritesListProperty =
            DependencyProperty.Register("FavoritesList", typeof(ObservableCollection<FavoriteWrapper>), typeof(CreateWebsiteControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Raised only when loading finishes with an empty list, not when the result is null.
        /// </summary>
        public event EventHandler FavoritesCollectionFailed;

        /// <summary>
        /// Set by OK when a tile was created and the runtime manager exists; cleared by
        /// CleanupData.
        /// </summary>
        public HostedApplicationInfo RestoredHostedApp
        {
            get;
            private set;
        }

        public CreateWebsiteControl()
        {
            InitializeComponent();

            InitializeBackgroundWorker();

            this.Loaded += new RoutedEventHandler(CreateWebsiteControl_Loaded);
            this.Unloaded += new RoutedEventHandler(CreateWebsiteControl_Unloaded);
            
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CreateWebsiteControl_IsVisibleChanged);
            
            this.KeyDown += new KeyEventHandler(CreateWebsiteControl_KeyDown);

            WebsiteListItemSelector.DirectSelectionChanged += new DirectManipulationListSelector.DirectSelectionChangedEventHandler(WebsiteListItemSelector_DirectSelectionChanged);
            WebsiteListItemSelector.DataContext = this;
        }

        public void CleanupData()
        {
            this.RestoredHostedApp = null;
            if (this.FavoritesList != null)
            {
                this.FavoritesList.Clear();
            }
        }

        private void WebsiteListItemSelector_DirectSelectionChanged(object sender, DirectSelectionChangedEventArgs e)
        {
            // Clearing the selection also raises this event with index -1; that must leave the
            // typed text alone.
            if (WebsiteListItemSelector.SelectedIndex >= 0)
            {
                this.TextBoxUrl.Text = ((FavoriteWrapper) WebsiteListItemSelector.SelectedItem).URL;
            }
        }

        private void CreateWebsiteControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Type-ahead is skipped while the address box has focus, so letters go into the
            // address instead of moving the selection.
            if (this.Visibility == Visibility.Visible && !this.TextBoxUrl.IsFocused)
            {
                var favoriteList = WebsiteListItemSelector.ItemsSource as ObservableCollection<FavoriteWrapper>;
                if(favoriteList != null)
                {
                    for (int i = 0; i < favoriteList.Count; ++i)
                    {
                        // Same rule as in the restore dialog: Key.A gives "A", so only letter keys
                        // match ordinary names.
                        if (favoriteList[i].Name.StartsWith("" + e.Key, StringComparison.OrdinalIgnoreCase))
                        {
                            WebsiteListItemSelector.SelectedIndex = i;
                            e.Handled = true;
                            break;
                        }
                    }
                }
            }
        }

        private void CreateWebsiteControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                // Holding Ctrl while the dialog opens shows TextBlockUrl. It is hidden again when
                // the dialog closes.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    this.TextBlockUrl.Visibility = Visibility.Visible;
                }
                // give keyboard focus to the control so we can use it
                this.Focus();
                // Clearing fires TextChanged, which disables OK until something is typed or
                // picked.
                TextBoxUrl.Clear();
            }
            else
            {
                this.TextBlockUrl.Visibility = Visibility.Collapsed;
                if (WebsiteListItemSelector != null && WebsiteListItemSelector.Items.Count > 0)
                {
                    WebsiteListItemSelector.SelectedIndex = 0;
                    // this works because the selector will ignore the value because it isn't in its list
                    WebsiteListItemSelector.SelectedIndex = -1;
                }
            }            
        }

        private void CreateWebsiteControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(CreateWebsiteControl_IsVisibleChanged);

            this.KeyDown -= new KeyEventHandler(CreateWebsiteControl_KeyDown);

            WebsiteListItemSelector.DirectSelectionChanged -= new DirectManipulationListSelector.DirectSelectionChangedEventHandler(WebsiteListItemSelector_DirectSelectionChanged);
            WebsiteListItemSelector.DataContext = null;

            if (this.FavoritesList != null)
            {
                this.FavoritesList.Clear();
            }
        }

        private void CreateWebsiteControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            WebsiteListItemSelector.Focusable = true;
            TextBoxUrl.GotFocus -= new RoutedEventHandler(TextBoxUrl_GotFocus);
            TextBoxUrl.GotFocus += new RoutedEventHandler(TextBoxUrl_GotFocus);

            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(CreateWebsiteControl_IsVisibleChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CreateWebsiteControl_IsVisibleChanged);
            this.KeyDown -= new KeyEventHandler(CreateWebsiteControl_KeyDown);
            this.KeyDown += new KeyEventHandler(CreateWebsiteControl_KeyDown);
            WebsiteListItemSelector.DirectSelectionChanged -= new DirectManipulationListSelector.DirectSelectionChangedEventHandler(WebsiteListItemSelector_DirectSelectionChanged);
            WebsiteListItemSelector.DirectSelectionChanged += new DirectManipulationListSelector.DirectSelectionChangedEventHandler(WebsiteListItemSelector_DirectSelectionChanged);
            WebsiteListItemSelector.DataContext = this;

            // Sets the starting state of OK; TextChanged keeps it current after this.
            ButtonOK.IsEnabled = TextBoxUrl.Text.Length > 0;

            // CreateAms and the worker's completion both use this cached window, so the control
            // must be loaded before either runs.
            if (_controlWindowDataContext == null)
            {
                _controlWindowDataContext = Application.Current.MainWindow as ControlWindow;
            }
        }

        /// <summary>
        /// BackgroundWorker throws if started while still busy, so this must not be called again
        /// before the previous read completes.
        /// </summary>
        public void ReadFavorites()
        {
            if (_backgroundWorker != null)
            {
                _backgroundWorker.RunWorkerAsync();
            }       
        }

        /// <summary>
        /// Dropping the list selection makes CreateAms use the typed address instead of a favorite.
        /// </summary>
        private void TextBoxUrl_GotFocus(object sender, RoutedEventArgs e)
        {
            WebsiteListItemSelector.SelectedIndex = -1;
            WebsiteListItemSelector.SelectedItem = null;
        }

        private BackgroundWorker _backgroundWorker;

        private void InitializeBackgroundWorker()
        {
            if (_backgroundWorker == null)
            {
                _backgroundWorker = new BackgroundWorker();
            }
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerRunWorkerCompleted);
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread, so it must not touch any UI element. The list goes back
            // through e.Result and is assigned on the UI thread when the work completes. Favorites
            // are sorted by Name with the current culture's string order.
            var result = (from favt in Favorites.GetAllFavorites().ToList()
                          orderby favt.Name
                          select favt).ToList();

            e.Result = new ObservableCollection<FavoriteWrapper>((from favorite in result select favorite).ToList());
        }

        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The wait indicator is stopped here only while the dialog is still shown.
            if (IsVisible)
            {
                _controlWindowDataContext.WaitIndicatorElement.StopAnimation();
            }

            // Replacing the collection rebinds the selector. A null result leaves the list null
            // and raises no event.
            FavoritesList = e.Error == null ? e.Result as ObservableCollection<FavoriteWrapper> : null;

            if (FavoritesList != null)
            {
                if(FavoritesList.Count == 0)
                {
                    if (FavoritesCollectionFailed != null)
                    {
                        FavoritesCollectionFailed(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// A selected favorite wins over typed text. Returns null when there is neither a selected
        /// favorite nor a valid typed address, or when anything throws.
        /// </summary>
        public AppManagementSetting CreateAms()
        {
            try
            {
                var ams = new AppManagementSetting();
                ams.AppId = Guid.NewGuid();
                ams.IconName = "internet_nr";
                ams.IsVisible = true;
                ams.UserEditable = true;
                ams.AmsType = AppType.Web;
                ams.RunAtStartup = false;
                ams.AllowAttach = false;

                _controlWindowDataContext.SetTilePosition(ams);

                var IETempAppPath = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILES) + "\\MellaDor\\PelnoRex\\Browser\\Browser.exe";
                // AppPath is set only when that browser executable exists under Program Files;
                // otherwise it keeps its default.
                if (File.Exists(IETempAppPath))
                {
                    ams.AppPath = IETempAppPath;
                }

                var favorite = WebsiteListItemSelector.SelectedItem as FavoriteWrapper;

                if (favorite != null)
                {
                    ams.DisplayName = favorite.Name;
                    // Parameters are the word chromeless, one space, then the address.
                    ams.AppParameters = "chromeless " + favorite.URL;
                    return ams;
                }

                bool successfulParse = false;
                string resultUrl = string.Empty;
                if (!string.IsNullOrEmpty(TextBoxUrl.Text))
                {
                    // if the user typed a website that is valid...  we currently only allow valid websites because we are not allowed to 
                    // show error screens to the users...
                    successfulParse = UriValidator.ValidateAndStandardizeUrl(TextBoxUrl.Text, out resultUrl);
                    if (successfulParse)
                    {
                        // The standardized address is used as the tile name, not the text as
                        // typed.
                        ams.DisplayName = resultUrl;
                        ams.AppParameters = "chromeless " + resultUrl;
                        return ams;
                    }
                }
            }
            catch (Exception)
            { }

            return null;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            var ams = CreateAms();
            if (ams != null)
            {
                // Opaque mid grey: alpha 255 and 151 on each colour channel.
                Color color = Color.FromArgb(255, 151, 151, 151);
                ams.ChromeColor = color;

                if (_controlWindowDataContext != null && _controlWindowDataContext.AmsRuntimeMgr != null)
                {
                    _controlWindowDataContext.AmsRuntimeMgr.AddToHostedAppInfo(ams);

                    // The tile is registered first, so the lookup below can find it. It is also
                    // added to the bottom settings list.
                    _controlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.Coll.AppManagementSettingsBottom.Add(ams);

                    RestoredHostedApp = _controlWindowDataContext.AmsRuntimeMgr.FindHostedApplicationInfo(ams);
                }
            }

            this.Visibility = Visibility.Collapsed;
        }

        private void TextBoxUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text such as "   " keeps OK disabled; the length test is already
            // covered by the whitespace check.
            ButtonOK.IsEnabled = TextBoxUrl.Text.Length > 0 && !string.IsNullOrWhiteSpace(TextBoxUrl.Text);
        }

    }//end of class CreateWebsiteControl

}//end of namespace ixvevo.SmartCenter
