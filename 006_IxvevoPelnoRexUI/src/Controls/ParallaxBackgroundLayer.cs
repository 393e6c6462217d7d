using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Ixvevo.PelnoRex.SmartletShared;
using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Shape that paints a tiled image whose horizontal offset follows ActualScrollPosition, scaled
    /// by ParallaxBackground.Scalar on this layer.
    /// </summary>
    public class ParallaxBackgroundLayer : Shape, IScrollableLayer
    {
	    private double _wanderSpeed;
	    private double _wanderOffset;
	    
        private Uri _imageSource;
        
	    
		internal ImageBrush _backgroundBrush;
        

        /// <summary>
        /// Registers the shared scrollable-layer dependency properties on this type, so the
        /// GetValue and SetValue calls below have properties to use.
        /// </summary>
        static ParallaxBackgroundLayer()
        {
            ScrollableLayerProperties.AddOwner<ParallaxBackgroundLayer>();
        }

        public double WanderSpeed
        {
            get { return _wanderSpeed; }
            set { _wanderSpeed = value; }
        }

        public double WanderOffset
        {
            get { return _wanderOffset; }
            set { _wanderOffset = value; }
        }
        
        public Uri ImageSource
        {
            get
            {
                return _imageSource;
            }

            // The old scroll binding is dropped first, so a null or unresolvable new source leaves
            // no binding driving the previous brush.
            set
            {
                //Remove the binding to itself.
                BindingOperations.ClearBinding(this, ScrollableLayerProperties.ActualScrollPositionProperty);
                
                _imageSource = value;

                if (_imageSource != null)
                {
                    // The resolved path is only a guard against unresolvable sources; the bitmap
                    // below loads from the original Uri. The base folder is that of the assembly
                    // calling this setter.
                    string fullPath = TsUtility.ConvertToFullPath(System.IO.Path.GetDirectoryName(Assembly.GetCallingAssembly().Location),
                                                    _imageSource.OriginalString, ReturnType.DirectoryName);

                    // An empty result leaves Fill and Height unchanged.
                    if (string.IsNullOrEmpty(fullPath))
                        return;
                    
                    BitmapImage image = new BitmapImage(_imageSource);
	                
                    // A frozen bitmap cannot change, so WPF can skip change tracking, and it can
                    // be used from other threads.
                    if (image.CanFreeze)
                    {
                        image.Freeze();
                    }
                        // An absolute viewport the size of the image repeats one tile every
                        // image.Width units; the TranslateTransform's X shifts the whole tiling
                        // sideways.
                        _backgroundBrush = new ImageBrush(image)
	                    {
	                        Stretch = Stretch.Uniform,
	                        TileMode = TileMode.Tile,
	                        ViewportUnits = BrushMappingMode.Absolute,
	                        Viewport = new Rect(0.0f, 0.0f, image.Width, image.Height),
	                        Transform = new TranslateTransform()
	                    };

	                    Fill = _backgroundBrush;
                        // The layer is exactly one tile high.
                        Height = image.Height;

                        //Data bind the translation of our background imagebrush to the actualscrollposition property.
                        var binding = new Binding(TranslateTransform.XProperty.Name)
                        {
                            Source = _backgroundBrush.Transform,
                            Converter = new BackgroundLayerScrollPositionConverter(this),
                            Mode = BindingMode.OneWayToSource
                        };
                    
                        // The scroll value flows through ConvertBack into the brush's X offset.
                        // For example, ActualScrollPosition 200 with Scalar 0.5 gives X = 100.
                        this.SetBinding(ScrollableLayerProperties.ActualScrollPositionProperty, binding);
                }
            }
        }

        public double ScrollPosition
        {
            get { return (double) GetValue(ScrollableLayerProperties.ScrollPositionProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollPositionProperty, value);}
        }

        public double ScrollCoefficient
        {
            get { return (double) GetValue(ScrollableLayerProperties.ScrollCoefficientProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollCoefficientProperty, value); }
        }
        
        public double ActualScrollPosition
        {
            get { return (double)GetValue(ScrollableLayerProperties.ActualScrollPositionProperty); }
        }
	    
	    protected override Geometry DefiningGeometry
        {
            get
            {
                return new RectangleGeometry(new Rect(0.0, 0.0, ActualWidth, ActualHeight));
            }
        }

        /// <summary>
        /// Clearing ImageSource through its setter also removes the scroll binding before all
        /// remaining bindings are cleared.
        /// </summary>
        public virtual void CleanReferences()
        {
            if (ImageSource != null)
            {
                ImageSource = null;
            }
            BindingOperations.ClearAllBindings(this);
        }
    }

    public class BackgroundLayerScrollPositionConverter : IValueConverter
    {
        private readonly ParallaxBackgroundLayer _layer;

        public BackgroundLayerScrollPositionConverter(ParallaxBackgroundLayer layer)
        {
            _layer = layer;
        }

        #region IValueConverter Members
        
        /// <summary>
        /// Not reached under the OneWayToSource binding, which uses only ConvertBack.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var scalarVal = (double)_layer.GetValue(ParallaxBackground.ScalarProperty);
            return (double)value * scalarVal;

        }

        #endregion
    }
}
