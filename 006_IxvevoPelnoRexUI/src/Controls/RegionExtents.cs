namespace Ixvevo.PelnoRex.UI.Controls {
    using System;
    using System.ComponentModel;
    using System.Windows;

    using Ixvevo.PelnoRex.UI.Utility;

    /// <summary>
    /// Represents a factory for getting points that live within a region.
    /// </summary>
    public class RegionExtents : INotifyPropertyChanged {
        /// <summary>
        /// Shared instance with unbounded extents. Its setters are public, so changing it changes
        /// it for every holder.
        /// </summary>
        public static readonly RegionExtents None = new RegionExtents();

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionExtents"/> class with no boundaries.
        /// </summary>
        public RegionExtents() {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the bounding box for the snap points.
        /// </summary>
        public Rect BoundingBox {
            get {
                return this._boundingBox;
            }
            set {
                Extensions.Notify(this.PropertyChanged, ref this._boundingBox, value, this, "BoundingBox");
            }
        }

        /// <summary>
        /// Gets or sets whether points are held inside the <see cref="BoundingBox"/> without
        /// applying <see cref="EdgeResistance"/>.
        /// </summary>
        public bool ConstrainToExtents {
            get {
                return this._constrainToExtents;
            }
            set {
                Extensions.Notify(this.PropertyChanged, ref this._constrainToExtents, value, this, "ConstrainToExtents");
            }
        }

        /// <summary>
        /// Gets or sets the edge resistance coefficient to use beyond the edges of the region when
        /// <see cref="ConstrainToExtents"/> is off.
        /// </summary>
        public double EdgeResistance {
            get {
                return this._edgeResistance;
            }
            set {
                Extensions.Notify(this.PropertyChanged, ref this._edgeResistance, value, this, "EdgeResistance");
            }
        }

        #endregion

        #region Methods        

        /// <summary>
        /// Gets the snap point that corresponds to the specified point.
        /// </summary>
        public Point GetSnapPoint(Point point) {
            return this.GetSnapPoint(point, 0, 0);
        }

        /// <summary>
        /// Gets the snap point that corresponds to the specified point.
        /// An axis that needs no snapping is NaN.
        /// </summary>
        /// <param name="point">Point to get the best snap point for.</param>
        /// <param name="width">Width of rectangle to consider.</param>
        /// <param name="height">Height of rectangle to consider.</param>
        public Point GetSnapPoint(Point point, double width, double height) {
            // An axis reports the hard-clamped coordinate only where it differs from the resisted
            // one, that is where the rectangle overshoots and ConstrainToExtents is off; otherwise
            // NaN. Example: box left 0, X -50, EdgeResistance 5: clamped 0, resisted -10, so X
            // snaps to 0.
            var offset = new Point(double.NaN, double.NaN);
            var boundPoint = GetConstrainedPoint(point, width, height);
            var dragPoint = GetConstrainedPointWithResistance(point, width, height);

            if (boundPoint.X != dragPoint.X) {
                offset.X = boundPoint.X;
            }

            if (boundPoint.Y != dragPoint.Y) {
                offset.Y = boundPoint.Y;
            }

            return offset;
        }

        /// <summary>
        /// Gets the boundary-induced offset for a floating window.
        /// </summary>
        /// <param name="point">Upper-left corner of the rectangle.</param>
        /// <param name="width">Width of the rectangle to consider.</param>
        /// <param name="height">Height of the rectangle to consider.</param>
        public Point GetConstrainedPoint(Point point, double width, double height) {
            if (this._boundingBox.Contains(new Rect(point.X, point.Y, width, height))) {
                return point;
            }
            point.X = GetConstrainedValue(point.X, width, this._boundingBox.Left, this._boundingBox.Right);
            point.Y = GetConstrainedValue(point.Y, height, this._boundingBox.Top, this._boundingBox.Bottom);
            return point;
        }

        /// <summary>
        /// Gets the boundary-induced sum of force of a floating window.
        /// </summary>
        /// <param name="point">Upper-left corner of the rectangle.</param>
        /// <param name="width">Width of the rectangle to consider.</param>
        /// <param name="height">Height of the rectangle to consider.</param>
        public Point GetConstrainedPointWithResistance(Point point, double width, double height) {
            if (this._boundingBox.Contains(new Rect(point.X, point.Y, width, height))) {
                return point;
            }
            point.X = this.GetConstrainedValueWithResistance(point.X, width, this._boundingBox.Left, this._boundingBox.Right);
            point.Y = this.GetConstrainedValueWithResistance(point.Y, height, this._boundingBox.Top, this._boundingBox.Bottom);
            return point;
        }

        private double GetConstrainedValueWithResistance(double value, double length, double min, double max) {
            var newValue = GetConstrainedValue(value, length, min, max);
            if (!this._constrainToExtents) {
                // Keeps the overshoot divided by EdgeResistance past the edge. EdgeResistance must
                // be nonzero: 0 turns any overshoot into infinity and no overshoot into NaN.
                newValue = ((value - newValue) / this._edgeResistance) + newValue;
            }
            return newValue;
        }

        private static double GetConstrainedValue(double value, double length, double min, double max) {
            // The default box has X = -∞ and Width = +∞, so its Right is -∞ + ∞ = NaN; treating
            // NaN as no limit keeps it unbounded.
            min = double.IsNaN(min) ? double.NegativeInfinity : min;
            max = double.IsNaN(max) ? double.PositiveInfinity : max;
            // Keeps the start in [min, max - length]; when the rectangle is longer than the range,
            // min wins. Example: min 0, max 800, length 300, value 600 gives 500; length 900 gives
            // 0.
            return Math.Max(min, Math.Min(max - length, value));
        }

        #endregion

        #region Data

        private Rect _boundingBox = new Rect(double.NegativeInfinity, double.NegativeInfinity, double.PositiveInfinity, double.PositiveInfinity);
        private bool _constrainToExtents;
        /// <summary>
        /// With 5, past an edge the rectangle moves a fifth of the drag distance.
        /// </summary>
        private double _edgeResistance = 5;

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
