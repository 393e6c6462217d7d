// Stand-in for the webcam device library: the entry of one capture device in
// CapDevice.DeviceMonikers. Compiled into Ixvevo.PelnoRex.UI by path.
namespace Ixvevo.PelnoRex.UI.Controls.WebcamPlayer
{
    public class FilterInfo
    {
        public string MonikerString { get; set; }
    }
}
