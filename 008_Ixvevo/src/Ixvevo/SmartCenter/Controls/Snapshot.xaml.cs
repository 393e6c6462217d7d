using System.Windows;
using System.Windows.Controls;
using Ixvevo.PelnoRex.UI.Controls.WebcamPlayer;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// The photo mini-app of the magic menu: a webcam view the main window shows when the user
    /// picks Photo. Cancel turns the camera off and hides the view.
    /// </summary>
    public partial class Snapshot : UserControl
    {
        private CapDevice _webcam;

        public Snapshot()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Turns on the first webcam listed, or none when there is none.
        /// </summary>
        public void StartPhoto()
        {
            string moniker = CapDevice.DeviceMonikers.Length > 0 ? CapDevice.DeviceMonikers[0].MonikerString : "";
            if (_webcam == null)
            {
                _webcam = new CapDevice(moniker);
            }
            _webcam.MonikerString = moniker;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_webcam != null)
            {
                _webcam.MonikerString = "";
            }
            Visibility = Visibility.Collapsed;
        }
    }
}
