/*
 * Chooses the tile template for an AppManagementSetting. Visible top-section items get a template
 * by the application's operation mode, visible bottom-section items get the small static template,
 * and everything else gets the invisible template.
 */
using System.Windows;
using System.Windows.Controls;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.InfoViews;

namespace ixvevo.SmartCenter.Controls {
    public class TileTemplateSelector : DataTemplateSelector {
        public DataTemplate VisibleTemplate { get; set; }
        public DataTemplate InvisibleTemplate { get; set; }

        public DataTemplate SmallStaticTemplate { get; set; }
        public DataTemplate BasicTemplate { get; set; }
        public DataTemplate MediumDWMTemplate { get; set; }
        public DataTemplate ClassicTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            AppManagementSetting ams = item as AppManagementSetting;
            // Items that are not settings, null items and hidden items fall through to
            // InvisibleTemplate.
            if ((ams != null) && (ams.IsVisible)) {
                if (ams.Section == InfoViewSection.Top) {
                    // If the running application is not a SmartCenterApp, a top item also falls
                    // through to InvisibleTemplate.
                    var smartCenterApp = Application.Current as SmartCenterApp;
                    if (smartCenterApp != null)
                    {
                        switch (smartCenterApp.CurrentOperationMode)
                        {
                            case SmartCenterApp.OperationMode.BASIC:
                                return BasicTemplate;
                            case SmartCenterApp.OperationMode.CLASSIC:
                                return ClassicTemplate;
                            // ULTIMATE and any mode not listed share VisibleTemplate.
                            case SmartCenterApp.OperationMode.ULTIMATE:
                                return VisibleTemplate;
                                default:
                                return VisibleTemplate;
                        }
                    }
                }
                if (ams.Section == InfoViewSection.Bottom) {
                    return SmallStaticTemplate;
                }
            }
            return InvisibleTemplate;
        }
    }
}
