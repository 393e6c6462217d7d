using System;

namespace Ixvevo.PelnoRex.UI
{
    public class Constants
    {
        /// <summary>
        /// The self-dismiss timeout is three times the interaction timeout (15 vs 5).
        /// </summary>
        public const Int32 SelfDismissTimeout = 15;
        public const int UserInteractionTimeout = 5;

    }
}
