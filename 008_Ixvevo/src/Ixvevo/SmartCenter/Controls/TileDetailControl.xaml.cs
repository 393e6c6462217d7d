using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI;
using Microsoft.Win32;
using System.Windows.Threading;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// TileDetailControl.xaml
    /// </summary>
    public partial class TileDetailControl : UserControl
    {
        /// <summary>
        /// construction function
        /// </summary>
        public TileDetailControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// find the color user selected, and check it
        /// </summary>
        /// <param name="color">user selected color</param>
        public void CheckColor(Color color)
        {
            foreach (Panel p in this.PanelColors.Children)
            {
                // Every child of PanelColors must be a Panel and every child of those must be a
                // RadioButton, or the foreach cast throws.
                foreach (RadioButton rb in p.Children)
                {
                    // Each swatch's Background must be a SolidColorBrush; any other brush leaves
                    // brush null and Color throws.
                    SolidColorBrush brush = rb.Background as SolidColorBrush;
                    // Exact ARGB match, alpha included; if no swatch matches, all end unchecked.
                    if (brush.Color.Equals(color))
                    {
                        rb.IsChecked = true;
                    }
                    else
                    {
                        rb.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// uncheck the pre-selected color
        /// </summary>
        public void UnCheckPreSelectedColor()
        {
            foreach (Panel p in this.PanelColors.Children)
            {
                foreach (RadioButton rb in p.Children)
                {
                    if (rb.IsChecked ==true)
                        rb.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// clean up the data of this control
        /// </summary>
        public void CleanUpData()
        {
            if (this.ColorPicker!=null)
            {
                // Clear runs before Content is set to null.
                this.ColorPicker.Clear();
                this.ColorPicker.Content = null;
            }
        }
    }
}
