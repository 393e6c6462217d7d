using System.Windows;
using System.Windows.Controls;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// A panel that shows user the message
    /// </summary>
    public partial class UserMesgPanel : UserControl
    {
        public UserMesgPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets only the displayed text; showing the panel is left to the caller.
        /// </summary>
        public void PrepareToShow(string message)
        {
            DisplayTextBlock.Text = message;

            Size sz = new Size(SystemParameters.PrimaryScreenWidth / 3, SystemParameters.PrimaryScreenHeight / 3);
        }
    }
}
