using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// The view a hosted application is in: on the canvas (Passive, the shrunk Minimized tile or
    /// the Wide tile), in Large view over the whole screen below the anchor bar, or Close when it
    /// is to be closed.
    /// </summary>
    public enum ApplicationChromeState
    {
        Passive,
        Minimized,
        Wide,
        Large,
        Close
    }

    public delegate void ApplicationModeChangedEventHandler(object sender, ApplicationModeChangedEventArgs args);

    /// <summary>
    /// Raised by an ApplicationChrome whose state changed; OriginalSource is that chrome.
    /// </summary>
    public class ApplicationModeChangedEventArgs : RoutedEventArgs
    {
        public ApplicationModeChangedEventArgs(RoutedEvent routedEvent, ApplicationChromeState oldState, ApplicationChromeState currentState)
            : base(routedEvent)
        {
            OldState = oldState;
            CurrentState = currentState;
        }

        public ApplicationChromeState OldState { get; private set; }

        public ApplicationChromeState CurrentState { get; private set; }
    }
}
