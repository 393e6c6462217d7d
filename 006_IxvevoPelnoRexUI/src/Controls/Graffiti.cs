namespace Ixvevo.PelnoRex.UI.Controls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Ixvevo.PelnoRex.UI;
    using Ixvevo.PelnoRex.UI.Commands;
    using Ixvevo.PelnoRex.UI.Controls.MediaSmartlet;

    public partial class Graffiti : UserControl
    {
        public static readonly DependencyProperty LoadedSmartletProperty =
            DependencyProperty.Register("LoadedSmartlet", typeof(SmartletContent), typeof(Graffiti), new UIPropertyMetadata(null));

        /// <summary>
        /// The default matches the Red button that is checked in the markup.
        /// </summary>
        public static readonly DependencyProperty CurrentColorProperty =
            DependencyProperty.Register("CurrentColor", typeof(Color), typeof(Graffiti), new FrameworkPropertyMetadata(Color.FromRgb(239, 57, 64)));

        private const double _drawingBoundsPadding = 10;

        private DrawingAttributes _inkAttributes;

        public Point MouseLocation;

        private Size _size;

        public Graffiti()
        {
            this.DataContext = this;
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.Graffiti_Loaded);

            // Must follow InitializeComponent, which creates DrawingArea with its markup size of
            // 800 by 500.
            _size = new Size(this.DrawingArea.Width, this.DrawingArea.Height);
        }

        public SmartletContent LoadedSmartlet
        {
            get { return (SmartletContent)this.GetValue(LoadedSmartletProperty); }
            set { this.SetValue(LoadedSmartletProperty, value); }
        }

        public Color CurrentColor
        {
            get { return (Color)this.GetValue(CurrentColorProperty); }
            set { this.SetValue(CurrentColorProperty, value); }
        }

        private void Graffiti_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.UpdateCanvas();
        }

        public void UpdateCanvas()
        {
            _inkAttributes = new DrawingAttributes();
            _inkAttributes.Width = 15;
            _inkAttributes.Height = 15;
            _inkAttributes.Color = this.CurrentColor;

            this.DrawingArea.DefaultDrawingAttributes = _inkAttributes;
        }

        public void Graffiti_LoadStrokes()
        {
            GraffitiSmartletStrategy graffitiStrategy = null;

            if (this.LoadedSmartlet != null)
            {
                graffitiStrategy = this.LoadedSmartlet.SmartletStrategy as GraffitiSmartletStrategy;

                if (graffitiStrategy != null && graffitiStrategy.StrokesFile != null &&
                    File.Exists(graffitiStrategy.StrokesFile))
                {
                    this.DrawingArea.Strokes = GraffitiSmartletStrategy.GetStrokes(graffitiStrategy.StrokesFile);
                }
            }
            else
            {
                // Without a loaded smartlet the canvas starts empty. A smartlet whose strokes file
                // is missing leaves the current strokes in place.
                this.DrawingArea.Strokes.Clear();
            }
        }

        public void Graffiti_Clear(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DrawingArea.Strokes.Clear();
        }

        private void Graffiti_ColorSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton clickedButton = sender as RadioButton;

            if (clickedButton != null)
            {
                SolidColorBrush colorBrush = clickedButton.Background as SolidColorBrush;

                if (colorBrush != null)
                {
                    this.CurrentColor = colorBrush.Color;
                }
            }

            // A colour button is checked in the markup, so this handler runs during
            // InitializeComponent, before DrawingArea exists.
            if (this.DrawingArea != null)
            {
                this.UpdateCanvas();
            }
        }

        private void Graffiti_ToolSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton clickedButton = sender as RadioButton;

            if (clickedButton != null)
            {
                if (clickedButton.Name == "Eraser" && this.DrawingArea != null)
                {
                    // Point erasing removes only the ink under the 30-unit ellipse, so a stroke
                    // can be split in two.
                    this.DrawingArea.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    this.DrawingArea.EraserShape = new EllipseStylusShape(30, 30);
                }
                else if (clickedButton.Name == "Marker" && this.DrawingArea != null)
                {
                    this.DrawingArea.EditingMode = InkCanvasEditingMode.Ink;
                }
            }
        }

        /// <summary>
        /// Picking a colour checks Marker, and its Checked handler switches the canvas back to ink
        /// mode.
        /// </summary>
        private void Graffiti_ColorButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Marker.IsChecked = true;
        }

        /// <summary>
        /// Writes the strokes, cropped to their padded bounds, together with the full canvas size,
        /// then raises the save command. An empty canvas raises cancel instead and nothing is
        /// written.
        /// </summary>
        private void Graffiti_Save(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.DrawingArea.Strokes.Count == 0)
            {
                LifeCenterCommands.Graffiti_Cancel.Execute(null, null);
                return;
            }

            // The first stroke seeds the rectangle and later strokes widen it, so it ends as the
            // union of all stroke bounds.
            Rect strokeRectangle = Rect.Empty;
            foreach (Stroke stroke in this.DrawingArea.Strokes)
            {
                var tempRect = stroke.GetBounds();

                if (strokeRectangle == Rect.Empty)
                {
                    strokeRectangle = tempRect;
                }
                else
                {
                    strokeRectangle.Union(tempRect);
                }
            }

            // Ten units of padding on each side. Bounds X=50, Width=100 give newX=40 and
            // newWidth=120, so the crop runs from 40 to 160.
            var newWidth = strokeRectangle.Width + (_drawingBoundsPadding * 2);
            var newHeight = strokeRectangle.Height + (_drawingBoundsPadding * 2);

            // Strokes can start left of the canvas edge, so the part beyond zero is cut from the
            // width before padding is applied.
            if (strokeRectangle.X < 0)
            {
                newWidth -= Math.Abs(0 - strokeRectangle.X);
                strokeRectangle.X = 0;
            }

            var newX = strokeRectangle.X - _drawingBoundsPadding;
            if (newX < 0)
            {
                newX = 0;
            }

            if (strokeRectangle.Y < 0)
            {
                newHeight -= Math.Abs(0 - strokeRectangle.Y);
                strokeRectangle.Y = 0;
            }

            var newY = strokeRectangle.Y - _drawingBoundsPadding;
            if (newY < 0)
            {
                newY = 0;
            }

            // The crop must stay inside the canvas. With newX=740 and newWidth=120 on the 800-wide
            // canvas, the width becomes 60.
            if (newWidth + newX > _size.Width)
            {
                newWidth = _size.Width - newX;
            }

            if (newHeight + newY > _size.Height)
            {
                newHeight = _size.Height - newY;
            }

            Rect saveRectangle = new Rect();
            saveRectangle.Width = newWidth;
            saveRectangle.Height = newHeight;
            saveRectangle.X = newX;
            saveRectangle.Y = newY;

            DrawingBounds bounds = new DrawingBounds();
            bounds.BoundsRectangle = saveRectangle;

            // Any earlier size entry is removed first, so the strokes carry only one.
            if (this.DrawingArea.Strokes.ContainsPropertyData(GraffitiSmartletStrategy.MetadataGuidId))
            {
                this.DrawingArea.Strokes.RemovePropertyData(GraffitiSmartletStrategy.MetadataGuidId);
            }

            // The en-US culture fixes the text format, so 800 by 500 is always stored as "800,500"
            // whatever the user's locale.
            string savedDimensions = this._size.ToString(new CultureInfo("en-US"));

            this.DrawingArea.Strokes.AddPropertyData(GraffitiSmartletStrategy.MetadataGuidId, savedDimensions);

            GraffitiSmartletStrategy.CreateOrUpdate(
                this.DrawingArea.Strokes,
                this.LoadedSmartlet != null ? this.LoadedSmartlet.SmartletStrategy as GraffitiSmartletStrategy : null,
                bounds,
                this.MouseLocation);

            LifeCenterCommands.Graffiti_Save.Execute(null, null);
        }
    }
}
