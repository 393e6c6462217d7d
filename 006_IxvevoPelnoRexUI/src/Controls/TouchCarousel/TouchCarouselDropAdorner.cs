using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCarousel {
    /// <summary>
    /// The drop marker is a 31-wide, 140-tall caret. Its 140 height is the base the carousel
    /// divides by when scaling the marker to tile height.
    /// </summary>
    public class TouchCarouselDropAdorner : Adorner {
        public TouchCarouselDropAdorner(UIElement adornedElement)
            : base(adornedElement) {
        }

        protected override void OnRender(DrawingContext drawingContext) {


            // The rectangle is centred horizontally on X = 0 and starts 5 below the origin. The
            // carousel's translate transform therefore picks the gap's centre line.
            var renderRect = new Rect {
                Width = 31,
                Height = 140,
                X = -31 / 2.0,
                Y = 5
            };

            const string uriString = "pack://application:,,,/Ixvevo.PelnoRex.UI;component/Resources/Images/carousel_drop_carat.png";
            var uri = new Uri(uriString);
            var bi = new BitmapImage(uri);
            var brush = new ImageBrush {
                ImageSource = bi
            };
            drawingContext.DrawRectangle(brush, null, renderRect);
        }
    }
}
