using System;
using System.Windows;

namespace ixvevo.SmartCenter.Controls
{
    #region ItemSelectedEventArgs clases

    /// <summary>
    /// Routed Event argument class.
    /// </summary>
    public class ItemSelectedEventArgs : RoutedEventArgs
    {
        #region constructors

        /// <summary>
        /// Assigning RoutedEvent lets these args be raised directly with that event. The item is
        /// stored as given, null included, and cannot change later.
        /// </summary>
        public ItemSelectedEventArgs(RoutedEvent id, Object selectedItem)
        {
            RoutedEvent = id;

            _selectedItem = selectedItem;
        }

        #endregion constructors

        #region public properties

        /// <summary>
        /// The event argument knows which item is selected.
        /// </summary>
        public Object SelectedItem
        {
            get { return _selectedItem; }
        }

        #endregion public properties

        #region private props

        private readonly Object _selectedItem;

        #endregion private props
    }
    #endregion ItemSelectedEventArgs clases
}
