using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Collections.ObjectModel;

namespace Ixvevo.PelnoRex.UI.Controls.MagicMenu
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : MagicMenuBase
    {
        #region Fields
        Storyboard _sb_Open;
        Storyboard _sb_Close;

        MagicMenuPopup _currentPopup;
        IDictionary<MagicMenuItem, MagicMenuPopup> _popups;

        DoubleAnimation _menuItemsHeightAnimation;
        DoubleAnimation _shineAnimation;

        bool _protectedFromClosing;//Ensure the animation is completely .
        bool _clearItemsAtClose;
        #endregion
        /// <summary>
        /// Expanded height in device-independent units: top and bottom parts with their vertical
        /// margins plus the list, divided by the DPI coefficient. Example: (20+200+20)/1.25 = 192.
        /// It reads the list, not the animated grid, so it holds mid-animation.
        /// </summary>
        public override double NatureHeight
        {
            get
            {
                return (PART_Top.ActualHeight + PART_Top.Margin.Bottom + PART_Top.Margin.Top + PART_MenuItems.ActualHeight + PART_Bottom.ActualHeight + PART_Bottom.Margin.Bottom + PART_Bottom.Margin.Top) / Utility.DpiCoefficient.Y;
            }
        }
        public MainMenu()
            : base()
        {
            this.InitializeComponent();
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            MenuItems = new ObservableCollection<MagicMenuItem>();
            this.DataContext = this;
            _protectedFromClosing = false;
            _popups = new Dictionary<MagicMenuItem, MagicMenuPopup>();

            PART_MenuItems.SelectionChanged += delegate { OnMagicMenuItemSelectionChanged(); };
        }

        /// <summary>
        /// Any open submenu starts closing, then the new item's submenu opens if it has entries.
        /// MagicMenuSelected is raised for every pick; a leaf also clears the selection and closes
        /// this menu. Clearing re-raises SelectionChanged, which the null check absorbs.
        /// </summary>
        private void OnMagicMenuItemSelectionChanged()
        {
            MagicMenuItem currentselecteditem = (MagicMenuItem)PART_MenuItems.SelectedItem;
            if (currentselecteditem == null)
                return;
            bool hasSub = false;

            if (_currentPopup == null)
                hasSub = PopSubMenu(currentselecteditem);
            else
            {
                if (_currentPopup.IsOpened)
                    _currentPopup.ToggleMenu(false);            
                hasSub =PopSubMenu(currentselecteditem);
            }            
            OnMagicMenuSelected(new MagicMenuSelectedEventArgs(currentselecteditem));            
            if (!hasSub)
            {
                PART_MenuItems.SelectedItem = null;
                DismissAnim(false);
            }

        }

        private bool PopSubMenu(MagicMenuItem item)
        {
            if (item == null  )
            {
                _currentPopup = null;
                return false;
            }
            if (item.SubMenuItems.Count == 0)
            {
                _currentPopup = null;
                return false;
            }
            MagicMenuPopup popup = new MagicMenuPopup();

            popup.PlacementTarget = this;
            popup.Placement = PlacementMode.Custom;
            // WPF tries these placements in order and takes the first that fits on screen.
            popup.Popup.CustomPopupPlacementCallback =
                               new CustomPopupPlacementCallback(CustomPopupPlacement);
            SubMenu submenu = new SubMenu();
            foreach (MagicMenuItem subitem in item.SubMenuItems)
                submenu.MenuItems.Add(subitem);
            submenu.MagicMenuSelected += new EventHandler<MagicMenuSelectedEventArgs>(submenu_MagicMenuSelected);
            popup.Menu = submenu;
            // This popup is never added to a tree, so it is set up here, after Menu is assigned.
            popup.InitializePopup();
            _currentPopup = popup;
            _currentPopup.ToggleMenu(false);
            return true;
        }



        /// <summary>
        /// With a 300-wide target, the right placement puts the submenu at x=270, overlapping by
        /// 30, and the left one at x=-240; both sit 25 above the target's top.
        /// </summary>
        private CustomPopupPlacement[] CustomPopupPlacement(Size popupsize, Size targetsize, Point offset)
        {

               CustomPopupPlacement right = new CustomPopupPlacement(new Point(targetsize.Width - 30, -25)
            , PopupPrimaryAxis.None);

               CustomPopupPlacement left = new CustomPopupPlacement(new Point(-targetsize.Width + 60, -25)
            , PopupPrimaryAxis.None);

            CustomPopupPlacement[] ttplaces =
                           new CustomPopupPlacement[] {
                                                      right,left  };
            return ttplaces;

        }


        /// <summary>
        /// A submenu pick is reported as this menu's own, and closing this menu also closes the
        /// submenu.
        /// </summary>
        void submenu_MagicMenuSelected(object sender, MagicMenuSelectedEventArgs e)
        {
            OnMagicMenuSelected(e);
            DismissAnim(false);

        }
        #region Override
        /// <summary>
        /// Built once and reused; only the To values follow the list's current height. While it
        /// runs, DismissAnim is ignored. Example: a 200-high list grows from 0 in 200 ms while the
        /// 50-high flash moves from -50 to 400 in 500 ms.
        /// </summary>
        public override void  ExpandAnim()
        {
            _protectedFromClosing = true;
            if (_sb_Open == null)
            {
                _menuItemsHeightAnimation = new DoubleAnimation();
                _menuItemsHeightAnimation.From = 0;
                _menuItemsHeightAnimation.Duration = TimeSpan.FromMilliseconds(200);
                Storyboard.SetTarget(_menuItemsHeightAnimation, PART_MenuItemsGrid);
                Storyboard.SetTargetProperty(_menuItemsHeightAnimation, new PropertyPath(Grid.HeightProperty));

                DoubleAnimation blackRectAnimation = new DoubleAnimation();
                blackRectAnimation.From = 0.75;
                blackRectAnimation.To = 0;
                blackRectAnimation.Duration = TimeSpan.FromMilliseconds(500);
                Storyboard.SetTarget(blackRectAnimation, BlackRect);
                Storyboard.SetTargetProperty(blackRectAnimation, new PropertyPath(UIElement.OpacityProperty));


                _shineAnimation = new DoubleAnimation();
                _shineAnimation.From = -50;
                _shineAnimation.Duration = TimeSpan.FromMilliseconds(500);
                Storyboard.SetTarget(_shineAnimation, FlashRect);
                // Index 3 is the TranslateTransform in the XAML TransformGroup; reordering the
                // transforms breaks this path.
                Storyboard.SetTargetProperty(_shineAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.Y)"));

                ObjectAnimationUsingKeyFrames bottomshineAni = new ObjectAnimationUsingKeyFrames();
                DiscreteObjectKeyFrame op1 = new DiscreteObjectKeyFrame(Visibility.Collapsed, TimeSpan.FromMilliseconds(0));
                DiscreteObjectKeyFrame op2 = new DiscreteObjectKeyFrame(Visibility.Visible, TimeSpan.FromMilliseconds(100));
                bottomshineAni.KeyFrames.Add(op1);
                bottomshineAni.KeyFrames.Add(op2);
                Storyboard.SetTarget(bottomshineAni, BottomShine);
                Storyboard.SetTargetProperty(bottomshineAni, new PropertyPath(UIElement.VisibilityProperty));

                DoubleAnimation windowopacityAnimation = new DoubleAnimation();
                windowopacityAnimation.From = 0;
                windowopacityAnimation.To = 1;
                windowopacityAnimation.Duration = TimeSpan.FromMilliseconds(50);
                Storyboard.SetTarget(windowopacityAnimation, LayoutRoot);
                Storyboard.SetTargetProperty(windowopacityAnimation, new PropertyPath(UIElement.OpacityProperty));

                _sb_Open = new Storyboard();
                _sb_Open.Completed += new EventHandler(MainMenuOpen_Completed);
                _sb_Open.Children.Add(_menuItemsHeightAnimation);
                _sb_Open.Children.Add(blackRectAnimation);
                _sb_Open.Children.Add(_shineAnimation);
                _sb_Open.Children.Add(bottomshineAni);
                _sb_Open.Children.Add(windowopacityAnimation);
            }

            _menuItemsHeightAnimation.To = PART_MenuItems.ActualHeight;
            _shineAnimation.To = PART_MenuItems.ActualHeight * 2;

            // Example: a 250-wide viewport over a 200-high list is clipped to 250 by 189 with
            // corners of radius 10.
            Rect rt = new Rect(0, 0, FlashViewport.ActualWidth, PART_MenuItems.ActualHeight - 11);
            RectangleGeometry rectangleGeometry = new RectangleGeometry(rt);
            rectangleGeometry.RadiusX = rectangleGeometry.RadiusY =10;
            FlashViewport.Clip = rectangleGeometry;
            
            _sb_Open.Begin();
        }

        void MainMenuOpen_Completed(object sender, EventArgs e)
        {
            _protectedFromClosing = false;
        }




        /// <summary>
        /// A call during the open animation is dropped, not deferred.
        /// </summary>
        public override void DismissAnim(bool clearItemsAtClose)
        {
            if (_protectedFromClosing)
                return;

            // Kept in a field because the Completed handler is created once and reads it later.
            _clearItemsAtClose = clearItemsAtClose;

            if (_sb_Close == null)
            {
                DoubleAnimation closeAni1 = new DoubleAnimation();
                
                closeAni1.To = 0;
                closeAni1.Duration = TimeSpan.FromMilliseconds(100);
                // FillBehavior.Stop lets height and opacity return to their non-animated values
                // once closed, so the next open starts visible.
                closeAni1.FillBehavior = FillBehavior.Stop;
                Storyboard.SetTarget(closeAni1, PART_MenuItemsGrid);
                Storyboard.SetTargetProperty(closeAni1, new PropertyPath(Grid.HeightProperty));

                DoubleAnimation closeAni2 = new DoubleAnimation();
                closeAni2.To = 0;
                closeAni2.Duration = TimeSpan.FromMilliseconds(100);
                closeAni2.FillBehavior = FillBehavior.Stop;
                Storyboard.SetTarget(closeAni2, this);
                Storyboard.SetTargetProperty(closeAni2, new PropertyPath(UIElement.OpacityProperty));

                _sb_Close = new Storyboard();
                _sb_Close.Children.Add(closeAni1);
                _sb_Close.Children.Add(closeAni2);
                _sb_Close.Completed += delegate(object s, EventArgs e)
                {
                    // Resetting the selection lets the same entry raise SelectionChanged when
                    // picked again.
                    PART_MenuItems.SelectedIndex = -1;
                    if (_clearItemsAtClose)
                        MenuItems.Clear();
                    OnDismissAnimationCompleted(new DismissAnimationCompletedEventArgs());
                };
            }

            // The open storyboard holds Visible, which would override a local value; removing its
            // animation first lets Collapsed apply.
            BottomShine.BeginAnimation(UIElement.VisibilityProperty, null);
            BottomShine.Visibility = Visibility.Collapsed;
                _sb_Close.Begin();

            if (_currentPopup != null)
                if (_currentPopup.IsOpened)
                    _currentPopup.ToggleMenu(false);
            _currentPopup = null;

        }
        #endregion
    }

    public class MagicMenuSelectedEventArgs : EventArgs
    {
        public MagicMenuItem MenuItem
        { get; private set; }
        public MagicMenuSelectedEventArgs(MagicMenuItem item)
            : base()
        {
            MenuItem = item;
        }
    }

    public class DismissAnimationCompletedEventArgs : EventArgs
    {
        public DismissAnimationCompletedEventArgs()
            : base()
        {
        }
    }



}
