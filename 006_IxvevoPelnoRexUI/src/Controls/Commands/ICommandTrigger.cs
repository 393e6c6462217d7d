using System.Windows;

namespace Ixvevo.PelnoRex.UI.Controls.Commands
{
    /// <summary>
    /// Something that, once attached to an element, executes a command when it fires.
    /// </summary>
    public interface ICommandTrigger
    {
        void Initialize(FrameworkElement source);
    }
}
