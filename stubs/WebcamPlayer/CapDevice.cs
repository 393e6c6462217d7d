// Stand-in for the webcam device library (DirectShow capture): no such library is available, so
// this lists no camera and captures nothing. Compiled into Ixvevo.PelnoRex.UI by path.
namespace Ixvevo.PelnoRex.UI.Controls.WebcamPlayer
{
    /// <summary>
    /// A capture device, chosen by its moniker string.
    /// </summary>
    public class CapDevice
    {
        /// <summary>
        /// The cameras present: none without the device library.
        /// </summary>
        public static FilterInfo[] DeviceMonikers
        {
            get { return new FilterInfo[0]; }
        }

        public CapDevice(string monikerString)
        {
            MonikerString = monikerString;
        }

        public string MonikerString { get; set; }
    }
}
