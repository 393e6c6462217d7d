using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Ixvevo.PelnoRex.UI.Controls.MagicMenu;
using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Model.Messages;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// A canvas tile with pin and unpin buttons and an actions menu. The template must supply the
    /// parts listed here; the more-actions toggle is optional.
    /// </summary>
    [TemplatePart(Name = UnpinnedButtonName, Type = typeof(Button))]
    [TemplatePart(Name = PinnedButtonName, Type = typeof(Button))]
    [TemplatePart(Name = SmartletActionsMenuName, Type = typeof(MainMenu))]
    [TemplatePart(Name = SmartletActionsMenuPopupName, Type = typeof(MagicMenuPopup))]
    
    public class Smartlet : TouchCanvasItemBase
    {
        #region Template Part Names
        
        private const string UnpinnedButtonName = "PART_UnpinnedButton";
        private const string PinnedButtonName = "PART_PinnedButton";
        private const string MoreActionsButtonName = "PART_MoreActionsButton";
        private const string SmartletActionsMenuPopupName = "PART_SmartletActionsMenuPopup";
        private const string SmartletActionsMenuName = "PART_SmartletActionsMenu";
        
        #endregion //Template Part Names

        private Button _unpinnedButton;
        private Button _pinnedButton;
        private ToggleButton _moreActionsButton;
        public MagicMenuPopup SmartletActionsMenuPopup;
        public MainMenu SmartletActionsMenu;
	    private TouchCanvasItemContainer _container;
	    
        static Smartlet()
        {
            UiResources.ApplyDefaultStyle<Smartlet>();
        }
        
        #region Private Methods
        
        /// <summary>
        /// Throws InvalidOperationException when a required part is missing. Content is checked as
        /// well, in InitializeContent, before any menu items are built.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _unpinnedButton = GetTemplateChild(UnpinnedButtonName) as Button;
            if (_unpinnedButton == null)
            {
                throw new InvalidOperationException("PART_UnpinnedButton is not found!");
            }
            _unpinnedButton.Click += (s, e) => PinItself();

            _pinnedButton = GetTemplateChild(PinnedButtonName) as Button;
            if (_pinnedButton == null)
            {
                throw new InvalidOperationException("PART_PinnedButton is not found!");
            }
            _pinnedButton.Click += (s, e) => UnpinItself();

            _moreActionsButton = GetTemplateChild(MoreActionsButtonName) as ToggleButton;
            if (_moreActionsButton != null)
            {
                _moreActionsButton.Click += (s, e) => ShowActionMenu();

            }

            SmartletActionsMenuPopup = GetTemplateChild(SmartletActionsMenuPopupName) as MagicMenuPopup;

            if (SmartletActionsMenuPopup == null)
            {
                throw new InvalidOperationException("PART_SmartletActionsMenuPopup is not found!");
            }

            SmartletActionsMenu = GetTemplateChild(SmartletActionsMenuName) as MainMenu;

            if (SmartletActionsMenu == null)
            {
                throw new InvalidOperationException("PART_SmartletActionsMenu is not found!");
            }
            
            InitializeContent();

	        // Cached for the drag-region updates in UpdateStates and OnTopExtentsChanged.
	        _container = this.TryFindParent<TouchCanvasItemContainer>();
            
            var smartlet = Content as SmartletContent;
            if (smartlet != null)
            {
                if (smartlet.SmartletStrategy is MediaSmartlet.GraffitiSmartletStrategy)
                {
	                smartlet.TopChromeOnly = true;
                }
	            
                //Events
	            smartlet.OnCanvasItemActionRequest -= SmartletOnCanvasItemActionRequest;
	            smartlet.OnCanvasItemActionRequest += SmartletOnCanvasItemActionRequest;

                if (smartlet.Actions != null)
                {
                    foreach (TsAction action in smartlet.Actions)
                    {
                        // Actions with no display text fall back to the str_Launch resource.
                        var mitem = new MagicMenuItem
                        {
                            Text = String.IsNullOrEmpty(action.DisplayText) ? (string)Application.Current.Resources["str_Launch"] : action.DisplayText,
                            ObjectContext = action
                        };
                        SmartletActionsMenu.MenuItems.Add(mitem);
                    }
                }
                // Always appended after the content's own actions. Its JustClose task is raised as
                // Remove when selected. Graffiti content gets the delete label and a fixed AppId;
                // everything else gets the remove label and an empty AppId.
                TsAction tsAction = new TsAction();
                tsAction.AppId = smartlet.Category == SmartletCategory.Graffiti ? "D4AADD68-05A4-48A3-BE7B-A726B28CDCCD" : string.Empty;
                tsAction.DisplayText = smartlet.Category == SmartletCategory.Graffiti ? (string)Application.Current.Resources["str_delete"] : (string)Application.Current.Resources["str_Remove"];
                tsAction.Task = TsTask.JustClose;
                tsAction.Type = ActionType.Internal;
                var reportitem = new MagicMenuItem
                {
                    Text = tsAction.DisplayText,
                    ObjectContext = tsAction
                };
                SmartletActionsMenu.MenuItems.Add(reportitem);
            }

            SmartletActionsMenu.MagicMenuSelected += SmartletActionsMenu_MagicMenuSelected;

            // WPF tries the returned placements in order. Right is tried first and left is the
            // fallback. With target width 300 the popup sits at x = 285. With popup width 200 the
            // left placement is x = -185.
            SmartletActionsMenuPopup.Popup.CustomPopupPlacementCallback = CustomPopupPlacement;

            UpdateStates(false);
        }

        private CustomPopupPlacement[] CustomPopupPlacement(Size popupsize, Size targetsize, Point offset)
        {
            CustomPopupPlacement right = new CustomPopupPlacement(new Point(targetsize.Width - 15, 0), PopupPrimaryAxis.None);            
            CustomPopupPlacement left = new CustomPopupPlacement(new Point(-popupsize.Width + 15, 0), PopupPrimaryAxis.None);     
            CustomPopupPlacement[] ttplaces = new[] { right, left };
            return ttplaces;
        }

        /// <summary>
        /// Items without a TsAction and content that is not a SmartletContent are ignored, as are
        /// tasks other than JustClose, Launch and Open.
        /// </summary>
        private void SmartletActionsMenu_MagicMenuSelected(object sender, MagicMenuSelectedEventArgs e)
        {
            var action = e.MenuItem.ObjectContext as TsAction;
            var content = Content as SmartletContent;
            if (content == null || action == null)
            {
                return;
            }

            switch (action.Task)
            {
                case TsTask.JustClose:
                    RaiseCanvasItemBaseActionEvent(content, CanvasItemActionType.Remove, action);
                    break;
                case TsTask.Launch:
                case TsTask.Open:
                    RaiseCanvasItemBaseActionEvent(content, CanvasItemActionType.Action, action);
                    break;
            }
        }

        private void ShowActionMenu()
        {
	        // The bubbling ActionMenuRequest is raised before the popup opens, so ancestors see
	        // the request first. Nothing happens while the popup is already open.
	        if(!SmartletActionsMenuPopup.Popup.IsOpen) {
				var arg = new ActionMenuRequestEventArgs(ActionMenuRequestEvent, Content) {Source = this};
				RaiseEvent(arg);
				SmartletActionsMenuPopup.ToggleMenu(false);
	        }
        }

        private void SmartletOnCanvasItemActionRequest(ICanvasItem sender, CanvasItemActionType actionType, Object args)
        {
            RaiseCanvasItemBaseActionEvent(sender, actionType, args);
        }

        private void InitializeContent()
        {
            var parallaxContent = Content as SmartletContent;
            if (parallaxContent == null)
            {
                throw new InvalidOperationException("Smartlet Content must be an instance of SmartletContent class!");
            }

            //If the content has the flag to activate after a delay, satisfy it here.
            if (parallaxContent.ActivateAfterInitialized)
            {
                // Activation runs once, 500 ms later. The timer stops on its first tick, and the
                // flag is cleared at once so a later template application does not schedule it
                // again.
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    ActivateItem();
                };
                timer.Start();
                parallaxContent.ActivateAfterInitialized = false; //Satisfy the flag.
            }
        }

        /// <summary>
        /// Listeners get the Remove event with null args before the content removes itself.
        /// </summary>
        public void Close()
        {
            var content = Content as SmartletContent;
            if (content != null)
            {
                RaiseCanvasItemBaseActionEvent(content, CanvasItemActionType.Remove, null);
                content.Remove();
            }
        }

        protected override void OnIsActiveChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsActiveChanged(e);
            UpdateStates(false);
        }

        /// <summary>
        /// Does nothing when the item is already unpinned.
        /// </summary>
        private void UnpinItself()
        {
            bool itemIsPinned = GetItemIsPinned();
            if (itemIsPinned)
            {
                SetItemIsPinned(!itemIsPinned);
                UpdateStates(false);
            }
        }

        /// <summary>
        /// Does nothing when the item is already pinned.
        /// </summary>
        private void PinItself()
        {
            bool itemIsPinned = GetItemIsPinned();
            if (!itemIsPinned)
            {
                SetItemIsPinned(!itemIsPinned);
                UpdateStates(false);
            }
        }
        
        /// <summary>
        /// Maps pinned and IsActive onto four visual states. Only the unpinned branches touch the
        /// drag region: the active one animates it in and the inactive one clears it. GoToState
        /// exceptions are swallowed.
        /// </summary>
        private void UpdateStates(bool useTransitions)
        {
            bool isPinned = GetItemIsPinned();

            if (isPinned)
            {
                try
                {

                    if (IsActive)
                    {
                        VisualStateManager.GoToState(this, PinnedString, useTransitions);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, Inactive_PinnedString, useTransitions);
                    }
                }
                catch
                {
                    //ignore during startup, sometimes not in a visual tree...
                }
            }
            else
            {
                if (IsActive)
                {
                    try
                    {
                        VisualStateManager.GoToState(this, ActiveString, useTransitions);
                    }
                    catch
                    {
                        //ignore during startup, sometimes not in a visual tree...
                    }

                    SetActionButtonState(useTransitions);

                    // Every animation frame changes TopExtents, which rebuilds the drag region
                    // through OnTopExtentsChanged. A DecelerationRatio of 1 makes the motion slow
                    // to a stop at 145.
                    var anim = new DoubleAnimation
                    {
                        From = 0,
                        To = 145,
                        Duration = TimeSpan.FromMilliseconds(500),
                        DecelerationRatio = 1

                    };
                    Storyboard.SetTarget(anim, this);
                    Storyboard.SetTargetProperty(anim, new PropertyPath(TopExtentsProperty));

                    var s = new Storyboard { Children = { anim } };
	                s.Begin();

                }
                else
                {
					// UnsetValue removes the extents set by OnTopExtentsChanged.
					DragRegion.SetExtents(_container, DependencyProperty.UnsetValue);
                    try
                    {
                        VisualStateManager.GoToState(this, InactiveString, useTransitions);
                    }
                    catch
                    {
                        //ignore during startup, sometimes not in a visual tree...
                    }
                }
            }
        }

        public double TopExtents
        {
            get { return (double) GetValue(TopExtentsProperty); }
            set { SetValue(TopExtentsProperty, value); }
        }
		/// <summary>
		/// The default value is 0, since the metadata gives only a change callback.
		/// </summary>
		public static readonly DependencyProperty TopExtentsProperty =
			DependencyProperty.Register("TopExtents", typeof (double), typeof (Smartlet),
			                            new FrameworkPropertyMetadata(OnTopExtentsChanged));

		private static void OnTopExtentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Smartlet)d).OnTopExtentsChanged(e);
		}
		protected virtual void OnTopExtentsChanged(DependencyPropertyChangedEventArgs e)
		{
			var regionExtents = new RegionExtents();
			double newValue = (double) e.NewValue;

			// For example, newValue 145 gives 800 - 55 = 745, and newValue 0 gives 890.
			double bottomVal = 800 - (newValue - 90);

			// Rect takes x, y, width and height: the region starts at newValue, is bottomVal high
			// and is unbounded horizontally.
			regionExtents.BoundingBox = new Rect(double.NegativeInfinity, newValue, double.PositiveInfinity, bottomVal);
			DragRegion.SetExtents(_container, regionExtents);
		}

        private void SetActionButtonState(bool useTransitions)
        {
        }

        #endregion //Private Methods

        #region Private Properties

        private bool GetItemIsPinned()
        {
            // The container is looked up on every call rather than read from _container.
            return TouchCanvasItemsHost.GetItemIsPinned(this.TryFindParent<TouchCanvasItemContainer>());
        }

        private void SetItemIsPinned(bool isPinned)
        {
            TouchCanvasItemsHost.SetItemIsPinned(this.TryFindParent<TouchCanvasItemContainer>(), isPinned);
        }

        #endregion //Private Properties

        private void GetActionState()
        {
        }
	    #region ActionMenu Event
		public delegate void ActionMenuRequestEventHandler(object sender, ActionMenuRequestEventArgs e);

		public static readonly RoutedEvent ActionMenuRequestEvent =
		   EventManager.RegisterRoutedEvent("ActionMenuRequest", RoutingStrategy.Bubble, typeof(ActionMenuRequestEventHandler), typeof(Smartlet));

        public event RoutedEventHandler ActionMenuRequest
		{
			add { AddHandler(ActionMenuRequestEvent, value); }
			remove { RemoveHandler(ActionMenuRequestEvent, value); }
        }
		#endregion //ActionMenu Event
    }

	public class ActionMenuRequestEventArgs : RoutedEventArgs
	{
		public object SmartletContent { get; private set; }

		/// <summary>
		/// Source is not set here; ShowActionMenu sets it to the smartlet.
		/// </summary>
		public ActionMenuRequestEventArgs(RoutedEvent id, object smartlet) 
		{
			RoutedEvent = id;
			SmartletContent = smartlet;
		}
	}
}
