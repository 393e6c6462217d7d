namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// What moves a DragRegion: the mouse, a touch, or a gesture passed in by code.
    /// </summary>
    public enum DragMoveMethod
    {
        Mouse,
        Touch,
        Gesture
    }

    public delegate void DragRegionTearOutEventHandler(object sender, DragRegionTearOutEventArgs e);
}
