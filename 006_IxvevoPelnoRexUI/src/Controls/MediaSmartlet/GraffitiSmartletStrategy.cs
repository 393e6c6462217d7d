namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;
    using Ixvevo.PelnoRex.SmartletShared;
    using Ixvevo.PelnoRex.UI.Model.Messages;
    using Ixvevo.PelnoRex.UI.Utility;

    /// <summary>
    /// This smartlet wraps the customizes the graffiti we use
    /// that everyone copies from as default.
    /// </summary>
    public class GraffitiSmartletStrategy : DependencyObject, ISmartletStrategy, IController
    {
        /// <summary>
        /// Application id given to every graffiti smartlet, and to its action, registered by
        /// CreateOrUpdate.
        /// </summary>
        public const string AppGuid = "D4AADD68-05A4-48A3-BE7B-A726B28CDCCD";

        public static readonly DependencyProperty BoundsProperty = DependencyProperty.Register(
            "Bounds", typeof(DrawingBounds), typeof(GraffitiSmartletStrategy));

        public static readonly DependencyProperty PngSourceProperty = DependencyProperty.Register(
            "PngSource", typeof(ImageSource), typeof(GraffitiSmartletStrategy), new UIPropertyMetadata(null));


        // This GUID is for Window properties passed in to the window when you save
        // a PNG image.  This allows us to put identifying information in the image
        // so we can resize it when we re-open it.
        public static Guid MetadataGuidId = new Guid("D4AADD68-05A4-48A3-BE7B-A726B28CDCCD");
        private SmartletSetting _config;
        private bool _initialized;
        private bool _isActive;
        private IMainAppProxy _mainAppProxy;
        private ExternalResource _resEntries;
        private SmartletContent _smartlet;
        private string _strokesFile;
        private string _boundsFile;
        private readonly ContextExecutionMgr _contextExeuctionMgr;

        public DrawingBounds Bounds
        {
            get
            {
                return (DrawingBounds)GetValue(BoundsProperty);
            }
            set
            {
                SetValue(BoundsProperty, value);
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public GraffitiSmartletStrategy()
        {
            if (null == _contextExeuctionMgr) // reuse object in case of smartlet reloading
            {
                _contextExeuctionMgr = new ContextExecutionMgr();
            }
        }

        /// <summary>
        /// Gets or sets the physical path filename to the ink for this piece of graffiti.
        /// </summary>
        public string StrokesFile
        {
            get
            {
                return _strokesFile;
            }
            set
            {
                // Stored as a full path resolved against the smartlet folder. The getter therefore
                // returns the resolved path rather than the value that was assigned.
                _strokesFile = TsUtility.ConvertToFullPath(TsUtility.SmartletPath(), value, ReturnType.File);
            }
        }

        /// <summary>
        /// Gets or sets the physical path filename to the ink bounds for this piece of graffiti.
        /// </summary>
        public string BoundsFile
        {
            get
            {
                return _boundsFile;
            }
            set
            {
                _boundsFile = TsUtility.ConvertToFullPath(TsUtility.SmartletPath(), value, ReturnType.File);
            }
        }

        /// <summary>
        /// Gets or sets the physical path filename to the PNG image for this piece of graffiti.
        /// </summary>
        public string ImageFile { get; set; }

        /// <summary>
        /// Gets or sets the image source that gets applied in the visual tree.
        /// </summary>
        public ImageSource PngSource
        {
            get
            {
                return (ImageSource)GetValue(PngSourceProperty);
            }

            set
            {
                SetValue(PngSourceProperty, value);
            }
        }

        /// <summary>
        /// Register this external library with the smartlet.
        /// </summary>
        /// <param name="sender">reference of this library</param>
        /// <param name="config">The configuration settings for this smartlet.</param>
        /// <returns>Returns an adaptor linking the main app and this external library.</returns>
        public IAdaptor Register(IMainAppProxy sender, SmartletSetting config)
        {
            this._mainAppProxy = sender;
            // Initialize must have run first, because this reads the dispatcher of the content
            // passed there.
            _contextExeuctionMgr.Init(this._smartlet.Dispatcher);
            _config = config;
            Adaptor ret = new Adaptor
                          {
                              ExternLib = null,
                              MainApp = sender,
                              Controller = this,
                              Config = config
                          };
            _resEntries = ExternalResource.Load(config.ResFile);
            // Runs synchronously on the smartlet's dispatcher, so PngSource and Bounds are loaded
            // before Register returns.
            _contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, UpdateProperties);            
            return ret;
        }

        /// <summary>
        /// Updates the bindings to this smartlet.
        /// </summary>
        private void UpdateProperties()
        {
            // Rebuilds the PNG from the saved strokes and then reloads the bounds. With no strokes
            // file the image is left as it was. An unreadable ink file throws out of GetStrokes,
            // and that is not caught here.
            StrokeCollection strokes = null;
            strokes = GetStrokes(StrokesFile);
            if (strokes != null)
            {
                // May return a path other than ImageFile when the old image could not be deleted.
                // Returns empty when there are no strokes or no ImageFile.
                string bitmapFilename = CreateImageFromStrokes(ImageFile, strokes);
                var isTempFile = bitmapFilename != ImageFile;

                // just grab the first strip
                if (!string.IsNullOrEmpty(bitmapFilename))
                {
                    try
                    {
                        // The decoder reads from an in-memory copy, so no handle on the PNG stays
                        // open while the image is in use.
                        var s = new MemoryStream(File.ReadAllBytes(bitmapFilename));
                        var bmpGraffiti = new PngBitmapDecoder(s, BitmapCreateOptions.None, BitmapCacheOption.None);
                        if(bmpGraffiti.Frames != null && bmpGraffiti.Frames.Count > 0)
                        {
                           PngSource = bmpGraffiti.Frames[0];
                        }

                        if (isTempFile)
                        {
                            TsUtility.DeleteFile(ImageFile);
                            ImageFile = bitmapFilename;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (BoundsFile != null)
            {
                // GetBoundsRect yields null when the file is missing, which clears Bounds.
                Bounds = GetBoundsRect(BoundsFile);
            }

            _smartlet.UpdateLayout();
        }

        /// <summary>
        /// Gets the ink strokes from the StrokesFile.
        /// </summary>
        /// <param name="strokesFile">The file that represents the ink strokes.</param>
        /// <returns>The stroke collection represented by the file.</returns>
        public static StrokeCollection GetStrokes(string strokesFile)
        {
            StrokeCollection strokes = null;
            // Returns null for an empty path or a missing file. Data that is not valid ink makes
            // the StrokeCollection constructor throw to the caller.
            if (!string.IsNullOrEmpty(strokesFile) && File.Exists(strokesFile))
            {
                using (FileStream fs = new FileStream(strokesFile, FileMode.Open, FileAccess.Read))
                {
                    strokes = new StrokeCollection(fs);
                    fs.Close();
                }
            }

            return strokes;
        }

        /// <summary>
        /// Gets the bounds rectangle from the path and file name if it exists.
        /// </summary>
        /// <param name="boundsFile">The bounds file name and path.</param>
        /// <returns>The drawing bounds of the graffiti that is stored in XML.</returns>
        public static DrawingBounds GetBoundsRect(string boundsFile)
        {
            // Returns null when the path is empty or the file is missing. Malformed XML makes
            // Deserialize throw.
            if (!string.IsNullOrEmpty(boundsFile) && File.Exists(boundsFile))
            {
                XmlSerializer ser = new XmlSerializer(typeof(DrawingBounds));
                // FileShare.ReadWrite lets the read succeed while another handle still has the
                // file open for writing.
                using (StreamReader sr = new StreamReader(File.Open(boundsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return ser.Deserialize(sr) as DrawingBounds;
                }
            }

            return null;
        }

        public void Unregister()
        {
            if (_contextExeuctionMgr != null)
            {
                _contextExeuctionMgr.Uninit();
            }
        }

        /// <summary>
        /// Pass the smartlet content to the strategy so that it can
        /// do whatever it needs to do to enhance the content.
        /// </summary>
        /// <param name="smartlet">this smartlet</param>
        public void Initialize(SmartletContent smartlet)
        {
            if (!_initialized)
            {
                _smartlet = smartlet;
                _initialized = true;
            }
        }

        /// <summary>
        /// Flag that indicates whether this smartlet is currently Active
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // Always reapplies the visual state, even when the value has not changed.
                _isActive = value;
                RefreshVisualState();
            }
        }

        /// <summary>
        /// Hidden flag that indicates whether this smartlet is Hidden.  Hidden XS smartlets dismiss themselves after a tap, where visible ones do not.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        public void Dispose()
        {
            if (_initialized)
            {
            }
        }

        private void RefreshVisualState()
        {
            // When the template lacks the named state, GoToState returns false and nothing
            // changes. Any exception it throws is swallowed.
            string state = IsActive ? "Active" : "Inactive";
            try
            {
                VisualStateManager.GoToState(this._smartlet, state, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the programaticly drawn ink to a PNG file.
        /// </summary>
        /// <param name="pngFileName">The name of the png file to save to.</param>
        /// <param name="strokes">The InkCanvas that will save as PNG.</param>
        /// <returns>Either the passed in png file name or a new one that is in a temp directory.</returns>
        public static string CreateImageFromStrokes(string pngFileName, StrokeCollection strokes)
        {
            // if our stroke collection is invalid or we have no strokes
            // we can't do anything.  Just return.
            if (strokes == null || strokes.Count == 0 || string.IsNullOrEmpty(pngFileName))
            {
                // An empty string means no image was written.
                return string.Empty;
            }

            // get the bounding box around our strokes and size things to fit
            Rect bounds = strokes.GetBounds();
            // Only the size grows, by a quarter in each direction. For example, strokes bounded by
            // 200 x 80 give a 250 x 100 image.
            bounds.Width *= 1.25;
            bounds.Height *= 1.25;
            Size imageSize = new Size(bounds.Width, bounds.Height);

            // look for the additional data that is probably in the image
            // that tells us what the original size was.
            if (strokes.ContainsPropertyData(MetadataGuidId))
            {
                // see if we can get the original size before writing out to PNG
                object o = strokes.GetPropertyData(MetadataGuidId);
                // A stored size overrides the computed one. It must be in Size.Parse form, such as
                // "250,100"; other text throws here.
                if (o is string)
                {
                    // save the original size to pickup later
                    imageSize = Size.Parse((string)o);
                }
            }

            // create the PNG for the thumbnail
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)imageSize.Width, (int)imageSize.Height, 96, 96, PixelFormats.Pbgra32);            
            // The bitmap above is 96 DPI, so one device-independent unit is one pixel. imageSize
            // is truncated to whole pixels, so a width of 250.9 gives 250.
            InkCanvas ic = new InkCanvas { Strokes = strokes };            
            renderTargetBitmap.Render(ic);

            // Fallback name beside the requested file. It is used only if the old file cannot be
            // deleted.
            string newFile = Path.Combine(Path.GetDirectoryName(pngFileName), Guid.NewGuid() + ".png");
            // Deleting first means that a locked or protected existing PNG sends the write to the
            // fallback name instead of failing.
            try
            {
                if (File.Exists(pngFileName))
                {
                    File.Delete(pngFileName);
                }
            }
            catch(Exception)
            {
                // we can't save using the passed in png file name.  Have it 
                // go to a temp directory
                pngFileName = string.Empty;
            }
            finally
            {
                // The finally block always writes the image: to the requested name normally, or to
                // the fallback name after a failed delete. Errors from File.Create or Save still
                // propagate.
                if (string.IsNullOrEmpty(pngFileName))
                {
                    pngFileName = newFile;
                }

                BitmapFrame frame = BitmapFrame.Create(renderTargetBitmap);
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(frame);
                using (FileStream fs = File.Create(pngFileName))
                {
                    pngEncoder.Save(fs);
                }
            }
            // Callers must use this return value, because it can differ from pngFileName.
            return pngFileName;
        }

        /// <summary>
        /// Creates or updates a set of graffiti that reside in a Smartlet.
        /// </summary>
        /// <param name="strokes">The ink strokes that represent the drawing.</param>
        /// <param name="graffitiStrategy">A graffiti smartlet file to update or null if we are creating a new one.</param>
        /// <param name="drawingBounds"></param>
        /// <param name="mouseLocation">The mouse or finger down position that lets us know where to place the smartlet when it gets created.</param>
        /// <returns>Returns true if the system was either updated or created.</returns>
        public static bool CreateOrUpdate(StrokeCollection strokes, GraffitiSmartletStrategy graffitiStrategy, DrawingBounds drawingBounds, Point mouseLocation)
        {
            // When updating, this must run on the thread that owns graffitiStrategy, because it
            // sets that object's dependency properties and calls UpdateProperties directly.
            string existingInkFile = string.Empty;
            string existingBoundsFile = string.Empty;

            // guid to represent this smartlet that the system controls.
            string newFileName = Guid.NewGuid().ToString();

            // We save our graffiti in a 'virtual' subfolder called Graffiti
            string graffitiFolder = Path.Combine(TsUtility.SmartletPath(), "Graffiti");
            
            // Make sure Graffiti folder exists
            if (!Directory.Exists(graffitiFolder))
            {
                Directory.CreateDirectory(graffitiFolder);
            }

            // When we have an existing smartlet, we will get strokes files
            // and bounds files as part of the ISmartletStrategy interface.
            if (graffitiStrategy != null)
            {
                existingInkFile = graffitiStrategy.StrokesFile;
                existingBoundsFile = graffitiStrategy.BoundsFile;
            }

            // We either need to use the path of the newly created graffiti file based on
            // existing information, or create one for clean save/stamps.
            if (string.IsNullOrEmpty(existingInkFile))
            {
                // New files share one GUID base name, as in <guid>.ink, <guid>.bnds and
                // <guid>.png, so the files of one note can be matched to each other.
                existingInkFile = Path.Combine(graffitiFolder, newFileName + ".ink");
            }

            if (string.IsNullOrEmpty(existingBoundsFile))
            {
                existingBoundsFile = Path.Combine(graffitiFolder, newFileName + ".bnds");
            }

            // Clean up our ink strokes file name.
            using (FileStream fs = new FileStream(existingInkFile, FileMode.Create, FileAccess.Write))
            {
                strokes.Save(fs);
                fs.Close();
            }

            // Clean up our drawing bounds file now after serializing our data to XML.
            using (StringWriter wr = new StringWriter())
            {
                XmlSerializer xsn = new XmlSerializer(typeof(DrawingBounds));
                // Empty namespaces keep the xsi and xsd declarations out of the XML.
                xsn.Serialize(wr, drawingBounds, new XmlSerializerNamespaces());
                string xml = wr.ToString();
                // StringWriter's XML declaration names utf-16, so the file is written with
                // Encoding.Unicode to match it. The false argument overwrites any previous bounds.
                using (StreamWriter sw = new StreamWriter(existingBoundsFile, false, System.Text.Encoding.Unicode))
                {
                    sw.Write(xml);
                }
            }

            // If we already have a graffitiSmartlet we don't need to create it, just update the properties.  
            if (graffitiStrategy != null)
            {
                graffitiStrategy.StrokesFile = existingInkFile;
                // Bounds is set from the argument directly. UpdateProperties then reloads it from
                // the file just written.
                graffitiStrategy.Bounds = drawingBounds;
                graffitiStrategy.BoundsFile = existingBoundsFile;
                graffitiStrategy.UpdateProperties();
                // An existing note is never registered again; only its files and properties
                // change.
                return true;
            }

            // We need our bitmap filename to stick around and let the system quietly delete it.
            var bitmapFilename = Path.Combine(graffitiFolder, newFileName + ".png");

            // Create our png image from our Stroke collection that contains the ink.
            CreateImageFromStrokes(bitmapFilename, strokes);

            // Look for the GraffitiSmartlet.xaml file in the app directory.
            string smartletXamlFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GraffitiSmartlet.xaml");
            // The template is looked for beside this assembly first, then under the smartlet
            // folder. If it is missing there too, it is written out from the embedded resource.
            if (!File.Exists(smartletXamlFileName))
            {
                smartletXamlFileName = @"HP\Graffiti\GraffitiSmartlet.xaml";
                smartletXamlFileName = TsUtility.ConvertToFullPath(TsUtility.SmartletPath(), smartletXamlFileName, ReturnType.File);
                if (!File.Exists(smartletXamlFileName))
                {
                    // Make sure path exists so we can write a file to disk
                    Directory.CreateDirectory(Path.GetDirectoryName(smartletXamlFileName));

                    // Write the xaml file from internal resources to the disk.  This represents our graffiti smartlet.
                    Stream st = EmbeddedFileHelper.GetEmbeddedFile(@"Resources.GraffitiSmartlet.xaml");
                    EmbeddedFileHelper.WriteStreamToFile(st, smartletXamlFileName);
                }
            }
            
            SmartletSetting config = new SmartletSetting
                                 {
                                     AppId = AppGuid,
                                     XamlFile = smartletXamlFileName,
                                     Category = "Graffiti",
                                     ScreenLocation = mouseLocation,
                                     Actions = new TsActions(),
                                     CreationTime = DateTime.UtcNow,
                                     DeleteFiles = new List<string> { bitmapFilename, existingInkFile, existingBoundsFile }
                                 };

            //// Left Click
            config.Actions.Add(new TsAction
                               {
                                   AppId = AppGuid,
                                   Task = TsTask.Resize,
                                   Type = ActionType.TemporaryMode
                               });

            // These names match this class's ImageFile, StrokesFile and BoundsFile properties and
            // must stay in step with them.
            ExternalResource resources = new ExternalResource
                                         {
                                             new XamlElement("Strategy", "ImageFile", bitmapFilename),
                                             new XamlElement("Strategy", "StrokesFile", existingInkFile),
                                             new XamlElement("Strategy", "BoundsFile", existingBoundsFile)
                                         };

            // True only when registration returns a result. The files written above remain either
            // way.
            return TsUtility.RegisterSmartlet(config, resources) != null;
        }
    }

    /// <summary>
    /// Store the bounds of a drawing in XML.
    /// </summary>
    [Serializable]
    public class DrawingBounds
    {
        /// <summary>
        /// Gets or sets the bounds rectangle of a drawing.
        /// </summary>
        public Rect BoundsRectangle { get; set; }
    }
}
