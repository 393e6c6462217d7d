/*
 * Drives the tile editor panel: the controls edit a copy of the tile's AppManagementSetting
 * through data binding, and that copy is written back only when OK is clicked, so Cancel can
 * simply rebind a fresh copy. At construction a BackgroundWorker fills the icon list, marshalling
 * each image onto the UI thread. Typing in the path box re-checks the program path and refreshes
 * the program icon. Two radio buttons and the icon list are kept in step by their handlers:
 * picking a list image selects the custom option, and choosing the program option clears the list
 * selection. CurrentAms must be set, or CreateNewTile called, before OK or the custom option is
 * used, since both read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Lib;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for EditTileControl.xaml
    /// </summary>
    public partial class EditTileControl : UserControl
    {
        /// <summary>
        /// current ams in this control
        /// </summary>
        public AppManagementSetting CurrentAms { set; get; }
        /// <summary>
        /// the Edit Window Action mode:create new tile or edit tile
        /// </summary>
        public EditTileControlAction Action { set; get; }
        /// <summary>
        /// indicates if the url parameter has changed
        /// </summary>
        public bool UrlParameterChanged { set; get; }
        /// <summary>
        /// indicates if the input data of new website shortcut is valid
        /// </summary>
        public bool IsTileDataValid { set; get; }
       
        /// <summary>
        /// Runs LoadIcons once, off the UI thread, starting in the constructor.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Captured in the constructor on the UI thread so LoadIcons, running on the worker thread,
        /// can push images into ListBoxIcon through it.
        /// </summary>
        private Dispatcher currentDispatcher;

        /// <summary>
        /// the constructor for create new tile
        /// </summary>
        public EditTileControl()
        {
            InitializeComponent();
            IsTileDataValid = false;
            currentDispatcher = this.Dispatcher;
            UrlParameterChanged = false;
            this.ButtonOK.Click += new RoutedEventHandler(ButtonOK_Click);
            this.ButtonCancel.Click += new RoutedEventHandler(ButtonCancel_Click);
            this.Loaded += new RoutedEventHandler(EditTileControl_Loaded);
            this.RadioButtonIconCustom.Checked += new RoutedEventHandler(RadioButtonIconCustom_Checked);
            this.RadioButtonIconFromExe.Checked += new RoutedEventHandler(RadioButtonIconFromExe_Checked);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(EditTileControl_IsVisibleChanged);
            this.ListBoxIcon.SelectionChanged += new SelectionChangedEventHandler(ListBoxIcon_SelectionChanged);

            if (backgroundWorker == null)
            {
                backgroundWorker = new BackgroundWorker();
            }
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            // Starts loading immediately, so the list fills while the panel is still being set up,
            // and images appear one by one as each Invoke completes.
            backgroundWorker.RunWorkerAsync();
        }

        private void EditTileControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Takes focus each time the panel becomes visible, not when it is hidden.
            bool b = (bool)e.NewValue;
            if (b)
            {
                this.Focus();
            }
        }

        private void EditTileControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            this.TextBoxAppPath.TextChanged += new TextChangedEventHandler(TextBoxAppPath_TextChanged);
            // Sets OK's starting state from the text already in the box: enabled only for an
            // existing file whose name ends in .exe in any letter case.
            var path = FolderPathHelper.ExpandPathNestedEnvironmentVariables(TextBoxAppPath.Text);
            if (File.Exists(path) && path.ToLowerInvariant().EndsWith(".exe"))
            {
                ButtonOK.IsEnabled = true;                
            }
            else
            {
                ButtonOK.IsEnabled = false;
            }
            
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Detaching both handlers after the single run drops the worker's references to this
            // control; the worker is not restarted.
            backgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            backgroundWorker.DoWork -= new DoWorkEventHandler(backgroundWorker_DoWork);
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadIcons();
        }

        private void LoadIcons()
        {
            Image img;
            // Built-in images are tagged with their resource name, which is what SelectIconInList
            // and GetSelectedImageName compare and return.
            string[] iconCollection = { "app_calendar", "app_clock", "app_music", "app_notes", "app_photo", "app_rss", "app_video", "app_weather", 
                                          "chat_nr", "custom_nr", "email_nr", "game_nr", "guide_nr", "internet_nr", "music_nr", "radio_nr", 
                                          "rss", "recorded_tv_nr", "stocks_nr", "traffic_black_nr", "tv_nr", "hpupdate", "hsc","LC256"};
            foreach (string imageName in iconCollection)
            {
                // Invoke blocks the worker until the UI thread has built and added the image,
                // because the Image and the ListBox items must be created and touched on the
                // dispatcher's thread; Background priority lets input and rendering go first.
                currentDispatcher.Invoke(new Action(() =>
                {
                    img = new Image();
                    img.Source = IconLoader.LoadInternalPngIcon(imageName);
                    img.Width = 60;
                    img.Height = 60;
                    img.Tag = imageName;
                    ListBoxIcon.Items.Add(img);
                }
                ), DispatcherPriority.Background, null);
            }
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // User images come from an Icons folder under the application's directory in local
            // application data; every top-level file is taken, whatever its extension.
            folderPath = folderPath + Path.DirectorySeparatorChar + ixvevo.SmartCenter.Lib.ApplicationInfo.directory + Path.DirectorySeparatorChar + "Icons";
            if (Directory.Exists(folderPath))
            {
                var iconFiles = Directory.GetFiles(folderPath, "*", System.IO.SearchOption.TopDirectoryOnly);
                foreach (var iconName in iconFiles)
                {
                    currentDispatcher.Invoke(new Action(() =>
                    {
                        img = new Image();
                        img.Source =IconLoader.LoadImageFromFile(iconName);
                        img.Width = 60;
                        img.Height = 60;
                        // User images are tagged with their full file path, so a tile using one
                        // stores that path as its IconName.
                        img.Tag = iconName;
                        ListBoxIcon.Items.Add(img);
                    }
                    ), DispatcherPriority.Background, null);
                }
            }
          
        }
        /// <summary>
        /// set icons for ams
        /// </summary>
        public void SetIcons()
        {
            // Nothing happens when no setting is loaded.
            if (this.CurrentAms != null)
            {
                // An empty IconName is what OK stores for the program-icon option, so the icon is
                // read from the program itself.
                if (this.CurrentAms.IconName == string.Empty)
                {
                    this.RadioButtonIconFromExe.IsChecked = true;
                    this.RadioButtonIconCustom.IsChecked = false;
                    this.Icon.Source = IconLoader.LoadIconFromExe(this.CurrentAms.AppPath);
                }
                else if (this.SelectIconInList(this.CurrentAms.IconName))
                {
                    // The stored name was found among the loaded images and is now selected.
                    // Matching only sees images already added, so a call made before loading
                    // finishes falls through to the program-icon branch.
                    this.RadioButtonIconCustom.IsChecked = true;
                    this.RadioButtonIconFromExe.IsChecked = false;
                }
                else
                {
                    this.RadioButtonIconFromExe.IsChecked = true;
                    this.RadioButtonIconCustom.IsChecked = false;
                }
            }

        }
        private void RadioButtonIconFromExe_Checked(object sender, RoutedEventArgs e)
        {
            // The two radio buttons sit in different panels and have no GroupName, so WPF does not
            // group them; these handlers keep them and the list selection consistent by hand.
            this.ListBoxIcon.SelectedIndex = -1;
        }

        private void RadioButtonIconCustom_Checked(object sender, RoutedEventArgs e)
        {
            // Acts only when nothing is selected: it first tries the tile's stored icon, then
            // falls back to the first image, and leaves the selection empty if the list is still
            // empty.
            if (this.ListBoxIcon.SelectedIndex == -1)
            {
                if (!this.SelectIconInList(this.CurrentAms.IconName))
                {
                    if (this.ListBoxIcon.Items.Count > 0)
                    {
                        this.ListBoxIcon.SelectedIndex = 0;
                    }
                }
            }
        }
        private void ListBoxIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing any image switches to the custom option and clears the program option; the
            // -1 set by the program handler is ignored here, so the two handlers do not undo each
            // other.
            if (this.ListBoxIcon.SelectedIndex > -1)
            {
                if (this.RadioButtonIconCustom.IsChecked == false)
                {
                    this.RadioButtonIconCustom.IsChecked = true;
                }
                if (this.RadioButtonIconFromExe.IsChecked == true)
                {
                    this.RadioButtonIconFromExe.IsChecked = false;
                }
            }
        }

        private void TextBoxAppPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Lowercasing first makes the .exe test below case-insensitive; the helper then
                // expands environment variables before the existence check.
                var path = FolderPathHelper.ExpandPathNestedEnvironmentVariables(textBox.Text.ToLowerInvariant());
                if (File.Exists(path))
                {
                    if (path.EndsWith(".exe"))
                    {
                        this.ButtonOK.IsEnabled = true;

                        // When the program yields an icon, the program option is enabled and
                        // selected; otherwise it is disabled and the preview cleared, leaving only
                        // custom icons.
                        if (IconLoader.LoadIconFromExe(path) != null)
                        {
                            this.RadioButtonIconFromExe.IsEnabled = true;
                            this.Icon.Source = IconLoader.LoadIconFromExe(path);
                            if (this.Icon.Source != null)
                            {
                                this.RadioButtonIconFromExe.IsChecked = true;
                            }
                        }
                        else
                        {
                            this.RadioButtonIconFromExe.IsEnabled = false;
                            this.Icon.Source = null;
                        }
                        
                    }
                    else
                    {
                        // An existing file without the .exe ending keeps OK disabled but leaves
                        // the icon option as it was.
                        this.ButtonOK.IsEnabled = false;
                    }
                }
                else
                {
                    // A missing file disables both OK and the program-icon option and clears the
                    // preview.
                    this.ButtonOK.IsEnabled = false;
                    this.RadioButtonIconFromExe.IsEnabled = false;
                    this.Icon.Source = null;
                }
            }
        }

        /// <summary>
        /// select the icon file in the list box according to the ams
        /// </summary>
        /// <param name="iconName">icon's name</param>
        /// <returns></returns>
        private bool SelectIconInList(string iconName)
        {
            // Compares tags exactly, so a built-in name or a full file path must match the stored
            // IconName character for character; the first match becomes the selection.
            foreach (Image img in this.ListBoxIcon.Items as IEnumerable)
            {
                string s = img.Tag as string;
                if (s != null && s == iconName)
                {
                    this.ListBoxIcon.SelectedItem = img;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// get the selected icon's name
        /// </summary>
        /// <returns></returns>
        private string GetSelectedImageName()
        {
            // Returns an empty string when nothing is selected, which OK then stores just like the
            // program-icon choice.
            string s = "";
            Image img = this.ListBoxIcon.SelectedItem as Image;
            if (img != null)
            {
                s = img.Tag as string;
            }
            return s;
        }

        /// <summary>
        /// create a new ams to show the create tile window
        /// </summary>
        public void CreateNewTile()
        {
            // A fresh setting gets a new GUID, starts as a visible, user-editable shortcut to a
            // program, and is shown through the same editable copy as an existing tile.
            this.CurrentAms = new AppManagementSetting();
            this.CurrentAms.IsVisible = true;
            this.CurrentAms.AppId = Guid.NewGuid();
            this.CurrentAms.AmsType = ixvevo.SmartCenter.AppManagement.AppType.ShortcutToExe;
            this.CurrentAms.UserEditable = true;
            this.SetDataContext(this.CurrentAms);
        }
        /// <summary>
        /// copy data from ams to AMSForEdit in the function it set the data context for edit window
        /// </summary>
        /// <param name="ams"></param>
        public void SetDataContext(AppManagementSetting ams)
        {
            // The controls bind to this copy, so typing changes nothing in CurrentAms until OK
            // copies the fields back.
            AMSForEdit targetAms = new AMSForEdit();
            targetAms.CopyFromAms(ams);
            DataContext = targetAms;
        }
        /// <summary>
        /// event handler of 'Cancel' button's click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            // Rebinding a fresh copy of CurrentAms throws away whatever was typed, so reopening
            // shows the saved values.
            SetDataContext(this.CurrentAms);
        }
        /// <summary>
        /// event handler of 'Confirm' button's click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Assumed valid until the path check below fails; the remaining fields are copied
            // either way, but the panel stays open when the path is missing.
            IsTileDataValid = true;
            if (this.DataContext != null)
            {
                AMSForEdit tmpAms = this.DataContext as AMSForEdit;
                if (tmpAms != null)
                {
                    // The path is stored as typed, unexpanded, and only its expanded form is
                    // checked.
                    var path = FolderPathHelper.ExpandPathNestedEnvironmentVariables(tmpAms.AppPath);
                    if (File.Exists(path))
                    {
                        this.CurrentAms.AppPath = tmpAms.AppPath;
                    }
                    else
                    {
                        this.IsTileDataValid = false;
                    }
                    if (tmpAms.AmsType == ixvevo.SmartCenter.AppManagement.AppType.ShortcutToWeb)
                    {
                        // For web shortcuts the parameters x become "chromeless x", while
                        // parameters already starting with that prefix are left alone, so the
                        // prefix is never doubled.
                        if (!tmpAms.AppParameters.StartsWith("chromeless "))
                        {
                            tmpAms.AppParameters = "chromeless " + tmpAms.AppParameters;
                        }
                        // A change is flagged only when the tile already had parameters and the
                        // new ones differ ignoring case; a brand-new web tile never sets it, and
                        // nothing here resets it once true.
                        if (!string.IsNullOrEmpty(CurrentAms.AppParameters) && !CurrentAms.AppParameters.Equals(tmpAms.AppParameters, StringComparison.OrdinalIgnoreCase))
                        {
                            UrlParameterChanged = true;
                        }
                    }
                    this.CurrentAms.AppParameters = tmpAms.AppParameters;
                    this.CurrentAms.DisplayName = tmpAms.DisplayName;
                    if (this.RadioButtonIconFromExe.IsChecked == true)
                    {
                        // An empty IconName marks the program icon; otherwise the selected image's
                        // tag is stored. Both the setting and the bound copy are updated.
                        this.CurrentAms.IconName = "";
                        tmpAms.IconName = "";
                    }
                    else
                    {
                        this.CurrentAms.IconName = this.GetSelectedImageName();
                        tmpAms.IconName = this.CurrentAms.IconName;
                    }
                    // The info view is created on first use, then given the setting's current
                    // icon.
                    if (this.CurrentAms.InfoViewControl == null)
                    {
                        this.CurrentAms.InitializeInfoView();
                    }
                    this.CurrentAms.InfoviewBitmapSource = this.CurrentAms.Icon;
                    this.CurrentAms.AllowAttach = false;
                    if (IsTileDataValid)
                    {
                        this.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
    }
}
