namespace ixvevo.SmartCenter.AmsRuntime
{
    /// <summary>
    /// Where a hosted application is in its life; every assignment to HostedApplicationInfo.State
    /// raises its state-changed event. A new one is NotRunning.
    /// </summary>
    public enum HostedAppInfoState
    {
        NotRunning,
        Init,
        Starting,
        NewSplash,
        OldSplash,
        CreatedHidden,
        Running,
        ForceClosing,
        Stopped,
        // The window's state handler reads the states the process code sets under these names:
        // loading once the launch starts, ready once the main window is found, closed on exit.
        StateLoading = Starting,
        InfoViewReady = Running,
        Closed = NotRunning
    }
}
