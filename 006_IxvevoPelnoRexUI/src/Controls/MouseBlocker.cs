namespace Ixvevo.PelnoRex.UI.Controls {
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    using Ixvevo.PelnoRex.UI.Controls.MagicMenu;
    using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
    using Ixvevo.PelnoRex.UI.Utility;

    using SmartletShared;

    /// <summary>
    /// Marks left and right releases handled so they don't bubble to ancestors such as
    /// LifeCenterChrome, whose release handler toggles the menu. Presses still pass through.
    /// </summary>
    public class MouseBlocker : ContentControl {
        public MouseBlocker() {
            this.MouseLeftButtonUp += (s, e) => {
                e.Handled = true;
            };
                      
            this.MouseRightButtonUp += (s, e) => {
                e.Handled = true;
            };                       

            Stylus.SetIsPressAndHoldEnabled(this, false);
            this.Focusable = false;
        }        
    }
}
