using System;
using System.Windows;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Selection args that also record which kind of user input caused the change.
    /// </summary>
    public class DirectSelectionChangedEventArgs : RoutedEventArgs
    {
        private readonly UserInputType _inputType;
        private readonly Object _selectedItem;

        /// <summary>
        /// Without an input type, InputType falls back to UserInputType.Undefined.
        /// </summary>
        public DirectSelectionChangedEventArgs(RoutedEvent id, Object selectedItem)
            : this(id, selectedItem, UserInputType.Undefined)
        {
        }

        public DirectSelectionChangedEventArgs(RoutedEvent id, Object selectedItem, UserInputType inputType)
        {
            RoutedEvent = id;
            _selectedItem = selectedItem;
            _inputType = inputType;
        }

        public Object SelectedItem
        {
            get { return _selectedItem; }
        }

        public UserInputType InputType
        {
            get { return _inputType; }
        }

    }
}
