using System;
using System.Windows;
using System.Windows.Controls;
using Ixvevo.PelnoRex.UI.Model;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCanvas
{
    /// <summary>
    /// Base for items on a touch canvas. Clicking an item makes it the host's active item, and
    /// dragging makes it the host's dominant item. Both values are inheritable attached properties
    /// set on the host, so every item below the host reads the same value.
    /// </summary>
    [TemplateVisualState(Name = Inactive_PinnedString, GroupName = CommonStatesString)]
    [TemplateVisualState(Name = InactiveString,        GroupName = CommonStatesString)]
    [TemplateVisualState(Name = ActiveString,          GroupName = CommonStatesString)]
    [TemplateVisualState(Name = PinnedString,          GroupName = CommonStatesString)]
    
    [TemplateVisualState(Name = OneActionString,     GroupName = CommonStatesString)]
    [TemplatePart(Name = CloseButtonString, Type = typeof(Button))]
    
    public abstract class TouchCanvasItemBase : ContentControl
    {
        #region Template Elements

        /// <summary>
        /// This part is optional. Without it, CloseButtonClicked is never called.
        /// </summary>
        private const string CloseButtonString = "PART_CloseButton";

        #endregion

        #region Visual States & Groups

        private const string CommonStatesString = "CommonStates";
        private const string ActionButtonStatesString = "ActionButtonStates";

        protected const string ActiveString            = "Active";
        protected const string InactiveString          = "Inactive";
        protected const string PinnedString            = "Pinned";
        protected const string Inactive_PinnedString   = "Inactive_Pinned";

        protected const string OneActionString         = "OneAction";
        protected const string MoreActionsString       = "MoreActions";
        protected const string NoActionString          = "NoAction";
        #endregion Visual States & Groups

        /// <summary>
        /// This value inherits, so an item finds its host by reading its own value.
        /// </summary>
        public static readonly DependencyProperty TouchCanvasItemsHostProperty =
            DependencyProperty.RegisterAttached("TouchCanvasItemsHost", typeof(DependencyObject), typeof(TouchCanvasItemBase),
                                                new FrameworkPropertyMetadata((DependencyObject)null, FrameworkPropertyMetadataOptions.Inherits));

        public static DependencyObject GetTouchCanvasItemsHost(DependencyObject dObj)
        {
            return (DependencyObject) dObj.GetValue(TouchCanvasItemsHostProperty);
        }

        public static void SetTouchCanvasItemsHost(DependencyObject dObj, DependencyObject value)
        {
            dObj.SetValue(TouchCanvasItemsHostProperty, value);
        }

        public static readonly DependencyProperty IsCanvasItemsHostProperty =
            DependencyProperty.RegisterAttached("IsCanvasItemsHost", typeof(bool), typeof(TouchCanvasItemBase),
                new FrameworkPropertyMetadata(false, IsCanvasItemsHostPropertyChanged));

        private static void IsCanvasItemsHostPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // The host records itself here, and inheritance carries that value down to every
                // item inside it.
                d.SetValue(TouchCanvasItemsHostProperty, d);

                // Both handlers capture this variable. The down handler stores the position, and
                // the up handler compares against it.
                Point mouseDownPosition = new Point();

                var element = d as FrameworkElement;
                if (element != null)
                {
                    MouseButtonEventHandler eventHandlerDown =
                            (s1, e1) =>
                                {
                                    mouseDownPosition = e1.GetPosition(element);
                                };

                    MouseButtonEventHandler eventHandlerUp =
                            (s1, e1) =>
                            {
                                TouchCanvasItemBase item = ((FrameworkElement)e1.OriginalSource)
                                                                    .TryFindParent<TouchCanvasItemBase>();
                                // Only a release outside any item, near where the press began,
                                // clears the active item. A pan or drag across the empty canvas
                                // leaves the selection as it was.
                                if (item == null &&
                                        mouseDownPosition.IsCloseTo(e1.GetPosition(element)))
                                {
                                    var activeItem = GetActiveItem(element);
                                    if (activeItem != null)
                                    {
                                        activeItem.IsActive = false;
                                    }

                                    SetActiveItem(element, null);
                                }
                            };

                    // The preview event records the press even when a child handles the down
                    // event. Item releases never reach the up handlers, because items mark them
                    // handled.
                    element.PreviewMouseLeftButtonDown += eventHandlerDown;
                    element.PreviewMouseRightButtonDown += eventHandlerDown;

                    element.MouseLeftButtonUp += eventHandlerUp;
                    element.MouseRightButtonUp += eventHandlerUp;
                }
            }

            d.SetValue(IsCanvasItemsHostProperty, DependencyProperty.UnsetValue);
        }

        public static bool GetIsCanvasItemsHost(DependencyObject dObj)
        {
            return (bool)dObj.GetValue(IsCanvasItemsHostProperty);
        }

        public static void SetIsCanvasItemsHost(DependencyObject dObj, bool value)
        {
            dObj.SetValue(IsCanvasItemsHostProperty, value);
        }

        private TouchCanvasItemsHost _itemsHost;
        /// <summary>
        /// Provides access to current item host
        /// </summary>
        public TouchCanvasItemsHost ItemsHost
        {
            get
            {
                // Only a found host is cached. A null result is searched again on the next access,
                // and a cached host is kept even if the item later moves elsewhere.
                return _itemsHost ?? (_itemsHost = this.TryFindParent<TouchCanvasItemsHost>());
            }
        }

        #region IsBeingDragged

        public static readonly DependencyProperty IsBeingDraggedProperty =
            DependencyProperty.Register("IsBeingDragged", typeof(bool), typeof(TouchCanvasItemBase),
                                        new FrameworkPropertyMetadata((bool)false, OnIsBeingDraggedChanged));

        public bool IsBeingDragged
        {
            get { return (bool)GetValue(IsBeingDraggedProperty); }
            set { SetValue(IsBeingDraggedProperty, value); }
        }

        private static void OnIsBeingDraggedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TouchCanvasItemBase)d).OnIsBeingDraggedChanged(e);
        }

        /// <summary>
        /// Event Sink
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnIsBeingDraggedChanged(DependencyPropertyChangedEventArgs e)
        {
            var isDragging = (bool)e.NewValue;

            // Starting a drag makes this item dominant on the host. Ending any drag clears the
            // dominant item, whichever item it is.
            if (GetTouchCanvasItemsHost(this) != null)
            {
                SetDominantItem(GetTouchCanvasItemsHost(this), (isDragging) ? this : null);
            }
        }

        #endregion

        #region DominantItem

        public static readonly DependencyProperty DominantItemProperty =
            DependencyProperty.RegisterAttached("DominantItem", typeof(TouchCanvasItemBase), typeof(TouchCanvasItemBase),
                                        new FrameworkPropertyMetadata((TouchCanvasItemBase)null, FrameworkPropertyMetadataOptions.Inherits));

        public static TouchCanvasItemBase GetDominantItem(DependencyObject d)
        {
            return (TouchCanvasItemBase)d.GetValue(DominantItemProperty);
        }

        public static void SetDominantItem(DependencyObject d, TouchCanvasItemBase value)
        {
            d.SetValue(DominantItemProperty, value);
        }

        /// <summary>
        /// DominantItem inherits, so every item under the host receives this notification when the
        /// host's value changes.
        /// </summary>
        private void DominantItemChanged(object sender, EventArgs e)
        {
            var item = GetDominantItem(this);
            OnDominantItemChanged(item);
        }

        /// <summary>
        /// Event Sink
        /// </summary>
        /// <param name="item"></param>
        protected virtual void OnDominantItemChanged(TouchCanvasItemBase item)
        {
        }

        #endregion

        #region ActiveItem

        public static readonly DependencyProperty ActiveItemProperty =
                DependencyProperty.RegisterAttached("ActiveItem", typeof(TouchCanvasItemBase), typeof(TouchCanvasItemBase),
                                            new FrameworkPropertyMetadata((TouchCanvasItemBase)null,
                                                FrameworkPropertyMetadataOptions.Inherits,
                                                    new PropertyChangedCallback(ActiveItemPropertyChanged)));

        /// <summary>
        /// The host itself is not an item, so only items under it reach the virtual sink.
        /// </summary>
        private static void ActiveItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as TouchCanvasItemBase;
            if (item != null)
            {
                item.OnActiveItemChanged(e);
            }
        }

        /// <summary>
        /// Event Sink
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnActiveItemChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets a reference to the active item
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static TouchCanvasItemBase GetActiveItem(DependencyObject d)
        {
            // A null object yields null here, and SetActiveItem ignores a null object.
            return (d != null) ? (TouchCanvasItemBase)d.GetValue(ActiveItemProperty) : null;
        }

        /// <summary>
        /// Sets the active item that the items were share
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        public static void SetActiveItem(DependencyObject d, TouchCanvasItemBase value)
        {
            if (d != null)
            {
                d.SetValue(ActiveItemProperty, value);
            }
        }

        #endregion ActiveItem

        #region IsActive

        /// <summary>
        /// This value inherits, so an item nested inside another takes the outer item's value
        /// unless it is set locally.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(TouchCanvasItemBase),
                                        new FrameworkPropertyMetadata((bool)false, FrameworkPropertyMetadataOptions.Inherits, OnIsActiveChanged));

        /// <summary>
        /// Gets/Sets the IsActive property
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TouchCanvasItemBase)d).OnIsActiveChanged(e);
        }

        /// <summary>
        /// Event sink for IsActive property
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnIsActiveChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        private Button _closeButton;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // A missing part, or one that is not a Button, leaves this field null.
            _closeButton = this.GetTemplateChild(CloseButtonString) as Button;
            if (_closeButton != null)
            {
                _closeButton.Click += (s, e) => CloseButtonClicked();
            }
        }

        protected virtual void CloseButtonClicked()
        {
            
        }

        protected TouchCanvasItemBase()
        {
            // The handler is registered in the constructor, so no dominant-item change is missed.
            this.AddPropertyChangedHandler(DominantItemProperty, DominantItemChanged);

            // The item is rendered once to a bitmap, which keeps moves and animations from
            // re-rendering its content.
            CacheMode = new BitmapCache();

            // Marking the release handled keeps it from bubbling to the host's release handler,
            // which would clear the item just activated.
            MouseButtonEventHandler eventHandler =
                (s, e) =>
                {
                    ActivateItem();
                    OnClick();
                    e.Handled = true;
                };
            this.MouseLeftButtonUp += eventHandler;
            this.MouseRightButtonUp += eventHandler;
        }

        /// <summary>
        /// The previous item is cleared first, then the host's active item is set, then the
        /// directive is raised, and IsActive is set last. Without a host, nothing becomes active.
        /// </summary>
        public void ActivateItem()
        {

            var oldItem = GetActiveItem(this);
            // The check against this stops a second click on the active item from switching it off
            // and on again.
            if(oldItem!=null && oldItem!=this)
                oldItem.IsActive = false;

            DependencyObject host = GetTouchCanvasItemsHost(this);
            if (host != null)
            {
                SetActiveItem(host, this);

                var canvasItem = Content as ICanvasItem;
                if (canvasItem != null)
                {
                    // This is raised before IsActive is set, so handlers of a newly activated item
                    // still see IsActive as false. It is raised only when the content implements
                    // ICanvasItem.
                    RaiseCanvasItemBaseActionEvent(canvasItem, CanvasItemActionType.Directive, true);
                }

                IsActive = true;
            }
        }

        #region Click

        public event EventHandler Click;

        protected virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }

        #endregion

        #region CanvasItemBaseAction

        /// <summary>
        /// The event bubbles, so a single handler on a host or shell sees actions from every item
        /// below it.
        /// </summary>
        public static readonly RoutedEvent CanvasItemBaseActionEvent =
            EventManager.RegisterRoutedEvent("CanvasItemBaseAction", RoutingStrategy.Bubble,
                                typeof(CanvasItemBaseActionEventHandler), typeof(TouchCanvasItemBase));

        public event CanvasItemBaseActionEventHandler CanvasItemBaseAction
        {
            add { AddHandler(CanvasItemBaseActionEvent, value); }
            remove { RemoveHandler(CanvasItemBaseActionEvent, value); }
        }

        protected void RaiseCanvasItemBaseActionEvent(ICanvasItem canvasItem, CanvasItemActionType actionType, object args)
        {
            var newEventArgs =
                    new CanvasItemBaseActionEventArgs(CanvasItemBaseActionEvent, canvasItem, actionType, args);

            RaiseEvent(newEventArgs);
        }

        #endregion
    }
}
