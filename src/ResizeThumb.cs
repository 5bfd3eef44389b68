/*
 * Resizes every selected designer item together while a resize thumb is dragged, with the thumb's
 * vertical and horizontal alignment choosing which edges move. DragStarted finds the item from
 * DataContext and the canvas from its visual parent, then opens a logged drag. Each DragDelta on a
 * selected item applies clamped size changes through ChangePosition, and DragCompleted closes the
 * log with the cancel flag. A double click on a selected item's thumb opens the item's properties
 * instead.
 */
namespace RenlaNor
{
    using RenlaNor.Objects;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    public class ResizeThumb : Thumb
    {
        private DesignerItem designerItem;
        private DesignerCanvas designerCanvas;

        public ResizeThumb()
        {
            base.DragStarted += new DragStartedEventHandler(this.ResizeThumb_DragStarted);
            base.DragCompleted += new DragCompletedEventHandler(this.ResizeThumb_DragCompleted);
            base.DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
        }

        /// <summary>
        /// The double click is marked handled, so it opens the properties instead of going on to
        /// the thumb.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (((e.ClickCount >= 2) && (this.designerItem != null)) && ((this.designerCanvas != null) && this.designerItem.IsSelected))
            {
                e.Handled = true;
                this.designerCanvas.OnItemProperty(this.designerItem, true);
            }
            else
            {
                base.OnPreviewMouseDown(e);
            }
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.designerCanvas != null)
            {
                this.designerCanvas.StopLogItemDragging(e.Canceled);
            }
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (((this.designerItem != null) && (this.designerCanvas != null)) && this.designerItem.IsSelected)
            {
                double maxWidthChange = double.MaxValue;
                double maxHeightChange = double.MaxValue;
                // The allowed shrink is the smallest slack above minimum size across the
                // selection, so every item changes by the same amount and none drops below its
                // minimum; growth is not limited. With heights 50 and 30 and a minimum of 10, the
                // limit is 20.
                foreach (DesignerItem item in this.designerCanvas.SelectedItems)
                {
                    Size itemMinSize = DesignerCanvas.GetItemMinSize(item);
                    maxHeightChange = Math.Min(maxHeightChange, item.ActualHeight - itemMinSize.Height);
                    maxWidthChange = Math.Min(maxWidthChange, item.ActualWidth - itemMinSize.Width);
                }
                ItemPositionChangeInfo info = new ItemPositionChangeInfo((base.VerticalAlignment == VerticalAlignment.Stretch) || (base.HorizontalAlignment == HorizontalAlignment.Stretch));
                foreach (DesignerItem selectedItem in this.designerCanvas.SelectedItems)
                {
                    switch (base.VerticalAlignment)
                    {
                        // Dragging the top edge down gives a positive change: the top moves by it
                        // and the height shrinks by it. A 25-pixel drag under a 20 limit moves the
                        // top by 20 and shrinks the height by 20.
                        case VerticalAlignment.Top:
                        {
                            double deltaTop = Math.Min(e.VerticalChange, maxHeightChange);
                            info.NewY = Canvas.GetTop(selectedItem) + deltaTop;
                            info.NewHeight = selectedItem.ActualHeight - deltaTop;
                            break;
                        }
                        case VerticalAlignment.Bottom:
                        {
                            // For the bottom edge the sign is flipped, so dragging up shrinks the
                            // item. Dragging down 15 pixels gives -15 and grows the height by 15.
                            double deltaBottom = Math.Min(-e.VerticalChange, maxHeightChange);
                            info.NewHeight = selectedItem.ActualHeight - deltaBottom;
                            break;
                        }
                    }
                    // Left and right edges follow the same rules, using the horizontal change and
                    // the width limit.
                    switch (base.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                        {
                            double deltaLeft = Math.Min(e.HorizontalChange, maxWidthChange);
                            info.NewX = Canvas.GetLeft(selectedItem) + deltaLeft;
                            info.NewWidth = selectedItem.ActualWidth - deltaLeft;
                            break;
                        }
                        case HorizontalAlignment.Right:
                        {
                            double deltaRight = Math.Min(-e.HorizontalChange, maxWidthChange);
                            info.NewWidth = selectedItem.ActualWidth - deltaRight;
                            break;
                        }
                    }
                    this.designerCanvas.ChangePosition(selectedItem, info);
                }
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// designerItem and designerCanvas hold the drag's targets until the next drag starts, and
        /// DragDelta does nothing while either is null.
        /// </summary>
        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            this.designerItem = base.DataContext as DesignerItem;
            if (this.designerItem != null)
            {
                this.designerCanvas = VisualTreeHelper.GetParent(this.designerItem) as DesignerCanvas;
                this.designerCanvas.StartLogItemDragging();
            }
            else
            {
                this.designerCanvas = null;
            }
        }
    }
}
