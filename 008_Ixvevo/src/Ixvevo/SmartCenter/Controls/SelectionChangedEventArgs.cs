/*
 * Routed event data carrying the newly selected item and the kind of user input behind the
 * selection, both fixed at construction. Inside this namespace the name takes precedence over the
 * WPF class of the same name.
 */
using System.Windows;

namespace ixvevo.SmartCenter.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        #region Private Members
        private readonly UserInputType _inputType;
        private readonly object _selectedItem;
        #endregion

        #region Public API
        /// <summary>
        /// The input type defaults to UserInputType.Undefined.
        /// </summary>
        public SelectionChangedEventArgs(RoutedEvent id, object selectedItem)
            : this(id, selectedItem, UserInputType.Undefined)
        { }
        public SelectionChangedEventArgs(RoutedEvent id, object selectedItem, UserInputType inputType)
        {
            RoutedEvent = id;
            _selectedItem = selectedItem;
            _inputType = inputType;
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
        }

        public UserInputType InputType
        {
            get { return _inputType; }
        }
        #endregion
    }
}
