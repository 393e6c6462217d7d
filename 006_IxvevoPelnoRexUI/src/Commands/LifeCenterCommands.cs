using System;
using System.Windows.Input;

namespace Ixvevo.PelnoRex.UI.Commands
{
    /// <summary>
    /// Shared routed commands for the shell. Each command pairs display text with a command name
    /// and this owner type. Command bindings match the field instance, so handlers must reference
    /// these fields rather than the text or the name.
    /// </summary>
    public class LifeCenterCommands
    {
        public static RoutedUICommand ExitLifeCenter = new RoutedUICommand("Exit Smart Center", "ExitLifeCenter", typeof(LifeCenterCommands));
        public static RoutedUICommand MinimizeLifeCenter = new RoutedUICommand("Minimize Smart Center", "MinimizeLifeCenter", typeof(LifeCenterCommands));
        public static RoutedUICommand SpawnAlert = new RoutedUICommand("Spawn Alert", "SpawnAlert", typeof(LifeCenterCommands));
        public static RoutedUICommand RemoveAlert = new RoutedUICommand("Remove Alert", "RemoveAlert", typeof(LifeCenterCommands));
        public static RoutedUICommand NextAlert = new RoutedUICommand("Next Alert", "NextAlert", typeof(LifeCenterCommands));
        public static RoutedUICommand PreviousAlert = new RoutedUICommand("Previous Alert", "PreviousAlert", typeof(LifeCenterCommands));
        public static RoutedUICommand ExitFilterMode = new RoutedUICommand("Exit Filter Mode", "ExitFilterMode", typeof(LifeCenterCommands));
        public static RoutedUICommand DoFilter = new RoutedUICommand("Do Filter", "DoFilter", typeof(LifeCenterCommands));
        public static RoutedUICommand SelectFromFilter = new RoutedUICommand("Select Item From Filter", "SelectFromFilter", typeof(LifeCenterCommands));
        public static RoutedUICommand RemoveFromFilter = new RoutedUICommand("Remove Item From Filter", "RemoveFromFilter", typeof(LifeCenterCommands));
        public static RoutedUICommand DoAlertAction = new RoutedUICommand("Do Alert Action", "DoAlertAction", typeof(LifeCenterCommands));
        /// <summary>
        /// The Graffiti and QuickLaunch commands are named in verb-first order ("CancelGraffiti"),
        /// not after their fields. Any lookup by name must use that order.
        /// </summary>
        public static RoutedUICommand Graffiti_Cancel = new RoutedUICommand("Cancel", "CancelGraffiti", typeof(LifeCenterCommands));
        public static RoutedUICommand Graffiti_Save = new RoutedUICommand("Save", "SaveGraffiti", typeof(LifeCenterCommands));
        public static RoutedUICommand Graffiti_Edit = new RoutedUICommand("Edit", "EditGraffiti", typeof(LifeCenterCommands));
        public static RoutedUICommand QuickLaunch_Show = new RoutedUICommand("Show QuickLaunch", "ShowQuickLaunch", typeof(LifeCenterCommands));
        public static RoutedUICommand QuickLaunch_Hide = new RoutedUICommand("Hide QuickLaunch", "HideQuickLaunch", typeof(LifeCenterCommands));
        public static RoutedUICommand Personalize_Show = new RoutedUICommand("Show Personalize", "ShowPersonalize", typeof(LifeCenterCommands));
        public static RoutedUICommand Personalize_Hide = new RoutedUICommand("Hide Personalize", "HidePersonalize", typeof(LifeCenterCommands));
        public static RoutedUICommand Basic_OneRow = new RoutedUICommand("Show One Row", "ShowOneRow", typeof(LifeCenterCommands));
        public static RoutedUICommand Basic_ThreeRow = new RoutedUICommand("Show Three Rows", "ShowThreeRows", typeof(LifeCenterCommands));
    }
}
