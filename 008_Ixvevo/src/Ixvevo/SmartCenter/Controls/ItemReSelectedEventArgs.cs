using System;
using System.Windows;

namespace ixvevo.SmartCenter.Controls
{
    #region ItemReSelectedEventArgs clases

    /// <summary>
    /// Routed Event argument class.
    /// </summary>
    public class ItemReSelectedEventArgs : RoutedEventArgs
    {
        #region constructors

        /// <summary>
        /// Assigning RoutedEvent lets these args be raised directly with that event. The item is
        /// stored as given, null included, and is fixed afterwards.
        /// </summary>
        public ItemReSelectedEventArgs(RoutedEvent id, Object reSelectedItem)
        {
            RoutedEvent = id;

            _reSelectedItem = reSelectedItem;
        }

        #endregion constructors

        #region public properties

        /// <summary>
        /// The event argument knows which item is reselected.
        /// </summary>
        public Object ReSelectedItem
        {
            get { return _reSelectedItem; }
        }

        #endregion public properties

        #region private props

        private readonly Object _reSelectedItem;

        #endregion private props
    }
    #endregion ItemReSelectedEventArgs clases
}
