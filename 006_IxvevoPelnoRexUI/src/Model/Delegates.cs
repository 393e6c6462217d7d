namespace Ixvevo.PelnoRex.UI.Model
{
    /// <summary>
    /// A request from a canvas item to whoever hosts it.
    /// </summary>
    public delegate void CanvasItemActionRequest(ICanvasItem sender, CanvasItemActionType request, object args);

    /// <summary>
    /// A notification without arguments.
    /// </summary>
    public delegate void SimpleDelegate();
}
