// Stand-in for the webcam device library's video preview element: it shows nothing. Compiled into
// Ixvevo.PelnoRex.UI by path.
using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls.WebcamPlayer
{
    public class CapPlayer : FrameworkElement
    {
    }
}
