using System.Windows;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// Routed-event data for an alert action; the routed event passed in decides which handlers
    /// receive it.
    /// </summary>
    public class AlertActionEventArgs : RoutedEventArgs
    {
        public TsAction TsAction { get; private set; }
        public AlertActionEventArgs(RoutedEvent alertActionEventEvent, TsAction action)
            : base(alertActionEventEvent)
        {
            TsAction = action;
        }
    }
}
