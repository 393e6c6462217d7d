using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls.Commands
{
    /// <summary>
    /// Collection of CommandTrigger items which will share a CommandSource.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "AS APPROVED PER TECH REVIEW: TP.")]
    public sealed class CommandTriggerGroup : FreezableCollection<CommandTrigger>, ICommandTrigger
    {
        /// <summary>
        /// Holds the children already initialized. Setting the group again, after adding children,
        /// initializes only the new ones.
        /// </summary>
        readonly HashSet<ICommandTrigger> _initList = new HashSet<ICommandTrigger>();

        void ICommandTrigger.Initialize(FrameworkElement source)
        {
            foreach (ICommandTrigger child in this)
                if (!_initList.Contains(child))
                    InitializeCommandSource(source, child);
        }

        private void InitializeCommandSource(FrameworkElement source, ICommandTrigger child)
        {
            child.Initialize(source);
            // A child is recorded only after its Initialize returns. A child that throws is
            // therefore tried again the next time the group is initialized.
            _initList.Add(child);
        }
    }
}
