/*
 * Drag source advisor for tile panels: it allows Copy and Move, treats every pressed element as
 * draggable, and packs the AppManagementSetting of the enclosing tile into the drag data. When the
 * element is not part of a tile's template, it returns null, so no drag starts.
 */
using System.Windows;
using ixvevo.SmartCenter.Controls.TileControls;

namespace ixvevo.SmartCenter.DragDropManager {
    public class DragSourceAdvisor : IDragSourceAdvisor {
        private UIElement sourceUI;

        #region IDragSourceAdvisor Members

        public DragDropEffects SupportedEffects {
            get { return DragDropEffects.Copy | DragDropEffects.Move; }
        }

        public UIElement SourceUI {
            get { return sourceUI; }
            set { sourceUI = value; }
        }

        public DataObject GetDataObject(UIElement draggedElt) {
            if (draggedElt != null) {
                var element = draggedElt as FrameworkElement;
                if (element != null) {
                    var tile = element.TemplatedParent as TileControlBase;
                    if (tile != null) {
                        // DataObject(object) stores the value under its runtime type name, which
                        // the drop handlers read back with GetData(typeof(AppManagementSetting)).
                        var data = new DataObject(tile.Ams);
                        return data;
                    }
                }
            }
            return null;
        }

        public void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects) {}

        public bool IsDraggable(UIElement dragElt) {
            return true;
        }

        #endregion
    }
}
