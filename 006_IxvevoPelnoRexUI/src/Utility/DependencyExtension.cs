using System;
using System.Windows;
using System.ComponentModel;

namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// A help class that allows for attaching eventhandlers to changing dependency properties
    /// </summary>
    public static class DependencyExtension
    {
        /// <summary>
        /// The descriptor keeps o and callback subscribed until RemovePropertyChangedHandler is
        /// called with the same object, property and callback. A null property throws.
        /// </summary>
        public static void AddPropertyChangedHandler(this DependencyObject o, DependencyProperty property, EventHandler callback)
        {
            DependencyPropertyDescriptor.FromProperty(property, property.OwnerType).AddValueChanged(o, callback);
        }

        public static void RemovePropertyChangedHandler(this DependencyObject o, DependencyProperty property, EventHandler callback)
        {
            DependencyPropertyDescriptor.FromProperty(property, property.OwnerType).RemoveValueChanged(o, callback);
        }
    }
}
