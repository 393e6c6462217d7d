using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using Ixvevo.PelnoRex.UI.Controls;
using Ixvevo.PelnoRex.UI.Model;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using ixvevo.SmartCenter;
using ixvevo.SmartCenter.Controls;

namespace ixvevo.SmartCenter
{
    [Serializable]
    [XmlRoot("ParallaxBackground")]
    public class SerParallaxBackground
    {
        #region constructors
        public SerParallaxBackground()
        {
        }
        /// <summary>
        /// ParallaxName is not copied and stays null. When pbg is null, Layers also stays null,
        /// which GetParallaxBackground tolerates.
        /// </summary>
        public SerParallaxBackground(ParallaxBackground pbg)
        {
            // Handles the case where 'pbg' is null.
            if (pbg != null)
            {
                SourceWidth = pbg.SourceWidth;
                SourceHeight = pbg.SourceHeight;
                ScrollCoefficient = pbg.ScrollCoefficient;
                IsDecorator = pbg.IsDecorator;
                BackgroundFolderPath = pbg.BackgroundFolderPath;

                Layers = new ObservableCollection<SerParallaxBackgroundLayer>();
                foreach (ParallaxBackgroundLayer bg in pbg.Layers)
                {
                    Layers.Add(new SerParallaxBackgroundLayer(bg));
                }
            }
        }
        #endregion constructors

        #region instance methods
        #endregion instance methods

        #region Public Members

        [XmlAttribute]
        public string ParallaxName { get; set; }

        [XmlAttribute]
        public double SourceWidth { get; set; }

        [XmlAttribute]
        public double SourceHeight { get; set; }

        [XmlAttribute]
        public double ScrollCoefficient { get; set; }

        [XmlAttribute]
        public string BackgroundFolderPath { get; set; }

        [XmlElement("Layer")]
		public ObservableCollection<SerParallaxBackgroundLayer> Layers { get; set; }

        [XmlAttribute]
        public bool IsDecorator { get; set; }

        /// <summary>
        /// Builds a 240x135 thumbnail on first read and keeps it for the life of this object,
        /// backed by a PNG cache on disk named after ParallaxName. Returns null, without caching,
        /// when BackgroundFolderPath is empty or the cache folder cannot be created, so a later
        /// read tries again.
        /// </summary>
        [XmlIgnore]
        public RenderTargetBitmap BackgroundElement
        {
            get
            {
                if (_thumbNailImage == null)
                {
                    if (String.IsNullOrEmpty(BackgroundFolderPath))
                    {
                        return null;
                    }

                    Size thumbnailSize = new Size(240, 135);
                    bool bRegenerate = false;

                    // If it is an none background, check language change and regenerate the thumbnail accordingly
                    if (ParallaxName == PersonalizeBackground.NONE_BackgroundName)
                    {
                        var controlWindow = Application.Current.MainWindow as ControlWindow;
                        if (controlWindow != null && controlWindow.HasLanguageChangedSinceLastRun())
                        {
                            bRegenerate = true;
                        }
                    }

                    string strBuiltThumbnailDir = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        "Velvito-Calmelix\\PelnoRex\\SmartCenter\\Backgrounds\\");

                    // ParallaxName is used as the file name, so backgrounds with the same name
                    // share one cache file. A null name gives ".png".
                    string strBuiltThumbnailPath = System.IO.Path.Combine(strBuiltThumbnailDir, ParallaxName + ".png");
                    strBuiltThumbnailPath = System.IO.Path.GetFullPath(strBuiltThumbnailPath);
                    // The directory is only created here, because an existing thumbnail file
                    // implies that its folder exists.
                    if (!File.Exists(strBuiltThumbnailPath))
                    {
                        bRegenerate = true;
                        try
                        {
                            if (!System.IO.Directory.Exists(strBuiltThumbnailDir))
                            {
                                System.IO.Directory.CreateDirectory(strBuiltThumbnailDir);
                            }
                        }
                        catch
                        {
                            return null;
                        }
                    }

                    if (bRegenerate)
                    {
                        // Get a cached ParallaxBackground; it is released again by CleanUp below.
                        ParallaxBackground pBkg = this.GetParallaxBackground(true);

                        // Handle the special none background
                        if (this.ParallaxName == PersonalizeBackground.NONE_BackgroundName)
                        {
                            // The localized text is first rendered to a separate "_None.png" file.
                            // That file must exist before it becomes the primary image that the
                            // snapshot below captures.
                            string image = GetNoneBackgroundImage(thumbnailSize, strBuiltThumbnailPath);
                            pBkg.SetPrimaryBackground(System.IO.Path.GetFullPath(image));
                        }

                        _thumbNailImage = SaveSnapshotAsFile(pBkg, thumbnailSize, strBuiltThumbnailPath);
                        // Clean up the cloned control
                        this.CleanUp();
                    }
                    else
                    {
                        // The cached PNG is re-rendered into a RenderTargetBitmap so both paths
                        // return the same type and size. Measure and Arrange give the detached
                        // Image a layout; without one it renders empty.
                        if (File.Exists(strBuiltThumbnailPath))
                        {
                            Image img = new Image();
                            img.Source = new BitmapImage(new Uri(strBuiltThumbnailPath, UriKind.RelativeOrAbsolute));
                            img.Measure(thumbnailSize);
                            img.Arrange(new Rect(0, 0, thumbnailSize.Width, thumbnailSize.Height));

                            _thumbNailImage = new RenderTargetBitmap((int)thumbnailSize.Width, (int)thumbnailSize.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
                            _thumbNailImage.Render(img);
                        }
                    }
                }

                return _thumbNailImage;
            }

            set
            {
                // Intentionally left empty
            }
        }

        /// <summary>
        /// Requires the main window to be a ControlWindow. The shared text block is made visible
        /// only for the snapshot and collapsed again afterwards. For example, ".../Name.png"
        /// produces ".../Name_None.png".
        /// </summary>
        private string GetNoneBackgroundImage(Size size, string imageFilePath)
        {
            var controlWindow = Application.Current.MainWindow as ControlWindow;

            var msgBlock = controlWindow.LocalizedNoneBackgroundTextBlock;
            msgBlock.Visibility = Visibility.Visible;
            Size msgElementSize = new Size(1920, 1080);

            msgBlock.Measure(size);
            msgBlock.Arrange(new Rect(0, 0, msgElementSize.Width, msgElementSize.Height));

            string strImageFilePath = System.IO.Path.Combine(Path.GetDirectoryName(imageFilePath), Path.GetFileNameWithoutExtension(imageFilePath) + "_None.png");
            SaveSnapshotAsFile(msgBlock, msgElementSize, strImageFilePath);

            msgBlock.Visibility = Visibility.Collapsed;
            return strImageFilePath;
        }

        // Save a Background control as an thumbnail png file; return a thumbnail image as well.
        private RenderTargetBitmap SaveSnapshotAsFile(FrameworkElement element, Size size, string imageFilePath)
        {
            element.Width = size.Width;
            element.Height = size.Height;

            element.Measure(size);
            element.Arrange(new Rect(0, 0, size.Width, size.Height));

            RenderTargetBitmap bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(element);

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bmp));

            using (Stream stm = File.Create(imageFilePath))
            {
                png.Save(stm);
            }

            return bmp;
        }

        /// <summary>
        /// Only valid after GetParallaxBackground(true) has stored an instance; otherwise the field
        /// is null.
        /// </summary>
        public void CleanUp()
        {
            this._cachedParallaxBackground.CleanReferences();
            this._cachedParallaxBackground = null;
        } //CleanUp

        /// <summary>
        /// A cached instance is reused only while it holds at least one layer, and it is returned
        /// even when bCache is false. A background with no layers is rebuilt on every call.
        /// </summary>
        public ParallaxBackground GetParallaxBackground(bool bCache = true)
        {
            // Reuse the cached background as long as it still holds layers
            if (_cachedParallaxBackground != null && _cachedParallaxBackground.Layers != null && _cachedParallaxBackground.Layers.Count > 0)
            {
                return _cachedParallaxBackground;
            }

            ParallaxBackground background = new ParallaxBackground
            {
                SourceWidth = SourceWidth,
                SourceHeight = SourceHeight,
                ScrollCoefficient = ScrollCoefficient,
                IsDecorator = IsDecorator,
                BackgroundFolderPath = BackgroundFolderPath
            };

            if (Layers != null)
            {
                foreach (SerParallaxBackgroundLayer layer in Layers)
                {
                    // Each layer's image is resolved against this background's own folder.
                    background.Layers.Add(layer.GetParallaxBackgroundLayer(BackgroundFolderPath));
                }
            }

            if (bCache)
            {
                _cachedParallaxBackground = background;
            }
            return background;
        }

        [XmlIgnore]
        private RenderTargetBitmap _thumbNailImage;
        [XmlIgnore]
        private ParallaxBackground _cachedParallaxBackground;

        #endregion Public Members
    }

    [Serializable]
    [XmlRoot("BackgroundList")]
    public class SerBackgroundList
    {
        public SerBackgroundList()
        {
        }

        internal void Initialize()
        {
            LoadBackgroundList();
        }

        [XmlElement("Background")]
        public ObservableCollection<SerParallaxBackground> Collection
        {
            get
            {
                return this._bgList;
            }
        }

        /// <summary>
        /// The name match ignores case and the first match wins. A null or empty name, or no match,
        /// gives null. Each call returns a new, uncached instance unless one is already cached.
        /// </summary>
        public ParallaxBackground this[string bgName]
        {
            get
            {
                return GetParallaxBackground(bgName);
            }
        }

        private ParallaxBackground GetParallaxBackground(string bgName)
        {
            if (!String.IsNullOrEmpty(bgName) && _bgList != null)
            {
                foreach (SerParallaxBackground p in _bgList)
                {
                    if (String.Compare(bgName, p.ParallaxName, true) == 0)
                    {
                        ParallaxBackground background = p.GetParallaxBackground(false);
                        return background;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads every *.xml in "Backgrounds" relative to the current directory. A file that fails
        /// to open or parse is skipped silently. Entries are appended without clearing, so a second
        /// call adds duplicates.
        /// </summary>
        public void LoadBackgroundList(bool generateThumbnailsSynchronously = false)
        {
            String[] strFiles = Directory.GetFiles("Backgrounds", "*.xml");
            foreach (string file in strFiles)
            {
                try
                {
                    SerParallaxBackground serPBkg;
                    XmlSerializer xx = new XmlSerializer(typeof(SerParallaxBackground));
                    using (StreamReader sr = new StreamReader(File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        // Documents containing a DTD throw here and are skipped by the catch
                        // below.
                        serPBkg = xx.Deserialize(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit })) as SerParallaxBackground;
                        if (serPBkg != null)
                        {
                            // Only backgrounds whose folder exists are listed, but the thumbnail
                            // below is still generated for the others.
                            if (Directory.Exists(serPBkg.BackgroundFolderPath))
                            {
                                _bgList.Add(serPBkg);
                            }

                            // Trigger thumbnail genration for the background
                            if (generateThumbnailsSynchronously)
                            {
                                // Reading the property is what builds and caches the thumbnail;
                                // the value itself is not used.
                                RenderTargetBitmap img = serPBkg.BackgroundElement;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private void LoadBackgroundThumnailsAsync()
        {
            // FromThread returns null when the calling thread has no dispatcher, and the task
            // handler then renders nothing.
            _mainDispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            SmartQueueBackgroundProcessor<SerParallaxBackground> sqProcessor = new SmartQueueBackgroundProcessor<SerParallaxBackground>();
            sqProcessor.Initialized = true;
            sqProcessor.UpdateList(_bgList);
            sqProcessor.OnProcessTask += (SerParallaxBackground spBkg, out bool bTryAgain) => SqProcessorOnProcessTask(spBkg, out bTryAgain);
            sqProcessor.OnEndofTasks += sqProcessor.Terminate;
        }

        private bool SqProcessorOnProcessTask(SerParallaxBackground spBkg, out bool bTryAgain)
        {
            try
            {
                // We only render it '_mainDispatcher' is not null, if it were the case,
                // it means we are not invoking from the main thread
                if (_mainDispatcher != null)
                {
                    // The thumbnail creates WPF elements, so it is built on _mainDispatcher's
                    // thread. Invoke waits until it is done, and any failure is swallowed.
                    _mainDispatcher.Invoke(new Action(() => { RenderTargetBitmap img = spBkg.BackgroundElement; }));
                }
            }
            catch (Exception )
            {
            }

            // Pauses one second after each background. bTryAgain is false, so each background is
            // tried only once.
            System.Threading.Thread.Sleep(1000);
            bTryAgain = false; 
            return true;
        }


        private ObservableCollection<SerParallaxBackground> _bgList = new ObservableCollection<SerParallaxBackground>();
        private Dispatcher _mainDispatcher;
    }
}
