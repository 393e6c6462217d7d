using Ixvevo.PelnoRex.SmartletShared;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet {
    /// <summary>
    /// Returned to the host by Register. ExternLib is null for built-in strategies.
    /// </summary>
    public class Adaptor : IAdaptor {

        public IExternalLibrary ExternLib { get; set; }
        public IMainAppProxy MainApp { get; set; }
        public IController Controller { get; set; }
        public ISmartletSetting Config { get; set; }
    }
}
