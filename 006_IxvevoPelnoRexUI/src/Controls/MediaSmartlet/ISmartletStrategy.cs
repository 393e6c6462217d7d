using System;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// The behaviour behind a smartlet's content. Initialize is called once with the content; the
    /// content passes its active state on and disposes the strategy when it is replaced.
    /// </summary>
    public interface ISmartletStrategy : IDisposable
    {
        void Initialize(SmartletContent smartlet);

        bool IsActive { get; set; }

        bool IsHidden { get; set; }
    }
}
