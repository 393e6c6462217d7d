/*
 * Pairs a handler delegate with routed event arguments that name the requesting item, the kind of
 * request and a parameter whose type depends on that kind.
 */
using System.Windows;
using Ixvevo.PelnoRex.UI.Model;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCanvas
{
    public delegate void CanvasItemBaseActionEventHandler(object sender, CanvasItemBaseActionEventArgs args);

    /// <summary>
    /// A canvas item's request, carried by TouchCanvasItemBase.CanvasItemBaseActionEvent.
    /// </summary>
    public class CanvasItemBaseActionEventArgs : RoutedEventArgs
    {
        public CanvasItemBaseActionEventArgs(RoutedEvent routedEvent, ICanvasItem canvasItem, CanvasItemActionType actionType, object parameters)
            : base(routedEvent)
        {
            CanvasItem = canvasItem;
            ActionType = actionType;
            Parameters = parameters;
        }

        public ICanvasItem CanvasItem { get; private set; }

        public CanvasItemActionType ActionType { get; private set; }

        /// <summary>
        /// Untyped, so its meaning depends on ActionType: for an Action request it is the TsAction
        /// the user chose.
        /// </summary>
        public object Parameters { get; private set; }
    }
}
