/*
 * A Control with no behavior of its own: it exposes just an InUse boolean dependency property,
 * default false, which a style or template can trigger on to highlight an insertion slot as
 * selectable.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixvevo.SmartCenter.Controls
{
    public partial class InsertionHint : Control
    {
        #region static
        /// <summary>
        /// This represents a boolean value indicating whether or not we should be listed/highlighted to represent our slot being selectable
        /// </summary>
        public bool InUse
        {
            get { return (bool)GetValue(InUseProperty); }
            set { SetValue(InUseProperty, value); }
        }
        #endregion
    }
}
