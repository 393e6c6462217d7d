using System;

namespace ixvevo.SmartCenter.Controls
{
    public class InvalidItemsPanelTypeException : Exception
    {
        /// <summary>
        /// The message is constant, so every instance reports the same panel requirement.
        /// </summary>
        public override string Message
        {
            get { return "ItemsPanel must implement IDirectManipulationPanel."; }
        }
    }
}
