using System;
using System.Collections;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using Beldator.Helpers;
using Dz.PixelAlignControl;
using RenlaNor.Objects;
using printers;

namespace RenlaNor
{
    /// <summary>
    /// Printing shared by the designer and the preview: the print setting dialog, then one page a
    /// record or sequence step, drawn from copies of the label's printed items in the label's size
    /// and print direction, sent to the printer's queue or, for a PT3100P, to the tape printer.
    /// </summary>
    public static class LabelPrinter
    {
        /// <summary>Resolution of the PT3100P print head.</summary>
        public const int PT3100PDpi = 180;

        public static DataProperty GetItemData(DesignerItem item)
        {
            IItemData content = item.Content as IItemData;
            return content == null ? null : content.ItemData;
        }

        /// <summary>
        /// Copies of the items, made through XAML, so they can be placed on another canvas.
        /// </summary>
        public static ArrayList CloneItems(IEnumerable items)
        {
            ArrayList copies = new ArrayList();
            foreach (DesignerItem item in items)
            {
                DesignerItem copy = item.Clone() as DesignerItem;
                if (copy != null) copies.Add(copy);
            }
            return copies;
        }

        /// <summary>
        /// Shows the current value of the item's data (record field, sequence, date, clipboard) and
        /// gives the item the size its content asks for.
        /// </summary>
        public static void ShowData(DesignerItem item)
        {
            DataProperty data = GetItemData(item);
            if (data == null) return;
            data.UpdateShownData();
            Size? preferSize = null;
            (item.Content as IItemData).ApplyShownData(data.ShownValue, ref preferSize);
            if (!preferSize.HasValue) return;
            // A content turned by 90 or 270 degrees lies across its item.
            bool across = item.RotateAngle % 180 != 0;
            item.Width = across ? preferSize.Value.Height : preferSize.Value.Width;
            item.Height = across ? preferSize.Value.Width : preferSize.Value.Height;
        }

        /// <summary>
        /// Asks for the job in the print setting dialog and prints it. labelItems are the label's
        /// printed items; they keep the stepped sequence values when the job says so.
        /// </summary>
        public static void DoPrint(FrameworkElement owner, IList labelItems, LabelProperty labelProperty)
        {
            DataManager dataManager = DataManager.theDataManager;
            bool hasSequenceData = false;
            foreach (DesignerItem item in labelItems)
            {
                DataProperty data = GetItemData(item);
                if (data != null && data.DataType == DataType.Sequence) hasSequenceData = true;
            }

            PrintSettingDialog dialog = new PrintSettingDialog(new PrintJobSetting(labelProperty), dataManager, hasSequenceData);
            if (!dialog.ShowDialog(owner)) return;
            PrintJobSetting job = dialog.JobSetting;
            string printerName = job.PrinterSetting.PrinterName;

            // The dialog lets the pages be set only with external data or sequence items.
            bool externalData = dataManager.CacheCount > 0;
            int pages = (externalData || hasSequenceData) ? job.JobPages : 1;
            int firstRow = externalData ? job.StartRecNo - 1 : dataManager.CurrentRow;
            int oldRow = dataManager.CurrentRow;

            // Each entry is a page index and how many times it is printed in a row: with page
            // separation the whole set of pages is printed once a copy, otherwise each page is
            // printed all its copies before the next.
            List<KeyValuePair<int, int>> order = new List<KeyValuePair<int, int>>();
            if (job.AutoSeperatePage && pages > 1 && job.JobCopies > 1)
            {
                for (int copy = 0; copy < job.JobCopies; copy++)
                    for (int index = 0; index < pages; index++)
                        order.Add(new KeyValuePair<int, int>(index, 1));
            }
            else
            {
                for (int index = 0; index < pages; index++)
                    order.Add(new KeyValuePair<int, int>(index, job.JobCopies));
            }

            // One set of copies is drawn for every page; the sequences start from the label's values.
            ArrayList items = CloneItems(labelItems);
            List<DataProperty> sequences = new List<DataProperty>();
            List<string> firstValues = new List<string>();
            foreach (DesignerItem item in items)
            {
                DataProperty data = GetItemData(item);
                if (data == null || data.DataType != DataType.Sequence) continue;
                sequences.Add(data);
                firstValues.Add(data.DataValue);
            }
            bool tapePrinter = MyLocalPrinters.IsPT3100P(printerName);
            // The items are drawn in dots of the chosen printer.
            int dpiX = 0, dpiY = 0;
            new LabelProperty() { PrinterName = printerName }.GetPrinterDpi(ref dpiX, ref dpiY);
            FrameworkElement page = CreatePage(items, labelProperty, dpiX, dpiY);

            job.PrinterSetting.ChangePrintParameters(true);
            bool printed = false;
            try
            {
                PageWriter writer = tapePrinter ? (PageWriter)new PT3100PPageWriter(printerName) : new QueuePageWriter(printerName, page);
                foreach (KeyValuePair<int, int> entry in order)
                {
                    if (externalData) dataManager.MoveTo(firstRow + entry.Key);
                    for (int i = 0; i < sequences.Count; i++)
                    {
                        sequences[i].DataValue = firstValues[i];
                        sequences[i].StepNext(entry.Key);
                    }
                    foreach (DesignerItem item in items) ShowData(item);
                    page.Measure(new Size(page.Width, page.Height));
                    page.Arrange(new Rect(0, 0, page.Width, page.Height));
                    page.UpdateLayout();
                    writer.Write(page, entry.Value);
                }
                writer.Close();
                printed = true;
            }
            catch (Exception e)
            {
                MyMessageBox.Show(owner, Application.Current.Resources["CreatePrinterFailed"] + "\n" + e.Message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // After a job with SaveInfoAfterPrint the label goes on from the record and the sequence
            // values that follow the last page; otherwise it goes back to the record it showed.
            if (printed && job.SaveInfoAfterPrint)
            {
                if (externalData) dataManager.MoveTo(firstRow + pages);
                foreach (DesignerItem item in labelItems)
                {
                    DataProperty data = GetItemData(item);
                    if (data == null || data.DataType != DataType.Sequence) continue;
                    data.StepNext(pages);
                    ShowData(item);
                }
            }
            else if (externalData) dataManager.MoveTo(oldRow);
        }

        /// <summary>
        /// A white page holding the items in the label's size, turned as the print direction says
        /// and moved by the label's left and top adjustments (units of 1/96 inch); the items align
        /// to the dots of a printer of dpiX by dpiY (none given: 96).
        /// </summary>
        public static FrameworkElement CreatePage(IEnumerable items, LabelProperty labelProperty, int dpiX, int dpiY)
        {
            double width = labelProperty.LabelWidth * 96 / 25.4;
            double height = labelProperty.LabelHeight * 96 / 25.4;
            Canvas label = new Canvas() { Width = width, Height = height, ClipToBounds = true };
            foreach (DesignerItem item in items) label.Children.Add(item);

            TransformGroup transform = new TransformGroup();
            switch (labelProperty.PrintDirection)
            {
                case PrintDirection.RotateLeft90:
                    transform.Children.Add(new RotateTransform(-90));
                    transform.Children.Add(new TranslateTransform(0, width));
                    break;
                case PrintDirection.RotateRight90:
                    transform.Children.Add(new RotateTransform(90));
                    transform.Children.Add(new TranslateTransform(height, 0));
                    break;
                case PrintDirection.Rotate180:
                    transform.Children.Add(new RotateTransform(180));
                    transform.Children.Add(new TranslateTransform(width, height));
                    break;
            }
            transform.Children.Add(new TranslateTransform(labelProperty.LeftAdjust * 96 / 25.4, labelProperty.TopAdjust * 96 / 25.4));
            label.RenderTransform = transform;

            Canvas page = new Canvas() { Background = Brushes.White, ClipToBounds = true };
            page.Width = labelProperty.PrintLandscape ? height : width;
            page.Height = labelProperty.PrintLandscape ? width : height;
            page.Children.Add(label);
            if (dpiX > 0)
            {
                PixelAlignControl.SetDpiX(page, dpiX);
                PixelAlignControl.SetDpiY(page, dpiY);
            }
            return page;
        }

        /// <summary>
        /// The page as the PT3100P prints it: a bitmap at the head's resolution.
        /// </summary>
        public static BitmapSource RenderPT3100PPage(FrameworkElement page)
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)(page.Width * PT3100PDpi / 96 + 0.5), (int)(page.Height * PT3100PDpi / 96 + 0.5),
                PT3100PDpi, PT3100PDpi, PixelFormats.Pbgra32);
            bitmap.Render(page);
            return bitmap;
        }

        abstract class PageWriter
        {
            public abstract void Write(FrameworkElement page, int copies);
            public abstract void Close();
        }

        /// <summary>One print job on the printer's queue; each page is one page of the job.</summary>
        class QueuePageWriter : PageWriter
        {
            SerializerWriterCollator collator;

            public QueuePageWriter(string printerName, FrameworkElement page)
            {
                PrintQueue queue = MyLocalPrinters.GetPrintQueue(printerName);
                if (queue == null) throw new PrintQueueException(printerName);
                PrintTicket ticket = new PrintTicket();
                ticket.PageMediaSize = new PageMediaSize(page.Width, page.Height);
                ticket.PageOrientation = PageOrientation.Portrait;
                collator = PrintQueue.CreateXpsDocumentWriter(queue).CreateVisualsCollator(ticket, ticket);
                collator.BeginBatchWrite();
            }

            public override void Write(FrameworkElement page, int copies)
            {
                for (int i = 0; i < copies; i++) collator.Write(page);
            }

            public override void Close()
            {
                collator.EndBatchWrite();
            }
        }

        /// <summary>Queues the pages for the PT3100P's print thread, which sends them over its serial port.</summary>
        class PT3100PPageWriter : PageWriter
        {
            public PT3100PPageWriter(string printerName)
            {
                PT3100P.DeviceInfo device = MyLocalPrinters.GetPT3100PPrintInfo(printerName);
                if (device == null) throw new PrintQueueException(printerName);
                PT3100P.printConfig.device = device;
            }

            public override void Write(FrameworkElement page, int copies)
            {
                byte[,] printData = PT3100P.ImageToPrintArray(RenderPT3100PPage(page));
                // The printer takes at most 255 copies a page.
                for (; copies > 0; copies -= 255)
                    PT3100P.PrintQueue.Enqueue(new PT3100P.PrintBuffer(printData, (byte)Math.Min(copies, 255)));
            }

            public override void Close()
            {
                PT3100P.StartPrint();
            }
        }
    }
}
