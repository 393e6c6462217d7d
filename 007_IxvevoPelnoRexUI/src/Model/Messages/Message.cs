using System;
using System.Xml.Serialization;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// This belongs to M2.  This will deal with the type message even though we do not know
    /// the physical look of xml. So we should convert type message to type alert.
    /// </summary>

    [Serializable]
    public class Message
    {
        /// <summary>
        /// Shape of an alert file read by XmlSerializer. Expiration is text in M/d/yyyy h:mm:ss tt
        /// form, read as UTC.
        /// </summary>
        public string Text;
        public string Title;
        public string Icon;
        public string Expiration;
        public AlertPriority Priority;
        public TsAction Action;

        public Message()
        {}
    }
}
