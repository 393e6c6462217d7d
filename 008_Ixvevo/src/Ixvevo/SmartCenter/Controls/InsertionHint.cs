using System.Windows;
using System.Windows.Controls;

namespace Ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Drop-position marker with one InUse flag, false by default, for templates to react to.
    /// </summary>
    public class InsertionHint : Control 
    {

        public static readonly DependencyProperty InUseProperty = DependencyProperty.Register("InUse", typeof(bool), typeof(InsertionHint), new FrameworkPropertyMetadata(false));

        public bool InUse
        {
            get { return (bool)GetValue(InUseProperty); }
            set { SetValue(InUseProperty, value); }
        }
    }
}
