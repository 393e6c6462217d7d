namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Strategy of a smartlet content that has none: it only keeps the flags it is given.
    /// </summary>
    public class NullSmartletStrategy : ISmartletStrategy
    {
        public void Initialize(SmartletContent smartlet)
        {
        }

        public bool IsActive { get; set; }

        public bool IsHidden { get; set; }

        public void Dispose()
        {
        }
    }
}
