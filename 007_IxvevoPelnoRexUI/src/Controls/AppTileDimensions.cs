using System;
using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Tile sizes are computed lazily from the primary screen. Any getter runs Init on first use,
    /// so UseMaxWideSize, BottomBarHeight and AnchorBarHeight must be set before the first read.
    /// After that, Init runs again only if Initialized is set back to false.
    /// </summary>
    public static class AppTileDimensions
    {
        static double _largeWidth;
        static double _largeHeight;
        static double _wideWidth;
        static double _wideHeight;
        static double _shrunkWidth;
        static double _shrunkHeight;
        static double _bottomGutterTopThreshhold;
        static double _aspectRatioDivisor;
        static double _anchorBarHeight;

        public static double ShrunkCaptionWidth
        {
            get
            {
                if (!Initialized)
                {
                    AppTileDimensions.Init();
                }

                // At 1920 pixels wide with a DPI coefficient of 1, ShrunkWidth is 490, so this
                // gives 490 - 146 = 344.
                return ShrunkWidth - 126d - 20d;
            }
        }

        public static double WideCaptionWidth
        {
            get
            {
                if (!Initialized)
                {
                    AppTileDimensions.Init();
                }

                // At 1920 pixels wide with a coefficient of 1, WideWidth is 1324 (target size), so
                // this gives 1324 - 302 = 1022.
                return WideWidth - 252d - 50d;
            }
        }

        public static double LargeCaptionWidth
        {
            get
            {
                if (!Initialized)
                {
                    AppTileDimensions.Init();
                }

                return 800d;
            }
        }

        #region Adjustment Properties

        /// <summary>
        /// The setter is public. Setting this to false makes the next guarded getter recompute
        /// every cached value.
        /// </summary>
        public static bool Initialized
        { get; set; }

        /// <summary>
        /// Flag to enable the maximum size of the wide tiles
        /// </summary>
        public static bool UseMaxWideSize
        { get; set; }

        public static double BottomBarHeight
        { get; set; }

        /// <summary>
        /// Calculates all of the single-source constants the we need
        /// </summary>
        private static void Init()
        {
            // Width over 95% of the height. At 1920x1080 this is 1920 / 1026 ≈ 1.871. Heights
            // below are width / divisor, so tiles are 5% shorter than the screen's own proportion.
            _aspectRatioDivisor = SystemParameters.PrimaryScreenWidth / (SystemParameters.PrimaryScreenHeight * .95);

            // Calculate WideTile Dimensions
            if (Double.IsNaN(_anchorBarHeight) || _anchorBarHeight == 0)
            {
                _anchorBarHeight = 100d;
            }

            _largeWidth = (SystemParameters.PrimaryScreenWidth  * Utility.DpiCoefficient.X);
            _largeHeight = (SystemParameters.PrimaryScreenHeight * Utility.DpiCoefficient.Y) ;
            // BottomBarHeight defaults to 0 when never set. At 1080 high with the default anchor
            // bar, this is 980.
            double availableHeight = SystemParameters.PrimaryScreenHeight - _anchorBarHeight - BottomBarHeight;
            double availableWidth = availableHeight * _aspectRatioDivisor;
            // 68.95% of the screen width. At 1920x1080 this is 1324 x 708.
            double targetWidth = Math.Round(SystemParameters.PrimaryScreenWidth * 0.6895);
            double targetHeight = Math.Round(targetWidth / _aspectRatioDivisor);
            bool willFit = false;

            // If we're using max wide size
            if (UseMaxWideSize)
            {
                // The wide tile fills the available height only when the width that gives is under
                // the large width and taller than the target. Otherwise the target size is used.
                // At 1920x1080 it fits: 980 high and about 1834 wide.
                if (availableWidth < _largeWidth && availableHeight > targetHeight)
                {
                    willFit = true;
                }
            }

            if (willFit)
            {
                _wideWidth = availableWidth;
                _wideHeight = availableHeight;
            }
            else
            {
                _wideWidth = targetWidth;
                _wideHeight = targetHeight;
            }

            // The DPI coefficient is applied only after the fit check, so that check runs in
            // unscaled screen units.
            _wideWidth *= Utility.DpiCoefficient.X;
            _wideHeight *= Utility.DpiCoefficient.Y;

            // Calculate ShrunkTile Dimensions
            _shrunkWidth = Math.Round(SystemParameters.PrimaryScreenWidth * 0.2552);
            // At 1920x1080 this is 490 / 1.871, rounded to 262.
            _shrunkHeight = Math.Round(_shrunkWidth / _aspectRatioDivisor);

            _shrunkWidth *= Utility.DpiCoefficient.X;
            _shrunkHeight *= Utility.DpiCoefficient.Y;

            // One 7.2th of the screen height. At 1080 high that is 150.
            _bottomGutterTopThreshhold = SystemParameters.PrimaryScreenHeight * (1.0 / 7.2) * Utility.DpiCoefficient.Y;

            Initialized = true;
        }

        /// <summary>
        /// This amount will move the ShrunkAppTile right an proper amount 
        /// so that the left and right gutters are equal.
        /// </summary>
        public static double LeftAdjustment
        {
            get
            {
                if (!Initialized)
                {
                    AppTileDimensions.Init();
                }

                // This uses the backing fields, so it follows whatever Init last stored. At
                // 1920x1080: (1324 - 490) / 2 = 417.
                return (_wideWidth - _shrunkWidth) / 2;
            }
        }

        /// <summary>
        /// This amount will move the ShrunkAppTile down an proper amount 
        /// so that the top and bottom gutters are equal.
        /// </summary>
        public static double TopAdjustment
        {
            get
            {
                if (!Initialized)
                {
                    AppTileDimensions.Init();
                }

                // At 1920x1080: (708 - 262) / 2 = 223.
                return (WideHeight - ShrunkHeight) / 2;
            }
        }

        #endregion

        #region ActualDimensions

        public static double WideWidth
        {
            get
            {
                // A NaN field also forces Init to run again, not only a false Initialized.
                if (!Initialized || Double.IsNaN(_wideWidth))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._wideWidth;
            }
        }

        public static double WideHeight
        {
            get
            {
                if (!Initialized || Double.IsNaN(_wideHeight))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._wideHeight;
            }
        }

        public static double ShrunkWidth
        {
            get
            {
                if (!Initialized || Double.IsNaN(_shrunkWidth))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._shrunkWidth;
            }
        }

        public static double ShrunkHeight
        {
            get
            {
                if (!Initialized || Double.IsNaN(_shrunkHeight))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._shrunkHeight;
            }
        }

        public static double TopGutter
        {
            get
            {
                if (!Initialized)
                {
                    AppTileDimensions.Init();
                }

                // This is computed on every read rather than cached. At 1080 high it is 90.
                return (SystemParameters.PrimaryScreenHeight * (1.0 / 12.0)) * Utility.DpiCoefficient.Y;
            }
        }

        public static double BottomGutterTopThreshhold
        {
            get
            {
                if (!Initialized || Double.IsNaN(_bottomGutterTopThreshhold))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._bottomGutterTopThreshhold;
            }
        }

        public static double AspectRatioDivisor
        {
            get
            {
                if (!Initialized || Double.IsNaN(_aspectRatioDivisor))
                {
                    AppTileDimensions.Init();
                }

                return _aspectRatioDivisor;
            }
        }

        /// <summary>
        /// Large Width = Screen Width
        /// </summary>
        public static double LargeWidth
        {
            get
            {
                if (!Initialized || Double.IsNaN(_largeWidth))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._largeWidth;
            }
        }

        /// <summary> 
        /// Large Height = Screen Height
        /// </summary>
        public static double LargeHeight
        {
            get
            {
                if (!Initialized || Double.IsNaN(_largeHeight))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._largeHeight;
            }
        }
        #endregion

        #region DeltaDimensions
        /// <summary>
        /// The delta properties have no guard of their own. They rely on the guarded getters to run
        /// Init.
        /// </summary>
        public static double LargeWideDeltaWidth
        {
            get
            {
                return LargeWidth - WideWidth;
            }
        }

        public static double LargeWideDeltaHeight
        {
            get
            {
                return LargeHeight - WideHeight;
            }
        }

        public static double LargeShrunkDeltaWidth
        {
            get
            {
                return LargeWidth - ShrunkWidth;
            }
        }

        public static double LargeShrunkDeltaHeight
        {
            get
            {
                return LargeHeight - ShrunkHeight;
            }
        }

        public static double WideShrunkDeltaWidth
        {
            get
            {
                return WideWidth - ShrunkWidth;
            }
        }

        public static double WideShrunkDeltaHeight
        {
            get
            {
                return WideHeight - ShrunkHeight;
            }
        }
        #endregion



        public static double AnchorBarHeight
        {
            get
            {
                if (!Initialized || Double.IsNaN(_anchorBarHeight))
                {
                    AppTileDimensions.Init();
                }

                return AppTileDimensions._anchorBarHeight;
            }
            // Setting this does not reset Initialized. A value set after the first Init only takes
            // effect once Initialized is set to false.
            set
            {
                _anchorBarHeight = value;
            }
        }
    }
}
