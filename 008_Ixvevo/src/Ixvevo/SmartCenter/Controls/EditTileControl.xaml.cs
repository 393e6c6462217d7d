using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using Ixvevo.PelnoRex.UI.Model.Lib;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Interaction logic for EditTileControl.xaml
    /// </summary>
    public partial class EditTileControl : UserControl
    {
        //data processing loop
        private BackgroundWorker backgroundWorker;
        private ixvevo.SmartCenter.AmsRuntime.HostedApplicationInfo _currentHostedAppInfo;

        /// <summary>
        /// Current Application we are editing
        /// </summary>
        public ixvevo.SmartCenter.AmsRuntime.HostedApplicationInfo CurrentHostedAppInfo
        {
            get => _currentHostedAppInfo;
            set => _currentHostedAppInfo = value;
        }

        public EditTileControlAction Action { get; set; }

        /// <summary>
        /// Starts false and is set true only in ButtonOK_Click, when a non-empty saved address is
        /// replaced by a different one.
        /// </summary>
        public bool UrlParameterChanged { get; set; }
        /// <summary>
        /// Set true on each OK click and false when the expanded AppPath is not an existing file.
        /// </summary>
        public bool IsTileDataValid { get; set; }

        public EditTileControl()
        {
            InitializeComponent();

            IsTileDataValid = false;
            UrlParameterChanged = false;

            ButtonOK.Click += ButtonOK_Click;
            ButtonCancel.Click += ButtonCancel_Click;

            // The handlers stay attached while the control is unloaded: they are on its own
            // children, and ButtonOK_Click has to run before the listeners PersonalizeUiControl
            // adds when it is loaded.
            Loaded += EditTileControl_Loaded;

            IsVisibleChanged += EditTileControl_IsVisibleChanged;

            ListBoxIcon.SelectionChanged += ListBoxIcon_SelectionChanged;

            ListBoxIcon.ManipulationBoundaryFeedback += ListBoxIcon_ManipulationBoundaryFeedback;

            // Loading starts here, before the control is loaded or shown, so SetIcons can run
            // while the list is still filling.
            InitializeBackgroundWorker();
        }

        /// <summary>
        /// Handling this stops the whole window from being pushed when a touch pan runs past the
        /// end of the icon list.
        /// </summary>
        private void ListBoxIcon_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void InitializeBackgroundWorker()
        {
            if (backgroundWorker == null)
            {
                backgroundWorker = new BackgroundWorker();
            }

            backgroundWorker.DoWork += BackgroundWorkerDoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
            // Runs once per control; the completed handler detaches both worker handlers.
            backgroundWorker.RunWorkerAsync();
        }

        private void EditTileControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                Focus();
                // Only icons already added can be selected; one still loading stays unselected.
                SetIcons();
            }
        }

        private void EditTileControl_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = true;
        }

        /// <summary>
        /// Set a Height for the icon list box based on the first item.
        /// </summary>
        private void SetListBoxIconHeight()
        {
            // With a first item 64 high this gives 64*2 + 32 = 160, two full rows and half of a
            // third.
            if (ListBoxIcon.Items.Count > 0)
            {
                // The container is null until the item has been generated; the height is then left
                // unchanged.
                if (ListBoxIcon.ItemContainerGenerator.ContainerFromIndex(0) is ListBoxItem item)
                {
                    // icon should fit two times vertically and a half more
                    ListBoxIcon.Height = (item.ActualHeight * 2) + (item.ActualHeight * 0.5);
                }
            }
        }

        /// <summary>
        /// Clean up with pending images to load
        /// </summary>
        public void CleanUpData()
        {
            if (ListBoxIcon != null && ListBoxIcon.Items != null)
            {
                ListBoxIcon.Items.Clear();
            }
        }

        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            backgroundWorker.RunWorkerCompleted -= BackgroundWorkerRunWorkerCompleted;
            backgroundWorker.DoWork -= BackgroundWorkerDoWork;
        }

        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            LoadIcons();
        }

        private void LoadIcons()
        {
            //icons are loaded from the internal resources, from a local folder
            //and from a directory in the public folder

            //load the default icons
            string[] iconNames = new [] { "app_calendar","app_clock","app_music","app_notes","app_photo", "app_rss", "app_video","app_weather", "app_photo_golden_gate","app_video_filmstrip", 
                "recipe_box", "musicicon", "chat_nr", "custom_nr", "email_nr", "game_nr", "guide_nr", "internet_nr", "music_nr", "radio_nr", "rss", "recorded_tv_nr", "stocks_nr", "traffic_black_nr", "tv_nr", "hpupdate", "hsc", "smartcenter" };
            foreach (string imageName in iconNames)
            {
                // Images are UI elements and the list belongs to the UI thread, so each is built
                // there. Invoke blocks the worker until that icon is added, and Background
                // priority lets input and rendering run first.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Image img = new Image();

                    img.Source = IconLoader.LoadInternalPngIcon(imageName);
                    img.Width = 60;
                    img.Height = 60;

                    // SelectIconInList and GetSelectedImageName match on this tag, so the saved
                    // IconName is this bare name here and a full file path for folder icons.
                    img.Tag = imageName;  //preserve the icon name
                    // Icons whose Source comes back null are left out of the list.
                    if (img.Source != null)
                    {
                        ListBoxIcon.Items.Add(img);

                        if (ListBoxIcon.Height == 0)
                        {
                            SetListBoxIconHeight();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }

            //load the icons from the smartcenter directory in the local application data folder
            string iconFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Gives LocalApplicationData, then directory, then Icons, joined with the platform
            // separator.
            iconFolder = $"{iconFolder}{Path.DirectorySeparatorChar}{ixvevo.SmartCenter.Lib.ApplicationInfo.directory}{Path.DirectorySeparatorChar}Icons";
            LoadIconsFromFolder(iconFolder);

            //load the icons from the public folder HP PelnoRex Icons
            iconFolder = $"{Environment.GetEnvironmentVariable("PUBLIC")}{Path.DirectorySeparatorChar}Pictures{Path.DirectorySeparatorChar}HP PelnoRex Icons";
            LoadIconsFromFolder(iconFolder);
        }

        private void LoadIconsFromFolder(string iconFolder)
        {
            // A missing folder adds nothing.
            if (Directory.Exists(iconFolder))
            {
                // Every top-level file is tried; subfolders are not searched.
                string[] files = Directory.GetFiles(iconFolder, "*", SearchOption.TopDirectoryOnly);
                foreach (string iconName in files)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Image img = new Image();

                        img.Source = IconLoader.LoadImageFromFile(iconName);
                        img.Width = 60;
                        img.Height = 60;

                        img.Tag = iconName;
                        if (img.Source != null)
                        {
                            ListBoxIcon.Items.Add(img);
                        }
                    }),
                    System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Search icon name in the icon list and select it
        /// </summary>
        public void SetIcons()
        {
            if (CurrentHostedAppInfo != null && CurrentHostedAppInfo.Ams != null)
            {
                SelectIconInList(CurrentHostedAppInfo.Ams.IconName);
            }
        }

        private void ListBoxIcon_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            _ = ListBoxIcon.SelectedIndex;
        }

        private bool SelectIconInList(string iconName)
        {
            foreach(Image img in ListBoxIcon.Items)
            {
                string tag = img.Tag as string;
                //find icon by tag
                if(tag != null && tag == iconName)
                {
                    ListBoxIcon.SelectedItem = img;
                    return true;
                }
            }

            return false;
        }

        private string GetSelectedImageName()
        {
            // Empty when nothing is selected, null if the tag is not a string.
            string retVal = "";
            Image img = ListBoxIcon.SelectedItem as Image;
            if(img != null)
            {
                retVal = img.Tag as string;
            }

            return retVal;
        }

        public void SetDataContext(ixvevo.SmartCenter.AmsConfig.AppManagementSetting ams)
        {
            // Edits bind to a copy, so the live settings change only in ButtonOK_Click and Cancel
            // can discard edits by rebuilding the copy.
            var a = new AMSForEdit();
            a.CopyFromAms(ams);
            DataContext = a;
        }

        //test if the url is a valid format so we can run it
        private void TestUrlValidity()
        {
            //by default every other type of app should be valid since it's already set (when pressing ok it will leave if the app is not valid)
            ButtonOK.IsEnabled = !string.IsNullOrWhiteSpace(TextBoxDisplayName.Text);

            if (DataContext == null)
            {
                return;
            }

            if (!(DataContext is AMSForEdit ams))
            {
                return;
            }

            bool isUrlValid = false;
            //test if that type of app is Web and in that case test the url is formatted correctly
            if (ams.AmsType == ixvevo.SmartCenter.AmsConfig.AppType.Web)
            {
                var adjustedUrl = string.Empty;
                isUrlValid = ixvevo.SmartCenter.Lib.UriValidator.ValidateAndStandardizeUrl(TextBoxAppParameters.Text, out adjustedUrl);
                // Empty text is rejected even if the validator accepts it.
                if (string.IsNullOrEmpty(TextBoxAppParameters.Text))
                {
                    isUrlValid = false;
                }
            }
            else
            {
                isUrlValid = true;
            }


            ButtonOK.IsEnabled = isUrlValid && !string.IsNullOrWhiteSpace(TextBoxDisplayName.Text);
        }

        private void TextBoxAppParameters_TextChanged(object sender, TextChangedEventArgs e)
        {
            TestUrlValidity();
        }

        /// <summary>
        /// Preview input fires before the text changes, so this checks the old text; TextChanged
        /// then checks the new one.
        /// </summary>
        private void TextBoxAppParameters_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TestUrlValidity();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // just hide it and don't save the data
            Visibility = Visibility.Hidden;

            if (CurrentHostedAppInfo != null)
            {
                // Rebuilding from the stored settings drops unsaved edits, so the next time the
                // control opens it shows the saved values.
                SetDataContext(CurrentHostedAppInfo.Ams);
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            //assume data will be ok
            IsTileDataValid = true;

            if (DataContext != null)
            {
                if (!(DataContext is AMSForEdit ams))
                {
                    return;
                }

                //evaluate the path already expanded with possible nested environment variables
                var expandedPath = ixvevo.SmartCenter.Lib.FolderPathHelper.ExpandPathNestedEnvironmentVariables(ams.AppPath);
                // A missing file clears IsTileDataValid, yet the name, address and icon below are
                // still copied; only hiding the control is skipped.
                if (File.Exists(expandedPath))
                {
                    CurrentHostedAppInfo.Ams.AppPath = ams.AppPath;
                }
                else
                {
                    //mark this AMS as invalid object so the tile is not created
                    IsTileDataValid = false;
                }
                
                //test if that type of app is Web and in that case test the url is formatted correctly and failback to the existing parameters if not
                if (ams.AmsType == ixvevo.SmartCenter.AmsConfig.AppType.Web)
                {
                    var adjustedUrl = ams.AppParameters;
                    var isUrlValid = ixvevo.SmartCenter.Lib.UriValidator.ValidateAndStandardizeUrl(ams.AppParameters, out adjustedUrl);
                    if (!isUrlValid)
                    {
                        // An invalid address leaves the control visible and nothing below is
                        // written, though AppPath above may already have been copied to the stored
                        // settings.
                        return; //won't continue and the url won't be changed. At the same time although the user could leave the edittile tile we won't leave if the url is not valid
                    }
                    // The prefix check reads the text as typed, not the standardized one: an
                    // address without the prefix is replaced by "chromeless " plus the
                    // standardized form, while text already starting with "chromeless " is kept
                    // exactly as entered.
                    if (!ams.AppParameters.StartsWith("chromeless "))
                    {
                        ams.AppParameters = "chromeless " + adjustedUrl;
                    }

                    //test if the url has been updated (we need to save new cookies in that case)
                    if (!String.IsNullOrEmpty(CurrentHostedAppInfo.Ams.AppParameters) && !CurrentHostedAppInfo.Ams.AppParameters.Equals(ams.AppParameters, StringComparison.OrdinalIgnoreCase))
                    {
                        UrlParameterChanged = true;
                    }
                }

                CurrentHostedAppInfo.Ams.AppParameters = ams.AppParameters;
                CurrentHostedAppInfo.Ams.DisplayName = ams.DisplayName;

                // Empty when no icon is selected.
                CurrentHostedAppInfo.Ams.IconName = GetSelectedImageName();
                ams.IconName = CurrentHostedAppInfo.Ams.IconName;

                if (string.IsNullOrEmpty(CurrentHostedAppInfo.Ams.IconName))
                {
                    CurrentHostedAppInfo.Icon = null;
                }
                else if (Path.IsPathRooted(CurrentHostedAppInfo.Ams.IconName))
                {
                    CurrentHostedAppInfo.Icon = IconLoader.LoadImageFromFile(CurrentHostedAppInfo.Ams.IconName);
                }
                else
                {
                    CurrentHostedAppInfo.Icon = IconLoader.LoadInternalPngIcon(CurrentHostedAppInfo.Ams.IconName);
                }
                ams.Icon = CurrentHostedAppInfo.Icon;
                
                //we do not want to allow attach
                CurrentHostedAppInfo.Ams.AllowAttach = false;

                if (IsTileDataValid)
                {
                    Visibility = Visibility.Hidden;
                }
            }
        }
 
        private void TextBoxDisplayName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only names disable OK. This handler and TestUrlValidity both set
            // IsEnabled; TestUrlValidity also checks the name.
            ButtonOK.IsEnabled = (TextBoxDisplayName.Text.Length > 0 && !string.IsNullOrWhiteSpace(TextBoxDisplayName.Text));
        }
    }
}
