using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// Notifies of property changes.
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        #region Types and Data

        /// <summary>
        /// Held weakly so that watching a property does not keep its owner alive.
        /// </summary>
        private readonly WeakReference _propertySource;

        #endregion // Types and Data

        #region Interface

        /// <summary>
        /// Event raised when the target property changes.
        /// </summary>
        public event DependencyPropertyChangedEventHandler ValueChanged;

        /// <summary>
        /// Source of the property being listened to.
        /// </summary>
        public DependencyObject PropertySource
        {
            get
            {
                try
                {
                    // Gives null once the owner has been collected, including when collection
                    // happens between the IsAlive check and the Target read.
                    return (_propertySource.IsAlive) ? _propertySource.Target as DependencyObject : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Constructs the class instance.
        /// </summary>
        /// <param name="propertySource">The property's owner.</param>
        /// <param name="path">The name of the property to monitor.</param>
        public PropertyChangeNotifier(DependencyObject propertySource, string path)
            : this(propertySource, new PropertyPath(path))
        {
        }

        /// <summary>
        /// Constructs the class instance.
        /// </summary>
        /// <param name="propertySource">The property's owner.</param>
        /// <param name="property">The property to monitor.</param>
        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
            : this(propertySource, new PropertyPath(property))
        {
        }

        /// <summary>
        /// Constructs the class instance.
        /// </summary>
        /// <param name="propertySource">The property's owner.</param>
        /// <param name="property">The property to monitor.</param>
        public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
        {
            if (propertySource == null)
            {
                throw new ArgumentNullException("propertySource");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            _propertySource = new WeakReference(propertySource);

            Binding binding = new Binding()
            {
                Path = property,
                Mode = BindingMode.OneWay,
                Source = propertySource
            };

            // Binding the watched property onto Value routes each change through
            // OnPropertyChanged. The first value arrives here, before any handler can be attached,
            // so that value raises no ValueChanged.
            BindingOperations.SetBinding(this, PropertyChangeNotifier.ValueProperty, binding);
        }

        /// <summary>
        /// Clears the binding.
        /// </summary>
        public void Dispose()
        {
            // Value falls back to its default of null. If it held something else, attached
            // handlers get one last change to null.
            BindingOperations.ClearBinding(this, PropertyChangeNotifier.ValueProperty);
        }

        /// <summary>
        /// Value of the property being changed.
        /// </summary>
        [Category("Behavior")]
        [Bindable(true)]
        [Description("Returns/sets the value of the property")]
        public object Value
        {
            get { return (object)GetValue(PropertyChangeNotifier.ValueProperty); }
            // Assigning a value replaces the OneWay binding, and later changes in the owner stop
            // arriving.
            set { SetValue(PropertyChangeNotifier.ValueProperty, value); }
        }

        /// <summary>
        /// Store the Source of the dependency proprty change.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier), new FrameworkPropertyMetadata(null, OnPropertyChanged));

        #endregion Interface

        #region Privates

        // this is where notificaitons are raised
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyChangeNotifier pcn = (PropertyChangeNotifier)d;

            if (pcn.ValueChanged != null)
            {
                // The sender is this notifier, not the watched object. e carries the old and new
                // values.
                pcn.ValueChanged(pcn, e);
            }
        }


        #endregion Privates
    }
}
