/*
 * Hosts a designer surface in a scroll viewer beside the inherited rulers, keeps it centred or
 * pinned at a margin as sizes and zoom change, and accepts dragged files or XAML text. Named child
 * elements are looked up and cached; once loaded, a change to the designer's size or zoom runs
 * UpdateChildrenPosition, which lays out the scroll viewer, container and designer and then
 * refreshes the ruler origins. Scrolling alone only recomputes those origins. Mouse-down and wheel
 * input are passed on to the designer, and the preview drag events colour the backgrounds and
 * route a drop either to opening a file or to cloning items.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;

namespace RenlaNor
{
    public class ContainerCanvas : RulerCanvas
    {
        /// <summary>
        /// Gap in pixels kept on each side of the designer; it is added twice to the container's
        /// minimum size and becomes the designer's position on an axis that overflows.
        /// </summary>
        protected const double HorizontalMargin = 10;
        protected const double VerticalMargin = 10;
        protected ScrollViewer _scrollView;
        /// <summary>
        /// Looked up by name on first use and cached; a null lookup is retried on the next access.
        /// </summary>
        protected ScrollViewer ScrollView 
        { 
            get 
            {
                if (_scrollView == null)
                    _scrollView = this.FindName("MyScrollView") as ScrollViewer;

                return _scrollView; 
            } 
        }

        protected Canvas _container;
        protected Canvas Container
        {
            get
            {
                if (_container == null)
                    _container = this.FindName("MyContainer") as Canvas;

                return _container;
            }
        }

        protected DesignerCanvas _designerCanvas;
        protected DesignerCanvas Designer
        {
            get
            {
                if (_designerCanvas == null)
                    _designerCanvas = this.FindName("MyDesigner") as DesignerCanvas;

                return _designerCanvas;
            }
        }

        static ContainerCanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContainerCanvas), new FrameworkPropertyMetadata(typeof(ContainerCanvas)));
        }

        public ContainerCanvas()
        { 
            Loaded += new RoutedEventHandler(ContainerCanvas_Loaded);
        }

        /// <summary>
        /// Runs after the base class's Loaded handler, which was subscribed first in the base
        /// constructor and has already called UpdateChildrenPosition. The direct call with null
        /// arguments sets the ruler origins before any scrolling; the handler never reads its
        /// arguments.
        /// </summary>
        void ContainerCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Designer.SizeChanged += new SizeChangedEventHandler(Designer_SizeChanged);
            Designer.ZoomRateChanged += new EventHandler(Designer_ZoomRateChanged);

            ScrollView.ScrollChanged += new ScrollChangedEventHandler(ScrollView_ScrollChanged);
            ScrollView_ScrollChanged(this, null);
        }

        void Designer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChildrenPosition();
        }

        void Designer_ZoomRateChanged(object sender, EventArgs e)
        {
            UpdateChildrenPosition();
        }

        void ScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Converts the scroll position into a ruler origin in designer units: the designer's
            // canvas offset is subtracted and the result divided by the zoom. For example, scroll
            // 50, designer left 10 and zoom 2 give -(50 - 10) / 2 = -20.
            HorizontalOffset = -(ScrollView.HorizontalOffset - Canvas.GetLeft(Designer)) / HorizontalZoom;
            VerticalOffset = -(ScrollView.VerticalOffset - Canvas.GetTop(Designer)) / VerticalZoom;
        }

        /// <summary>
        /// Copies the designer's zoom to the rulers, places the scroll viewer beside the visible
        /// rulers and sizes the container to the zoomed designer plus margins. It then centres the
        /// designer, or pins it at the margin on an axis that overflows.
        /// </summary>
        protected override void UpdateChildrenPosition()
        {
            base.UpdateChildrenPosition();
            if (Designer == null) return;

            HorizontalZoom = Designer.HorizontalZoom;
            VerticalZoom = Designer.VerticalZoom;


            double designerSizeWidth = Designer.Width * Designer.HorizontalZoom;
            double designerSizeHeight = Designer.Height * Designer.VerticalZoom;
            // The scrollbars stay hidden while positions are computed and are set back to Auto at
            // the end.
            ScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            Canvas.SetLeft(ScrollView, IsVerticalRulerVisible ? RulerHeight : 0);
            Canvas.SetTop(ScrollView, IsHorizontalRulerVisible ? RulerHeight : 0);
            ScrollView.Width = ViewWidth;
            ScrollView.Height = ViewHeight;

            // For example, a 500 by 400 designer at zoom 1 needs at least 520 by 420.
            Container.MinWidth = designerSizeWidth + HorizontalMargin * 2;
            Container.MinHeight = designerSizeHeight + VerticalMargin * 2;

            // These start as the space beside the rulers and shrink by a scrollbar's thickness for
            // each bar expected to appear. A vertical bar narrows the width, which can in turn
            // force a horizontal bar, and the reverse, so each branch re-checks the other axis.
            double marginViewWidth = ViewWidth;
            double marginViewHeight = ViewHeight;

            // Adjust left and top for centering align
            if (marginViewHeight < Container.MinHeight)
            {//会出现垂直滚动条
                marginViewWidth -= SystemParameters.ScrollWidth;
                if (marginViewWidth < Container.MinWidth)//会出现水平滚动条
                    marginViewHeight -= SystemParameters.ScrollHeight;
            }
            else if (marginViewWidth < Container.MinWidth)
            {//会出现水平滚动条
                marginViewHeight -= SystemParameters.ScrollHeight;
                if (marginViewHeight < Container.MinHeight)//会出现垂直滚动条
                    marginViewWidth -= SystemParameters.ScrollWidth;
            }

            // With an 800 by 600 view and the 520 by 420 minimum, nothing overflows: left = (800 -
            // 500) / 2 = 150 and top = (600 - 400) / 2 = 100. With a view height of 300, top pins
            // at 10 and left becomes (800 - ScrollWidth - 500) / 2.
            Canvas.SetLeft(Designer, marginViewWidth < Container.MinWidth ? HorizontalMargin : (marginViewWidth - designerSizeWidth) / 2);
            Canvas.SetTop(Designer, marginViewHeight < Container.MinHeight ? VerticalMargin : (marginViewHeight - designerSizeHeight) / 2);

            #region 新加
            // The scroll viewer size less both margins, floored at zero and then raised to at
            // least 100 per axis: a width of 150 gives 130, and a width of 90 gives 100.
            Size viewport = new Size(Math.Max(0, ScrollView.Width - HorizontalMargin * 2), Math.Max(0, ScrollView.Height - VerticalMargin * 2));
            if (viewport.Width < 100)
                viewport.Width = 100;
            if (viewport.Height < 100)
                viewport.Height = 100;
            Designer.Viewport = viewport;
            ScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            ScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ScrollView_ScrollChanged(this, null);
            #endregion
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Designer.OnParentMouseDown(e);
        }

        /// <summary>
        /// Preview wheel events tunnel, so the designer gets the wheel before the scroll viewer
        /// inside this control does.
        /// </summary>
        protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            Designer.OnParentMouseWheel(e);
        }


        /// <summary>
        /// Returns the first dropped path whose extension matches App.EditFileExtension ignoring
        /// case, or null when there is no file data or no match. Three data formats are tried in
        /// turn. Path.GetExtension includes the leading dot.
        /// </summary>
        protected string GetDragFile(DragEventArgs e)
        {
            string[] dragFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (dragFiles == null)
                dragFiles = e.Data.GetData("FileNameW") as string[];
            if (dragFiles == null)
                dragFiles = e.Data.GetData("FileName") as string[];

            if (dragFiles == null || !(dragFiles.Count() > 0)) return null;

            else
            {
                foreach (var file in dragFiles)
                {
                    if (string.Compare(App.EditFileExtension, Path.GetExtension(file), true) == 0)
                        return file;
                }

                return null;
            }
        }

        protected string GetDragItemsXaml(DragEventArgs e)
        {
            // Unicode text is preferred over plain text, and the text counts as XAML only if its
            // first character is '<', so any leading whitespace rejects it.
            string xaml = e.Data.GetData(DataFormats.UnicodeText) as string ?? e.Data.GetData(DataFormats.Text) as string;

            if (string.IsNullOrEmpty(xaml)) return null;
            else if (xaml[0] != '<') return null;

            else return xaml;
        }

        protected void SetDesignerBackground(Brush background)
        {
            // null gives both back their own backgrounds.
            if (background == null)
            {
                // ClearValue drops the local value, so the style or inherited background applies
                // again.
                Container.ClearValue(BackgroundProperty);
                Designer.ClearValue(BackgroundProperty);
                return;
            }
            Container.Background = background;
            Designer.Background = background;
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
            // Marking the preview event handled stops ordinary drag handlers further down the tree
            // from running.
            e.Handled = true;

            // Copy is offered when either an edit file or text that looks like XAML is present.
            e.Effects = string.IsNullOrEmpty(GetDragFile(e)) && string.IsNullOrEmpty(GetDragItemsXaml(e)) ? DragDropEffects.None : DragDropEffects.Copy;

            // Dark red marks a drag that would be refused and blue one that would be accepted.
            // The own backgrounds come back when the drag leaves or drops.
            if (e.Effects == DragDropEffects.None)
                SetDesignerBackground(Brushes.DarkRed);
            else
                SetDesignerBackground(Brushes.Blue);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);
            e.Handled = true;

            // Re-evaluated on each drag-over with the same rule as drag-enter, leaving the
            // background alone.
            if (string.IsNullOrEmpty(GetDragFile(e)) && string.IsNullOrEmpty(GetDragItemsXaml(e)))
                e.Effects = DragDropEffects.None;
            else
                e.Effects = DragDropEffects.Copy;
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
            e.Handled = true;

            SetDesignerBackground(null);
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            e.Handled = true;

            SetDesignerBackground(null);


            // A matching file takes precedence over text; otherwise the XAML and the drop point
            // relative to the designer go to CloneItems.
            string fileName = GetDragFile(e);
            if (!string.IsNullOrEmpty(fileName))
                Designer.OnOpenFile(fileName, true);
            else
                Designer.CloneItems(GetDragItemsXaml(e), e.GetPosition(Designer));

        }


    }
}
