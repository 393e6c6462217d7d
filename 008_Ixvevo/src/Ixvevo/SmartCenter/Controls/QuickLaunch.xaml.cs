using System.Windows.Controls;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// The quick launch layer: every tile's hosted application as a carousel tile, in the order
    /// of the main window's ItemsSource. A tile click bubbles up as the carousel's tile-clicked
    /// event, which launches the application and hides this layer.
    /// </summary>
    public partial class QuickLaunch : ItemsControl
    {
        public QuickLaunch()
        {
            InitializeComponent();
        }
    }
}
