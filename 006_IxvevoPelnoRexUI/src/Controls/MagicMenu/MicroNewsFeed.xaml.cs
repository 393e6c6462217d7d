using System;
using System.Windows;
using System.Windows.Controls;
using Ixvevo.PelnoRex.UI.Model;
namespace Ixvevo.PelnoRex.UI.Controls.MagicMenu
{
    /// <summary>
    /// Plain data for one mini-app entry; no field is validated.
    /// </summary>
    public class MiniApp
    {
        public SmartletCategory Category { get; set; }
        public String Name { get; set; }
        public String IconUri { get; set; }
    }
}
