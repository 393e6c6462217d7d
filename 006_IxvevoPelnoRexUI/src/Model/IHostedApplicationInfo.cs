using System;

namespace Ixvevo.PelnoRex.UI.Model
{
    /// <summary>
    /// A hosted application as the library sees it: its main window handle, whether it runs, and
    /// its place on the canvas.
    /// </summary>
    public interface IHostedApplicationInfo : ICanvasItem
    {
        IntPtr Handle { get; }

        bool IsRunning { get; }
    }
}
