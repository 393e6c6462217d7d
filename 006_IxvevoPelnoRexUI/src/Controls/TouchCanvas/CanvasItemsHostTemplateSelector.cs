using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ixvevo.PelnoRex.UI.Controls.TouchCanvas
{
    /// <summary>
    /// Provides templates to the TouchCanvasItemsHost for SmartletContent and HostedApplicationInfo
    /// </summary>
    public class CanvasItemsHostTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// An item matching both types gets whichever key the dictionary enumerates first.
        /// </summary>
        private readonly Dictionary<Type, string> _templates = new Dictionary<Type, string>{
            { typeof(SmartletContent), "SmartletContentTemplate" },
            { typeof(Model.IHostedApplicationInfo), "HostedApplicationInfoTemplate" }
            };

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            foreach (Type type in _templates.Keys)
            {
                if (type.IsAssignableFrom(item.GetType()))
                {
                    // Looked up from the main window with a ComponentResourceKey. FindResource
                    // throws if the key is missing, and the cast gives null if the resource is not
                    // a DataTemplate.
                    return Application.Current.MainWindow.FindResource(new ComponentResourceKey(typeof(ExternalKeyExtension), _templates[type])) as DataTemplate;
                }
            }

            // Any other item type is rejected rather than given a default template.
            throw new ArgumentException(String.Format("item type {0} was not found in _templates dictionary", item.GetType()));
        }
    }
}
