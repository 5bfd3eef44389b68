/*
 * Shows a ResizeAdorner over this control while ShowDecorator is true. The adorner is built on the
 * first show that finds an adorner layer, wrapping the DataContext taken as a ContentControl, and
 * afterwards is only hidden and shown. Unloaded removes it from the layer and drops it, so a later
 * show builds a new one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using RenlaNor;
using Beldator.Helpers;
using RenlaNor.Objects;
using System.Windows.Media.Effects;


namespace RenlaNor
{
    /// <summary>
    /// ResizeDecorator
    /// </summary>
    public class ResizeDecorator : Control
    {
        /// <summary>
        /// Null until first shown with an adorner layer available, and again after the control
        /// unloads.
        /// </summary>
        private ResizeAdorner adorner;

        public ResizeDecorator()
        {
            this.Unloaded += new RoutedEventHandler(ResizeDecorator_Unloaded);
        }

        /// <summary>
        /// 改变大小的特效
        /// </summary>
        public ResizeChrome Chrome
        {
            // Null whenever no adorner exists, so callers must check before using it.
            get
            {
                if (this.adorner == null)
                    return null;
                else
                    return this.adorner.chrome;
            }
        }

        public bool ShowDecorator
        {
            get { return (bool)this.GetValue(ShowDecoratorProperty); }
            set { this.SetValue(ShowDecoratorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowDecorator.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowDecoratorProperty =
            DependencyProperty.Register("ShowDecorator",
                                        typeof(bool),
                                        typeof(ResizeDecorator),
                                        new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ResizeDecorator.ShowDecoratorProperty_Changed)));

        private static void ShowDecoratorProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeDecorator resizeDecorator = (ResizeDecorator)d;
            // Every change of ShowDecorator routes here, turning the adorner on or off.
            if ((bool)e.NewValue)
                resizeDecorator.ShowAdorner();
            else
                resizeDecorator.HideAdorner();
        }

        private void HideAdorner()
        {
            if (this.adorner == null)
                return;

            this.adorner.Visibility = Visibility.Hidden;
        }

        // 显示大小调整框
        private void ShowAdorner()
        {
            // Creation needs an adorner layer above this control; when none is found nothing is
            // shown, and the next change to true tries again.
            if (this.adorner == null && this.ShowDecorator)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    this.adorner = new ResizeAdorner(this.DataContext as ContentControl);

                    adornerLayer.Add(this.adorner);
                }
            }

            if (this.adorner == null)
                return;

            // Visibility follows the current ShowDecorator value rather than the value that
            // triggered the call.
            if (this.ShowDecorator == true)
            {
                this.adorner.Visibility = Visibility.Visible;
            }
            else
            {
                this.adorner.Visibility = Visibility.Hidden;
            }
        }

        private void ResizeDecorator_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.adorner == null)
                return;

            // Removes the adorner from the layer found now, and clears the field even when no
            // layer is found.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer != null)
                adornerLayer.Remove(this.adorner);

            this.adorner = null;
        }
    }
}
