namespace Ixvevo.PelnoRex.UI.Model
{
    /// <summary>
    /// What a canvas item asks of its host, through CanvasItemBaseActionEvent or
    /// CanvasItemActionRequest.
    /// </summary>
    public enum CanvasItemActionType
    {
        /// <summary>The item is to be removed (a smartlet) or closed (a hosted application).</summary>
        Remove,
        /// <summary>The user chose one of the item's actions; the parameter is the TsAction.</summary>
        Action,
        /// <summary>The item became active after the user touched it.</summary>
        UserInteractedWithCanvasItem,
        /// <summary>The item was unloaded from its container.</summary>
        Unload,
        /// <summary>The item went to large view.</summary>
        ToLargeView,
        /// <summary>The item was made the active item of its canvas.</summary>
        Directive,
        /// <summary>A running hosted application was launched again and asks to be brought into view.</summary>
        RequestActivate
    }
}
