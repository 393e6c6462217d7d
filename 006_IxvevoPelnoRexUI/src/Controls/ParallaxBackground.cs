using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI.Model.Lib;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Background layer of a touch canvas: an optional primary picture (the user's photo under a
    /// decorator background) with image layers on top that scroll at their own speeds. Pictures
    /// and layers are laid out on a SourceWidth x SourceHeight surface that is scaled to cover the
    /// background; Scalar, inherited by the layers, turns canvas scrolling back into surface
    /// units.
    /// </summary>
    public class ParallaxBackground : Viewbox, IScrollableLayer
    {
        public static readonly DependencyProperty ScalarProperty = DependencyProperty.RegisterAttached(
            "Scalar", typeof(double), typeof(ParallaxBackground),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.Inherits));

        private readonly Grid _surface = new Grid();
        private readonly Image _primaryBackground = new Image { Stretch = Stretch.UniformToFill };
        private double _sourceWidth;
        private double _sourceHeight;

        static ParallaxBackground()
        {
            ScrollableLayerProperties.AddOwner<ParallaxBackground>();
        }

        public ParallaxBackground()
        {
            Stretch = Stretch.None;
            ClipToBounds = true;
            _surface.Children.Add(_primaryBackground);
            Child = _surface;
            Layers = new ObservableCollection<ParallaxBackgroundLayer>();
            Layers.CollectionChanged += LayersChanged;
            SizeChanged += (s, e) => UpdateScalar();
        }

        /// <summary>
        /// The layers, bottom first. An entry set to null leaves its place empty.
        /// </summary>
        public ObservableCollection<ParallaxBackgroundLayer> Layers { get; private set; }

        public bool IsDecorator { get; set; }

        public string BackgroundFolderPath { get; set; }

        public double SourceWidth
        {
            get { return _sourceWidth; }
            set
            {
                _sourceWidth = value;
                UpdateSurfaceSize();
            }
        }

        public double SourceHeight
        {
            get { return _sourceHeight; }
            set
            {
                _sourceHeight = value;
                UpdateSurfaceSize();
            }
        }

        public double ScrollPosition
        {
            get { return (double)GetValue(ScrollableLayerProperties.ScrollPositionProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollPositionProperty, value); }
        }

        public double ScrollCoefficient
        {
            get { return (double)GetValue(ScrollableLayerProperties.ScrollCoefficientProperty); }
            set { SetValue(ScrollableLayerProperties.ScrollCoefficientProperty, value); }
        }

        public double ActualScrollPosition
        {
            get { return (double)GetValue(ScrollableLayerProperties.ActualScrollPositionProperty); }
        }

        /// <summary>
        /// Shows a picture file under the layers, filling the surface; an empty path removes it.
        /// </summary>
        public void SetPrimaryBackground(string photoPath)
        {
            SetPrimaryBackground(photoPath, null);
        }

        /// <summary>
        /// As SetPrimaryBackground(string), with the user's move, zoom and rotation applied to the
        /// picture.
        /// </summary>
        public void SetPrimaryBackground(string photoPath, Transform transforms)
        {
            _primaryBackground.RenderTransform = transforms ?? Transform.Identity;
            _primaryBackground.Source = IconLoader.LoadImageFromFile(photoPath);
        }

        /// <summary>
        /// Lets go of the pictures and bindings, so a background that is taken off the canvas does
        /// not keep them alive.
        /// </summary>
        public void CleanReferences()
        {
            _primaryBackground.Source = null;
            foreach (ParallaxBackgroundLayer layer in Layers)
            {
                if (layer != null)
                {
                    layer.CleanReferences();
                }
            }
            BindingOperations.ClearAllBindings(this);
        }

        /// <summary>
        /// A layer joins the surface above the primary picture, in the order of Layers, and
        /// scrolls with this background.
        /// </summary>
        private void LayersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ParallaxBackgroundLayer layer in e.OldItems)
                {
                    if (layer != null)
                    {
                        BindingOperations.ClearBinding(layer, ScrollableLayerProperties.ScrollPositionProperty);
                        _surface.Children.Remove(layer);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (ParallaxBackgroundLayer layer in e.NewItems)
                {
                    if (layer != null)
                    {
                        layer.SetBinding(ScrollableLayerProperties.ScrollPositionProperty,
                                         new Binding(ScrollableLayerProperties.ActualScrollPositionProperty.Name) { Source = this });
                        _surface.Children.Add(layer);
                    }
                }
            }
            for (int i = 0; i < Layers.Count; i++)
            {
                if (Layers[i] != null)
                {
                    Panel.SetZIndex(Layers[i], i + 1);
                }
            }
        }

        private void UpdateSurfaceSize()
        {
            bool hasSourceSize = _sourceWidth > 0 && _sourceHeight > 0;
            _surface.Width = hasSourceSize ? _sourceWidth : double.NaN;
            _surface.Height = hasSourceSize ? _sourceHeight : double.NaN;
            Stretch = hasSourceSize ? Stretch.UniformToFill : Stretch.None;
            UpdateScalar();
        }

        /// <summary>
        /// UniformToFill scales the surface by the larger of the two ratios. For example a
        /// 1920 x 1080 surface shown 960 wide is scaled by 0.5, and the layers then move 2 surface
        /// units for each unit the canvas scrolls.
        /// </summary>
        private void UpdateScalar()
        {
            double scale = 1.0;
            if (Stretch == Stretch.UniformToFill && ActualWidth > 0 && ActualHeight > 0)
            {
                scale = Math.Max(ActualWidth / _sourceWidth, ActualHeight / _sourceHeight);
            }
            SetValue(ScalarProperty, 1.0 / scale);
        }
    }
}
