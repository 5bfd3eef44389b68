using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dz.PixelAlignControl;

namespace RenlaNor
{
    /// <summary>
    /// Read-only designer of the preview: it shows copies of the label's printed items with the data
    /// of DataManager's current record, zooms as the designer does and prints as the designer does.
    /// </summary>
    public class PreviewCanvas : Canvas
    {
        public const double MinZoomRate = 0.1;

        /// <summary>The program's data, the same as the designer's.</summary>
        public static DataManager theDataManager { get { return DataManager.theDataManager; } }

        public LabelProperty labelProperty;
        /// <summary>The designer's items; the canvas shows copies of them.</summary>
        protected ArrayList labelItems = new ArrayList();
        protected double viewZoomRate;

        public int LabelDpiX { get; protected set; }
        public int LabelDpiY { get; protected set; }
        public Size Viewport { get; set; }
        public double ViewZoomRate { get { return viewZoomRate; } set { viewZoomRate = value; } }

        /// <summary>
        /// Screen units for one unit of the label: at rate 1 one printer dot takes one screen unit.
        /// Without the printer's DPI the label is shown unzoomed.
        /// </summary>
        public double HorizontalZoom { get { return LabelDpiX > 0 ? viewZoomRate * LabelDpiX / 96 : 1; } }
        public double VerticalZoom { get { return LabelDpiY > 0 ? viewZoomRate * LabelDpiY / 96 : 1; } }

        public event EventHandler ZoomRateChanged;

        static PreviewCanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviewCanvas), new FrameworkPropertyMetadata(typeof(PreviewCanvas)));
        }

        public void LoadItems(ArrayList items, LabelProperty labelProperty)
        {
            this.labelProperty = labelProperty;
            labelItems = items;
            int dpiX = 0, dpiY = 0;
            labelProperty.GetPrinterDpi(ref dpiX, ref dpiY);
            LabelDpiX = dpiX;
            LabelDpiY = dpiY;
            // The items align to the printer's dots.
            if (dpiX > 0)
            {
                PixelAlignControl.SetDpiX(this, dpiX);
                PixelAlignControl.SetDpiY(this, dpiY);
            }
            Width = labelProperty.LabelWidth * 96 / 25.4;
            Height = labelProperty.LabelHeight * 96 / 25.4;

            ShowCopies();
            // The zoom box starts at 100%.
            SetViewZoomRate(0.7);
        }

        /// <summary>
        /// Moves DataManager to the row and shows its data; a row outside the data changes nothing.
        /// </summary>
        public void SetPageIndex(int row)
        {
            if (theDataManager.MoveTo(row)) RefreshItems();
        }

        /// <summary>Shows new copies of the label's items with the data of the current record.</summary>
        protected void ShowCopies()
        {
            Children.Clear();
            foreach (DesignerItem item in LabelPrinter.CloneItems(labelItems))
                Children.Add(item);
            RefreshItems();
        }

        protected void RefreshItems()
        {
            foreach (UIElement element in Children)
            {
                DesignerItem item = element as DesignerItem;
                if (item != null) LabelPrinter.ShowData(item);
            }
        }

        /// <summary>
        /// Prints through the designer that holds the label's items, so that the label logs the
        /// print as one from the designer; then shows what the next print prints.
        /// </summary>
        public void DoPrint()
        {
            DesignerItem first = labelItems.Count > 0 ? labelItems[0] as DesignerItem : null;
            DesignerCanvas designer = first == null ? null : first.Parent as DesignerCanvas;
            if (designer != null)
                designer.DoPrint(this);
            else
                LabelPrinter.DoPrint(this, labelItems, labelProperty);
            ShowCopies();
        }

        public bool SetViewZoomRate(double value)
        {
            // Same bounds and two-decimal truncation as the designer's zoom.
            if (value < MinZoomRate) value = MinZoomRate;
            else if (value > 5d) value = 5d;
            value = (long)(value * 100d) / 100.0;
            if (viewZoomRate == value) return false;

            viewZoomRate = value;
            if (!(LabelDpiX > 0)) return false;

            RenderTransform = new ScaleTransform(HorizontalZoom, VerticalZoom);
            if (ZoomRateChanged != null) ZoomRateChanged(this, EventArgs.Empty);
            return true;
        }

        public void OnParentMouseDown(MouseButtonEventArgs e)
        {
            // Nothing on the preview can be selected; a press anywhere only takes the focus.
            Focus();
        }

        public void OnParentMouseWheel(MouseWheelEventArgs e)
        {
            // Ctrl and the wheel zoom as in the designer: steps of 0.1 below 1, 0.2 below 2, 0.5 above.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
            e.Handled = true;
            int fixedRate = viewZoomRate < 1 ? 1 : (viewZoomRate < 2 ? 2 : 5);
            SetViewZoomRate(DesignerCanvas.GetFixedZoomRate(viewZoomRate + 0.001, fixedRate) + (e.Delta > 0 ? fixedRate : -fixedRate) / 10.0);
        }
    }
}
