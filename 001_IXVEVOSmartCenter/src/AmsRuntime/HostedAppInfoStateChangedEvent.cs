using Ixvevo.PelnoRex.UI.Model;

namespace ixvevo.SmartCenter.AmsRuntime
{
    /// <summary>
    /// Raised by a hosted application, and passed on by AmsRuntimeManager, each time its State is
    /// assigned; the handler reads the new state from the sender.
    /// </summary>
    public delegate void HostedAppInfoStateChangedEvent(IHostedApplicationInfo sender);
}
