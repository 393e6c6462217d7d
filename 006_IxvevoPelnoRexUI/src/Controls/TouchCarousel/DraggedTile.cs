using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel
{
    /// <summary>
    /// Tile that follows the pointer during a drag and reports where it is released.
    /// </summary>
    public class DraggedTile : TouchCarouselTile
    {
        public int OriginalIndex { get; set; }
        public TouchCarousel LastHostCarousel { get; set; }

        public double WidthCoefficient;
        public double HeightCoefficient;
        public override void OnApplyTemplate()
        {
            try
            {
                VisualStateManager.GoToState(this, "Dragging", false);
            }
            catch
            {
            }
            // With Click detached, releasing the button raises OnDraggedTileDropped and not
            // CarouselTileClicked.
            this.Click -= CarouselTile_Click;
            this.PreviewMouseMove -= DraggedTile_PreviewMouseMove;
            this.PreviewMouseLeftButtonUp -= DraggedTile_PreviewMouseUp;
            this.PreviewMouseMove += DraggedTile_PreviewMouseMove;
            this.PreviewMouseLeftButtonUp += DraggedTile_PreviewMouseUp;

            WidthCoefficient = ApplicationChrome.GetWidthCoefficient(this);
            HeightCoefficient = ApplicationChrome.GetHeightCoefficient(this);
        }


        private void DraggedTile_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var hostWindow = this.TryFindParent<Window>();
            var position = e.GetPosition(Application.Current.MainWindow);

            if (hostWindow != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // Places the host window so the pointer sits at the horizontal centre of the tile
                // and 80% of the way down it. The coefficient cancels out: width 200 at X 500
                // gives Left 400, and height 100 at Y 300 gives Top 220.
                hostWindow.Left = position.X - (this.Width / WidthCoefficient / 2f) * WidthCoefficient;
                hostWindow.Top = position.Y - ((this.Height / HeightCoefficient) * .8) * HeightCoefficient;
            }
        }

        public void DraggedTile_PreviewMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            InvokeOnDraggedTileDropped(new EventArgs());
        }


        public event DraggedTileDroppedEvent OnDraggedTileDropped;
        public void InvokeOnDraggedTileDropped(EventArgs args)
        {
            // Copied to a local so that an unsubscribe between the check and the call cannot leave
            // it null.
            DraggedTileDroppedEvent onDraggedTileDropped = OnDraggedTileDropped;
            if (onDraggedTileDropped != null)
            {
                onDraggedTileDropped(this, args);
            }
        }
    }
}
