/*
 * A combo box whose selected index and Value dependency property are kept equal: choosing an item
 * sets Value, and setting Value selects the item and raises the bubbling ValueChanged event. Items
 * are added in EnumZoomItem order, so the casts between index and value hold only while both lists
 * keep the same order.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenlaNor.com
{
    /// <summary>
    /// Zoom choice of the designer and the preview: 75%, 100%, 200%, 300%, 400% or the whole label.
    /// The list index is the EnumZoomItem value; ValueChanged is raised whenever Value changes.
    /// </summary>
    public class ZoomControl : ComboBox
    {
        public enum EnumZoomItem
        {
            _75Percent,
            _100Percent,
            _200Percent,
            _300Percent,
            _400Percent,
            Full,
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(EnumZoomItem), typeof(ZoomControl),
            new FrameworkPropertyMetadata(EnumZoomItem._100Percent, OnValueChanged));
        public EnumZoomItem Value { get { return (EnumZoomItem)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoomControl));
        public event RoutedEventHandler ValueChanged { add { AddHandler(ValueChangedEvent, value); } remove { RemoveHandler(ValueChangedEvent, value); } }

        public ZoomControl()
        {
            foreach (string rate in new string[] { "75%", "100%", "200%", "300%", "400%" })
                Items.Add(new ComboBoxItem() { Content = rate });
            ComboBoxItem full = new ComboBoxItem();
            // The last item's text comes from the resource ZoomFull and follows later changes of
            // that resource.
            full.SetResourceReference(ContentControl.ContentProperty, "ZoomFull");
            Items.Add(full);
            // Value defaults to _100Percent, so a new control starts with the second item, "100%",
            // selected.
            SelectedIndex = (int)Value;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // An index of -1 (nothing selected) leaves Value unchanged; otherwise OnValueChanged
            // runs only when the value really differs, and the index it sets back is the same one.
            if (SelectedIndex >= 0) Value = (EnumZoomItem)SelectedIndex;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomControl zoom = d as ZoomControl;
            zoom.SelectedIndex = (int)zoom.Value;
            zoom.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, zoom));
        }
    }
}
