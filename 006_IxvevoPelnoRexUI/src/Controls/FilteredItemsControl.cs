using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Ixvevo.PelnoRex.UI.Model;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Items control that wraps its items in FilteredItemContainer and exposes the filter state for
    /// its template to bind to.
    /// </summary>
    public class FilteredItemsControl : ItemsControl
    {
        public static readonly DependencyProperty IsFilteredProperty
            = DependencyProperty.Register(
                "IsFiltered",
                typeof(Boolean),
                typeof(FilteredItemsControl),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty CurrentFilterProperty
            = DependencyProperty.Register(
                "CurrentFilter",
                typeof(SmartletCategory),
                typeof(FilteredItemsControl),
                new FrameworkPropertyMetadata(default(SmartletCategory)));

        public static readonly DependencyProperty FilterDictionaryProperty
            = DependencyProperty.Register(
                "FilterDictionary",
                typeof(IDictionary<SmartletCategory, IList<SmartletContent>>),
                typeof(FilteredItemsControl));

        static FilteredItemsControl()
        {
            UiResources.ApplyDefaultStyle<FilteredItemsControl>();
        }

        public const String ItemsPresenterPartName = "PART_ItemsPresenter";

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a FilteredItemContainer is shown as is. Any other item is
            // wrapped in a new one from GetContainerForItemOverride.
            return item is FilteredItemContainer;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FilteredItemContainer();
        }

        public ItemsPresenter ItemsPresenterPart {get; private set;}

        public ObservableCollection<SmartletCategory> Filters { get; set; }
        
        public FilteredItemsControl()
        {
            Initialized += FilteredItemsControl_Initialized;
        }

        private void FilteredItemsControl_Initialized(object sender, EventArgs e)
        {
            // These run on Initialized, after XAML has set properties. A DataContext given in XAML
            // is overwritten with the control itself, and any Filters set earlier are replaced
            // with an empty collection.
            Filters = new ObservableCollection<SmartletCategory>();
            DataContext = this;
        }

        public override void OnApplyTemplate()
        {
            // The template must contain PART_ItemsPresenter as an ItemsPresenter. A wrong type
            // throws InvalidCastException here; a missing part throws NullReferenceException on
            // the next line.
            ItemsPresenterPart = (ItemsPresenter)GetTemplateChild(ItemsPresenterPartName);
            ItemsPresenterPart.SizeChanged += (s, e) => UpdateExtents();

            UpdateExtents();
        }

        private void UpdateExtents()
        {
            RegionExtents extents = new RegionExtents();
            // Example: a presenter 1200 wide in a control 800 wide gives a box at x = -400 with
            // width 400, so dragging reaches 400 to the left. When the presenter fits, Math.Max
            // gives a zero-width box.
            double maxNegativeHighlightWidth = Math.Max(0, ItemsPresenterPart.ActualWidth - this.ActualWidth);
            extents.BoundingBox = new Rect(-maxNegativeHighlightWidth, 0, maxNegativeHighlightWidth, 0);
            DragRegion.SetExtents(this, extents);
        }

        public bool IsFiltered
        {
            get { return (Boolean)GetValue(IsFilteredProperty); }
            set { SetValue(IsFilteredProperty, value); }
        }

        public SmartletCategory CurrentFilter
        {
            get { return (SmartletCategory)GetValue(CurrentFilterProperty); }
            set { SetValue(CurrentFilterProperty, value); }
        }

        public IDictionary<SmartletCategory, IList<SmartletContent>> FilterDictionary
        {
            get { return (IDictionary<SmartletCategory, IList<SmartletContent>>) GetValue(FilterDictionaryProperty); }
            set { SetValue(FilterDictionaryProperty, value); }
        }
    }
}
