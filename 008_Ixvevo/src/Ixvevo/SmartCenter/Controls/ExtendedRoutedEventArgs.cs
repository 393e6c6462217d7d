/*
 * RoutedEventArgs that carries one extra value of any type in ExtendedArg, alongside the routed
 * event and its source.
 */
using System.Windows;
namespace ixvevo.SmartCenter.Controls {
    public class ExtendedRoutedEventArgs : RoutedEventArgs {
        public ExtendedRoutedEventArgs() {}
        public ExtendedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) {}
        public ExtendedRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) {}

        public object ExtendedArg { get; set; }
    }
}
