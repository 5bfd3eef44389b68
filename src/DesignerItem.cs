/*
 * Defines the element placed on a DesignerCanvas. It is a ContentControl whose selection, lock and
 * print flags are dependency properties, and whose rotation lives in its content's
 * LayoutTransform. A preview mouse-down updates the selection through the parent canvas. A left
 * press is then handed to the template's MoveThumb, so a drag can start from the item itself.
 * IItemComparer lets these items be sorted through the non-generic IComparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.ComponentModel;
using RenlaNor.Objects;

namespace RenlaNor
{
    /// <summary>
    /// Adapts an ItemComparer delegate to IComparer; arguments that are not DesignerItem reach the
    /// delegate as null because of the as casts.
    /// </summary>
    public class IItemComparer : IComparer
    {
        protected ItemComparer comparer;
        public IItemComparer(ItemComparer comparer)
        {
            this.comparer = comparer;
        }

        public int Compare(object x, object y)
        {
            return comparer(x as DesignerItem, y as DesignerItem);
        }
    }

    public delegate int ItemComparer(DesignerItem x, DesignerItem y);

    /// <summary>
    /// DesignerCanvas上面真正放置的对象
    /// </summary>
    public class DesignerItem : ContentControl, IPropertyChanged
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(DesignerItem),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(Boolean), typeof(DesignerItem),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsPrintProperty =
            DependencyProperty.Register("IsPrint", typeof(Boolean), typeof(DesignerItem),
            new FrameworkPropertyMetadata(true));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProperty); }
            // False clears the local value instead of storing it, so the registered default of
            // false applies again; IsLocked follows the same pattern.
            set
            {
                if (value)
                    SetValue(IsSelectedProperty, value);
                else
                    ClearValue(IsSelectedProperty);
            }
        }

        public Boolean IsLocked
        {
            get { return (Boolean)GetValue(IsLockedProperty); }
            set
            {
                if (value)
                    SetValue(IsLockedProperty, value);
                else
                    ClearValue(IsLockedProperty);
            }
        }

        public Boolean IsPrint
        {
            get { return (Boolean)GetValue(IsPrintProperty); }
            // Inverted because the default is true: true clears the local value and only false is
            // stored.
            set
            {
                if (value)
                    ClearValue(IsPrintProperty);
                else
                    SetValue(IsPrintProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int RotateAngle
        {
            // Rounds the content's rotation to the nearest integer by adding 0.5 and truncating,
            // e.g. 89.7 reads as 90; no content or no RotateTransform reads as 0.
            get
            {
                Control content = this.Content as Control;
                if (content == null) return 0;
                RotateTransform rt = content.LayoutTransform as RotateTransform;
                if (rt == null) return 0;
                return (int)(rt.Angle + 0.5);
            }
            set
            {
                int old = RotateAngle;
                if (value == old) return;

                Control content = this.Content as Control;
                if (content == null) return;

                DesignerCanvas dc = VisualTreeHelper.GetParent(this) as DesignerCanvas;
                if (dc != null)
                {
                    // A quarter-turn change either way (90 or 270 apart, e.g. 0 to 270) makes the
                    // canvas run CenterRotateItem90 before the new transform is set; 180 does not.
                    switch (Math.Abs(value - old))
                    {
                        case 90:
                        case 270:
                            dc.CenterRotateItem90(this);
                            break;
                    }
                }

                // Maps inputs down to -360 into 0..359, e.g. -90 becomes 270 and 450 becomes 90;
                // an angle of 0 removes the transform entirely.
                value = (value + 360) % 360;
                content.LayoutTransform = value == 0 ? null : new RotateTransform(value);
            }
        }

        /// <summary>
        /// 中心点横坐标
        /// </summary>
        public double CenterHorizontal
        {
            // Adds half the Width property to the Canvas.Left value, e.g. left 100 and width 40
            // give 120.
            get { return Canvas.GetLeft(this) + this.Width / 2; }
        }

        /// <summary>
        /// 中心点纵坐标
        /// </summary>
        public double CenterVertical
        {
            get { return Canvas.GetTop(this) + this.Height / 2; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event PropertyChangedHandler PropertyChanged;

        /// <summary>
        /// Zero padding by default, and the default style is looked up by this type, which is where
        /// the PART_ names used below come from.
        /// </summary>
        static DesignerItem()
        {
            // set the key to reference the style for this control
            Control.PaddingProperty.OverrideMetadata(
                typeof(DesignerItem),
                new FrameworkPropertyMetadata(new Thickness(0)));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));

        }

        /// <summary>
        /// Does nothing until the item is loaded and templated and the decorator with its Chrome is
        /// found.
        /// </summary>
        public void UpdateSizeChromeInfo(bool highlightItem)
        {
            if (!IsLoaded || Template == null) return;

            ResizeDecorator resizeDecorator = Template.FindName("PART_DesignerItemDecorator", this) as ResizeDecorator;

            if (resizeDecorator == null || resizeDecorator.Chrome == null) return;

            resizeDecorator.Chrome.HighlightCorner = highlightItem;
        }


        public void ShowResizeBorder(bool show)
        {
            if (!IsLoaded || Template == null) return;

            ResizeDecorator resizeDecorator = Template.FindName("PART_DesignerItemDecorator", this) as ResizeDecorator;

            if (resizeDecorator == null || resizeDecorator.Chrome == null) return;

            resizeDecorator.Chrome.ShowResizeBorder = show;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Every dependency property change except IsSelected is forwarded to PropertyChanged,
            // so selection changes are not reported here.
            if ((PropertyChanged != null) && (!e.Property.Equals(IsSelectedProperty)))
                PropertyChanged.Invoke(this, e);
        }

        public virtual void OnParentMouseDown(MouseButtonEventArgs e)
        {
            OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Marked handled even when the parent is not a DesignerCanvas or not in Select mode.
            e.Handled = true;

            DesignerCanvas parent = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (parent == null || parent.CurrentObject != ObjectType.Select) return;

            // Control or Shift toggles this item while keeping the others selected; a plain press
            // calls SelectItem with the current IsSelected value.
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
            {
                if (IsSelected == true)
                    parent.DeselectItem(this);
                else
                    parent.SelectItem(this, true);
            }
            else
            {
                parent.SelectItem(this, IsSelected);
            }

            #region OnMouseLeftButtonDown(e);
            // 手动触发其Move
            if (IsSelected && Template != null)
            {
                // Only a left-button press on a selected item reaches PART_MoveThumb, starting its
                // drag so all selected items move together.
                if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
                {
                    MoveThumb thumb = Template.FindName("PART_MoveThumb", this) as MoveThumb;
                    if (thumb == null)
                        return;

                    thumb.OnMouseLeftButtonDown(e);
                }
            }
            #endregion
        }
    }
}
