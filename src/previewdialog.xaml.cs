/*
 * Shows a read-only preview of a label's items and lets the user move between external data
 * records, zoom, search and print. The record position comes from the shared
 * PreviewCanvas.theDataManager. Each navigation button asks MyDesigner to show a page, then
 * rebuilds the "current / total" label from the data manager's CurrentRow. A null CurrentValues
 * means there is no record data, and navigation is then ignored.
 */
using System;
using System.Collections;
using System.Windows;

namespace RenlaNor
{
    /// <summary>
    /// Interaction logic for previewDialog.xaml
    /// </summary>
    public partial class previewDialog : Window
    {
        // 一组LabelItem数组
        private ArrayList _Items;

        public previewDialog(ArrayList items, LabelProperty labelProperty)
        {
            InitializeComponent();

            _Items = items;

            // The items are loaded into the designer before the page label is built from the data
            // manager state.
            MyDesigner.LoadItems(items, labelProperty);

            if (PreviewCanvas.theDataManager.CurrentValues == null)
            {
                // Without record data the label has a single page.
                xLabelPageIndex.Content = "1 / 1";
            }
            else
            {
                // CurrentRow is zero-based and shown one-based, so row 0 of 20 cached records
                // reads "1 / 20".
                xLabelPageIndex.Content = (PreviewCanvas.theDataManager.CurrentRow + 1).ToString() + " / " + PreviewCanvas.theDataManager.CacheCount.ToString();
            }
        }

        private void xBtnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void xZoom_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Each fixed zoom choice maps to a designer rate set here, and the Full choice
            // computes a fitting rate instead.
            switch (xZoom.Value)
            {
                case com.ZoomControl.EnumZoomItem._75Percent:
                    MyDesigner.SetViewZoomRate(0.5);
                    break;

                case com.ZoomControl.EnumZoomItem._100Percent:
                    MyDesigner.SetViewZoomRate(0.7);
                    break;

                case com.ZoomControl.EnumZoomItem._200Percent:
                    MyDesigner.SetViewZoomRate(1.4);
                    break;

                case com.ZoomControl.EnumZoomItem._300Percent:
                    MyDesigner.SetViewZoomRate(2.1);
                    break;

                case com.ZoomControl.EnumZoomItem._400Percent:
                    MyDesigner.SetViewZoomRate(2.8);
                    break;

                case com.ZoomControl.EnumZoomItem.Full:
                    // A DPI of 0 or less skips the fit, which avoids a zero divisor below.
                    if (MyDesigner.LabelDpiX > 0)
                    {
                        if (e == null) MyDesigner.ViewZoomRate = 0;
                        // Label size in millimetres times DPI / 25.4 gives its size in pixels, and
                        // the smaller of the width and height ratios fits the whole label. For a
                        // 50 mm wide label at 203 DPI, about 399.6 px, in an 800 px viewport, the
                        // width ratio is about 2.0.
                        MyDesigner.SetViewZoomRate(Math.Min(MyDesigner.Viewport.Width / (MyDesigner.labelProperty.LabelWidth * MyDesigner.LabelDpiX / 25.4), MyDesigner.Viewport.Height / (MyDesigner.labelProperty.LabelHeight * MyDesigner.LabelDpiY / 25.4)));
                    }
                    break;
            }
        }

        private void xBtnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewCanvas.theDataManager.CurrentValues != null)
            {
                // The label below reads CurrentRow after the call instead of the requested index,
                // so it shows the page the designer actually moved to.
                MyDesigner.SetPageIndex(0);

                xLabelPageIndex.Content = (PreviewCanvas.theDataManager.CurrentRow + 1).ToString() + " / " + PreviewCanvas.theDataManager.CacheCount.ToString();
            }
        }

        private void xBtnPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewCanvas.theDataManager.CurrentValues != null)
            {
                // Requests the record before the current one, with no bounds check in this
                // handler.
                MyDesigner.SetPageIndex(PreviewCanvas.theDataManager.CurrentRow - 1);

                xLabelPageIndex.Content = (PreviewCanvas.theDataManager.CurrentRow + 1).ToString() + " / " + PreviewCanvas.theDataManager.CacheCount.ToString();
            }
        }

        private void xBtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewCanvas.theDataManager.CurrentValues != null)
            {
                MyDesigner.SetPageIndex(PreviewCanvas.theDataManager.CurrentRow + 1);

                xLabelPageIndex.Content = (PreviewCanvas.theDataManager.CurrentRow + 1).ToString() + " / " + PreviewCanvas.theDataManager.CacheCount.ToString();
            }
        }

        private void xBtnLastPage_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewCanvas.theDataManager.CurrentValues != null)
            {
                // CacheCount - 1 is the zero-based index of the last cached record.
                MyDesigner.SetPageIndex(PreviewCanvas.theDataManager.CacheCount - 1);

                xLabelPageIndex.Content = (PreviewCanvas.theDataManager.CurrentRow + 1).ToString() + " / " + PreviewCanvas.theDataManager.CacheCount.ToString();
            }
        }

        /// <summary>
        /// Finds a record, or goes to one by its number, and shows it.
        /// </summary>
        private void xBtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The designer is moved only when record data exists and SearchExternalData returns
            // true, and it goes to the CurrentRow the search left behind.
            if (PreviewCanvas.theDataManager.CurrentValues != null && PreviewCanvas.theDataManager.SearchExternalData(this))
            {
                MyDesigner.SetPageIndex(PreviewCanvas.theDataManager.CurrentRow);

                xLabelPageIndex.Content = (PreviewCanvas.theDataManager.CurrentRow + 1).ToString() + " / " + PreviewCanvas.theDataManager.CacheCount.ToString();
            }
        }

        private void xBtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing can change CurrentRow, so the page label is refreshed afterwards.
            MyDesigner.DoPrint();

            // A job that keeps its data goes on from the record after its last page.
            if (PreviewCanvas.theDataManager.CurrentValues != null)
                xLabelPageIndex.Content = (PreviewCanvas.theDataManager.CurrentRow + 1).ToString() + " / " + PreviewCanvas.theDataManager.CacheCount.ToString();
        }
    }
}
