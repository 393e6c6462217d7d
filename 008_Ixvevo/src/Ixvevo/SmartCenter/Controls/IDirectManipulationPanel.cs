namespace ixvevo.SmartCenter.Controls {
    /// <summary>
    /// Scroll contract for panels; internal, so only this assembly implements it.
    /// </summary>
    internal interface IDirectManipulationPanel {
        void ScrollToTop();
        void ScrollToBottom();
    }
}
