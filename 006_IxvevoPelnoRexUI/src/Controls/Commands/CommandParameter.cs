using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls.Commands
{
    /// <summary>
    /// Base class for custom command parameters.
    /// </summary>
    /// <typeparam name="TCustomParameter">Type of command-specific parameter object.</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "AS APPROVED PER TECH REVIEW: TP.")]
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "AS APPROVED PER TECH REVIEW: TP.")]
    public class CommandParameter<TCustomParameter>
    {
        /// <summary>
        /// Command-specific custom parameter.
        /// </summary>
        public TCustomParameter CustomParameter { get; private set; }

        /// <summary>
        /// Initializes an instance of CommandParameter.
        /// </summary>
        /// <param name="customParameter">Command-specific custom parameter.</param>
        protected CommandParameter(TCustomParameter customParameter)
        {
            CustomParameter = customParameter;
        }

        /// <summary>
        /// Creates a strongly type CommandParameter instance from a generic Object reference.
        /// </summary>
        /// <param name="parameter">Parameter of generic type Object.</param>
        /// <returns>CommandParameter type cast to specified type.</returns>
        /// <exception cref="InvalidCastException">when the Object type is not the same as the expected type.</exception>
        public static CommandParameter<TCustomParameter> Cast(object parameter)
        {
            // Generic classes are not covariant, so only an exact CommandParameter<object> (or a
            // subclass of it) passes this test. A CommandParameter<string> fails and throws here,
            // even when its value would cast.
            CommandParameter<object> parameterImpl = parameter as CommandParameter<object>;
            if (parameterImpl == null)
            {
                throw new InvalidCastException(String.Format("Failed to case {0} to {1}", parameter == null ? null : parameter.GetType(), typeof(CommandParameter<object>)));
            }

            // The stored value is cast here, so a value that is not a TCustomParameter throws
            // InvalidCastException at this line. The result is a new wrapper, not the instance
            // that was passed in.
            return new CommandParameter<TCustomParameter>((TCustomParameter)parameterImpl.CustomParameter);
        }
    }

    /// <summary>
    /// Subclass of CommandParameter customized to include Event and EventArgs information for use by EventTrigger.
    /// </summary>
    /// <typeparam name="TCustomParameter">Type of command-specific parameter object.</typeparam>
    /// <typeparam name="TEventArgs">Type of RoutedEventArgs that this generic can handle.</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "AS APPROVED PER TECH REVIEW: TP.")]
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "AS APPROVED PER TECH REVIEW: TP.")]
    public class EventCommandParameter<TCustomParameter, TEventArgs>: CommandParameter<TCustomParameter> where TEventArgs: RoutedEventArgs
    {
        /// <summary>
        /// The routed event from an event-based CommandTrigger.  Null if not an event-based trigger.
        /// </summary>
        public RoutedEvent RoutedEvent { get; private set; }

        /// <summary>
        /// Custom EventArgs for a given event handler.
        /// </summary>
        public TEventArgs EventArgs { get; private set; }

        /// <summary>
        /// Initializes an instance of EventCommandParameter.
        /// </summary>
        /// <param name="customParameter">Command-specific custom parameter.</param>
        /// <param name="routedEvent">The routed event from an event-based CommandTrigger.  Null if not an event-based trigger.</param>
        /// <param name="eventArgs">Custom EventArgs for a given event handler.</param>
        public EventCommandParameter(TCustomParameter customParameter, RoutedEvent routedEvent, TEventArgs eventArgs)
            : base(customParameter)
        {
            RoutedEvent = routedEvent;
            EventArgs = eventArgs;
        }

        /// <summary>
        /// Creates a strongly type CommandParameter instance from a generic Object reference.
        /// </summary>
        /// <param name="parameter">Parameter of generic type Object.</param>
        /// <returns>CommandParameter type cast to specified type.</returns>
        /// <exception cref="InvalidCastException">when the Object type is not the same as the expected type.</exception>
        public new static EventCommandParameter<TCustomParameter, TEventArgs> Cast(object parameter)
        {
            // Only EventCommandParameter<object, RoutedEventArgs> passes this test, which is the
            // exact type EventCommandTrigger builds. The same parameter built with any other type
            // arguments throws here.
            EventCommandParameter<object, RoutedEventArgs> parameterImpl = parameter as EventCommandParameter<object, RoutedEventArgs>;
            if (parameterImpl == null)
            {
                throw new InvalidCastException(String.Format("Failed to case {0} to {1}", parameter == null ? null : parameter.GetType(), typeof(EventCommandParameter<object, RoutedEventArgs>)));
            }

            // The custom value and the event args are both cast. A TEventArgs narrower than the
            // args the event actually raised throws InvalidCastException. RoutedEvent is copied as
            // is.
            return new EventCommandParameter<TCustomParameter, TEventArgs>((TCustomParameter)parameterImpl.CustomParameter, parameterImpl.RoutedEvent, (TEventArgs)parameterImpl.EventArgs);
        }
    }
}
