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
        StateLoading,
        NewSplash,
        OldSplash,
        CreatedHidden,
        InfoViewReady,
        Running,
        ForceClosing,
        Stopped,
        Closed
    }
}
