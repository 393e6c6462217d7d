using System;
using System.Windows;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// Marked serializable, so renaming or reordering members can break stored data.
    /// </summary>
    [Serializable]
    public enum ActionType
    {
        None,
        MessageOnly,
        PelnoRexAction
    }

    /// <summary>
    /// Handler signature for alert action routed events.
    /// </summary>
    public delegate void AlertActionHandler(object sender, AlertActionEventArgs args);

    [Serializable]
    public enum TsTask
    {
        None,
        Launch,
        LaunchCenter,
        Close
    }
    
    [Serializable]
    public enum UserResponse
    {
        None,
        Deleted,
        Acted,
        Expired
    }
}
