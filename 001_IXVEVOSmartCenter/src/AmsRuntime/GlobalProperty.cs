using System;

namespace ixvevo.SmartCenter.AmsRuntime
{
    /// <summary>
    /// The one instance shared by every hosted application; each subscribes to its hidden-state
    /// change when it is created.
    /// </summary>
    public class GlobalProperty
    {
        private static readonly GlobalProperty _instance = new GlobalProperty();

        private GlobalProperty()
        {
        }

        public static GlobalProperty GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Raised with the old and the new global hidden state.
        /// </summary>
        public event Action<bool, bool> OnIsHiddenChange;
    }
}
