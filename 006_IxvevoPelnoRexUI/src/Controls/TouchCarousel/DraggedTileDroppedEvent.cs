using System;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel
{
    /// <summary>
    /// A dragged tile was released.
    /// </summary>
    public delegate void DraggedTileDroppedEvent(object sender, EventArgs args);
}
