using System;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// To pass the argument by value.
    /// </summary>
    public class AlertEventArgs : EventArgs
    {
        /// <summary>
        /// Show the look of xml data. 
        /// </summary>
        public AlertEventFlag Flag
        {
            get;
            private set;
        }

        /// <summary>
        /// The alert whose arrival or removal is reported. Flag tells which of the two it was.
        /// </summary>
        public AlertMessage Alert
        {
            get;
            private set;
        }

        public AlertEventArgs(AlertMessage alert, AlertEventFlag flag)
        {
            this.Alert = alert;
            this.Flag = flag;
        }
    }
}
