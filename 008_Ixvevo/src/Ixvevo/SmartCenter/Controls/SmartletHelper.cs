using System.Linq;
using System.Windows.Controls;
using Ixvevo.PelnoRex.UI.Controls;

namespace ixvevo.SmartCenter.Controls
{
    public static class SmartletHelper
    {
        /// <summary>
        /// The smartlets of an items control sorted by their place on the canvas, left to right,
        /// as a collection of their own: the caller can move them out of the items control while
        /// it walks this one.
        /// </summary>
        public static ItemCollection GetSmartletContentIcSort(ItemsControl itemsControl)
        {
            ItemsControl sorted = new ItemsControl
            {
                ItemsSource = itemsControl.Items.OfType<SmartletContent>().OrderBy(smartlet => smartlet.Left).ToList()
            };
            return sorted.Items;
        }
    }
}
