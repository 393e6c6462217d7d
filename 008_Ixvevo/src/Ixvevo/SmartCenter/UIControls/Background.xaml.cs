/*
 * Runs the background picture settings page. On load it reads the saved path and scans a pictures
 * folder on a BackgroundWorker, which decodes thumbnails and adds them one by one to the bound
 * Images collection through the dispatcher. When the scan completes, the saved picture is
 * selected. Choosing a thumbnail, taking the desktop wallpaper or resetting fills the path box and
 * applies the picture at once. Only unloading stores the setting and serializes the theme.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.Windows;

namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for BackGround.xaml
    /// </summary>
    public partial class Background : UserControl
    {
        private SmartCenterApp _app;
        private bool _advancedOptions;
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Created once in the constructor. RunWorkerAsync throws InvalidOperationException while a
        /// scan is still running, so a second Open must wait for RunWorkerCompleted.
        /// </summary>
        private BackgroundWorker _worker;

        /// <summary>
        /// The file list from the latest scan; GetSmartCenterBackgroundImageIndex uses a position
        /// in it as the selector's SelectedIndex.
        /// </summary>
        List<FileInfo> imageFileList;

        /// <summary>
        /// A plain property, so the ItemsSource binding reads this instance once; the code clears
        /// and refills the collection instead of replacing it.
        /// </summary>
        public ObservableCollection<BitmapImage> Images { get; set; }
        public Window Owner { get; set; }


        public Background()
        {
            InitializeComponent();
            InitizlizeBackgroundWorker();
            this.Loaded += new RoutedEventHandler(Background_Loaded);
            this.Unloaded += new RoutedEventHandler(Background_Unloaded);

            _app = System.Windows.Application.Current as SmartCenterApp;
            Images = new ObservableCollection<BitmapImage>();
        }

        /// <summary>
        /// Handlers are attached on every Loaded and removed in Unloaded. SetButtonLength runs
        /// before Open starts the scan.
        /// </summary>
        private void Background_Loaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= new RoutedEventHandler(Background_Unloaded);
            this.Unloaded += new RoutedEventHandler(Background_Unloaded);
            backgroundImageList.DataContext = this;
            // CleanUp clears the list's ItemsSource, which drops the XAML binding, so it is set again.
            backgroundImageList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Images"));
            buttonReset.Click += new RoutedEventHandler(ButtonReset_Click);
            buttonPreview.Click += new RoutedEventHandler(ButtonPreview_Click);
            buttonWindowsWallpaper.Click += new RoutedEventHandler(ButtonWindowsWallpaper_Click);
            textBoxPicturePath.TextChanged += new TextChangedEventHandler(TextBoxPicturePath_TextChanged);
            backgroundImageList.SelectionChanged += new DirectManipulationListSelector.SelectionChangedEventHandler(BackgroundImageList_SelectionChanged);

            SetButtonLength();
            _worker.DoWork -= new DoWorkEventHandler(_worker_DoWork);
            _worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            InitizlizeBackgroundWorker();
            Open(false);
        }
        /// <summary>
        /// Compares caption lengths, with ties going to Preview and then Reset. With the XAML
        /// captions Preview (7), Reset (5) and Windows Wallpaper (17), the wallpaper button wins.
        /// </summary>
        private Button FindButtonWithLongestText()
        {
            if (textPreview.Text.Length >= textReset.Text.Length && textPreview.Text.ToString().Length >= textWindowsWallpaper.Text.Length)
            {
                return buttonPreview;
            }
            else if (textReset.Text.Length >= textWindowsWallpaper.Text.Length && textReset.Text.Length >= textPreview.Text.Length)
            {
                return buttonReset;
            }
            else
            {
                return buttonWindowsWallpaper;
            }
        }
        /// <summary>
        /// Binds the other two buttons' Width to the longest button's ActualWidth so all three
        /// match, and lets the longest caption end in an ellipsis when squeezed. Any exception is
        /// ignored.
        /// </summary>
        private void SetButtonLength()
        {
            try
            {
                Binding binding = new Binding();
                binding.Path = new PropertyPath("ActualWidth");
                binding.Source = FindButtonWithLongestText();

                if (binding.Source == buttonWindowsWallpaper)
                {
                    textWindowsWallpaper.TextTrimming = TextTrimming.CharacterEllipsis;
                    buttonReset.SetBinding(Button.WidthProperty, binding);
                    buttonPreview.SetBinding(Button.WidthProperty, binding);
                }
                else if (binding.Source == buttonReset)
                {
                    textReset.TextTrimming = TextTrimming.CharacterEllipsis;
                    buttonPreview.SetBinding(Button.WidthProperty, binding);
                    buttonWindowsWallpaper.SetBinding(Button.WidthProperty, binding);
                }
                else
                {
                    textPreview.TextTrimming = TextTrimming.CharacterEllipsis;
                    buttonReset.SetBinding(Button.WidthProperty, binding);
                    buttonWindowsWallpaper.SetBinding(Button.WidthProperty, binding);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Detaches the handlers, including the worker's, then saves the setting before CleanUp
        /// empties the lists.
        /// </summary>
        private void Background_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= new RoutedEventHandler(Background_Unloaded);
            buttonReset.Click -= new RoutedEventHandler(ButtonReset_Click);
            buttonPreview.Click -= new RoutedEventHandler(ButtonPreview_Click);
            buttonWindowsWallpaper.Click -= new RoutedEventHandler(ButtonWindowsWallpaper_Click);
            textBoxPicturePath.TextChanged -= new TextChangedEventHandler(TextBoxPicturePath_TextChanged);
            backgroundImageList.SelectionChanged -= new DirectManipulationListSelector.SelectionChangedEventHandler(BackgroundImageList_SelectionChanged);

            if (_worker != null)
            {
                _worker.DoWork -= new DoWorkEventHandler(_worker_DoWork);
                _worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            }
            SaveBackgroundSetting();
            CleanUp();
        }

        #region background worker
        /// <summary>
        /// Chooses the folder the worker scans. In normal mode it is the shared folder, created
        /// first if absent; in advanced mode it is the user's My Pictures folder when the shared
        /// folder is missing.
        /// </summary>
        private void FillPictureListBox()
        {
            string parameter = string.Empty;
            if (_advancedOptions)
            {
                if (!Directory.Exists(BackgroundInfo.FolderPath))
                {
                    parameter = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }
                else
                {
                    parameter = BackgroundInfo.FolderPath;
                }
                
            }
            else
            {
                if (!Directory.Exists(BackgroundInfo.FolderPath))
                {
                    Directory.CreateDirectory(BackgroundInfo.FolderPath);
                }
                parameter = BackgroundInfo.FolderPath;
            }
            if (_worker != null)
            {
                _worker.RunWorkerAsync(parameter);
            }
        }

        /// <summary>
        /// Worker-thread body. Each file is decoded here to a 256-pixel thumbnail, and files that
        /// yield no BitmapImage are skipped. Dispatcher.Invoke blocks the worker until the UI
        /// thread has added the image at Background priority.
        /// </summary>
        private void GetImages(string folder)
        {
            GetImageFiles(folder);
            if (imageFileList != null)
            {
                imageFileList.ForEach(imageFile =>
                {
                    BitmapImage image = BitmapImageLoader.LoadDecodedThumbnail(imageFile.FullName, 256) as BitmapImage;
                    if (image != null)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                          (Action)(() => Images.Add(image)));
                    }
                });
            }
        }
        /// <summary>
        /// Rebuilds imageFileList from the folder, clearing both lists on a repeat scan. In normal
        /// mode the extension test ignores case, so photo.JPG and b.png pass while c.gif does not.
        /// Any exception ends the method quietly.
        /// </summary>
        private void GetImageFiles(string folder)
        {
            try
            {

                DirectoryInfo directory = new DirectoryInfo(folder);
                if (imageFileList == null)
                {
                    imageFileList = new List<FileInfo>();
                }
                else
                {
                    imageFileList.Clear();
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                      (Action)(() => Images.Clear()));
                }
                imageFileList.AddRange(directory.GetFiles());

                if (_advancedOptions)
                {
                    imageFileList = new List<FileInfo>(directory.GetFiles("HPPelnoRexBackground*.jpg"));
                }
                else
                {
                    imageFileList = imageFileList.FindAll(f => f.Extension.ToLower().Equals(".jpg") || f.Extension.ToLower().Equals(".png"));
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region background thread
        private void InitizlizeBackgroundWorker()
        {
            if (_worker == null)
            {
                _worker = new BackgroundWorker();
            }
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
        }
        /// <summary>
        /// Runs on the UI thread once the scan ends. A saved picture found among the files is
        /// selected by index; otherwise its thumbnail is loaded straight from the saved path at the
        /// preview's 170-pixel width.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ImageSmallPreview.Stretch = Stretch.UniformToFill;
            if (backgroundImageList.Items.Count > 0 && !string.IsNullOrEmpty(_app.SmartCenterSettings.BackgroundPicture))
            {
                int index = GetSmartCenterBackgroundImageIndex();
                if (index != int.MaxValue)
                {
                    string picture = imageFileList[index].FullName;
                    index = int.MaxValue;
                    for (int i = 0; i < Images.Count; i++)
                    {
                        if (Images[i].UriSource != null && Images[i].UriSource.LocalPath == picture)
                        {
                            index = i;
                            break;
                        }
                    }
                }
                if (index == int.MaxValue)
                {
                    if (_app.SmartCenterSettings.BackgroundPicture.Length > 0)
                    {
                        ImageSmallPreview.Source = BitmapImageLoader.LoadDecodedThumbnail(_app.SmartCenterSettings.BackgroundPicture, (int)ImageSmallPreview.Width) as BitmapImage;
                    }
                    else
                    {
                        ImageSmallPreview.Source = null;
                    }
                    return;
                }
                backgroundImageList.SelectedIndex = index;
            }
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            GetImages(e.Argument.ToString());
        }
        #endregion

        #region filewatcher
        /// <summary>
        /// Points the watcher at the shared folder, creating the folder first, and subscribes to
        /// Changed for last-write and last-access changes. EnableRaisingEvents stays false, so
        /// nothing fires until it is turned on.
        /// </summary>
        private void InitializeFileWatcher()
        {
            if (_watcher == null)
            {
                _watcher = new FileSystemWatcher();
            }

            if(!Directory.Exists(BackgroundInfo.FolderPath))
            {
                Directory.CreateDirectory(BackgroundInfo.FolderPath);
            }
            try
            {
                _watcher.Path = BackgroundInfo.FolderPath;
                _watcher.IncludeSubdirectories = false;
                _watcher.Filter = string.Empty;
                _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                _watcher.Changed += new FileSystemEventHandler(_watcher_Changed);
                _watcher.EnableRaisingEvents = false;
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// FileSystemWatcher raises Changed on a worker thread, so the event is handed
        /// synchronously to OnBackgroundChanged on the UI thread.
        /// </summary>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
              (EventHandler<FileSystemEventArgs>)OnBackgroundChanged, sender, new[] { e });
        }
        /// <summary>
        /// Adds a changed .jpg or .png file that the last scan did not list, matched by full path
        /// so repeated events add it once. This extension test is case-sensitive, unlike the
        /// scan's, and any failure simply returns.
        /// </summary>
        private void OnBackgroundChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                FileInfo info = new FileInfo(e.FullPath);
                if ((info.Extension.Equals(".jpg") || info.Extension.Equals(".png")) && imageFileList != null)
                {
                    try
                    {
                        if (!imageFileList.Exists(f => f.FullName == e.FullPath))
                        {
                            imageFileList.Add(info);
                            backgroundImageList.Items.Add((BitmapImageLoader.LoadDecodedThumbnail(e.FullPath, 170)) as BitmapImage);
                        }
                    }
                    catch(Exception)
                    {
                        return;
                    }
                }
              }
              catch (ArgumentException)
              {
              }
        }
        #endregion
        #region user control

        /// <summary>
        /// The selected thumbnail's source file becomes the path. It is written to the text box
        /// (where TextChanged trims it again), shown in the small preview and applied immediately,
        /// before anything is saved.
        /// </summary>
        private void BackgroundImageList_SelectionChanged(object sender, ixvevo.SmartCenter.Controls.SelectionChangedEventArgs e)
        {
            string path = (backgroundImageList.SelectedItem as BitmapImage).UriSource.LocalPath;
            if (path != null)
            {
                textBoxPicturePath.Text = path;
                textBoxPicturePath.Text = TrimQuotes(textBoxPicturePath.Text);
                ImageSmallPreview.Source = (BitmapImage)backgroundImageList.SelectedItem;
                ImageSmallPreview.Stretch = Stretch.UniformToFill;
                ApplyPicture();
            }
        }

        private void TextBoxPicturePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writing Text raises TextChanged again; the second pass finds nothing to trim and
            // leaves the text unchanged, which ends the repetition.
            textBoxPicturePath.Text = TrimQuotes(textBoxPicturePath.Text);
        }
        /// <summary>
        /// Strips every leading and trailing double or single quote and keeps inner ones:
        /// "C:\pics\a.jpg" wrapped in quotes becomes C:\pics\a.jpg, while ab'c stays as it is.
        /// </summary>
        private string TrimQuotes(string str)
        {
            char[] charsToTrim = { '\"', '\'' };
            string trimmedQuotes = str;
            trimmedQuotes = trimmedQuotes.TrimStart(charsToTrim);
            trimmedQuotes = trimmedQuotes.TrimEnd(charsToTrim);
            return trimmedQuotes;
        }

        /// <summary>
        /// The public entry point, also run on Loaded with false. It loads the saved path, starts
        /// the async scan and clears the selection when no path is saved, then records the mode and
        /// shows the path label and box only in advanced mode.
        /// </summary>
        public void Open(bool advancedOptions)
        {
            textBoxPicturePath.Text = _app.SmartCenterSettings.BackgroundPicture;
            _advancedOptions = advancedOptions;
            FillPictureListBox();
            if (textBoxPicturePath.Text.Length == 0)
            {
                backgroundImageList.SelectedItem = null;
            }
            if (advancedOptions)
            {
                labelPicturePath.Visibility = Visibility.Visible;
                textBoxPicturePath.Visibility = Visibility.Visible;
            }
            else
            {
                labelPicturePath.Visibility = Visibility.Hidden;
                textBoxPicturePath.Visibility = Visibility.Hidden;
            }
        }

        private void ApplyPicture()
        {
            _app.ControlWindow.ApplyBackgroundPicture(textBoxPicturePath.Text);
        }
        private void ApplyDefault()
        {
            _app.ControlWindow.ApplyBackgroundPicture(string.Empty);
        }

        /// <summary>
        /// Opens a new preview window on every click, owned by Owner, showing the current path;
        /// setting Visibility to Visible shows it modelessly.
        /// </summary>
        private void ButtonPreview_Click(object sender, RoutedEventArgs e)
        {
            BackgroundPreviewWindow preview = new BackgroundPreviewWindow();
            preview.Owner = Owner;
            preview.Visibility = Visibility.Visible;
            preview.ApplyPicture(textBoxPicturePath.Text);
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            textBoxPicturePath.Text = string.Empty;
            backgroundImageList.SelectedIndex = -1;
            ImageSmallPreview.Source = null;
            ApplyDefault();
        }

        /// <summary>
        /// Reads the per-user WallPaper value under HKCU\Control Panel\Desktop and closes the key
        /// on both paths. A missing key or value gives String.Empty, and a non-string value gives
        /// null through the as cast.
        /// </summary>
        private string GetWindowsWallpaper()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop");
            if (key != null)
            {
                object value = key.GetValue("WallPaper");
                if (value != null)
                {
                    key.Close();
                    return value as string;
                }
                key.Close();
            }
            return string.Empty;
        }
        /// <summary>
        /// Deselects the list, since the wallpaper path need not be one of the scanned files, then
        /// previews the wallpaper at 170 pixels and applies it.
        /// </summary>
        private void ButtonWindowsWallpaper_Click(object sender, RoutedEventArgs e)
        {

            textBoxPicturePath.Text = GetWindowsWallpaper();
            backgroundImageList.SelectedIndex = -1;
            ImageSmallPreview.Source = BitmapImageLoader.LoadDecodedThumbnail(textBoxPicturePath.Text, (int)ImageSmallPreview.Width) as BitmapImage;
            ApplyPicture();
        }


        #endregion

        #region save settings
        /// <summary>
        /// Runs on unload. A path that is not an existing file is replaced by the default and
        /// stored as empty; otherwise the trimmed path is stored. Settings are saved only outside
        /// DebugMode, but the theme is serialized every time.
        /// </summary>
        public void SaveBackgroundSetting()
        {
            textBoxPicturePath.Text = TrimQuotes(textBoxPicturePath.Text);

            if (File.Exists(textBoxPicturePath.Text))
            {
                UpdateSmartCenterBackgroundSetting(textBoxPicturePath.Text);
            }
            else
            {
                ApplyDefault();
                UpdateSmartCenterBackgroundSetting(string.Empty);
            }

            if (!_app.DebugMode)
            {
                _app.SmartCenterSettings.Save();
            }

            ThemeSerializer.Serialize(_app.CurrentTheme);
        }

        /// <summary>
        /// Returns the first position whose full name equals the saved path exactly and
        /// case-sensitively, or Int32.MaxValue as a not-found marker. For example, a saved
        /// C:\pics\b.jpg with files a.jpg and b.jpg in C:\pics gives 1.
        /// </summary>
        public int GetSmartCenterBackgroundImageIndex()
        {
            if (imageFileList.Count > 0)
            {
                for (int index = 0; index < imageFileList.Count; index++)
                {
                    if (imageFileList[index].FullName.Equals(_app.SmartCenterSettings.BackgroundPicture) && backgroundImageList.Items.Count > 0)
                    {
                        return index;
                    }
                }
            }
            return Int32.MaxValue;
        }
        private void UpdateSmartCenterBackgroundSetting(string backgroundPicture)
        {
            _app.SmartCenterSettings.BackgroundPicture = backgroundPicture;
            _app.CurrentTheme.BackgroundPicture = _app.SmartCenterSettings.BackgroundPicture;
        }
        #endregion

        /// <summary>
        /// Detaches the selector's source only if it holds items, then empties imageFileList and
        /// Images.
        /// </summary>
        public void CleanUp()
        {
            if (backgroundImageList.Items.Count > 0)
            {
                backgroundImageList.ItemsSource = null;
            }
            if (imageFileList != null)
            {
                imageFileList.Clear();
            }
            if (Images != null)
            {
                Images.Clear();
            }
        }

    }
}
