using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Ixvevo.PelnoRex.UI.Controls.MagicMenu
{
	/// <summary>
	/// Hosts Menu in its own Popup and tracks whether it is shown. Menu is the XAML content and
	/// must be set before initialization ends.
	/// </summary>
	[ContentProperty("Menu")]
    public class MagicMenuPopup : FrameworkElement, INotifyPropertyChanged
    {
        #region Fields
        Popup _popup = new Popup();
        bool _isOpened;
                
        #endregion

		/// <summary>
        /// An object to hold something like a custom context of a menu popup .
        /// </summary>
        public object ObjectContext { get; set; }

		/// <summary>
        /// Destroy the popup once close
        /// </summary>
        
        public bool ReinitializeAtClose { get; set; }

		/// <summary>
		/// Replaced by a new instance after each close when ReinitializeAtClose is set, so a held
		/// reference or a callback set on it does not carry over.
		/// </summary>
		public Popup Popup
        {
            get { return _popup; }
            set { _popup = value; }
        }
        
        public MagicMenuBase Menu
        {
            get { return (MagicMenuBase)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register("Menu", typeof(MagicMenuBase), typeof(MagicMenuPopup), new FrameworkPropertyMetadata(null));


        /// <summary>
        /// Placement and PlacementTarget are copied to the inner popup only by InitializePopup;
        /// later changes have no effect until it runs again.
        /// </summary>
        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(MagicMenuPopup), new FrameworkPropertyMetadata(PlacementMode.MousePoint));


        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(MagicMenuPopup), new FrameworkPropertyMetadata(null));


        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(double), typeof(MagicMenuPopup), new FrameworkPropertyMetadata((double)0, OnVerticalOffsetChanged));

        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagicMenuPopup)d).OnVerticalOffsetChanged(e);
        }

        /// <summary>
        /// Pushed to the current inner popup at once, unlike Placement.
        /// </summary>
        protected virtual void OnVerticalOffsetChanged(DependencyPropertyChangedEventArgs e)
        {
            double newvaluo = (double)e.NewValue;
            _popup.VerticalOffset = newvaluo;
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(MagicMenuPopup), new FrameworkPropertyMetadata((double)0, OnHorizontalOffsetChanged));

        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagicMenuPopup)d).OnHorizontalOffsetChanged(e);
        }

        protected virtual void OnHorizontalOffsetChanged(DependencyPropertyChangedEventArgs e)
        {
            double newvaluo = (double)e.NewValue;
            _popup.HorizontalOffset = newvaluo;
        }

        public double NatureHeight { get; private set; }

        /// <summary>
        /// Raises PropertyChanged only on a real change. Stays true while the dismiss animation
        /// runs.
        /// </summary>
        public bool IsOpened
        {
            get { return _isOpened; }
            private set
            {
                if (value != _isOpened)
                {
                    _isOpened = value;
                    NotifyPropertyChanged("IsOpened");
                }
            }
        }

        public MagicMenuPopup()
            : base()
        {
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Menu must already be set here; a null Menu throws in InitializePopup.
            InitializePopup();
        }

        public void InitializePopup()
        {
            Grid popupcontent = new Grid();
            Menu.VerticalAlignment = VerticalAlignment.Center;
            popupcontent.Children.Add(Menu);

            _popup.Child = popupcontent;
            popupcontent.ShowGridLines = true;
            _popup.PlacementTarget = PlacementTarget;
            _popup.Placement = Placement;
            _popup.HorizontalOffset = HorizontalOffset;
            _popup.VerticalOffset = VerticalOffset;
            _popup.AllowsTransparency = true;
            _popup.Opened += delegate(object s, EventArgs e)
                           {
                               // NatureHeight is read when the popup opens, so it reflects the
                               // menu's items at that moment.
                               _popup.Height = NatureHeight = Menu.NatureHeight;
                               OnMagicMenuOpened();
                           };

            _popup.Closed += delegate
            {
                _popup.IsOpen = false;
                IsOpened = false;

                // The Menu must leave the old grid first, since an element can have only one
                // visual parent and InitializePopup adds it to a new one.
                if (ReinitializeAtClose)
                {
                    popupcontent.Children.Clear();
                    _popup.Child = null;
                    _popup = new Popup();
                    InitializePopup();
                }
            };

            // The popup is hidden only after the menu's fade finishes, so the close animation
            // stays visible.
            Menu.DismissAnimationCompleted -= OnMenuDismissAnimationCompleted;
            Menu.DismissAnimationCompleted += OnMenuDismissAnimationCompleted;
        }

        private void OnMenuDismissAnimationCompleted(object s, DismissAnimationCompletedEventArgs e)
        {
            _popup.IsOpen = false;
            IsOpened = false;
        }



        /// <summary>
        /// When open, this only starts the dismiss; IsOpen and IsOpened turn false when
        /// DismissAnimationCompleted fires. A dismiss the menu ignores leaves the popup open.
        /// </summary>
        public void ToggleMenu(bool clearItemsAtClose)
        {
            if (_popup.IsOpen)
            {
                Menu.DismissAnim(clearItemsAtClose);
                return;
            }
            _popup.IsOpen = true;
            Menu.ExpandAnim();
            IsOpened = true;
        }

        #region Event
        public event EventHandler<MagicMenuOpenedEventArgs> MagicMenuOpened;

        protected virtual void OnMagicMenuOpened()
        {
            // Copied to a local so an unsubscribe between the check and the call cannot make it
            // null.
            EventHandler<MagicMenuOpenedEventArgs> handler = MagicMenuOpened;
            if (handler != null)
                handler(this, new MagicMenuOpenedEventArgs());
        }
        #endregion
        #region INotifyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }

    public class MagicMenuOpenedEventArgs : EventArgs
    {
        public MagicMenuOpenedEventArgs()
            : base()
        {
        }
    }
}
