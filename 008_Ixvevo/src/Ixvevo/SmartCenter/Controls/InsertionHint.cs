using System.Windows;
using System.Windows.Controls;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Drop-position marker with one InUse flag, false by default, for templates to react to.
    /// </summary>
    public partial class InsertionHint : Control 
    {

        public static readonly DependencyProperty InUseProperty = DependencyProperty.Register("InUse", typeof(bool), typeof(InsertionHint), new FrameworkPropertyMetadata(false));

    }
}
