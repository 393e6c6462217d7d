namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// Contract a plug-in library keeps with the host; Execute may replace cmdArgs through ref.
    /// </summary>
    public interface IExternalLibrary 
    {
        void Execute(ref object cmdArgs);
        bool Register(IControllerExtension sender, ISmartletSetting cmdArgs);
        void Unregister();
        bool IsActive{ get; set; }
    }
}
