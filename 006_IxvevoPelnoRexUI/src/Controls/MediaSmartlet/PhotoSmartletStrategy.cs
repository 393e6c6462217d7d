#region Using directives

using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Ixvevo.PelnoRex.SmartletShared;

#endregion

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Built-in photo slideshow. It is its own controller, so no add-on library is loaded, and a
    /// DispatcherTimer advances the photos.
    /// </summary>
    public class PhotoSmartletStrategy : DependencyObject, ISmartletStrategy, IDisposable, IController, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// An XmlLinkedNode reloads the photo list, and any other value clears PhotoCollection.
        /// </summary>
        public static readonly DependencyProperty ListXmlNodeProperty =
            DependencyProperty.Register
                ("ListXmlNode", typeof(object), typeof(PhotoSmartletStrategy),
                    new UIPropertyMetadata(null, XmlDocPropChanged));

        #endregion        

        #region "Private Vars"


        private const int DefaultSlideshowIntervalMilliseconds = 5000;
        private readonly CommandBinding _nextCommandBinding;
        private readonly CommandBinding _pauseCommandBinding;
        private readonly CommandBinding _playCommandBinding;
        private readonly CommandBinding _previousCommandBinding;
        private readonly CommandBinding _stopCommandBinding;
        private SmartletSetting _config;
        private bool _initialized;
        private bool _isActive;
        private IMainAppProxy _mainAppProxy;
        private MediaState _mediaState;
        private DispatcherTimer _moveTimer;
        private PhotoList<Photo> _photoCollection;
        private ExternalResource _resEntries;
        private SmartletContent _smartlet;
        private ContextExecutionMgr contextExeuctionMgr;
        #endregion

        public object ListXmlNode
        {
            private get { return GetValue(ListXmlNodeProperty); }
            set { SetValue(ListXmlNodeProperty, value); }
        }

        public PhotoList<Photo> PhotoCollection
        {
            get { return _photoCollection; }
            internal set
            {
                _photoCollection = value;
                FirePropertyChanged("PhotoCollection");
            }
        }

        #region ISmartletStragegy Members

        /// <summary>
        /// Returns an adaptor with no ExternLib, after loading the resource entries from
        /// config.ResFile.
        /// </summary>
        public IAdaptor Register(IMainAppProxy sender, SmartletSetting config)
        {
            _mainAppProxy = sender;
            _config = config;
            var adaptor = new Adaptor
                              {
                                  ExternLib = null,
                                  MainApp = sender,
                                  Controller = this,
                                  Config = config
                              };
            _resEntries = ExternalResource.Load(config.ResFile);
            return adaptor;
        }

        #endregion

        #region IController Members

        public void Unregister()
        {
            if (contextExeuctionMgr != null)
                contextExeuctionMgr.Uninit();
        }

        #endregion

        public TimeSpan SlideshowInterval { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public PhotoSmartletStrategy()
        {
            // Must be set before the first photo list loads, because the timer copies it only when
            // it is created.
            SlideshowInterval = TimeSpan.FromMilliseconds(DefaultSlideshowIntervalMilliseconds);

            if (contextExeuctionMgr == null)
                contextExeuctionMgr = new ContextExecutionMgr();
        
            // Play and Pause both toggle, so either button flips the current state.
            _playCommandBinding = new CommandBinding(MediaSmartletCommands.Play, (s, e) => TogglePlayPause(),
                                                     (s, e) => e.CanExecute = true);
            _pauseCommandBinding = new CommandBinding(MediaSmartletCommands.Pause, (s, e) => TogglePlayPause(),
                                                      (s, e) => e.CanExecute = true);
            _stopCommandBinding = new CommandBinding(MediaSmartletCommands.Stop, (s, e) => Stop(),
                                                     (s, e) => e.CanExecute = true);
            _previousCommandBinding = new CommandBinding(MediaSmartletCommands.Previous, (s, e) => Previous(),
                                                         (s, e) => e.CanExecute = true);
            _nextCommandBinding = new CommandBinding(MediaSmartletCommands.Next, (s, e) => Next(),
                                                     (s, e) => e.CanExecute = true);
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ISmartletStrategy Members

        /// <summary>
        /// May run only once, and a second call throws. The command bindings must sit on the tile
        /// for routed commands to reach this strategy.
        /// </summary>
        public void Initialize(SmartletContent smartlet)
        {
            if (!_initialized)
            {
                _smartlet = smartlet;

                contextExeuctionMgr.Init(_smartlet.Dispatcher);

                _smartlet.CommandBindings.Add(_playCommandBinding);
                _smartlet.CommandBindings.Add(_pauseCommandBinding);
                _smartlet.CommandBindings.Add(_stopCommandBinding);
                _smartlet.CommandBindings.Add(_previousCommandBinding);
                _smartlet.CommandBindings.Add(_nextCommandBinding);

                _initialized = true;
            }
            else
            {
                throw new InvalidOperationException("Strategy already initialized!");
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                RefreshVisualState();
            }
        }
        public bool IsHidden { get; set; }
        public void Dispose()
        {
            // Bindings are removed only when Initialize has added them.
            if (_initialized)
            {
                _smartlet.CommandBindings.Remove(_playCommandBinding);
                _smartlet.CommandBindings.Remove(_pauseCommandBinding);
                _smartlet.CommandBindings.Remove(_stopCommandBinding);
                _smartlet.CommandBindings.Remove(_previousCommandBinding);
                _smartlet.CommandBindings.Remove(_nextCommandBinding);
            }
            if (_moveTimer != null)
            {
                _moveTimer.Stop();
                _moveTimer.Tick -= MoveTimer_Tick;
            }
        }

        #endregion

        private static void XmlDocPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var xmlLinkedNode = e.NewValue as XmlLinkedNode;
                if (xmlLinkedNode != null)
                {
                    var psStrategy = d as PhotoSmartletStrategy;
                    // Parsing and the folder scan run on the External context rather than the UI
                    // thread.
                    psStrategy.contextExeuctionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.External, () => psStrategy.DocPropChanged(xmlLinkedNode), null);
                    return;
                }
            }
            (d as PhotoSmartletStrategy).PhotoCollection = null;
        }

        internal void DocPropChanged(XmlLinkedNode xmlLinkedNode)
        {
            try
            {
                // On a parse error PhotoCollection keeps its previous value, and the error goes
                // only to the console.
                PhotoCollection = TsUtility.CreateObjectFromString<PhotoList<Photo>>(xmlLinkedNode.OuterXml);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return;
            }

            // Files found in DirectoryPath are appended to photos already listed in the XML.
            // Filters is one search pattern and becomes "*" when empty.
            if (PhotoCollection != null && !string.IsNullOrEmpty(PhotoCollection.DirectoryPath) && Directory.Exists(PhotoCollection.DirectoryPath))
            {
                var di = new DirectoryInfo(PhotoCollection.DirectoryPath);
                var filters = string.IsNullOrEmpty(PhotoCollection.Filters) ? "*" : PhotoCollection.Filters;

                foreach (FileInfo fi in di.EnumerateFiles(filters))
                {
                    PhotoCollection.Collection.Add(new Photo {Path = fi.FullName, Title = fi.Name});
                }
            }

            // Runs synchronously on the UI thread, so the bound images are set before the timer
            // exists.
            contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, () => PrepareNextPhoto());

            // The timer is created on the first load only, so later changes to SlideshowInterval
            // do not reach it.
            if (_moveTimer == null)
            {
                _moveTimer = new DispatcherTimer();
                _moveTimer.Tick += MoveTimer_Tick;
                _moveTimer.Interval = SlideshowInterval;
            }
        }

        private void MoveTimer_Tick(object sender, EventArgs e)
        {
            Next();
        }

        private void RefreshVisualState()
        {
            // Example: active and playing gives "ActivePlay", and inactive and stopped gives
            // "Inactive".
            var photoState = IsActive ? "Active" : "Inactive";
            photoState += _mediaState == MediaState.Play ? "Play" : _mediaState == MediaState.Pause ? "Pause" : "";

            try
            {
                // Errors, including a null _smartlet before Initialize, are swallowed, and the
                // visual state stays unchanged.
                VisualStateManager.GoToState(_smartlet, photoState, true);
            }
            catch
            {
            }
        }

        public string DataProviderName { get; set; }
        /// <summary>
        /// When DataProviderName is set, its entry replaces "photoList", and an entry missing under
        /// that name gives an empty string. A relative path is resolved against the smartlet
        /// folder, and the entry's Uri is rewritten so later readers see the resolved path.
        /// </summary>
        private string GetDataFileName()
        {
            if (_resEntries != null) {

                XamlElement el = _resEntries["photoList"];
                
                if (!string.IsNullOrEmpty(DataProviderName)) {
                    el = _resEntries[DataProviderName];
                }
                if (el != null && el.Value as Uri != null) {
                    var str = (el.Value as Uri).OriginalString;
                    str = TsUtility.ConvertToFullPath(TsUtility.SmartletPath(), str, ReturnType.UseHomePath);
                    if (string.IsNullOrEmpty(str) || !File.Exists(str)) {
                        if (!Path.IsPathRooted(str)) {
                            str = Path.Combine(TsUtility.SmartletPath(), str);
                        }
                    }
                    if (string.Compare(str, (el.Value as Uri).OriginalString, true) != 0) {  //Replacing the original string for other processing purpose                        
                        el.Value = new Uri(str);
                    }
                    return str;
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Wraps an index into 0..Count-1. Example with Count 3: 5 becomes 2 and -1 becomes 2. A
        /// null or empty list gives 0.
        /// </summary>
        private int AdjustIndex(int photoIndex)
        {
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                if (photoIndex != 0)
                {
                    while (photoIndex > (PhotoCollection.Count - 1))
                        photoIndex -= PhotoCollection.Count;
                    while (photoIndex < 0)
                        photoIndex += PhotoCollection.Count;
                }
                return photoIndex;
            }
            return 0;
        }

        private Photo PrepareNextPhoto()
        {
            if (PhotoCollection == null) return null;

            // ImageCount mirrors Count for bindings.
            PhotoCollection.ImageCount = PhotoCollection.Count;

            int currentIndex = PhotoCollection.CurrentIndex;
            // An out-of-range index, including -1 for nothing shown yet, restarts at the first
            // photo.
            if (currentIndex < 0 || currentIndex >= PhotoCollection.Count)
            {
                currentIndex = 0;
                PhotoCollection.CurrentIndex = 0;
            }

            if (PhotoCollection.Count > 0)
            {
                var previousIndex = currentIndex - 1;
                // Previous wraps to the last photo when the current one is first.
                if (currentIndex == 0)
                    previousIndex = PhotoCollection.Count - 1;
                if (previousIndex < 0)
                    previousIndex = 0;
                var nextIndex = currentIndex + 1;
                if (nextIndex >= PhotoCollection.Count)
                    nextIndex = 0;

                // The collage shows the current photo and the next three, wrapping. Example: with
                // Count 2 and current 1, it shows 1, 0, 1, 0.
                int tempIdx = AdjustIndex(currentIndex);
                PhotoCollection.CollageImage0 = PhotoCollection.Count > tempIdx ? PhotoCollection[tempIdx].Path : PhotoCollection.DefaultImage;

                tempIdx = AdjustIndex(currentIndex + 1);
                PhotoCollection.CollageImage1 = PhotoCollection.Count > tempIdx ? PhotoCollection[tempIdx].Path : PhotoCollection.DefaultImage;

                tempIdx = AdjustIndex(currentIndex + 2);
                PhotoCollection.CollageImage2 = PhotoCollection.Count > tempIdx ? PhotoCollection[tempIdx].Path : PhotoCollection.DefaultImage;

                tempIdx = AdjustIndex(currentIndex + 3);
                PhotoCollection.CollageImage3 = PhotoCollection.Count > tempIdx ? PhotoCollection[tempIdx].Path : PhotoCollection.DefaultImage;

                Photo current = PhotoCollection[currentIndex];
                if (current != null)
                {
                    PhotoCollection.CurrentImage = current.Path;
                    PhotoCollection.CurrentTitle = current.Title;

                    Photo previous = PhotoCollection[previousIndex];
                    Photo next = PhotoCollection[nextIndex];
                    if (previous != null)
                    {
                        PhotoCollection.PreviousImage = previous.Path;
                    }
                    if (next != null)
                    {
                        PhotoCollection.NextImage = next.Path;
                    }

                    return current;
                }
            }
            else
            {
                // An empty list shows the default image everywhere, and CurrentTitle is left as it
                // was.
                PhotoCollection.CollageImage0 = PhotoCollection.DefaultImage;
                PhotoCollection.CollageImage1 = PhotoCollection.DefaultImage;
                PhotoCollection.CollageImage2 = PhotoCollection.DefaultImage;
                PhotoCollection.CollageImage3 = PhotoCollection.DefaultImage;
                PhotoCollection.PreviousImage = PhotoCollection.DefaultImage;
                PhotoCollection.NextImage = PhotoCollection.DefaultImage;
                PhotoCollection.CurrentImage = PhotoCollection.DefaultImage;
            }

            return null;
        }

        #region Commands

        internal void Stop()
        {
            // Only a playing slideshow moves to Stop.
            if (_mediaState == MediaState.Play)
            {
                _mediaState = MediaState.Stop;
            }
            if (_moveTimer != null && _moveTimer.IsEnabled)
            {
                _moveTimer.Stop();
            }
            RefreshVisualState();
        }

        internal void Play()
        {
            if (PhotoCollection != null)
            {
                // -1 means nothing is shown yet. The first Play only shows the first photo without
                // entering Play state, though the timer still starts.
                if (PhotoCollection.CurrentIndex == -1)
                {
                    PrepareNextPhoto();
                }
                else if (PhotoCollection.CurrentIndex >= 0)
                {
                    _mediaState = MediaState.Play;
                }
                else
                {
                    PhotoCollection.CurrentIndex = 0;
                    _mediaState = MediaState.Play;
                }
                if (PhotoCollection.Collection.Count > 0)
                {
                    if (!_moveTimer.IsEnabled)
                    {
                        _moveTimer.Start();
                    }
                }
            }
        }

        internal void Pause()
        {
            if (_mediaState != MediaState.Pause)
            {
                _mediaState = MediaState.Pause;
                if (_moveTimer.IsEnabled)
                {
                    _moveTimer.Stop();
                }
            }
        }

        internal void Next()
        {
            // Wraps from the last photo to 0. On an empty list the index ends at 0.
            if (PhotoCollection == null) return;
            if (++PhotoCollection.CurrentIndex >= PhotoCollection.Count)
            {
                PhotoCollection.CurrentIndex = 0;
            }
            PlayItem();
            // Restarting an enabled timer gives the new photo a full interval.
            if (_moveTimer.IsEnabled)
            {
                _moveTimer.Stop();
                _moveTimer.Start();
            }
        }

        internal void Previous()
        {
            // Wraps from 0 to the last photo. On an empty list it becomes -1, which
            // PrepareNextPhoto resets to 0.
            if (PhotoCollection == null) return;
            if (--PhotoCollection.CurrentIndex < 0)
            {
                PhotoCollection.CurrentIndex = PhotoCollection.Count - 1;
            }
            PlayItem();
            if (_moveTimer.IsEnabled)
            {
                _moveTimer.Stop();
                _moveTimer.Start();
            }
        }

        internal void TogglePlayPause()
        {
            if (_mediaState == MediaState.Play)
            {
                Pause();
            }
            else
            {
                Play();
            }
            // Play and Pause do not update the visuals themselves.
            RefreshVisualState();
        }

        internal void PlayItem()
        {
            // Any shown photo sets Play state, even when stepping while paused, but the timer is
            // not started.
            if (PrepareNextPhoto() != null)
            {
                _mediaState = MediaState.Play;
            }
        }

        #endregion

        public void FirePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
