using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls
{
    using System.Windows.Controls;

    public class SmartletControlPanel : ContentControl
    {
        static SmartletControlPanel()
        {
            // Keyed on its own type so the default style in the theme resources is picked up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SmartletControlPanel), new FrameworkPropertyMetadata(typeof(SmartletControlPanel)));
        }

    }
}
