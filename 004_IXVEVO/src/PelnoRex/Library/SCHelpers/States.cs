using System;

namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    /// <summary>
    /// Layout of a hosted window, from its size against the primary screen (see LayoutInfo).
    /// </summary>
    public enum LayoutState
    {
        Idle,
        Minimum,
        Small,
        Medium,
        WideInteractive,
        Large
    }

    /// <summary>
    /// Touch message kind posted by the shell.
    /// </summary>
    public enum TouchState
    {
        Invalid,
        Up,
        Down,
        Move
    }

    /// <summary>
    /// Shell notification received by a hosted window; None when the event carries another state.
    /// </summary>
    public enum AppNotification
    {
        None,
        AppAttached,
        AppVisualOffScreen,
        AppVisualOnScreen,
        SmartCenterHomeView,
        SmartCenterLargeView,
        TsMinimizedState,
        AppInteractiveState
    }

    /// <summary>
    /// Interactive state the shell posts to a hosted window, as the message's lParam.
    /// </summary>
    public enum AppInteractiveStates
    {
        None,
        Open,
        Maximized
    }

    /// <summary>
    /// Which default resource handlers SmartCenter attaches to its window.
    /// </summary>
    [Flags]
    public enum ResourceEvents
    {
        None = 0,
        Touch = 1,
        Theme = 2,
        Dictionary = 4,
        Layout = 8,
        All = Touch | Theme | Dictionary | Layout
    }
}
