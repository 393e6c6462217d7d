using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI.Utility;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// DisplayResolutionMesgPanel.xaml 的交互逻辑
    /// </summary>
    public partial class DisplayResolutionMesgPanel : UserControl
    {
        public DisplayResolutionMesgPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Width comes from the screen height and Height from the screen width, a quarter of each,
        /// because the panel is shown rotated by angle. The transforms apply in order: stretch,
        /// then rotate about the centre, then shift right.
        /// </summary>
        public void PrepareToShow(int angle)
        {
            Size size = new Size(SystemParameters.PrimaryScreenHeight * DpiCoefficient.Y / 4, SystemParameters.PrimaryScreenWidth * DpiCoefficient.Y / 4);

            Width = size.Width;
            Height = size.Height;

            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform(1, 2.7));
            group.Children.Add(new RotateTransform(angle, size.Width / 2, size.Height / 2));
            group.Children.Add(new TranslateTransform(size.Height / 2, 0));
            RenderTransform = group;
            Visibility = Visibility.Visible;
        }
    }
}
