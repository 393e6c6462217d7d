namespace ixvevo.SmartCenter.AmsRuntime
{
    /// <summary>
    /// Type of HostedApplicationInfo.ResourceUsageState; nothing sets or reads a state yet.
    /// </summary>
    public enum ResourceUsageStates
    {
    }
}
