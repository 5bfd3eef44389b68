/*
 * Provides the drag handle inside a DesignerItem's template that moves every selected, unlocked
 * item on the canvas together. Drag start takes the item from DataContext and its canvas and
 * starts the canvas log. Each delta shifts the selected items, and completion stops the log,
 * passing whether the drag was canceled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace RenlaNor
{
    public class MoveThumb : Thumb
    {
        DesignerItem designerItem;
        DesignerCanvas designerCanvas;

        public MoveThumb()
        {
            // Not focusable, so dragging does not take keyboard focus.
            Focusable = false;

            DragStarted += new DragStartedEventHandler(MoveThumb_DragStarted);
            DragCompleted += new DragCompletedEventHandler(MoveThumb_DragCompleted);
            DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
        }

        /// <summary>
        /// Public so DesignerItem can start a drag from its own mouse-down handler through the
        /// protected Thumb method.
        /// </summary>
        public void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            designerItem = DataContext as DesignerItem;
            if (designerItem != null)
            {
                designerCanvas = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;
                designerCanvas.StartLogItemDragging();
            }
            else
                designerCanvas = null;
        }

        void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (designerCanvas == null) return;
            designerCanvas.StopLogItemDragging(e.Canceled);
        }

        void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Nothing moves if the dragged item is no longer selected or the canvas is locked;
            // locked items are skipped one by one below.
            if (designerItem == null || designerCanvas == null || !designerItem.IsSelected || designerCanvas.IsLocked) return;

            double dx = e.HorizontalChange;
            double dy = e.VerticalChange;

            foreach (DesignerItem item in designerCanvas.SelectedItems)
            {
                if (item.IsLocked)
                    continue;

                designerCanvas.SetPos(item, Canvas.GetLeft(item) + dx, Canvas.GetTop(item) + dy);
            }
            e.Handled = true;
            // Positions changed, so WPF is asked to recheck command states.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
