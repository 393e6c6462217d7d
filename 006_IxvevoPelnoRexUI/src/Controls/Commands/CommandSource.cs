using System;
using System.Windows;
using System.Windows.Markup;

namespace Ixvevo.PelnoRex.UI.Controls.Commands
{
    /// <summary>
    /// Manages attached properties on FrameworkElements, which is the point - attached properties are used to trigger commands.
    /// </summary>
    [ContentProperty("CommandBinding")]
    public static class CommandSource
    {
        /// <summary>
        /// Gets the ICommandTrigger that will map an event to a command.
        /// </summary>
        /// <param name="source">FrameworkElement that owns the ICommandTrigger.</param>
        /// <returns>ICommandTrigger for a given FrameworkElement.</returns>
        public static ICommandTrigger GetTrigger(FrameworkElement source)
        {
            return (ICommandTrigger)source.GetValue(TriggerProperty);
        }

        /// <summary>
        /// Sets the ICommandTrigger that will map an event to a command.
        /// </summary>
        /// <param name="source">FrameworkElement that owns the ICommandTrigger.</param>
        /// <param name="value">ICommandTrigger for a given FrameworkElement.</param>
        public static void SetTrigger(FrameworkElement source, ICommandTrigger value)
        {
            source.SetValue(TriggerProperty, value);
        }

        /// <summary>
        /// DependencyProperty that enables binding an ICommandTrigger to a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty TriggerProperty = DependencyProperty.RegisterAttached(
            "Trigger",
            typeof(ICommandTrigger),
            typeof(CommandSource),
            new UIPropertyMetadata(null,
            TriggerPropertyChanged));

        /// <summary>
        /// Method invoked when (and only when) the TriggerProperty is bound or set.
        /// </summary>
        /// <param name="d">Dependency Object that owns the bound property (hopefully, just the FrameworkElement).</param>
        /// <param name="e">EventArgs aggregated EventArgs for the dependency event.</param>
        private static void TriggerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When the property is set on something that is not a FrameworkElement, element is
            // null. The trigger is still initialized with that null.
            FrameworkElement element = d as FrameworkElement;
            ICommandTrigger trigger = e.NewValue as ICommandTrigger;

            // Only the new value is used. Setting null does nothing here, and e.OldValue is not
            // touched, so whatever an earlier trigger attached stays attached.
            if (trigger != null)
                trigger.Initialize(element);
        }
    }
}
