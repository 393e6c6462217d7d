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
        PelnoRexAction,
        Toast,
        Internal,
        TemporaryMode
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
        Close,
        Open,
        Create,
        JustClose,
        Resize
    }
    
    [Serializable]
    public enum UserResponse
    {
        None,
        Deleted,
        Acted,
        Expired,
        Yes,
        Closed,
        UserDismissed,
        UserLaunched
    }
}
namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable()]
    public class TsActions : List<TsAction>
    {
    }
}
namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    using System;
    using System.Xml.Serialization;
    
    /// <summary>
    /// Serialises as an Action element. Every field except MetaData and SmartletInstruction becomes an attribute, and enum
    /// values are written by member name.
    /// </summary>
    [Serializable()]
    [XmlRoot("Action")]
    public class TsAction
    {
        [XmlAttribute("Type")]
        public ActionType Type;

        [XmlAttribute("UserResponse")]
        public UserResponse Response;

        [XmlAttribute("AppId")]
        public string AppId;

        [XmlAttribute("PelnoRexTask")]
        public TsTask Task;

        [XmlAttribute("Context")]
        public string Context;

        [XmlAttribute("DisplayText")]
        public string DisplayText;

        [XmlElement("MetaData")]
        public string MetaData;

        public TsSmartletInstruction SmartletInstruction;
    }
}
namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    using System;

    /// <summary>
    /// A command for the smartlet that an action belongs to, with its argument and the visual
    /// state the smartlet goes to afterwards.
    /// </summary>
    [Serializable()]
    public class TsSmartletInstruction
    {
        public string SmartletCmd;

        public string Argument;

        public string VisualState;
    }
}
