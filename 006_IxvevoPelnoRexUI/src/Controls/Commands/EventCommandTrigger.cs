using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls.Commands
{
    /// <summary>
    /// Custom CommandTrigger implementation that listens for routed and attached events.
    /// </summary>
    public sealed class EventCommandTrigger : CommandTrigger
    {
        /// <summary>
        /// DependencyProperty that identifies the RoutedEvent to listen for.
        /// </summary>
        public static readonly DependencyProperty RoutedEventProperty = DependencyProperty.Register(
            "RoutedEvent", 
            typeof(RoutedEvent), 
            typeof(EventCommandTrigger),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Dependency property getter and setter maps to DependencyObject.GetValue(DependencyProperty) and 
        /// DependencyObject.SetValue(DependencyProperty).  Getter r/setter identifesi the RoutedEvent to listen for.
        /// </summary>
        public RoutedEvent RoutedEvent
        {
            get { return (RoutedEvent)GetValue(RoutedEventProperty); }
            set { SetValue(RoutedEventProperty, value); }
        }

        /// <summary>
        /// Abstract method implemented by this type that creates an instance of EventCommandTrigger.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Freezable cloning and freezing need a fresh instance of the exact derived type.
            // Returning a base type here would break Clone.
            return new EventCommandTrigger();
        }

        /// <summary>
        /// Abstract method implemented by this type that registers the CommandTrigger with the source FrameworkElement.
        /// </summary>
        protected override void InitializeCore(FrameworkElement source)
        {
            // RoutedEvent must be set before this runs, because AddHandler rejects a null routed
            // event. This overload never receives events already marked handled. Each call adds
            // another handler, so initializing twice on the same element runs the command twice
            // per event.
            source.AddHandler(RoutedEvent, new RoutedEventHandler(ExecuteCommand));
        }

        /// <summary>
        /// Method invoked by the WPF binding system whenever an an appropriate event occurs.
        /// </summary>
        /// <param name="sender">Object that owns the event intercepted by this method.</param>
        /// <param name="args">The RoutedEventArgs or a derived type with aggregate data about the event.</param>
        private void ExecuteCommand(object sender, RoutedEventArgs args)
        {
            // The parameter is built as EventCommandParameter<object, RoutedEventArgs>, the one
            // type its Cast accepts.
            CommandParameter<object> parameter = new EventCommandParameter<object, RoutedEventArgs>(CustomParameter, RoutedEvent, args);
            this.ExecuteCommand(parameter);
        }
    }
}
