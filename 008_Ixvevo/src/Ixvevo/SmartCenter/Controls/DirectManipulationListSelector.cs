using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Each item gets a ListBoxItem container. Taps select, movement beyond MovementThreshold
    /// cancels the tap, and the wheel steps the selection.
    /// </summary>
    public class DirectManipulationListSelector : ItemsControl
    {
        private bool _moved;
        private object _potentialSelectedItem;
        private Point _startPosition;
        private UserInputType _userInputType;
        private EventHandler CompositionTarget_RenderingHandler;

        public event DirectSelectionChangedEventHandler DirectSelectionChanged
        {
            add { AddHandler(DirectSelectionChangedEvent, value); }
            remove { RemoveHandler(DirectSelectionChangedEvent, value); }
        }

        public DirectManipulationListSelector()
        {
            PreviewMouseLeftButtonDown += DirectManipulationListSelector_MouseLeftButtonDown;
            PreviewMouseLeftButtonUp += DirectManipulationListSelector_MouseLeftButtonUp;
            MouseWheel += DirectManipulationListSelector_MouseWheel;

            CompositionTarget_RenderingHandler = CompositionTarget_Rendering;

            Loaded += DirectManipulationListSelector_Loaded;
            Unloaded += DirectManipulationListSelector_Unloaded;
        }

        public bool SelectedIndexChangeWraps
        {
            get { return ((bool) this.GetValue(SelectedIndexChangeWrapsProperty)); }
            set { this.SetValue(SelectedIndexChangeWrapsProperty, value); }
        }

        public double MovementThreshold
        {
            get { return ((double) this.GetValue(MovementThresholdProperty)); }
            set { this.SetValue(MovementThresholdProperty, value); }
        }

        public object SelectedItem
        {
            get { return (this.GetValue(SelectedItemProperty)); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int) this.GetValue(SelectedIndexProperty); }
            set { this.SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Stops per-press frame polling. The handlers attached in the constructor stay attached,
        /// so the control works again when it is shown again.
        /// </summary>
        private void DirectManipulationListSelector_Unloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;

            if (_potentialSelectedItem != null)
            {
                _potentialSelectedItem = null;
            }
        }

        private void DirectManipulationListSelector_Loaded(object sender, RoutedEventArgs e)
        {
            SetSelectedIndex();
        }

        private void DirectManipulationListSelector_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta steps up. At the first item, or with nothing selected (-1), it
            // jumps to the last item when wrapping and otherwise to the first.
            if (e.Delta > 0 && SelectedIndex > 0)
            {
                SelectedIndexAdd(-1, UserInputType.MouseWheel);
            }
            else if (e.Delta > 0)
            {
                if (SelectedIndexChangeWraps)
                {
                    SetSelectedIndex(Items.Count - 1, UserInputType.MouseWheel);
                }
                else
                {
                    SetSelectedIndex(0, UserInputType.MouseWheel);
                }
            }
            else if (e.Delta < 0 && SelectedIndex < Items.Count - 1)
            {
                SelectedIndexAdd(1, UserInputType.MouseWheel);
            }
            else if (e.Delta < 0)
            {
                // At the last item, wheel down goes to the first item when wrapping and otherwise
                // stays on the last.
                if (SelectedIndexChangeWraps)
                {
                    SetSelectedIndex(0, UserInputType.MouseWheel);
                }
                else
                {
                    SetSelectedIndex(Items.Count - 1, UserInputType.MouseWheel);
                }
            }
        }

        private void SelectedIndexAdd(int delta, UserInputType userInputType)
        {
            // The input type must be stored before SelectedIndex changes, because the change
            // callback copies it into DirectSelectionChanged and then resets it. If the new index
            // equals the current one, no callback runs and the stored type stays until the next
            // real change.
            _userInputType = userInputType; SelectedIndex += delta;
        }

        private void SetSelectedIndex(int value, UserInputType userInputType)
        {
            _userInputType = userInputType; SelectedIndex = value;
        }


        private void DirectManipulationListSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When the items are ListBoxItems themselves, the tapped container is the item.
            if (IsItemItsOwnContainerOverride(e.Source))
            {
                _potentialSelectedItem = e.Source;
            }
            else
            {
                var ic = ItemContainerGenerator.ContainerFromItem(e.Source);
                // These are exact type checks, so subclasses of ListBoxItem or ContentPresenter do
                // not match here.
                if (ic != null && ic.GetType() == typeof(ListBoxItem))
                {
                    _potentialSelectedItem = ((ListBoxItem) ic).Content;
                }
                else
                {
                    var tp = ((FrameworkElement) e.OriginalSource).TemplatedParent;
                    if (tp != null && tp.GetType() == typeof(ContentPresenter))
                    {
                        _potentialSelectedItem = ((ContentPresenter) tp).Content;
                    }
                    else if (tp != null && tp.GetType() == typeof(ListBoxItem))
                    {
                        _potentialSelectedItem = ((ListBoxItem) tp).Content;
                    }
                    else
                    {
                        // With no item resolved, the release raises nothing.
                        _potentialSelectedItem = null;
                    }
                }
            }

            _startPosition = Mouse.GetPosition(this);
            _moved = false;
            // The mouse position is polled every frame only between press and release, and the
            // release removes this subscription.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
        }

        private void DirectManipulationListSelector_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_moved && _potentialSelectedItem != null)
            {
                var clickIndex = Items.IndexOf(_potentialSelectedItem);

                // An item removed from Items between press and release is ignored.
                if (clickIndex >= 0)
                {
                    // This is compared before SetSelectedIndex below. A tap on the item already
                    // selected raises ItemReSelected, then ItemSelected, and no
                    // DirectSelectionChanged because the index does not change.
                    if (SelectedIndex == clickIndex)
                    {
                        var newEvent = new ItemReSelectedEventArgs(ItemReSelectedEvent, _potentialSelectedItem);
                        newEvent.Source = this;
                        RaiseEvent(newEvent);
                    }

                    var itemSelectedEvent = new ItemSelectedEventArgs(ItemSelectedEvent, _potentialSelectedItem);
                    itemSelectedEvent.Source = this;
                    RaiseEvent(itemSelectedEvent);

                    SetSelectedIndex(clickIndex, UserInputType.MouseLeftButtonUp);
                }
            }
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
        }

        /// <summary>
        /// SetSelectedIndex casts every container to ListBoxItem, so containers must stay of this
        /// type.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ListBoxItem);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                return;
            }
            var position = Mouse.GetPosition(this);
            var diff = _startPosition - position;
            // Each axis is tested on its own against the threshold, which defaults to 8. For
            // example, a press at (100,100) and a pointer at (105,109) give a Y difference of 9,
            // which exceeds 8 and marks a drag. _moved stays true until the next press.
            if (Math.Abs(diff.X) > MovementThreshold || Math.Abs(diff.Y) > MovementThreshold)
            {
                // too much movement, don't treat as a click
                _moved = true;
            }
        }

        /// <summary>
        /// Compares by reference with ==, so an equal but distinct object gives -1.
        /// </summary>
        public int IndexOf(object Item)
        {
            var i = 0;
            for (var found = false; !found && i < Items.Count; i++)
            {
                if (Items[i] == Item)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Only generated containers are visited. If the selected index has no container yet, or is
        /// out of range, SelectedItem keeps its old value and no event is raised. Loaded runs this
        /// again once containers exist.
        /// </summary>
        private void SetSelectedIndex()
        {
            for (var i = 0; i < Items.Count; i++)
            {
                var item = (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(i);
                if (item != null)
                {
                    if (i == SelectedIndex)
                    {
                        SelectedItem = item.Content;
                        item.IsSelected = true;
                        var se = new DirectSelectionChangedEventArgs(DirectSelectionChangedEvent, SelectedItem, _userInputType);
                        // Reset right after it is captured, so a later change made in code reports
                        // Undefined.
                        _userInputType = UserInputType.Undefined;
                        se.Source = this;
                        RaiseEvent(se);
                    }
                    else if (item.IsSelected)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DirectManipulationListSelector)d).SetSelectedIndex();
        }

        public static readonly RoutedEvent ItemReSelectedEvent =
            EventManager.RegisterRoutedEvent(
                "ItemReSelected", RoutingStrategy.Bubble, typeof(ItemReSelectedEventHandler), typeof(DirectManipulationListSelector));

        public static readonly RoutedEvent ItemSelectedEvent =
            EventManager.RegisterRoutedEvent(
                "ItemSelected", RoutingStrategy.Bubble, typeof(ItemSelectedEventHandler), typeof(DirectManipulationListSelector));

        public static readonly DependencyProperty MovementThresholdProperty =
            DependencyProperty.Register(
                "MovementThreshold", typeof(double), typeof(DirectManipulationListSelector), new FrameworkPropertyMetadata(8.0));
        
        public static readonly DependencyProperty SelectedIndexChangeWrapsProperty =
            DependencyProperty.Register(
                "SelectedIndexChangeWraps", typeof(bool), typeof(DirectManipulationListSelector), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// -1 means no selection. The callback runs only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(
                "SelectedIndex", typeof(int), typeof(DirectManipulationListSelector),
                new FrameworkPropertyMetadata(-1,
                                              new PropertyChangedCallback(OnSelectedIndexChanged)));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem", typeof(object), typeof(DirectManipulationListSelector));

        public static readonly RoutedEvent DirectSelectionChangedEvent =
            EventManager.RegisterRoutedEvent(
                "DirectSelectionChanged", RoutingStrategy.Bubble, typeof(DirectSelectionChangedEventHandler), typeof(DirectManipulationListSelector));

        public delegate void DirectSelectionChangedEventHandler(object sender, DirectSelectionChangedEventArgs e);

        public delegate void ItemReSelectedEventHandler(object sender, ItemReSelectedEventArgs e);

        public delegate void ItemSelectedEventHandler(object sender, ItemSelectedEventArgs e);

        public event ItemSelectedEventHandler ItemSelected
        {
            add { AddHandler(ItemSelectedEvent, value); }
            remove { RemoveHandler(ItemSelectedEvent, value); }
        }

        public event ItemReSelectedEventHandler ItemReSelected
        {
            add { AddHandler(ItemReSelectedEvent, value); }
            remove { RemoveHandler(ItemReSelectedEvent, value); }
        }

        /// <summary>
        /// Does nothing unless the template has an "ItemHolder" part that implements
        /// IDirectManipulationPanel, which includes any call made before the template is applied.
        /// </summary>
        public void ScrollToTop()
        {
            var dmp = GetTemplateChild("ItemHolder") as IDirectManipulationPanel;
            if (dmp == null) return;
            dmp.ScrollToTop();
        }

        public void ScrollToBottom()
        {
            var dmp = GetTemplateChild("ItemHolder") as IDirectManipulationPanel;
            if (dmp == null) return;
            dmp.ScrollToBottom();
        }
    }
}
