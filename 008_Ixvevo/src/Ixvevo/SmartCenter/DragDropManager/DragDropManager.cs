/*
 * Runs drag-and-drop of tiles through two attached properties. A drag source advisor hooks mouse
 * handlers that detect a vertical drag gesture and start DoDragDrop with the tile's
 * AppManagementSetting. A drop target advisor hooks preview drag handlers that check the data and
 * the effects. During the drag, a preview adorner follows the pointer and an insertion adorner
 * marks one edge of the tile under it. Both sit on the adorner layer of the main window's content.
 * A drop calls MoveItem, which moves the setting between the panels' bound collections and saves
 * the settings. Drag state lives in static fields, so only one drag runs at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.Controls.TileControls;
using ixvevo.SmartCenter.InfoViews;
using ixvevo.SmartCenter.Properties;
using ixvevo.SmartCenter.Win32;
using ixvevo.SmartCenter.Windows;

namespace ixvevo.SmartCenter.DragDropManager {
    public static class DragDropManager {
        /// <summary>
        /// Levels come from trace switches named DragDrop and DragDropMouse. The default level "0"
        /// means off, so Trace output appears only when configuration raises the level.
        /// </summary>
        private static readonly TraceSwitch traceDragDrop;
        private static readonly TraceSwitch traceDragDropMouse;

        /// <summary>
        /// Attached property holding a panel's IDragSourceAdvisor. Its change callback wires or
        /// unwires the mouse handlers that start a drag.
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.RegisterAttached(
                "DragSourceAdvisor",
                typeof(IDragSourceAdvisor),
                typeof(DragDropManager),
                new FrameworkPropertyMetadata(OnDragSourceAdvisorChanged));


        /// <summary>
        /// Attached property holding a panel's IDropTargetAdvisor. Its change callback wires the
        /// preview drag handlers and turns AllowDrop on or off.
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.RegisterAttached(
                "DropTargetAdvisor",
                typeof(IDropTargetAdvisor),
                typeof(DragDropManager),
                new FrameworkPropertyMetadata(OnDropTargetAdvisorChanged));


        // for drag source
        private static UIElement draggedElt;
        /// <summary>
        /// Panel where the current drag began with a mouse press. MoveItem uses it as the source
        /// panel, even when the drop lands on the top container.
        /// </summary>
        private static UIElement dragSourcePanel;
        /// <summary>
        /// Press position in top-container coordinates. IsDragGesture measures movement from it,
        /// and the drop handlers compare its Y with the drop point to detect an upward drag.
        /// </summary>
        private static Point dragStartPoint;


        // for drop target
        private static InsertionHintAdorner insertionElt;
        /// <summary>
        /// Set on a draggable press and cleared when the drag starts or the button is released.
        /// Mouse moves test for a gesture only between those events.
        /// </summary>
        private static bool isMouseDown;
        /// <summary>
        /// Pointer position inside the dragged element as a fraction of its size. For example, a
        /// press at (30,20) in a 120x80 tile gives (0.25,0.25). GetAbsoluteOffset scales it back so
        /// the preview keeps the same grab point.
        /// </summary>
        private static Point offsetPoint;
        /// <summary>
        /// Single drag preview adorner, null when no preview is shown. The drag enter handlers
        /// create it only while it is null.
        /// </summary>
        private static DropPreviewAdorner overlayElt;

        static DragDropManager() {
            traceDragDrop = new TraceSwitch("DragDrop", "Drag and drop tracing", "0");
            traceDragDropMouse = new TraceSwitch("DragDropMouse", "Drag and drop mouse tracing", "0");
        }

        public static void SetDragSourceAdvisor(DependencyObject depObj, IDragSourceAdvisor advisor) {
            depObj.SetValue(DragSourceAdvisorProperty, advisor);
        }

        public static void SetDropTargetAdvisor(DependencyObject depObj, IDropTargetAdvisor advisor) {
            depObj.SetValue(DropTargetAdvisorProperty, advisor);
        }

        /// <summary>
        /// Returns null when the stored value is not an IDragSourceAdvisor.
        /// </summary>
        public static IDragSourceAdvisor GetDragSourceAdvisor(DependencyObject depObj) {
            return depObj.GetValue(DragSourceAdvisorProperty) as IDragSourceAdvisor;
        }

        public static IDropTargetAdvisor GetDropTargetAdvisor(DependencyObject depObj) {
            return depObj.GetValue(DropTargetAdvisorProperty) as IDropTargetAdvisor;
        }

        #region "Advisor & Attached properties"

        private static void OnDragSourceAdvisorChanged(DependencyObject depObj,
            DependencyPropertyChangedEventArgs args) {
            var dragDropParent = depObj as UIElement;
            if (dragDropParent == null) {
                return;
            }


            // Handlers are added only on a change from null and removed only on a change to null.
            // Replacing one advisor directly with another keeps the existing handlers and does not
            // assign SourceUI.
            if (args.NewValue != null && args.OldValue == null) {
                // register event handlers
                dragDropParent.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                dragDropParent.PreviewMouseMove += DragSource_PreviewMouseMove;
                dragDropParent.PreviewMouseUp += DragSource_PreviewMouseUp;

                // alert new advisor
                var advisor = args.NewValue as IDragSourceAdvisor;
                if (advisor != null) {
                    advisor.SourceUI = dragDropParent;
                }
            } else if (args.NewValue == null && args.OldValue != null) {
                // unregister event handlers
                dragDropParent.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                dragDropParent.PreviewMouseMove -= DragSource_PreviewMouseMove;
                dragDropParent.PreviewMouseUp -= DragSource_PreviewMouseUp;
            }
        }


        private static void OnDropTargetAdvisorChanged(DependencyObject depObj,
            DependencyPropertyChangedEventArgs args) {
            var dropTargetElt = depObj as UIElement;

            if (dropTargetElt == null) {
                return;
            }

            // As for drag sources, only a change from or to null adds or removes handlers.
            // AllowDrop must be true for the element to receive drag events at all.
            if (args.NewValue != null && args.OldValue == null) {
                dropTargetElt.PreviewDragEnter += DropTarget_PreviewDragEnter;
                dropTargetElt.PreviewDragOver += DropTarget_PreviewDragOver;
                dropTargetElt.PreviewDragLeave += DropTarget_PreviewDragLeave;
                dropTargetElt.PreviewDrop += DropTarget_PreviewDrop;

                dropTargetElt.AllowDrop = true;

                var advisor = args.NewValue as IDropTargetAdvisor;
                if (advisor != null) {
                    advisor.TargetUI = dropTargetElt;
                }
            } else if (args.NewValue == null && args.OldValue != null) {
                dropTargetElt.PreviewDragEnter -= DropTarget_PreviewDragEnter;
                dropTargetElt.PreviewDragOver -= DropTarget_PreviewDragOver;
                dropTargetElt.PreviewDragLeave -= DropTarget_PreviewDragLeave;
                dropTargetElt.PreviewDrop -= DropTarget_PreviewDrop;

                dropTargetElt.AllowDrop = false;
            }
        }

        #endregion

        #region "Drop Target Event handlers"

        /// <summary>
        /// Handles a drop onto a registered panel. If the drop lands on a tile template part that
        /// has an AppManagementSetting, MoveItem inserts the dragged setting before or after that
        /// tile, depending on which half was hit.
        /// </summary>
        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceInfo) {
                Trace.WriteLine("PreviewDrop");
            }

            // if no one was able to set the effects property,
            // then there are no effects
            if (!UpdateEffects(sender, e)) {
                // Returns without removing the adorners. DragStarted still removes the preview
                // once DoDragDrop returns.
                return;
            }

            // The drop point is taken in top-container coordinates, the same coordinates as
            // dragStartPoint, so the two can be compared.
            Point mOldPos = e.GetPosition(GetTopContainer());

            // A drop is processed only while a preview adorner exists, that is, after a drag enter
            // on a valid target.
            if (overlayElt != null) {
                AppManagementSetting data = (AppManagementSetting)e.Data.GetData(typeof(AppManagementSetting));

                // _Drag-Source-Panel-Up
                var vpDrag = dragSourcePanel as VirtualizingTilePanel;

                // _Drop-Target-Panel-Down
                var vpDrop = sender as VirtualizingTilePanel;

                // True when the pointer ended higher than where the drag began. For example, a
                // start Y of 400 and a drop Y of 120 give 280 > 0. MoveItem uses this to choose
                // the Top or Bottom section when the panels differ.
                bool draggedUp = dragStartPoint.Y - mOldPos.Y > 0;

                if (e.Source != null) {
                    var el = e.Source as UIElement;
                    if (el != null) {
                        // The half is judged on e.Source, and the tile is taken from its templated
                        // parent. A drop on anything else moves nothing.
                        bool firstHalf = IsInFirstHalf(e.Source as UIElement, e.GetPosition(el));
                        var fe = e.Source as FrameworkElement;
                        if (fe != null) {
                            var tile = fe.TemplatedParent as TileControlBase;
                            if (tile != null && tile.Ams != null) {
                                MoveItem(vpDrag, vpDrop, data, tile.Ams, draggedUp, firstHalf);
                            }
                        }
                    }
                }
            }


            // Cleanup
            RemovePreviewAdorner();
            // Removing both adorners clears the static state for the next drag.
            RemoveInsertionAdorner();
        }

        /// <summary>
        /// Scrolls the target panel so that a tile dropped to the right of the last visible tile
        /// comes into view. A drop on a left half, or on the tile that was first visible, does
        /// nothing.
        /// </summary>
        private static void ScrollDropItemFarRightIntoView(VirtualizingTilePanel panel, int dropTargetIndex,
            int droppedItemIndex, bool isInFirstHalf) {
            if (panel == null || isInFirstHalf ||
                panel.PreviousFirstVisibleItemIndex == dropTargetIndex) {
                return;
            }

            // Either the tile dropped on, or the inserted item's new index, matches the last index
            // that was visible before the move.
            bool lastItemDrop = dropTargetIndex == panel.PreviousLastVisibleItemIndex ||
                                panel.PreviousLastVisibleItemIndex == droppedItemIndex;
            if (lastItemDrop) {
                panel.ScrollIntoView(dropTargetIndex);
            }
        }

        /// <summary>
        /// Leaving a panel always removes the insertion marker. The preview is kept only when
        /// desktop composition is enabled; then the top container's DragOver keeps moving it.
        /// </summary>
        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceInfo) {
                Trace.WriteLine("PreviewDragLeave");
            }

            if (!UpdateEffects(sender, e)) {
                RemovePreviewAdorner();
                RemoveInsertionAdorner();
                return;
            }


            if (!DwmCompositionHelper.Enabled) {
                RemovePreviewAdorner();
            }
            RemoveInsertionAdorner();


            e.Handled = true;
        }

        /// <summary>
        /// Moves the preview with the pointer and keeps the insertion marker on the nearer edge of
        /// the tile under the pointer.
        /// </summary>
        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceVerbose) {
                Trace.WriteLine("PreviewDragOver ");
            }

            if (!UpdateEffects(sender, e)) {
                return;
            }

            var elt = sender as UIElement;
            if (elt != null) {
                Point mOldPos = e.GetPosition(elt);
                // With composition enabled, the preview is placed in screen coordinates, so the
                // panel-relative point is converted first.
                if (DwmCompositionHelper.Enabled) {
                    mOldPos = elt.PointToScreen(mOldPos);
                }

                if (overlayElt != null) {
                    // Subtracting the scaled grab offset places the preview's corner so the
                    // pointer keeps the same relative spot on it.
                    Point realOffsetToPanel = GetAbsoluteOffset(overlayElt);
                    overlayElt.Left = mOldPos.X - realOffsetToPanel.X;
                    overlayElt.Top = mOldPos.Y - realOffsetToPanel.Y;
                }

                var el = e.OriginalSource as UIElement;
                if (el != null) {
                    // Read again in panel coordinates, because mOldPos may have been converted to
                    // screen coordinates above.
                    mOldPos = e.GetPosition(elt);

                    FrameworkElement source;
                    // Walks up from the element under the pointer to the enclosing
                    // TileControlBase. Over empty panel space, the marker stays where it was.
                    if (HasAncestor(typeof(TileControlBase), el, out source) && source != null) {
                        var fPos = e.GetPosition(source);
                        Point insertionAdornerPosition =
                            CalculateInsertionAdornerPosition(source, mOldPos, fPos);
                        if (insertionElt != null) {
                            insertionElt.Left = insertionAdornerPosition.X;
                            insertionElt.Top = insertionAdornerPosition.Y;
                        }
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// On entry into a panel, creates the preview adorner and the insertion marker. Each is
        /// created only if none exists yet.
        /// </summary>
        private static void DropTarget_PreviewDragEnter(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceInfo) {
                Trace.WriteLine("PreviewDragEnter");
            }

            // if no one was able to set the effect, we can't drag over
            if (!UpdateEffects(sender, e)) {
                return;
            }

            var elt = sender as UIElement;
            if (elt != null) {
                Point mOldPos = e.GetPosition(elt);

                AdornerLayer layer = GetAdornerLayer();

                if (overlayElt == null) {
                    Point realOffsetToPanel;
                    // With composition enabled, the grab offset is scaled by the size of the
                    // element under the pointer; otherwise by the panel's size.
                    if (DwmCompositionHelper.Enabled) {
                        realOffsetToPanel = GetAbsoluteOffset(e.OriginalSource as UIElement);
                    } else {
                        realOffsetToPanel = GetAbsoluteOffset(sender as UIElement);
                    }
                    Point previewAdornerPosition = mOldPos;
                    previewAdornerPosition.X -= realOffsetToPanel.X;
                    previewAdornerPosition.Y -= realOffsetToPanel.Y;
                    if (traceDragDrop.TraceVerbose) {
                        Trace.WriteLine("Position In Panel: " + mOldPos);
                        Trace.WriteLine("Real Offset: " + realOffsetToPanel);
                        Trace.WriteLine("Preview Adorner Position: " + previewAdornerPosition);
                    }
                    // The panel's drop target advisor supplies the preview content for the dragged
                    // data.
                    UIElement feedbackUI = GetDropTargetAdvisor(sender as DependencyObject)
                        .GetVisualFeedback(e.Data);
                    CreatePreviewAdorner(sender as UIElement, feedbackUI, layer, previewAdornerPosition);
                }

                if (insertionElt == null) {
                    FrameworkElement source;
                    var el = e.OriginalSource as UIElement;
                    if (el != null && HasAncestor(typeof(TileControlBase), el, out source)) {
                        Point fPos = e.GetPosition(source);
                        Point insertionAdornerPosition = CalculateInsertionAdornerPosition(source,
                            mOldPos, fPos);
                        // The marker takes the tile's rendered height, so it spans the tile it
                        // borders.
                        CreateInsertionAdorner(elt, layer, insertionAdornerPosition, source.RenderSize.Height);
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Accepts a drag only if the target advisor accepts the data and the source allows Move or
        /// Copy. When both are allowed, holding Ctrl selects Copy and otherwise Move. When only one
        /// is allowed, e.Effects is left unchanged.
        /// </summary>
        private static bool UpdateEffects(object uiObject, DragEventArgs e) {
            IDropTargetAdvisor dropTarget = GetDropTargetAdvisor(uiObject as DependencyObject);

            if (!dropTarget.IsValidDataObject(e.Data)) {
                return false;
            }

            if ((e.AllowedEffects & DragDropEffects.Move) == 0 &&
                (e.AllowedEffects & DragDropEffects.Copy) == 0) {
                e.Effects = DragDropEffects.None;
                return false;
            }

            if ((e.AllowedEffects & DragDropEffects.Move) != 0 &&
                (e.AllowedEffects & DragDropEffects.Copy) != 0) {
                e.Effects = ((e.KeyStates & DragDropKeyStates.ControlKey) != 0) ? DragDropEffects.Copy : DragDropEffects.Move;
            }

            return true;
        }

        #endregion

        #region "Drag Source Event Handlers"

        /// <summary>
        /// Records a press that may become a drag: the pressed element, the start point, the
        /// relative grab point and the source panel. No capture or drag happens yet.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            IDragSourceAdvisor advisor = GetDragSourceAdvisor(sender as DependencyObject);

            // give a chance to drag source, to avoid dragging
            if (!advisor.IsDraggable(e.Source as UIElement)) return;

            draggedElt = e.Source as UIElement;
            dragStartPoint = e.GetPosition(GetTopContainer());
            // Taken relative to the dragged element, then divided by its actual size below to get
            // fractions.
            offsetPoint = e.GetPosition(draggedElt);
            var element = draggedElt as FrameworkElement;
            if (element != null) {
                offsetPoint.X = offsetPoint.X/element.ActualWidth;
                offsetPoint.Y = offsetPoint.Y/element.ActualHeight;
            }
            isMouseDown = true;

            dragSourcePanel = sender as UIElement;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e) {
            if (isMouseDown) {
                if (traceDragDropMouse.TraceVerbose) {
                    Trace.WriteLine("PreviewMouseMove (mouse down): " + e.GetPosition(GetTopContainer()));
                }

                // Each move while the button is down tests the distance from the press.
                // DragStarted clears isMouseDown, so it runs at most once per press.
                if (IsDragGesture(e.GetPosition(GetTopContainer()))) {
                    DragStarted(sender as UIElement);
                }
            }
        }

        #endregion

        #region "Drag Helper"

        /// <summary>
        /// Runs the whole drag synchronously. DoDragDrop blocks until the drop or cancel, so
        /// everything after it is cleanup.
        /// </summary>
        private static void DragStarted(UIElement dragDropParent) {
            isMouseDown = false;
            // Capture keeps mouse input with the source panel for the length of the drag. It is
            // released at the end.
            Mouse.Capture(dragDropParent);

            var appEntry = Application.Current as SmartCenterApp;
            if (appEntry != null) {
                // Raises the start-scrolling event on the top scroller's panel. The matching stop
                // event is raised after the drag ends.
                appEntry.ControlWindow.TopScrollerItemsControl.vtp.RaiseStartScrollingEvent(null);
            }

            IDragSourceAdvisor advisor = GetDragSourceAdvisor(dragDropParent);
            DataObject data = advisor.GetDataObject(draggedElt);
            DragDropEffects supportedEffects = advisor.SupportedEffects;

            // set up handlers on _Top-Container_ to handle drags
            // that end outside the ListBox's bounds
            UIElement topContainer = GetTopContainer();
            // The top container accepts drops for the length of the drag, so a drag outside the
            // tile panels still shows a preview and can drop. Its previous AllowDrop value and
            // handlers are restored after DoDragDrop.
            bool oldAllowDrop = topContainer.AllowDrop;
            topContainer.AllowDrop = true;
            topContainer.DragEnter += topContainer_DragEnter;
            topContainer.DragOver += topContainer_DragOver;
            topContainer.DragLeave += topContainer_DragLeave;
            topContainer.Drop += topContainer_Drop;

            // A null data object, returned when the pressed element is not part of a tile, skips
            // the drag. The cleanup below still runs.
            if (data != null) {
                DragDropEffects results = DragDrop.DoDragDrop(draggedElt, data, supportedEffects);
                advisor.FinishDrag(draggedElt, results);
            }

            topContainer.AllowDrop = oldAllowDrop;
            topContainer.DragEnter -= topContainer_DragEnter;
            topContainer.DragOver -= topContainer_DragOver;
            topContainer.DragLeave -= topContainer_DragLeave;
            topContainer.Drop -= topContainer_Drop;

            // Removes a preview left by a cancelled drag, or kept through a leave while
            // composition is enabled.
            RemovePreviewAdorner();

            Mouse.Capture(null);
            draggedElt = null;

            if (appEntry != null) {
                appEntry.ControlWindow.TopScrollerItemsControl.vtp.RaiseStopScrollingEvent(null);
            }
        }

        /// <summary>
        /// Reports a gesture only for a mostly vertical move. The vertical distance must exceed the
        /// system minimum times DragThresholdVertical, and the horizontal distance must stay below
        /// the system minimum times DragThresholdHorizontal. For example, with a 4-pixel minimum
        /// and thresholds of 5 and 10, the pointer must move more than 20 pixels vertically while
        /// staying within 40 pixels sideways.
        /// </summary>
        private static bool IsDragGesture(Point point) {
            bool hGestureOccurred = Math.Abs(point.X - dragStartPoint.X) <
                                    SystemParameters.MinimumHorizontalDragDistance *
                                    Settings.Default.DragThresholdHorizontal;

            bool vGestureOccurred = Math.Abs(point.Y - dragStartPoint.Y) >
                                    SystemParameters.MinimumVerticalDragDistance *
                                    Settings.Default.DragThresholdVertical;

            // Once the sideways limit is exceeded, the start point is replaced by
            // SmartCenterApp.OffScreenPos on both axes. Later moves during this press are measured
            // from that point.
            if (!hGestureOccurred) {
                dragStartPoint = new Point(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos);
            }

            return (hGestureOccurred && vGestureOccurred);
        }

        /// <summary>
        /// Releasing the button before a gesture cancels the pending drag.
        /// </summary>
        private static void DragSource_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            isMouseDown = false;
            Mouse.Capture(null);
        }

        #endregion

        #region "Top container events handlers"

        /// <summary>
        /// Creates the preview when the drag first enters the top container. If the container has
        /// no drop target advisor, GetFeedbackUI builds a DragDropVisual from the dragged setting.
        /// </summary>
        private static void topContainer_DragEnter(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceInfo) {
                Trace.WriteLine("top DragEnter");
            }

            var elt = sender as UIElement;
            if (elt != null) {
                Point mOldPos = e.GetPosition(elt);
                AdornerLayer layer = GetAdornerLayer();
                if (overlayElt == null) {
                    // Here the grab offset always uses the element under the pointer, whatever the
                    // composition state.
                    Point realOffsetToPanel = GetAbsoluteOffset(e.OriginalSource as UIElement);
                    Point previewAdornerPosition = mOldPos;
                    previewAdornerPosition.X -= realOffsetToPanel.X;
                    previewAdornerPosition.Y -= realOffsetToPanel.Y;
                    IDropTargetAdvisor dropTargetAdvisor = GetDropTargetAdvisor(sender as DependencyObject);
                    UIElement feedbackUI = null;
                    if (dropTargetAdvisor != null) {
                        feedbackUI = dropTargetAdvisor.GetVisualFeedback(e.Data);
                    } else {
                        feedbackUI = GetFeedbackUI(e.Data);
                    }
                    if (feedbackUI != null) {
                        CreatePreviewAdorner(sender as UIElement, feedbackUI, layer, previewAdornerPosition);
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Keeps the preview following the pointer over the top container and always reports Move,
        /// so a drop is accepted anywhere inside it.
        /// </summary>
        private static void topContainer_DragOver(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceVerbose) {
                Trace.WriteLine("top DragOver");
            }

            var elt = sender as UIElement;
            if (elt != null) {
                Point mOldPos = e.GetPosition(elt);
                if (DwmCompositionHelper.Enabled) {
                    mOldPos = elt.PointToScreen(mOldPos);
                }

                if (overlayElt != null) {
                    Point realOffsetToPanel = GetAbsoluteOffset(overlayElt);
                    overlayElt.Left = mOldPos.X - realOffsetToPanel.X;
                    overlayElt.Top = mOldPos.Y - realOffsetToPanel.Y;
                }
            }

            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>
        /// As on the panels, the preview survives a leave only while composition is enabled.
        /// </summary>
        private static void topContainer_DragLeave(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceInfo) {
                Trace.WriteLine("top DragLeave");
            }

            if (!DwmCompositionHelper.Enabled) {
                RemovePreviewAdorner();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles drops that reach the top container. It looks for a tile panel below e.Source,
        /// then moves the setting next to the tile under the pointer, or to one end of the panel
        /// when no tile was hit.
        /// </summary>
        private static void topContainer_Drop(object sender, DragEventArgs e) {
            if (traceDragDrop.TraceInfo) {
                Trace.WriteLine("top Drop");
            }

            Point mOldPos = e.GetPosition(GetTopContainer());

            if (overlayElt != null) {
                AppManagementSetting tile = null;
                AppManagementSetting data = (AppManagementSetting)e.Data.GetData(typeof(AppManagementSetting));

                // _Drag-Source-Panel-Up
                var vpDrag = dragSourcePanel as VirtualizingTilePanel;

                // _Drop-Target-Panel-Down
                Object obj = e.Source;
                if (obj != null) {
                    var dep = obj as DependencyObject;
                    if (dep != null) {
                        // Follows only the first child at each level and stops at a leaf. No move
                        // happens unless a VirtualizingTilePanel lies on that chain.
                        while (!(dep is VirtualizingTilePanel)) {
                            if (VisualTreeHelper.GetChildrenCount(dep) > 0) {
                                dep = VisualTreeHelper.GetChild(dep, 0);
                            } else break;
                        }

                        if ((dep is VirtualizingTilePanel)) {
                            var vpDrop = dep as VirtualizingTilePanel;

                            bool draggedUp = dragStartPoint.Y - mOldPos.Y > 0;

                            if (e.Source != null) {
                                var gui = e.Source as UIElement;
                                if (gui != null) {
                                    bool firstHalf = IsInFirstHalf(e.Source as UIElement, e.GetPosition(gui));
                                    // Unlike the panel drop, the tile comes from OriginalSource.
                                    // When that is not a tile part, tile stays null, and MoveItem
                                    // inserts at the front for a left half (measured on e.Source)
                                    // or at the end otherwise.
                                    var fe = e.OriginalSource as FrameworkElement;
                                    if (fe != null) {
                                        var tile2 = fe.TemplatedParent as TileControlBase;
                                        if (tile2 != null) {
                                            tile = tile2.Ams;
                                        }
                                    }

                                    MoveItem(vpDrag, vpDrop, data, tile, draggedUp, firstHalf);
                                }
                            }
                        }
                    }
                }
            }

            // Cleanup
            RemovePreviewAdorner();
            RemoveInsertionAdorner();

            e.Handled = true;
        }

        #endregion

        #region "Adorner Helper"

        /// <summary>
        /// The main window's content is the reference for drag coordinates and owns the adorner
        /// layer for both adorners.
        /// </summary>
        private static UIElement GetTopContainer() {
            return Application.Current.MainWindow.Content as UIElement;
        }

        private static void CreatePreviewAdorner(UIElement adornedElt, UIElement feedbackUI, AdornerLayer layer,
            Point position) {
            // At most one preview exists; any earlier one is cleaned up first.
            RemovePreviewAdorner();
            overlayElt = new DropPreviewAdorner(feedbackUI, adornedElt, position);
            layer.Add(overlayElt);
        }

        private static AdornerLayer GetAdornerLayer() {
            UIElement topContainer = GetTopContainer();
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(topContainer);
            return layer;
        }

        private static void CreateInsertionAdorner(UIElement adornedElt, AdornerLayer layer, Point position,
            double insertionAdornerHeight) {
            RemoveInsertionAdorner();
            var dragDropVisual = new DragDropInsertionVisual(insertionAdornerHeight);
            insertionElt = new InsertionHintAdorner(dragDropVisual, adornedElt, position);
            layer.Add(insertionElt);
        }

        /// <summary>
        /// The adorner's CleanUp runs before it is removed from the layer. Clearing the field lets
        /// the enter handlers create a new one.
        /// </summary>
        private static void RemovePreviewAdorner() {
            if (overlayElt != null) {
                overlayElt.CleanUp();
                UIElement topContainer = GetTopContainer();
                AdornerLayer.GetAdornerLayer(topContainer).Remove(overlayElt);

                overlayElt = null;
            }
        }

        private static void RemoveInsertionAdorner() {
            if (insertionElt != null) {
                UIElement topContainer = GetTopContainer();
                AdornerLayer.GetAdornerLayer(topContainer).Remove(insertionElt);

                insertionElt = null;
            }
        }

        #endregion

        #region "Calculation Helper"

        /// <summary>
        /// Compares the X position, in the element's own coordinates, with half its rendered width.
        /// A point exactly at the midpoint counts as the second half.
        /// </summary>
        private static bool IsInFirstHalf(UIElement draggedOverElt, Point position) {
            if (position.X < (draggedOverElt.RenderSize.Width/2)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the grab offset at the given element's size: its actual width and height times the
        /// fractions in offsetPoint. For example, a 120x80 element with (0.25,0.25) gives (30,20).
        /// A null element or one that is not a FrameworkElement gives (0,0).
        /// </summary>
        private static Point GetAbsoluteOffset(UIElement overlayElt) {
            var result = new Point(0, 0);

            if (overlayElt == null) {
                return result;
            }

            var element = overlayElt as FrameworkElement;
            if (element != null) {
                result.X = element.ActualWidth*offsetPoint.X;
                result.Y = element.ActualHeight*offsetPoint.Y;
            }

            return result;
        }

        /// <summary>
        /// Returns the panel position of the tile edge nearer the pointer. Subtracting the in-tile
        /// position gives the tile's top-left; adding the remaining width gives its right edge. For
        /// example, a pointer at (250,40) in the panel and (70,15) in a 100-wide tile is past the
        /// midpoint, so the result is (280,25).
        /// </summary>
        private static Point CalculateInsertionAdornerPosition(UIElement source, Point positionInPanel,
            Point positionInElement) {
            Point result = new Point();

            if (IsInFirstHalf(source, positionInElement)) {
                result.X = positionInPanel.X - positionInElement.X;
                result.Y = positionInPanel.Y - positionInElement.Y;
            } else {
                result.X = positionInPanel.X + (source.RenderSize.Width - positionInElement.X);
                result.Y = positionInPanel.Y - positionInElement.Y;
            }

            return result;
        }

        #endregion

        #region "Data Handling"

        /// <summary>
        /// Moves amsSource into vpTarget's bound collection next to amsTarget and updates its
        /// section when the panels differ. It then scrolls the target, syncs the collections and
        /// saves the settings. Nothing happens unless both panels are bound to an
        /// ObservableCollection&lt;AppManagementSetting&gt;.
        /// </summary>
        private static void MoveItem(VirtualizingTilePanel vpSource, VirtualizingTilePanel vpTarget,
            AppManagementSetting amsSource, AppManagementSetting amsTarget,
            bool draggedUp,
            bool isInfirstHalf) {
            ObservableCollection<AppManagementSetting> collSource =
                ItemsControl.GetItemsOwner(vpSource).ItemsSource as ObservableCollection<AppManagementSetting>;

            ObservableCollection<AppManagementSetting> collTarget =
                ItemsControl.GetItemsOwner(vpTarget).ItemsSource as ObservableCollection<AppManagementSetting>;

            int originalTargetIndex = 0;

            var appEntry = (SmartCenterApp)Application.Current;

            if (collSource != null && collTarget != null) {
                bool doTargetIndeciesMatch = true;

                //determine target item index beyond which the Drag item should be inserted.
                int targetIndex = 0;
                // An empty target gives index 0. Otherwise the hit tile's index is used, plus one
                // for its right half; for example, a hit tile at 3 with the right half gives 4.
                // With no hit tile, a left half means the front and a right half the end.
                if (collTarget.Count > 0) {
                    if (amsTarget != null) {
                        targetIndex = collTarget.IndexOf(amsTarget);
                        originalTargetIndex = targetIndex;
                        if (!isInfirstHalf) {
                            targetIndex++;
                        }
                    } else {
                        if (!isInfirstHalf) {
                            targetIndex = collTarget.Count;
                        }
                    }
                }

                //move data to new location
                if (vpTarget != vpSource) {
                    vpSource.SamePanelDragDrop = false;
                    vpTarget.SamePanelDragDrop = false;

                    // For a move between panels, the drag direction decides the section: upward
                    // means Top, otherwise Bottom.
                    if (draggedUp) {
                        amsSource.Section = InfoViewSection.Top;
                        // A hosted app moved up is queued on the launcher only in CLASSIC or
                        // ULTIMATE mode. It must also have no live window: a zero handle, a handle
                        // that is no longer a window, or an exited process.
                        if (amsSource.IsHostedApp) {
                            if ((appEntry.CurrentOperationMode == SmartCenterApp.OperationMode.CLASSIC ||
                                 appEntry.CurrentOperationMode == SmartCenterApp.OperationMode.ULTIMATE) &&
                                (amsSource.WindowHandle == IntPtr.Zero || !Win32.Win32.IsWindow(amsSource.WindowHandle) ||
                                 amsSource.InfoViewControl.HasProcessExited)) {
                                if (appEntry.GetAppLauncher(true) != null) {
                                    appEntry.Launcher.AddQueue(amsSource);
                                }
                            }
                        }
                    } else {
                        amsSource.Section = InfoViewSection.Bottom;
                    }
                } else {
                    vpSource.SamePanelDragDrop = true;

                    // Within one panel, removing the item first shifts later indices down by one,
                    // so a target after the source is reduced by one. For example, a source at 1
                    // and a target of 4 give 3.
                    var positionSourceInCollection = collSource.IndexOf(amsSource);
                    if (positionSourceInCollection < targetIndex) {
                        targetIndex--;
                    }

                    // The item would land where it already is. For example, dropping an item at 5
                    // on its own right half gives 6, reduced to 5, so no move, scroll or save
                    // happens.
                    if (targetIndex == positionSourceInCollection) {
                        doTargetIndeciesMatch = false;
                    }
                }

                if (doTargetIndeciesMatch) {
                    vpSource.HasCollectionChanged = true;
                    collSource.Remove(amsSource);
                    vpSource.UpdateLayout(); // Needed here, otherwise Exception after drag, index out of bounds

                    vpTarget.HasCollectionChanged = true;
                    collTarget.Insert(targetIndex, amsSource);
                    vpTarget.UpdateLayout(); // Needed here, otherwise tile docking right does not work.

                    // Narrow tiles, under 200 wide, use the edge scroll. Wider tiles animate to
                    // centre the inserted tile when the panel holds more than one item.
                    if (vpTarget.ChildSize.Width < 200) {
                        ScrollDropItemFarRightIntoView(vpTarget, originalTargetIndex, targetIndex, isInfirstHalf);
                    } else {
                        int itemsOwnerCount = ItemsControl.GetItemsOwner(vpTarget).Items.Count;
                        if (itemsOwnerCount > 1) {
                            vpTarget.AnimateToCenterOfTile(targetIndex);
                        }
                    }

                    ControlWindow controlWindow = appEntry.ControlWindow;
                    if (controlWindow != null) {
                        // Runs only after an actual move, followed by saving the settings.
                        controlWindow.AmsCollectionManager.SyncWithMainColl();
                    }

                    appEntry.SmartCenterSettings.Save();
                }
            }
        }

        /// <summary>
        /// Outputs the nearest visual ancestor of the given type, or the element itself if it is
        /// already of that type. Returns false when none is found.
        /// </summary>
        private static bool HasAncestor(Type type, UIElement source, out FrameworkElement ancestor) {
            ancestor = FindAncestor(type, source);
            if (ancestor == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Climbs visual parents until one is an instance of ancestorType. Returns null at the root
        /// or when the match is not a FrameworkElement.
        /// </summary>
        private static FrameworkElement FindAncestor(Type ancestorType, Visual visual) {
            while (visual != null && !ancestorType.IsInstanceOfType(visual)) {
                visual = (Visual)VisualTreeHelper.GetParent(visual);
            }

            return visual as FrameworkElement;
        }

        /// <summary>
        /// Fallback preview for containers without a drop target advisor. The data must hold an
        /// AppManagementSetting.
        /// </summary>
        private static UIElement GetFeedbackUI(IDataObject obj) {
            var ams = (AppManagementSetting)obj.GetData(typeof(AppManagementSetting));
            var dragDropVisual = new DragDropVisual(ams);
            return dragDropVisual;
        }

        #endregion
    }
}
