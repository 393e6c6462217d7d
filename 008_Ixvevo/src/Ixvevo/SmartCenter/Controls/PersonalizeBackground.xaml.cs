using ixvevo.SmartCenter;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Properties;
using Ixvevo.PelnoRex.UI.Controls;
using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
using Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Text;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Interaction logic for PersonalizeBackground.xaml
    /// </summary>
    public partial class PersonalizeBackground : UserControl
    {
        /// <summary>
        /// Name looked up in the decoratable list when a photo is picked while no decorator is
        /// selected, and the last fallback for the preview when nothing is selected.
        /// </summary>
        public static string NONE_BackgroundName = "None";

        public ObservableCollection<BitmapImage> Images { get; set; }
        public Window Owner { get; set; }
        private FileSystemWatcher _watcher;
        private BackgroundWorker _worker;
        private List<FileInfo> imageFileList;
        private string _selectedBackgroundPhotoPath = string.Empty;

        /// <summary>
        /// The transform of the user's background photo
        /// </summary>
        private string _selectedBackgroundPhotoTransform;

        private string _selectedTransformedPhotoPath = string.Empty;
        private string _prevTempPath1 = string.Empty;
        private SerParallaxBackground _selectedSerParallaxBackground;
        bool _isPhotoEditMode = false;
        ControlWindow _controlWindowDataContext;
        SerBackgroundList _backgroundList;

        /// <summary>
        /// Falls back lazily to the application's main window; this yields null when the main
        /// window is not a ControlWindow, and every caller then fails on dereference.
        /// </summary>
        public ControlWindow ControlWindowDataContext
        {
            get
            {
                if (_controlWindowDataContext == null)
                {
                    _controlWindowDataContext = Application.Current.MainWindow as ControlWindow;
                }
                return _controlWindowDataContext;
            }
            set
            {
                _controlWindowDataContext = value;
            }
        }

        /// <summary>
        /// Reference resolution for the photo editor. Zoom and rotation centres are reset to its
        /// middle, 1920/2 by 1080/2 = (960, 540).
        /// </summary>
        private double WIDTH_Standard_1920 = 1920.0;
        private double HEIGHT_Standard_1080 = 1080.0;
        private ICollectionView _decoratableParallaxBackgroundListView;
        /// <summary>
        /// Uses its own CollectionViewSource rather than the default view.
        /// NotDecoratableParallaxBackgroundList takes the default view of the same collection, and
        /// both filters cannot live on one view.
        /// </summary>
        public ICollectionView DecoratableParallaxBackgroundList
        {
            // The first read needs _backgroundList to be set, so GetData must run before any
            // binding or lookup touches this property. The setter ignores assignments.
            get
            {
                if (_decoratableParallaxBackgroundListView == null)
                {
                    CollectionViewSource _viewSource = new CollectionViewSource() { Source = _backgroundList.Collection };
                    _decoratableParallaxBackgroundListView = _viewSource.View;
                    _decoratableParallaxBackgroundListView.Filter = FilterInParallaxDecorators;
                }
                return _decoratableParallaxBackgroundListView;
            }
            set
            {
            }
        }

        private ICollectionView _notDecoratableParallaxBackgroundListView;
        /// <summary>
        /// This is the collection's default view, so its filter also applies to any other binding
        /// that shows the same collection through its default view.
        /// </summary>
        public ICollectionView NotDecoratableParallaxBackgroundList
        {
            get
            {
                if (_notDecoratableParallaxBackgroundListView == null)
                {
                    _notDecoratableParallaxBackgroundListView = CollectionViewSource.GetDefaultView(_backgroundList.Collection);
                    _notDecoratableParallaxBackgroundListView.Filter = FilterOutParallaxDecorators;
                }
                return _notDecoratableParallaxBackgroundListView;
            }
            set
            {
            }
        }

        /// <summary>
        /// Every item must be a SerParallaxBackground; any other item type throws
        /// InvalidCastException while the view filters.
        /// </summary>
        public bool FilterInParallaxDecorators(object item)
        {
            return ((SerParallaxBackground)item).IsDecorator;
        }
        public bool FilterOutParallaxDecorators(object item)
        {
            return !((SerParallaxBackground)item).IsDecorator;
        }

        BooleanToVisibilityConverter bool2Vis = new BooleanToVisibilityConverter();

        public PersonalizeBackground()
        {
            // Construction runs before the control is loaded. The worker handlers are attached
            // here, and the data and list wiring wait for Loaded.
            InitializeComponent();
            InitializeData();
            IntitializeEvents();
        }

        internal void InitializeData()
        {
            InitializeBackgroundWorker();
        }

        private void IntitializeEvents()
        {
            this.Loaded += new RoutedEventHandler(Background_Loaded);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The content stays disabled until the picture worker completes, because
            // _worker_FillPictureBoxCompleted re-enables it.
            ContentGrid.IsEnabled = false;
        }

        #region Event Handlers

        #region load/unload

        public void Background_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters. GetData supplies _backgroundList and Images, which the bindings made
            // live by SetEventWiring read. Open then starts the worker that fills Images.
            GetData();
            SetEventWiring();
            Open();
        }

        public void GetData()
        {
            if (_backgroundList == null)
            {
                _backgroundList = ControlWindowDataContext.BackgroundList;
            }
            if (Images == null)
            {
                // Images must exist before the worker starts, because GetImages adds nothing while
                // it is null.
                Images = new ObservableCollection<BitmapImage>();
            }
        }

        public void SetEventWiring()
        {
            // The lists bind to Images and the two filtered views on this control, so DataContext
            // must point here.
            BackgroundImageListControl.DataContext = this;
            this.DecorationParallaxListControl.DataContext = this;
            this.NonDecorationParallaxListControl.DataContext = this;

            buttonEdit.Click += new RoutedEventHandler(ButtonEdit_Click);
            textBoxPicturePath.TextChanged += new TextChangedEventHandler(TextBoxPicturePath_TextChanged);

            BackgroundImageListControl.DirectSelectionChanged += new DirectManipulationListSelector.DirectSelectionChangedEventHandler(BackgroundImageListControl_SelectionChanged);
            DecorationParallaxListControl.DirectSelectionChanged += new DirectManipulationListSelector.DirectSelectionChangedEventHandler(FilteredBackgroundListControl_SelectionChanged);
            NonDecorationParallaxListControl.DirectSelectionChanged += new DirectManipulationListSelector.DirectSelectionChangedEventHandler(FilteredBackgroundListControl_SelectionChanged);

            SetButtonLength();

            //setup manipulation events
            UserPhotoEditor.ManipulationStarting += Window_ManipulationStarting;
            UserPhotoEditor.ManipulationDelta += HandleManipulation;
            UserPhotoEditor.ManipulationInertiaStarting += HandleInertia;
            UserPhotoEditor.TouchMove += Window_TouchMove;
            UserPhotoEditor.TouchDown += Window_TouchDown;
            UserPhotoEditor.TouchUp += Window_TouchUp;
            this.UserPhotoEditor.MouseMove += new MouseEventHandler(UserPhotoEditor_MouseMove);
            this.UserPhotoEditor.ManipulationStarting += new EventHandler<ManipulationStartingEventArgs>(UserPhotoEditor_ManipulationStarting);
            this.ZoomSliderItself.GotMouseCapture += new MouseEventHandler(ZoomSliderItself_GotMouseCapture);
            this.RotationSliderItself.GotMouseCapture += new MouseEventHandler(RotationSliderItself_GotMouseCapture);
        }

        /// <summary>
        /// Handlers created with new delegates still detach, because delegate equality compares
        /// target and method.
        /// </summary>
        private void UnsetEventWiring()
        {
            UserPhotoEditor.ManipulationStarting -= Window_ManipulationStarting;
            UserPhotoEditor.ManipulationDelta -= HandleManipulation;
            UserPhotoEditor.ManipulationInertiaStarting -= HandleInertia;
            UserPhotoEditor.TouchMove -= Window_TouchMove;
            UserPhotoEditor.TouchDown -= Window_TouchDown;
            UserPhotoEditor.TouchUp -= Window_TouchUp;
            this.UserPhotoEditor.MouseMove -= new MouseEventHandler(UserPhotoEditor_MouseMove);
            this.UserPhotoEditor.ManipulationStarting -= new EventHandler<ManipulationStartingEventArgs>(UserPhotoEditor_ManipulationStarting);
            this.ZoomSliderItself.GotMouseCapture -= new MouseEventHandler(ZoomSliderItself_GotMouseCapture);
            this.RotationSliderItself.GotMouseCapture -= new MouseEventHandler(RotationSliderItself_GotMouseCapture);

            buttonEdit.Click -= new RoutedEventHandler(ButtonEdit_Click);
            textBoxPicturePath.TextChanged -= new TextChangedEventHandler(TextBoxPicturePath_TextChanged);

            BackgroundImageListControl.DirectSelectionChanged -= new DirectManipulationListSelector.DirectSelectionChangedEventHandler(BackgroundImageListControl_SelectionChanged);
            DecorationParallaxListControl.DirectSelectionChanged -= new DirectManipulationListSelector.DirectSelectionChangedEventHandler(FilteredBackgroundListControl_SelectionChanged);
            NonDecorationParallaxListControl.DirectSelectionChanged -= new DirectManipulationListSelector.DirectSelectionChangedEventHandler(FilteredBackgroundListControl_SelectionChanged);

            BackgroundImageListControl.ItemsSource = null;
            DecorationParallaxListControl.ItemsSource = null;
            NonDecorationParallaxListControl.ItemsSource = null;
            // This clears the collection owned by the main window's background list.
            // Background_Exit therefore works only from the cached _selectedSerParallaxBackground,
            // never from the list.
            _backgroundList.Collection.Clear();
            this.Loaded -= Background_Loaded;
            if (_worker != null)
            {
                _worker.DoWork -= _worker_DoWork;
                _worker.RunWorkerCompleted -= _worker_FillPictureBoxCompleted;
            }
        }

        public void Open()
        {
            FillPictureListBox();
        }

        /// <summary>
        /// Runs only after the worker has filled the picture list, so the saved photo can be
        /// matched to a list index.
        /// </summary>
        private void ShowSelectionsAndEnterEditMode()
        {
            SetSelectedItemsAndFindSelectedSerBackgroundByName(ControlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.ParallaxBackgroundName,
                                                               ControlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundPicture,
                                                               ControlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundPictureTransform);

            // BeginPhotoEditMode does nothing without a photo path, so this enters edit mode only
            // for a decorator that has a saved photo.
            if( (_selectedSerParallaxBackground != null) && (_selectedSerParallaxBackground.IsDecorator) && (!_isPhotoEditMode))
            {
                BeginPhotoEditMode();
            }
        }

        /// <summary>
        /// Sets up list box indexes from preselected items in config data
        /// </summary>
        /// <param name="parallaxCollectionName"></param>
        /// <param name="userPhotoPath"></param>
        /// <param name="userPhotoTransform"></param>
        private void SetSelectedItemsAndFindSelectedSerBackgroundByName(string parallaxCollectionName, string userPhotoPath, string userPhotoTransform)
        {
            // Path and transform are stored before the lookups, because
            // GetPersonalizeBackgroundImageIndex matches against this path. In the non-decorator
            // branch the preview update clears both again.
            _selectedBackgroundPhotoPath = userPhotoPath;
            _selectedBackgroundPhotoTransform = userPhotoTransform;
            // The saved name is only searched among decorators. When it is not found, the
            // selection falls back to the main window's current BackgroundName, not to the saved
            // name.
            int indexOfParallaxName = GetDecorationParallaxBackgroundCollectionIndexByParallaxName(parallaxCollectionName);
            if (indexOfParallaxName >= 0)
            {
                this.DecorationParallaxListControl.SelectedIndex = indexOfParallaxName;
                this.NonDecorationParallaxListControl.SelectedIndex = -1;

                // The index refers to the filtered view, in the same enumeration order the lookup
                // counted. GetItemAt also moves that view's current position.
                _selectedSerParallaxBackground = GetItemAt(this.DecoratableParallaxBackgroundList, indexOfParallaxName) as SerParallaxBackground; ;
                this.DecorationParallaxListControl.SelectedItem = _selectedSerParallaxBackground;
                // Yields -1 when the saved photo is not among the listed files or the list control
                // has no items yet.
                this.BackgroundImageListControl.SelectedIndex = GetPersonalizeBackgroundImageIndex();

            }
            else
            {
                int indexOfNonDecoratorParallaxName = GetNonDecorationParallaxBackgroundCollectionIndexByParallaxName(ControlWindowDataContext.BackgroundName);
                this.NonDecorationParallaxListControl.SelectedIndex = indexOfNonDecoratorParallaxName;

                this.DecorationParallaxListControl.SelectedIndex = -1;

                _selectedSerParallaxBackground = GetItemAt(this.NotDecoratableParallaxBackgroundList, indexOfNonDecoratorParallaxName) as SerParallaxBackground; ;
                this.NonDecorationParallaxListControl.SelectedItem = _selectedSerParallaxBackground;
                
                // With the photo excluded, a non-decorator preview also clears the stored photo
                // path and transform.
                bool IncludeUserPhoto = false;
                SetPreviewParallaxBackground(IncludeUserPhoto);
            }
        }

        private Button FindButtonWithLongestText()
        {
            return this.buttonEdit;
        }
        private void SetButtonLength()
        {
            try
            {
                Binding binding = new Binding();
                binding.Path = new PropertyPath("ActualWidth");
                binding.Source = FindButtonWithLongestText();
                this.buttonEdit.SetBinding(Button.WidthProperty, binding);
            }
            catch (System.Exception )
            {
            }
        }
        /// <summary>
        /// Exit the whole background process
        /// </summary>
        public void Background_Exit()
        {
            // Unwiring and clean-up run first, so no selection handler can change the cached
            // values while they are compared and saved. After CleanUpReferences the preview is
            // gone, and nothing below touches it.
            UnsetEventWiring();
            CleanUpReferences();

            if (_selectedSerParallaxBackground != null)
            {
                // A change of background name always saves, and in that case empty photo values
                // are written too. An empty photo path or transform never triggers a save on its
                // own.
                if ((ControlWindowDataContext.BackgroundName != _selectedSerParallaxBackground.ParallaxName) ||
                   (!string.IsNullOrEmpty(_selectedBackgroundPhotoPath) && ControlWindowDataContext.BackgroundPhoto != _selectedBackgroundPhotoPath) ||
                    (!string.IsNullOrEmpty(_selectedBackgroundPhotoTransform) && ControlWindowDataContext.BackgroundPhotoTransform != _selectedBackgroundPhotoTransform))
                {
                    ControlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundPicture = _selectedBackgroundPhotoPath;
                    ControlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.BackgroundPictureTransform = _selectedBackgroundPhotoTransform;
                    ControlWindowDataContext.BackgroundPhoto = _selectedBackgroundPhotoPath;

                    ControlWindowDataContext.BackgroundName = _selectedSerParallaxBackground.ParallaxName;
                    ControlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.ParallaxBackgroundName = _selectedSerParallaxBackground.ParallaxName;
                    ControlWindowDataContext.UpdateDisplayedBackground(_selectedSerParallaxBackground.ParallaxName, _selectedBackgroundPhotoPath, _selectedBackgroundPhotoTransform);
                }
                ;

            }
        }

        /// <summary>
        /// Precondition: both filtered views have been created, because they are dereferenced
        /// without a null check. Afterwards ParallaxSmallPreview is null, so no preview method may
        /// run.
        /// </summary>
        public void CleanUpReferences()
        {
            if (this.BackgroundImageListControl.Items.Count > 0)
            {
                // ItemsSource is cleared first, because WPF rejects Items.Clear with
                // InvalidOperationException while an ItemsSource is in use.
                BackgroundImageListControl.ItemsSource = null;
                this.BackgroundImageListControl.Items.Clear();
            }

            if (imageFileList != null)
            {
                imageFileList.Clear();
                imageFileList = null;
            }
            if (Images != null)
            {
                Images.Clear();
                Images = null;
            }
            if (this.ParallaxSmallPreview != null && this.ParallaxSmallPreview.Layers != null && ParallaxSmallPreview.Layers.Count > 0)
            {
                // A direct cast, so a first layer of any other type throws here, unlike the 'as'
                // casts used elsewhere.
                ParallaxBackground background = (ParallaxBackground)ParallaxSmallPreview.Layers[0];
                if (background != null)
                {
                    background.CleanReferences();
                }
            }

            this._decoratableParallaxBackgroundListView.SortDescriptions.Clear();
            this._decoratableParallaxBackgroundListView.Filter = null;
            this._notDecoratableParallaxBackgroundListView.SortDescriptions.Clear();
            this._notDecoratableParallaxBackgroundListView.Filter = null;

            BindingOperations.ClearAllBindings(NonDecorationParallaxListControl);
            BindingOperations.ClearAllBindings(DecorationParallaxListControl);
            BindingOperations.ClearAllBindings(BackgroundImageListControl);
            
            ParallaxSmallPreview = null;
        }
        #endregion

        #region Personalize Background content
        /// <summary>
        /// Fill source of the picture list
        /// </summary>
        private void FillPictureListBox()
        {
            // The folder is created on demand so the worker always gets an existing directory. On
            // the first load the selected path still holds its initial empty value, because the
            // settings are read only after the worker completes.
            string selectedFolder = string.Empty;

            // Show IMAGE FOLDER
            if (!Directory.Exists(BackgroundInfo.FolderPath))
            {
                Directory.CreateDirectory(BackgroundInfo.FolderPath);
            }
            selectedFolder = BackgroundInfo.FolderPath;

            try
            {
                if (!string.IsNullOrEmpty(_selectedBackgroundPhotoPath))
                {
                    // A photo outside the picture folder is copied into it, so it shows in the
                    // list and the stored path names the copy. For example, a file 'a.jpg'
                    // elsewhere becomes FolderPath\a.jpg. The test is a case-sensitive substring
                    // match.
                    if( !_selectedBackgroundPhotoPath.Contains(BackgroundInfo.FolderPath) && File.Exists(_selectedBackgroundPhotoPath))
                    {
                        string imageFolderPathForSelectedPicture = Path.Combine(BackgroundInfo.FolderPath, Path.GetFileName(_selectedBackgroundPhotoPath) );
                        // File.Copy does not overwrite. If a file with that name already exists,
                        // it throws, the catch swallows it, and the path stays unchanged.
                        File.Copy(_selectedBackgroundPhotoPath, imageFolderPathForSelectedPicture );
                        _selectedBackgroundPhotoPath = imageFolderPathForSelectedPicture;
                        ControlWindowDataContext.BackgroundPhoto = _selectedBackgroundPhotoPath;
                    }
                }
            }
            catch (Exception)
            {
            }

            // While the worker is busy, the call is ignored, and the list is not refilled.
            if (_worker != null && !_worker.IsBusy)
            {
                // init background worker to load images from the drive
                _worker.RunWorkerAsync(selectedFolder);
            }
        }

        private void GetImages(string folder)
        {
            // Runs on the worker thread. The file list is built first, then each thumbnail is
            // decoded here at size 256.
            GetImageFiles(folder);

            if (imageFileList != null && Images != null)
            {
                imageFileList.ForEach(imageFile =>
                {
                    BitmapImage image = BitmapImageLoader.LoadDecodedThumbnail(imageFile.FullName, 256) as BitmapImage;
                    if (image != null)
                    {
                        // Invoke is synchronous, so the worker waits for each add on the UI
                        // thread. Images is re-checked there, because CleanUpReferences can null
                        // it between decode and add.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (Images != null)
                            {
                                Images.Add(image);
                            }

                        }), DispatcherPriority.Background, null);
                    }
                });

            }
        }

        private void GetImageFiles(string folder)
        {
            DirectoryInfo dir;
            try
            {
                // find all images in folder
                dir = new DirectoryInfo(folder);
                if (imageFileList == null)
                {
                    imageFileList = new List<FileInfo>();
                }
                else
                {
                    imageFileList.Clear();
                    Dispatcher.Invoke(new Action(() => this.Images.Clear()));
                }
                // Only the top level of the folder is read. The extension test is case-insensitive
                // and accepts only .jpg and .png, so .jpeg is skipped. FindAll returns a new list
                // that replaces the field.
                imageFileList.AddRange(dir.GetFiles());
                imageFileList = imageFileList.FindAll(f => { return (f.Extension.ToLower().Equals(".jpg") || f.Extension.ToLower().Equals(".png")); });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Init the background worker
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            if (_worker == null)
                _worker = new BackgroundWorker();

            _worker.WorkerReportsProgress = true;
            // Handlers are added on every call, so each call adds one more DoWork and completion
            // handler to the same worker.
            _worker.DoWork += _worker_DoWork;
            _worker.RunWorkerCompleted += _worker_FillPictureBoxCompleted;
        }

        /// <summary>
        /// Completion of filling picture
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _worker_FillPictureBoxCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsVisible)
            {
                // RunWorkerCompleted is raised on the thread that started the worker, which here
                // is the UI thread from Loaded, so UI elements can be touched directly.
                ControlWindowDataContext.WaitIndicatorElement.StopAnimation();
            }
            ContentGrid.IsEnabled = true;
            ShowSelectionsAndEnterEditMode();
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the folder path passed to RunWorkerAsync.
            GetImages(e.Argument.ToString());
        }
        /// <summary>
        /// Intialize file folder watcher
        /// </summary>
        private void InitializeFileWatcher()
        {
            if (_watcher == null)
            {
                _watcher = new FileSystemWatcher();
            }

            if (!Directory.Exists(BackgroundInfo.FolderPath))
            {
                Directory.CreateDirectory(BackgroundInfo.FolderPath);
            }

            // set the path to the picture folder
            // watcher is monitoring for image-only and not monitoring sub folders
            // where newly added picture will be displayed
            try
            {
                _watcher.Path = BackgroundInfo.FolderPath;
                _watcher.IncludeSubdirectories = false;
                // An empty Filter watches every file name. Extensions are checked later in
                // OnBackgroundChanged.
                _watcher.Filter = string.Empty;
                _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                _watcher.Changed += _watcher_Changed;
                // While EnableRaisingEvents is false, the watcher raises no Changed events.
                _watcher.EnableRaisingEvents = false;
            }
            catch (ArgumentException)
            {                
            }
        }

        /// <summary>
        /// Monitor background picture folder if any images are added
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Watcher events arrive on a thread-pool thread and are marshalled synchronously to
            // the UI thread before the shared file list is touched.
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new EventHandler<FileSystemEventArgs>(OnBackgroundChanged), sender, e);
        }

        private void OnBackgroundChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                FileInfo fnew = new FileInfo(e.FullPath);
                // This extension check is case-sensitive, unlike GetImageFiles, so '.JPG' is
                // ignored here. A new file goes into imageFileList only, not into Images.
                if ((fnew.Extension.Equals(".jpg") || fnew.Extension.Equals(".png")) && imageFileList != null)
                {
                    try
                    {
                        if (!imageFileList.Exists(f => (f.FullName == e.FullPath)))
                            imageFileList.Add(fnew);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (ArgumentException)
            {                
            }                      
        }
        #endregion

        private void BackgroundImageListControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DoBackgroundImageSelectionChanged();
        }

        private void BackgroundImageListControl_SelectionChanged(object sender, DirectSelectionChangedEventArgs e)
        {
            DoBackgroundImageSelectionChanged();
        }
        private void DoBackgroundImageSelectionChanged()
        {
            // A new list pick leaves edit mode, so the check below can start it again.
            _isPhotoEditMode = false;
            if (this.BackgroundImageListControl.SelectedItem != null)
            {
                string previousImagePath = _selectedBackgroundPhotoPath;
                // Items are BitmapImages loaded from a file URI. LocalPath turns that URI back
                // into the file system path that is stored and saved.
                _selectedBackgroundPhotoPath = (this.BackgroundImageListControl.SelectedItem as BitmapImage).UriSource.LocalPath;

                UserPhotoEditor.SetPhotoContent(_selectedBackgroundPhotoPath);

                if (!string.IsNullOrEmpty(_selectedBackgroundPhotoPath))
                {
                    // A photo needs a decorator, so picking one while a plain background is
                    // selected switches to the "None" decorator.
                    if (_selectedSerParallaxBackground == null || !_selectedSerParallaxBackground.IsDecorator)
                    {
                        this.DecorationParallaxListControl.SelectedIndex = GetDecorationParallaxBackgroundCollectionIndexByParallaxName(NONE_BackgroundName);
                        _selectedSerParallaxBackground = this.DecorationParallaxListControl.SelectedItem as SerParallaxBackground;
                    }
                    // A different photo starts from an identity transform centred at (960, 540),
                    // and its stored transform is dropped. Re-picking the same photo keeps the old
                    // one.
                    if (!previousImagePath.Equals(_selectedBackgroundPhotoPath))
                    {
                        UserPhotoEditor.ZoomScale = 1.0;
                        UserPhotoEditor.RotationAngle = 0.0;
                        UserPhotoEditor.MoveTransform.X = 0.0;
                        UserPhotoEditor.MoveTransform.Y = 0.0;

                        UserPhotoEditor.ZoomCenter = new Point(WIDTH_Standard_1920/2.0, HEIGHT_Standard_1080/2.0);
                        UserPhotoEditor.RotationCenter = new Point(WIDTH_Standard_1920 / 2.0, HEIGHT_Standard_1080 / 2.0);
                        _selectedBackgroundPhotoTransform = string.Empty;
                    }

                    bool IncludeUserPhoto = false;
                    SetPreviewParallaxBackground(IncludeUserPhoto);

                    bool IsAdjustPictureMode = false;
                    SetAdjustPictureMode(IsAdjustPictureMode);
                    if( Settings.Default.IsAutoPhotoEditEnabled & !_isPhotoEditMode )
                    {
                        BeginPhotoEditMode();
                    }
                }
            }
        }

        private void FilteredBackgroundListControl_SelectionChanged(object sender, DirectSelectionChangedEventArgs e)
        {
            // Edit mode ends first, so an edited transform is written into the current preview
            // before the preview layer is replaced.
            EndPhotoEditMode();
            _selectedSerParallaxBackground = e.SelectedItem as SerParallaxBackground;
            if (_selectedSerParallaxBackground != null)
            {
                if (_selectedSerParallaxBackground.IsDecorator && !string.IsNullOrEmpty(_selectedBackgroundPhotoPath))
                {
                    bool IsAdjustPictureMode = true;
                    SetAdjustPictureMode(IsAdjustPictureMode);
                }
                else
                {
                    // A plain background, or a decorator without a photo, carries no photo, so
                    // path and transform are cleared and not saved on exit.
                    _selectedBackgroundPhotoPath = string.Empty;
                    _selectedBackgroundPhotoTransform = string.Empty;

                    bool IsAdjustPictureMode = false;
                    SetAdjustPictureMode(IsAdjustPictureMode);
                }
                bool IncludeUserPhoto = false;
                SetPreviewParallaxBackground(IncludeUserPhoto);
            }
        }

        private void SetPreviewParallaxBackground(bool IncludeUserPhoto = false)
        {
            ParallaxBackground previewBackground = null;

            if (_selectedSerParallaxBackground != null)
            {
                // Names come from the cached selection. Lookups by ParallaxName use the indexer of
                // the main window's list.
                previewBackground = _backgroundList[_selectedSerParallaxBackground.ParallaxName];
            }
            if (_selectedSerParallaxBackground == null)
            {
                previewBackground = _backgroundList[ControlWindowDataContext.BackgroundName];
                if (previewBackground == null)
                {
                    previewBackground = _backgroundList[NONE_BackgroundName];
                }
            }
            if (previewBackground != null)
            {
                if (previewBackground.IsDecorator)
                {
                    if (!string.IsNullOrEmpty(_selectedBackgroundPhotoPath) & IncludeUserPhoto)
                    {
                        if (string.IsNullOrEmpty(_selectedBackgroundPhotoTransform))
                        {
                            previewBackground.SetPrimaryBackground(_selectedBackgroundPhotoPath);
                        }
                        else
                        {
                            // A saved transform is reloaded into the editor and then read back, so
                            // the stored string always has the editor's own format.
                            UserPhotoEditor.ZoomCenter = new Point(WIDTH_Standard_1920 / 2.0, HEIGHT_Standard_1080 / 2.0);
                            UserPhotoEditor.RotationCenter = new Point(WIDTH_Standard_1920 / 2.0, HEIGHT_Standard_1080 / 2.0);
                            UserPhotoEditor.SetPhotoContent(_selectedBackgroundPhotoPath);
                            UserPhotoEditor.Load(_selectedBackgroundPhotoTransform);
                            _selectedBackgroundPhotoTransform = UserPhotoEditor.ToString();
                            previewBackground.SetPrimaryBackground(_selectedBackgroundPhotoPath, UserPhotoEditor.CurrentTransforms);
                        }
                    }
                    NonDecorationParallaxListControl.SelectedIndex = -1;
                }
                else
                {
                    if (!previewBackground.IsDecorator)
                    {
                        this.DecorationParallaxListControl.SelectedIndex = -1;
                        this.BackgroundImageListControl.SelectedIndex = -1;
                    }
                    _selectedBackgroundPhotoPath = string.Empty;
                    _selectedBackgroundPhotoTransform = string.Empty;
                }
            }

            // Only layer 0 is swapped, and only when the preview already has a layer. The outgoing
            // background has its references cleaned before it is replaced.
            if (ParallaxSmallPreview.Layers.Count > 0)
            {
                ParallaxBackground background = ParallaxSmallPreview.Layers[0] as ParallaxBackground;
                if (background != null)
                {
                    background.CleanReferences();
                }
                ParallaxSmallPreview.Layers[0] = previewBackground;
            }
        }

        private void PreviewContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose source is the canvas itself count. Clicks that land on the photo
            // editor or image above it do not restart editing.
            if (e.Source is TouchCanvas && _selectedSerParallaxBackground != null && _selectedSerParallaxBackground.IsDecorator)
            {
                BeginPhotoEditMode();
            }
        }

        #region Adjust Picture
        private void TextBoxPicturePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text raises TextChanged again. This stops on the next pass because trimming
            // again changes nothing. For example, '"photo.jpg"' becomes 'photo.jpg'.
            textBoxPicturePath.Text = TrimQuotes(textBoxPicturePath.Text);
        }

        private string TrimQuotes(string str)
        {
            // Quotes are removed only from the ends, in any mix of double and single quotes, so
            // '\'"a"\'' becomes 'a'.
            System.Char[] charsToTrim = { '\"', '\'' };
            string trimmedStr = str;
            trimmedStr = str.TrimStart(charsToTrim);
            trimmedStr = trimmedStr.TrimEnd(charsToTrim);
            return trimmedStr;
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            BeginPhotoEditMode();
        }

        private void BeginPhotoEditMode()
        {
            // Without a selected photo this does nothing, so edit mode never starts for a
            // background without a photo.
            if (!string.IsNullOrEmpty(_selectedBackgroundPhotoPath))
            {
                _isPhotoEditMode = true;
                UserPhotoEditor.SetPhotoContent(_selectedBackgroundPhotoPath);
                if (!string.IsNullOrEmpty(_selectedBackgroundPhotoTransform))
                {
                    UserPhotoEditor.Load(_selectedBackgroundPhotoTransform);
                }
                // A loaded transform keeps its zoom and angle, but the centres are always reset to
                // (960, 540).
                UserPhotoEditor.ZoomCenter = new Point(WIDTH_Standard_1920 / 2.0, HEIGHT_Standard_1080 / 2.0);
                UserPhotoEditor.RotationCenter = new Point(WIDTH_Standard_1920 / 2.0, HEIGHT_Standard_1080 / 2.0);

                bool IsAdjustPictureMode = true;
                SetAdjustPictureMode(IsAdjustPictureMode);

                if (string.IsNullOrEmpty(_selectedBackgroundPhotoTransform))
                {
                    UserPhotoEditor.ZoomScale = 1.0;
                    UserPhotoEditor.RotationAngle = 0.0;
                }
                // The transform is serialised at once, so a photo that is opened but not changed
                // still saves an explicit transform.
                _selectedBackgroundPhotoTransform = UserPhotoEditor.ToString();
            }
        }

        private void SetAdjustPictureMode(bool IsAdjustPictureMode)
        {
            if (IsAdjustPictureMode)
            {
                // BooleanToVisibilityConverter maps false to Collapsed, so a disabled control
                // takes no row height.
                RotationSlider.Visibility = (Visibility)bool2Vis.Convert(Settings.Default.ShowRotateControl, typeof(bool), null, null);
                ZoomSlider.Visibility = (Visibility)bool2Vis.Convert(Settings.Default.ShowZoomControl, typeof(bool), null, null);

                UserPhotoEditor.Visibility = Visibility.Visible;
            }
            else
            {
                ZoomSlider.Visibility = Visibility.Collapsed;
                RotationSlider.Visibility = Visibility.Collapsed;
                // Hidden, not Collapsed, keeps the editor's layout size in the preview grid.
                UserPhotoEditor.Visibility = Visibility.Hidden;
                ParallaxSmallPreview.Visibility = Visibility.Visible;
            }
        }

        private void ButtonEditDone_Click(object sender, RoutedEventArgs e)
        {
            EndPhotoEditMode();
        }

        internal void EndPhotoEditMode()
        {
            // The flag is also set by mouse move, slider capture and manipulation start, so any
            // interaction counts as an edit to store.
            if (_isPhotoEditMode)
            {
                this.ZoomSlider.Visibility = Visibility.Collapsed;
                this.RotationSlider.Visibility = Visibility.Collapsed;

                _selectedBackgroundPhotoTransform = UserPhotoEditor.ToString();
                // Needs a live preview with at least one layer, because indexing Layers[0] throws
                // otherwise.
                ParallaxBackground background = ParallaxSmallPreview.Layers[0] as ParallaxBackground;
                if (background != null)
                {
                    background.SetPrimaryBackground(_selectedBackgroundPhotoPath, UserPhotoEditor.CurrentTransforms);
                }
                bool IsAdjustPictureMode = false;
                SetAdjustPictureMode(IsAdjustPictureMode);

                _isPhotoEditMode = false;
            }
        }
        #endregion

        private void CleanupRefs(ParallaxBackground oldParallaxBackground)
        {
            if (oldParallaxBackground != null && oldParallaxBackground.Layers != null && oldParallaxBackground.Layers.Count > 0)
            {
                ParallaxBackgroundLayer topLayer = oldParallaxBackground.Layers[0];
                topLayer.CleanReferences();
                oldParallaxBackground.Layers[0] = null;
            }
            UserPhotoContent.Source = null;
        }
        /// <summary>
        /// Returns the position within the filtered decorator view, matched with a culture-aware
        /// case-insensitive comparison, or -1 for an empty name or no match.
        /// </summary>
        public int GetDecorationParallaxBackgroundCollectionIndexByParallaxName(string parallaxName)
        {
            if (!string.IsNullOrEmpty(parallaxName) && DecoratableParallaxBackgroundList != null)
            {
                int index = 0;
                foreach (SerParallaxBackground parallaxEntry in DecoratableParallaxBackgroundList)
                {
                    if (parallaxEntry != null && !string.IsNullOrEmpty(parallaxEntry.ParallaxName) &&
                        parallaxEntry.ParallaxName.Equals(parallaxName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return index;
                    }
                    index++;
                }
            }
            return -1;
        }
        public int GetDecorationParallaxBackgroundCollectionIndex()
        {
            if (_selectedSerParallaxBackground != null)
            {
                int s = GetDecorationParallaxBackgroundCollectionIndexByParallaxName(_selectedSerParallaxBackground.ParallaxName);
                return s;
            }
            return -1;
        }
        public int GetNonDecorationParallaxBackgroundCollectionIndexByParallaxName(string parallaxName)
        {
            if (!string.IsNullOrEmpty(parallaxName) && NotDecoratableParallaxBackgroundList != null)
            {
                int index = 0;
                foreach (SerParallaxBackground parallaxEntry in NotDecoratableParallaxBackgroundList)
                {
                    if (parallaxEntry != null && !string.IsNullOrEmpty(parallaxEntry.ParallaxName))
                    {
                        if (!string.IsNullOrEmpty(parallaxEntry.ParallaxName) &&
                            parallaxEntry.ParallaxName.Equals(parallaxName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return index;
                        }
                    }
                    index++;
                }
            }
            return -1;
        }
        public int GetNonDecorationParallaxBackgroundCollectionIndex()
        {
            if (_selectedSerParallaxBackground != null)
            {
                int s = GetNonDecorationParallaxBackgroundCollectionIndexByParallaxName(_selectedSerParallaxBackground.ParallaxName);
                return s;
            }
            return -1;
        }

        public object GetItemAt(ICollectionView collectionView, int index)
        {
            // MoveCurrentToPosition returns false for -1 or Count, which yields null here.
            // Positions below -1 or above Count throw ArgumentOutOfRangeException. The view's
            // current item changes as a side effect.
            bool isValidIndex = collectionView.MoveCurrentToPosition(index);
            if (isValidIndex == false)
            {
                return null;
            }
            else
            {
                return collectionView.CurrentItem;
            }
        }

        public int GetPersonalizeBackgroundImageIndex()
        {
            // The result indexes Images, the list control's items, which skip files whose thumbnail
            // could not be decoded, so it is matched by each thumbnail's file.
            for (int i = 0; Images != null && i < Images.Count; i++)
            {
                if (Images[i].UriSource != null && Images[i].UriSource.LocalPath.Equals(_selectedBackgroundPhotoPath, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        #region PhotoEditimage
        private void Window_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Deltas are then reported in this control's coordinates, the same space as the
            // container rectangle in HandleManipulation.
            e.ManipulationContainer = this;
            e.Handled = true;
        }

        /// <summary>
        /// Translation multipliers; at 1.0 a finger move of 10 units moves the photo 10 units.
        /// </summary>
        private double xmult = 1.0;
        private double ymult = 1.0;

        /// <summary>
        /// This method handles all types of touch manipulations and uses an imperative
        /// programming model to apply these manipulations to the content.
        /// 
        /// The use of a MatrixTransform on the manipulated element preserves the coordinate space. 
        /// </summary>
        private void HandleManipulation(object sender, ManipulationDeltaEventArgs e)
        {
            #region Calculate the translation limits
            // We don't want the object that we're manipulating to be left stranded outside the
            // bounds of the parent window, so we prevent moving it beyond its extents.
            // This algorithm is more complex than it needs to be, because we want to make 
            // sure that the boundaries are respected when the element is rotated at an angle.

            // Get some details about the content being manipulated
            var element = e.OriginalSource as Border;
            // The manipulated source must be a Border whose RenderTransform is a MatrixTransform;
            // any other source fails on the cast or dereference.
            Rect contentBounds = element.RenderTransform.TransformBounds(new Rect(element.RenderSize));

            var container = new Rect(this.RenderSize);
            #endregion

            // Get the transformation object
            var t = (MatrixTransform)element.RenderTransform;
            // Get the current transformation matrix
            var matrix = t.Matrix;
            ManipulationDelta deltaManip = e.DeltaManipulation;

            #region Limit translation of content's bounding box to boundary of the parent window (Work around SL bug with onscreen angled content)

            // While we're in inertia...
            if (e.IsInertial && !container.Contains(contentBounds))
            {
                // During inertia only, content past an edge is pushed back by the overshoot. For
                // example, Left = -30 against a container Left of 0 translates it by 30.
                if (contentBounds.Left < container.Left)
                {
                    matrix.Translate(container.Left - contentBounds.Left, 0);
                }
                else if (contentBounds.Right > container.Right)
                {
                    matrix.Translate(container.Right - contentBounds.Right, 0);
                }

                if (contentBounds.Top < container.Top)
                {
                    matrix.Translate(0, container.Top - contentBounds.Top);
                }
                else if (contentBounds.Bottom > container.Bottom)
                {
                    matrix.Translate(0, container.Bottom - contentBounds.Bottom);
                }
            }
            #endregion


            // Rotate at the center point of the contentgrid
            var center = matrix.Transform(new Point(element.ActualWidth / 2, element.ActualHeight / 2));

            // The pivot is the element's middle mapped through its current transform. With an
            // identity transform, a 1920 by 1080 border pivots at (960, 540).
            matrix.RotateAt(deltaManip.Rotation, center.X, center.Y);
            UserPhotoEditor.RotationCenter = new Point(center.X, center.Y);
            UserPhotoEditor.DoRotateDelta(deltaManip.Rotation);

            // Zoom at the center of the contentgrid
            matrix.ScaleAt(deltaManip.Scale.X, deltaManip.Scale.Y, center.X, center.Y);
            // Rotation, then zoom, then translation are each passed to the editor as deltas in the
            // same order, so its stored transform follows the gesture.
            UserPhotoEditor.ZoomCenter = new Point(center.X, center.Y);
            UserPhotoEditor.DoZoomDelta(deltaManip.Scale.X, deltaManip.Scale.Y);

            //USE THIS FOR NORMAL TRANSLATION 
            matrix.Translate(this.xmult * deltaManip.Translation.X, this.ymult * deltaManip.Translation.Y);
            UserPhotoEditor.DoMove(new Vector(this.xmult * deltaManip.Translation.X, this.ymult * deltaManip.Translation.Y));

            e.Handled = true;
        }

        /// <summary>
        /// Override the velocity of translation, to make the content slow down faster than the
        /// OS would normally.  Without this, when users rotate content the OS still has a decent
        /// amount of velocity for translation, which looks very strange and "unnatural"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleInertia(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // WPF takes translation and expansion deceleration in device-independent units per
            // square millisecond and rotation in degrees per square millisecond; larger values
            // stop sooner.
            e.TranslationBehavior.DesiredDeceleration = 0.0048;
            e.ExpansionBehavior.DesiredDeceleration = 9.600000000000001;
            e.RotationBehavior.DesiredDeceleration = 0.0008;

            e.Handled = true;
        }

        private void Window_TouchDown(object sender, TouchEventArgs e)
        {
        }

        private void Window_TouchMove(object sender, TouchEventArgs e)
        {
        }

        private void Window_TouchUp(object sender, TouchEventArgs e)
        {
        }

        #endregion

        private void RotationSliderItself_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Grabbing either slider counts as editing, so EndPhotoEditMode will store the
            // transform.
            _isPhotoEditMode = true;
        }

        private void ZoomSliderItself_GotMouseCapture(object sender, MouseEventArgs e)
        {
            _isPhotoEditMode = true;
        }

        private void UserPhotoEditor_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            _isPhotoEditMode = true;
        }

        private void UserPhotoEditor_MouseMove(object sender, MouseEventArgs e)
        {
            _isPhotoEditMode = true;
        }
        #endregion
    }
}
