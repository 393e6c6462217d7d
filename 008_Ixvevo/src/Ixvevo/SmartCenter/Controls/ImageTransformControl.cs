using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI.Model.Lib;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Shows the user's background photo for editing and keeps its move, zoom and rotation. The
    /// photo sits in a manipulable Border whose MatrixTransform follows CurrentTransforms; the
    /// values are saved as the text ToString gives and read back by Load.
    /// </summary>
    public class ImageTransformControl : ContentControl
    {
        private const double LayoutWidth = 1920;
        private const double LayoutHeight = 1080;

        private readonly MatrixTransform _contentTransform = new MatrixTransform();
        private double _zoomScale = 1.0;
        private double _rotationAngle;
        private Point _zoomCenter = new Point(LayoutWidth / 2.0, LayoutHeight / 2.0);
        private Point _rotationCenter = new Point(LayoutWidth / 2.0, LayoutHeight / 2.0);

        public ImageTransformControl()
        {
            MoveTransform = new TranslateTransform();
            MoveTransform.Changed += delegate(object sender, EventArgs e)
            {
                UpdateContentTransform();
            };
        }

        /// <summary>
        /// A control holding the transform of the saved text, for applying it elsewhere.
        /// </summary>
        public static ImageTransformControl GetImageTransformControl(string transform)
        {
            ImageTransformControl control = new ImageTransformControl();
            control.Load(transform);
            return control;
        }

        public TranslateTransform MoveTransform { get; private set; }

        public double ZoomScale
        {
            get { return _zoomScale; }
            set
            {
                _zoomScale = value;
                UpdateContentTransform();
            }
        }

        public Point ZoomCenter
        {
            get { return _zoomCenter; }
            set
            {
                _zoomCenter = value;
                UpdateContentTransform();
            }
        }

        public double RotationAngle
        {
            get { return _rotationAngle; }
            set
            {
                _rotationAngle = value;
                UpdateContentTransform();
            }
        }

        public Point RotationCenter
        {
            get { return _rotationCenter; }
            set
            {
                _rotationCenter = value;
                UpdateContentTransform();
            }
        }

        /// <summary>
        /// The photo's transform: rotation, then zoom, then move, each about its own centre.
        /// </summary>
        public Transform CurrentTransforms
        {
            get
            {
                TransformGroup transforms = new TransformGroup();
                transforms.Children.Add(new RotateTransform(_rotationAngle, _rotationCenter.X, _rotationCenter.Y));
                transforms.Children.Add(new ScaleTransform(_zoomScale, _zoomScale, _zoomCenter.X, _zoomCenter.Y));
                transforms.Children.Add(new TranslateTransform(MoveTransform.X, MoveTransform.Y));
                return transforms;
            }
        }

        /// <summary>
        /// Shows the photo at the layout's full size in the manipulable Border.
        /// </summary>
        public void SetPhotoContent(string photoPath)
        {
            Content = new Border
            {
                Width = LayoutWidth,
                Height = LayoutHeight,
                IsManipulationEnabled = true,
                Background = Brushes.Transparent,
                RenderTransform = _contentTransform,
                Child = new Image { Source = IconLoader.LoadImageFromFile(photoPath), Stretch = Stretch.UniformToFill }
            };
        }

        public void DoMove(Vector move)
        {
            MoveTransform.X += move.X;
            MoveTransform.Y += move.Y;
        }

        public void DoRotateDelta(double angle)
        {
            RotationAngle = _rotationAngle + angle;
        }

        /// <summary>
        /// The zoom is kept uniform, by the mean of the two scale factors.
        /// </summary>
        public void DoZoomDelta(double scaleX, double scaleY)
        {
            ZoomScale = _zoomScale * (scaleX + scaleY) / 2.0;
        }

        /// <summary>
        /// Reads the text ToString gives: zoom, angle, move x and y, zoom centre x and y, rotation
        /// centre x and y, separated by semicolons, in the invariant culture.
        /// </summary>
        public void Load(string transform)
        {
            string[] values = transform.Split(';');
            _zoomScale = double.Parse(values[0], CultureInfo.InvariantCulture);
            _rotationAngle = double.Parse(values[1], CultureInfo.InvariantCulture);
            MoveTransform.X = double.Parse(values[2], CultureInfo.InvariantCulture);
            MoveTransform.Y = double.Parse(values[3], CultureInfo.InvariantCulture);
            _zoomCenter = new Point(double.Parse(values[4], CultureInfo.InvariantCulture), double.Parse(values[5], CultureInfo.InvariantCulture));
            _rotationCenter = new Point(double.Parse(values[6], CultureInfo.InvariantCulture), double.Parse(values[7], CultureInfo.InvariantCulture));
            UpdateContentTransform();
        }

        public override string ToString()
        {
            return string.Join(";", new[]
            {
                _zoomScale, _rotationAngle, MoveTransform.X, MoveTransform.Y,
                _zoomCenter.X, _zoomCenter.Y, _rotationCenter.X, _rotationCenter.Y
            }.Select(value => value.ToString("R", CultureInfo.InvariantCulture)));
        }

        private void UpdateContentTransform()
        {
            _contentTransform.Matrix = CurrentTransforms.Value;
        }
    }
}
