using System;

namespace ixvevo.SmartCenter.Lib
{
    public class SessionEventArgs : EventArgs
    {
        public WTSSessionChangeHandler.WTSMessage message;
        public int pSessionID;
        public int eventSessionID;

        /// <summary>
        /// thisID is this process's session, and evtId is the active console session when the
        /// message arrived.
        /// </summary>
        public SessionEventArgs(int thisID, int evtId, WTSSessionChangeHandler.WTSMessage msg)
        {
            this.message = msg;
            this.pSessionID = thisID;
            this.eventSessionID = evtId;
        }
    }
}
