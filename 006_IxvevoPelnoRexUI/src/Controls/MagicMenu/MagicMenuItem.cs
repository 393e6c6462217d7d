using System;
using System.Windows.Media.Imaging;
using Ixvevo.PelnoRex.UI.Model;
using System.Collections.ObjectModel;

namespace Ixvevo.PelnoRex.UI.Controls.MagicMenu
{
    /// <summary>
    /// One menu entry. Entries can nest through SubMenuItems, and ObjectContext carries whatever
    /// data the app attaches. CloseMenuOnSelection is false unless set.
    /// </summary>
    public class MagicMenuItem
    {
        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public BitmapImage Icon { get; set; }

        ///<summary>
        ///Gets or sets the clicked icon.
        ///</summary>
        ///<value>The clicked icon.</value>
        public BitmapImage ClickedIcon { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        public SmartletCategory Target { get; set; }

        /// <summary>
        /// Gets or sets the sub menu items.
        /// </summary>
        /// <value>The sub menu items.</value>
        public ObservableCollection<MagicMenuItem> SubMenuItems { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MagicMenuItem"/> class.
        /// </summary>
        public MagicMenuItem()
        {
            // Starts as an empty collection so items without children can be enumerated without a
            // null check. The setter is public, though, and can replace it with null.
            SubMenuItems = new ObservableCollection<MagicMenuItem>();
        }

        /// <summary>
        /// Can be used by the app to associate the item with some data.
        /// </summary>
        /// <value>The context of the object.</value>
        public Object ObjectContext { get; set; }

        /// <summary>
        /// Gets or sets the menu action.
        /// </summary>
        /// <value>The menu action.</value>
        public MagicMenuAction MenuAction { get; set; }

        /// <summary>
        /// Gets or sets the close menu on click.
        /// </summary>
        /// <value>The close menu on selection.</value>
        public bool CloseMenuOnSelection { get; set; }

    }
}
