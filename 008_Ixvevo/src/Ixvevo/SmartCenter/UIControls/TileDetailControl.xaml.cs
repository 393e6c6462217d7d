/*
 * Code-behind for the tile editing panel. It gives callers two ways to set the preset colour
 * swatches: check only the swatch whose background matches a colour, or clear every swatch, for
 * example when the custom colour is chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// TileDetailControl
    /// </summary>
    public partial class TileDetailControl : UserControl
    {
        public TileDetailControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// used in customed color period
        /// check color radio button
        /// </summary>
        public void CheckColor(Color c)
        {
            SolidColorBrush brush;
            // Every child of PanelColors is cast to RadioButton and its background is read as a
            // SolidColorBrush. When no swatch matches c, all of them end up unchecked.
            foreach (RadioButton rb in PanelColors.Children)
            {
                brush = rb.Background as SolidColorBrush;
                if (brush.Color.Equals(c))
                {
                    rb.IsChecked = true;
                }
                else
                {
                    rb.IsChecked = false;
                }
            }
        }

        public void UnCheckPreSelectedColor()
        {
            foreach (RadioButton rb in PanelColors.Children)
            {
                // IsChecked is a nullable bool, so comparing it to true treats both false and
                // indeterminate as not checked.
                if (rb.IsChecked == true)
                {
                    rb.IsChecked = false;
                }
            }
        }
    }
}
