#pragma warning disable 1591

namespace Ixvevo.PelnoRex.UI.Controls.MagicMenu
{
	using System;
	using System.Windows;
	using System.Windows.Automation;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Ink;
	using System.Windows.Media.Animation;
	using System.Windows.Media.Effects;
	using System.Windows.Threading;
	using System.Windows.Markup;

	public partial class SubMenu : MagicMenuBase
	{
	    /// <summary>
	    /// Both storyboards are built on first use and then reused, never rebuilt. Any value read
	    /// while building them stays fixed for later runs.
	    /// </summary>
	    private Storyboard _sb_Open;
		private Storyboard _sb_Close;
		private bool _clearItemsAtClose;

	    /// <summary>
	    /// This is the rendered height, so it is 0 until the menu has had a layout pass.
	    /// </summary>
	    public override double NatureHeight
	    {
	        get { return ActualHeight; }
	    }

	    public SubMenu()
		{
			this.InitializeComponent();
		}

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            MenuItems = new System.Collections.ObjectModel.ObservableCollection<MagicMenuItem>();

            // The ListBox binds to MenuItems relative to its DataContext, so the control must be
            // its own DataContext.
            this.DataContext = this;
            PART_MenuItems.SelectionChanged += PART_MenuItems_SelectionChanged;
        }

        /// <summary>
        /// When the selection is cleared at close, SelectedItem is null and no event is raised.
        /// </summary>
        private void PART_MenuItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox ls = (ListBox) sender;
            MagicMenuItem item = (MagicMenuItem)ls.SelectedItem;
            if (item != null)
            {
                OnMagicMenuSelected(new MagicMenuSelectedEventArgs(item));
            }
        }

        public override void ExpandAnim() 
        {
            // Drop the height held by the last open and lay the menu out again, so NatureHeight
            // reflects the current items.
            LayoutRoot.BeginAnimation(Grid.HeightProperty, null);
            LayoutRoot.Height = double.NaN;
            UpdateLayout();

            if (_sb_Open == null)
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(Application.Current.MainWindow);

                // magic menu base grid's height animate
                DoubleAnimation heightAnim = new DoubleAnimation();
                heightAnim.From = 0;
                // This is set again before every expand, so each expand animates to the current
                // height.
                heightAnim.To = NatureHeight;
                heightAnim.Duration = TimeSpan.FromMilliseconds(200);
                Storyboard.SetTarget(heightAnim, LayoutRoot);
                Storyboard.SetTargetProperty(heightAnim, new PropertyPath(Grid.HeightProperty));
                LayoutRoot.Height = NatureHeight;

                // top blue grid's opacity animate from 0 to 1
                DoubleAnimation opacityAnim = new DoubleAnimation();
                opacityAnim.To = 1;
                // The duration is zero and the start is 100 ms, so the blue bar jumps to full
                // opacity at 100 ms instead of fading in.
                opacityAnim.BeginTime = TimeSpan.FromMilliseconds(100);
                opacityAnim.Duration = TimeSpan.Zero;
                Storyboard.SetTarget(opacityAnim, PART_TopBlue);
                Storyboard.SetTargetProperty(opacityAnim, new PropertyPath(Border.OpacityProperty));

                // top white glow's visibility animate from collapsed to visible
                ObjectAnimationUsingKeyFrames visibilityAnim2 = new ObjectAnimationUsingKeyFrames();
                DiscreteObjectKeyFrame dokf = new DiscreteObjectKeyFrame(Visibility.Collapsed, TimeSpan.FromMilliseconds(0));
                DiscreteObjectKeyFrame dokf2 = new DiscreteObjectKeyFrame(Visibility.Visible, TimeSpan.FromMilliseconds(100));
                visibilityAnim2.KeyFrames.Add(dokf);
                visibilityAnim2.KeyFrames.Add(dokf2);
                Storyboard.SetTarget(visibilityAnim2, PART_TopGlow);
                Storyboard.SetTargetProperty(visibilityAnim2, new PropertyPath(Image.VisibilityProperty));

                // top white glow's opacity animate from 0 to 1 at 200ms, then back to 0 at 500ms
                DoubleAnimationUsingKeyFrames visibilityAnim4 = new DoubleAnimationUsingKeyFrames();
                LinearDoubleKeyFrame ldkf4 = new LinearDoubleKeyFrame(0.0, TimeSpan.FromMilliseconds(0));
                LinearDoubleKeyFrame ldkf5 = new LinearDoubleKeyFrame(1.0, TimeSpan.FromMilliseconds(200));
                LinearDoubleKeyFrame ldkf6 = new LinearDoubleKeyFrame(0.0, TimeSpan.FromMilliseconds(500));
                visibilityAnim4.KeyFrames.Add(ldkf4);
                visibilityAnim4.KeyFrames.Add(ldkf5);
                visibilityAnim4.KeyFrames.Add(ldkf6);
                Storyboard.SetTarget(visibilityAnim4, PART_TopGlow);
                Storyboard.SetTargetProperty(visibilityAnim4, new PropertyPath(Image.OpacityProperty));

                // bottom shine's visibility animate from collapsed to visible
                ObjectAnimationUsingKeyFrames visibilityAnim3 = new ObjectAnimationUsingKeyFrames();
                DiscreteObjectKeyFrame dokf3 = new DiscreteObjectKeyFrame(Visibility.Collapsed, TimeSpan.FromMilliseconds(0));
                DiscreteObjectKeyFrame dokf4 = new DiscreteObjectKeyFrame(Visibility.Visible, TimeSpan.FromMilliseconds(100));
                visibilityAnim3.KeyFrames.Add(dokf3);
                visibilityAnim3.KeyFrames.Add(dokf4);
                Storyboard.SetTarget(visibilityAnim3, BottomShine);
                Storyboard.SetTargetProperty(visibilityAnim3, new PropertyPath(Image.VisibilityProperty));

                // magic menu base grid's opacity animate from 0 to 1
                DoubleAnimation expandDoubleAnim = new DoubleAnimation();
                expandDoubleAnim.From = 0;
                expandDoubleAnim.To = 1;
                // Content fades in over 50 ms while the height grows over 200 ms.
                expandDoubleAnim.Duration = TimeSpan.FromMilliseconds(50);
                Storyboard.SetTarget(expandDoubleAnim, LayoutRoot);
                Storyboard.SetTargetProperty(expandDoubleAnim, new PropertyPath(Grid.OpacityProperty));

                _sb_Open = new Storyboard();
                _sb_Open.Children.Add(heightAnim);
                _sb_Open.Children.Add(opacityAnim);
                _sb_Open.Children.Add(visibilityAnim2);
                _sb_Open.Children.Add(visibilityAnim4);
                _sb_Open.Children.Add(visibilityAnim3);
                _sb_Open.Children.Add(expandDoubleAnim);
            }

            ((DoubleAnimation)_sb_Open.Children[0]).To = NatureHeight;
            LayoutRoot.Height = NatureHeight;
            _sb_Open.Begin();
		}

        public override void DismissAnim(bool clearItemsAtClose)
        {
            // This goes in a field because the Completed handler is attached only once. The
            // handler must see the flag from the latest call, not the first.
            _clearItemsAtClose = clearItemsAtClose;
            if (_sb_Close == null)
            {
                // magic menu base grid's height animate
                DoubleAnimation heightAnim = new DoubleAnimation();
                // There is no From, so the collapse starts at the current height, including a
                // height held by the open storyboard.
                heightAnim.To = 0;
                heightAnim.Duration = TimeSpan.FromMilliseconds(100);
                // With Stop, height and opacity go back to their base values when the 100 ms end.
                // Height's base value is the NatureHeight set below.
                heightAnim.FillBehavior = FillBehavior.Stop;
                Storyboard.SetTarget(heightAnim, LayoutRoot);
                Storyboard.SetTargetProperty(heightAnim, new PropertyPath(Grid.HeightProperty));
                LayoutRoot.Height = NatureHeight;

                // magic menu base grid's opaciaty animate
                DoubleAnimation expandDoubleAnim = new DoubleAnimation();
                expandDoubleAnim.To = 0;
                expandDoubleAnim.Duration = TimeSpan.FromMilliseconds(100);
                expandDoubleAnim.FillBehavior = FillBehavior.Stop;
                // This targets the control itself, not LayoutRoot, so the open storyboard's hold
                // on LayoutRoot's opacity is left in place.
                Storyboard.SetTarget(expandDoubleAnim, this);
                Storyboard.SetTargetProperty(expandDoubleAnim, new PropertyPath(Grid.OpacityProperty));

                _sb_Close = new Storyboard();
                _sb_Close.Children.Add(heightAnim);
                _sb_Close.Children.Add(expandDoubleAnim);
                _sb_Close.Completed += delegate
                                           {
                                               // Resetting the selection lets the same item be
                                               // picked after reopening and still raise
                                               // SelectionChanged.
                                               PART_MenuItems.SelectedIndex = -1;
                                               if (_clearItemsAtClose)
                                               {
                                                   // clear all menu items
                                                   MenuItems.Clear();
                                               }
                                               // fire event
                                               OnDismissAnimationCompleted(new DismissAnimationCompletedEventArgs());
                                           };
            }

            // Removing the animations drops the Visible value held by the open storyboard, so the
            // Collapsed value set next shows at once.
            PART_TopGlow.BeginAnimation(Image.VisibilityProperty, null);
            PART_TopGlow.Visibility = Visibility.Collapsed;
            BottomShine.BeginAnimation(Image.VisibilityProperty, null);
            BottomShine.Visibility = Visibility.Collapsed;
            _sb_Close.Begin();
        }
    }
}
#pragma warning restore 1591
