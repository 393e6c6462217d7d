using System.Windows;
using System.Windows.Input;

namespace Ixvevo.PelnoRex.UI.Controls.Commands
{
    /// <summary>
    /// Base of the triggers set through CommandSource.Trigger. A derived trigger hooks itself to
    /// the element in InitializeCore and calls ExecuteCommand when it fires; Command is then
    /// executed with the parameter, a routed command against the element the trigger is attached
    /// to.
    /// </summary>
    public abstract class CommandTrigger : Freezable, ICommandTrigger
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(CommandTrigger));

        public static readonly DependencyProperty CustomParameterProperty = DependencyProperty.Register(
            "CustomParameter", typeof(object), typeof(CommandTrigger));

        private FrameworkElement _source;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CustomParameter
        {
            get { return GetValue(CustomParameterProperty); }
            set { SetValue(CustomParameterProperty, value); }
        }

        void ICommandTrigger.Initialize(FrameworkElement source)
        {
            _source = source;
            InitializeCore(source);
        }

        protected abstract void InitializeCore(FrameworkElement source);

        /// <summary>
        /// Does nothing without a command, or while the command cannot execute.
        /// </summary>
        protected void ExecuteCommand(CommandParameter<object> parameter)
        {
            ICommand command = Command;
            if (command == null)
            {
                return;
            }

            var routedCommand = command as RoutedCommand;
            if (routedCommand != null)
            {
                if (routedCommand.CanExecute(parameter, _source))
                {
                    routedCommand.Execute(parameter, _source);
                }
            }
            else if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
