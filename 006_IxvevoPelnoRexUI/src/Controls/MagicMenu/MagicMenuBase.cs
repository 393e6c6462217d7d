using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Ixvevo.PelnoRex.UI.Model;
using System.Collections.ObjectModel;

namespace Ixvevo.PelnoRex.UI.Controls.MagicMenu
{
    /// <summary>
    /// Base for pop-up menus. The animation methods do nothing here, and subclasses supply the
    /// behaviour.
    /// </summary>
    public class MagicMenuBase: UserControl
    {
        public virtual double NatureHeight
        {
            get; protected set;
        }

        /// <summary>
        /// Null until a subclass assigns it.
        /// </summary>
        public ObservableCollection<MagicMenuItem> MenuItems{
            get; protected set;
        }

        public virtual void ExpandAnim()
        {
        }

        /// <summary>
        /// clearItemsAtClose is passed to overrides; the base ignores it.
        /// </summary>
        public virtual void DismissAnim(bool clearItemsAtClose)
        {
        }

        public event EventHandler<DismissAnimationCompletedEventArgs> DismissAnimationCompleted;

        /// <summary>
        /// Never called by the base class; a subclass raises it when its own dismiss animation
        /// ends.
        /// </summary>
        protected virtual void OnDismissAnimationCompleted(DismissAnimationCompletedEventArgs e)
        {
            if (DismissAnimationCompleted != null)
                DismissAnimationCompleted(this, e);
        }

        /// <summary>
        /// Raised when a menuItem is Selected.
        /// </summary>
        public event EventHandler<MagicMenuSelectedEventArgs> MagicMenuSelected;

        /// <summary>
        /// Raises the <see cref="E:MagicMenuSelected"/> event.
        /// </summary>
        /// <param name="e">The <see cref="Ixvevo.PelnoRex.UI.Controls.MagicMenu.MagicMenuSelectedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnMagicMenuSelected(MagicMenuSelectedEventArgs e)
        {
            if (MagicMenuSelected != null) MagicMenuSelected(this, e);
        }



    }
}
