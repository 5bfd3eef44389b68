/*
 * Hosts a zoomable preview inside a scroll viewer placed beside the inherited rulers and keeps
 * rulers, scroll position and layout in step with it. Named parts are found on first use; after
 * loading, size, zoom and scroll events drive UpdateChildrenPosition, which centres or pins the
 * preview, and the scroll handler, which turns scroll offsets into ruler offsets. Mouse input is
 * passed on to the preview, and both backgrounds are tinted while a drag is over the control.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenlaNor
{
    public class PreviewContainerCanvas : RulerCanvas
    {
        /// <summary>
        /// Gap kept on each side of the scaled preview; it is added twice to the container's
        /// minimum size and taken twice from the viewport.
        /// </summary>
        protected const double HorizontalMargin = 10;
        protected const double VerticalMargin = 10;

        protected ScrollViewer _scrollView;
        protected Canvas _container;
        protected PreviewCanvas _designerCanvas;

        /// <summary>
        /// A null lookup result is not cached, so the search by name is repeated on each access
        /// until the part is found.
        /// </summary>
        protected ScrollViewer ScrollView
        {
            get { return _scrollView ?? (_scrollView = FindName("MyScrollView") as ScrollViewer); }
        }

        protected Canvas Container
        {
            get { return _container ?? (_container = FindName("MyContainer") as Canvas); }
        }

        protected PreviewCanvas Designer
        {
            get { return _designerCanvas ?? (_designerCanvas = FindName("MyDesigner") as PreviewCanvas); }
        }

        static PreviewContainerCanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviewContainerCanvas), new FrameworkPropertyMetadata(typeof(PreviewContainerCanvas)));
        }

        public PreviewContainerCanvas()
        {
            Loaded += PreviewContainerCanvas_Loaded;
        }

        /// <summary>
        /// The direct call sets the ruler offsets once before any scroll has happened.
        /// </summary>
        private void PreviewContainerCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Designer.SizeChanged += Designer_SizeChanged;
            Designer.ZoomRateChanged += Designer_ZoomRateChanged;
            ScrollView.ScrollChanged += ScrollView_ScrollChanged;
            ScrollView_ScrollChanged(this, null);
        }

        private void Designer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChildrenPosition();
        }

        private void Designer_ZoomRateChanged(object sender, EventArgs e)
        {
            UpdateChildrenPosition();
        }

        /// <summary>
        /// Turns the scroll position into a ruler offset in unzoomed units, measured from the
        /// preview's edge: preview left 10, scroll offset 110 and zoom 2 give -(110 - 10) / 2 =
        /// -50. The arguments are never read, so other methods call it with null.
        /// </summary>
        private void ScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            HorizontalOffset = -(ScrollView.HorizontalOffset - Canvas.GetLeft(Designer)) / HorizontalZoom;
            VerticalOffset = -(ScrollView.VerticalOffset - Canvas.GetTop(Designer)) / VerticalZoom;
        }

        protected override void UpdateChildrenPosition()
        {
            base.UpdateChildrenPosition();
            // The base layout still runs when the preview part is not found.
            if (Designer == null) return;

            HorizontalZoom = Designer.HorizontalZoom;
            VerticalZoom = Designer.VerticalZoom;
            double width = Designer.Width * Designer.HorizontalZoom;
            double height = Designer.Height * Designer.VerticalZoom;

            ScrollView.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            ScrollView.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            Canvas.SetLeft(ScrollView, IsVerticalRulerVisible ? RulerHeight : 0);
            Canvas.SetTop(ScrollView, IsHorizontalRulerVisible ? RulerHeight : 0);
            ScrollView.Width = ViewWidth;
            ScrollView.Height = ViewHeight;
            Container.MinWidth = width + HorizontalMargin * 2;
            Container.MinHeight = height + VerticalMargin * 2;

            double w = ViewWidth;
            double h = ViewHeight;

            // Estimates the room left once scroll bars appear, since a bar on one axis takes space
            // from the other and may make the second bar appear. With ScrollWidth 17, a 500x300
            // view and a 400x400 minimum: height fails, w becomes 483, which still fits, so h
            // stays 300.
            if (h < Container.MinHeight)
            {
                w -= SystemParameters.ScrollWidth;
                if (w < Container.MinWidth)
                    h -= SystemParameters.ScrollHeight;
            }
            else if (w < Container.MinWidth)
            {
                h -= SystemParameters.ScrollHeight;
                if (h < Container.MinHeight)
                    w -= SystemParameters.ScrollWidth;
            }

            // Centres the preview on an axis where it fits and otherwise sets it at the margin;
            // continuing the example with a scaled width of 380, left is (483 - 380) / 2 = 51.5
            // and top is 10.
            Canvas.SetLeft(Designer, (w < Container.MinWidth) ? HorizontalMargin : (w - width) / 2);
            Canvas.SetTop(Designer, (h < Container.MinHeight) ? VerticalMargin : (h - height) / 2);

            // The viewport is the scroll viewer's size less both margins, never below 100 on
            // either axis.
            Size viewport = new Size(Math.Max(0, ScrollView.Width - HorizontalMargin*2), Math.Max(0, ScrollView.Height - VerticalMargin*2));
            if (viewport.Width < 100) viewport.Width = 100;
            if (viewport.Height < 100) viewport.Height = 100;
            Designer.Viewport = viewport;
            ScrollView.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            ScrollView.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            ScrollView_ScrollChanged(this, null);
        }

        /// <summary>
        /// Mouse presses anywhere on this control reach the preview after the base handling, as do
        /// wheel events below.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Designer.OnParentMouseDown(e);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            Designer.OnParentMouseWheel(e);
        }


        /// <summary>
        /// Tries the file-drop format, then "FileNameW", then "FileName", and returns the first
        /// path whose extension equals App.EditFileExtension ignoring case, or null.
        /// </summary>
        protected string GetDragFile(DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null)
            {
                files = e.Data.GetData("FileNameW") as string[];
            }
            if (files == null)
            {
                files = e.Data.GetData("FileName") as string[];
            }

            if (files != null && files.Count() > 0)
            {
                foreach (var f in files)
                {
                    if (string.Compare(App.EditFileExtension,Path.GetExtension(f),true) ==0)
                        return f;
                }
            }

            return null;
        }

        protected string GetDragItemsXaml(DragEventArgs e)
        {
            string xaml = e.Data.GetData(DataFormats.UnicodeText) as string ?? e.Data.GetData(DataFormats.Text) as string;
            if (string.IsNullOrEmpty(xaml)) return null;
            else if (xaml[0] != '<') return null;    //当从别处拖进来的时候看一下是不是给我们一个XAML的格式的数据

            return xaml;
        }

        protected void SetDesignerBackground(Brush background)
        {
            // null gives both back their own backgrounds.
            if (background == null)
            {
                Container.ClearValue(BackgroundProperty);
                Designer.ClearValue(BackgroundProperty);
                return;
            }
            // Container and preview get the same brush, so the tint also covers the margins.
            Container.Background = background;
            Designer.Background = background;
        }

        /// <summary>
        /// Accepts the drag as Copy when it carries a matching file or text starting with '&lt;',
        /// and tints blue when accepted or dark red when refused.
        /// </summary>
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
            e.Handled = true;
            e.Effects = string.IsNullOrEmpty(GetDragFile(e)) && string.IsNullOrEmpty(GetDragItemsXaml(e))
                         ? DragDropEffects.None
                         : DragDropEffects.Copy;

            if (e.Effects == DragDropEffects.None) SetDesignerBackground(Brushes.DarkRed);
            else SetDesignerBackground(Brushes.Blue);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);
            e.Handled = true;
            // Each DragOver brings new arguments, so the effect is decided again; the tint from
            // entry stays.
            if (string.IsNullOrEmpty(GetDragFile(e)) && string.IsNullOrEmpty(GetDragItemsXaml(e))) e.Effects = DragDropEffects.None;
            else e.Effects = DragDropEffects.Copy;
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
            e.Handled = true;
            // The own backgrounds come back after the drag leaves or drops.
            SetDesignerBackground(null);
        }
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            // Only marks the drop handled and removes the tint, like DragLeave.
            e.Handled = true;
            SetDesignerBackground(null);
        }
    }
}
