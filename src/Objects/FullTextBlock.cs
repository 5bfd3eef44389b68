/*
 * Draws a text string as separately measured characters and sizes it to its box in one of three
 * layouts: single lines fitted to the box height, wrapped lines at the set font size, or vertical
 * columns in Couplet mode. GetDrawnTexts splits the text on line breaks and builds one
 * DrawnSegment per character. It groups the segments into DrawnLine rows or columns, and
 * DrawnLines.Arrange stacks those with the chosen spacing; OnRender, the sizing methods and
 * ChangePosition all work from that result. Horizontal stretching comes from WidthZoom, applied as
 * a ScaleTransform when drawing, so horizontal lengths in the layout are kept in unscaled units.
 * The fitted font size is cached in _fontSize and cleared whenever the box size changes or
 * InvalidateVisual runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Dz.PixelAlignControl;

namespace RenlaNor.Objects
{
    public class FullTextBlock : PixelAlignControl, IItemContent, IPropertyChanged, IItemData, IFontFamily, IFontSize2, IFontStyle, IHorizontalContentAlignment, IVerticalContentAlignment, IOwnerCalcSize, IObjectSize
    {
        /// <summary>
        /// The type name is read once, when the class is first initialized, from the current
        /// Application's resources, so Application.Current must be set before the type is first
        /// used.
        /// </summary>
        private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc
        {
            TypeName = (System.String)System.Windows.Application.Current.Resources["ObjectTextName"],
            IconFile = @"Images\ObjectText.png"
        };
        public ItemTypeDesc ItemTypeDesc
        {
            get { return _itemTypeDesc; }
        }

        #region 属性

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("对象数据。")]
        public DataProperty ItemData
        {
            get { return (DataProperty)GetValue(DataProperty.ItemDataProperty); }
            // A null value removes the local value instead of storing null, so the property falls
            // back to its default.
            set
            {
                if (value == null)
                    ClearValue(DataProperty.ItemDataProperty);
                else
                    SetValue(DataProperty.ItemDataProperty, value);
            }
        }

        /// <summary>
        /// Like the other layout properties below, this registers OnVisualValueChanged as its
        /// change callback; the default text is a run of digits.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FullTextBlock), new UIPropertyMetadata("1234567890", OnVisualValueChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Common")]
        [Description("文本内容。")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty LineModeProperty = DependencyProperty.Register("LineMode", typeof(TextLineMode), typeof(FullTextBlock), new UIPropertyMetadata(TextLineMode.MultiLine, OnVisualValueChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Common")]
        [Description("文本行模式。")]
        public TextLineMode LineMode
        {
            // Other is reported as SingleLine, so the layout code that switches on LineMode
            // handles it as a single line.
            get
            {
                TextLineMode result = (TextLineMode)GetValue(LineModeProperty);
                if (result != TextLineMode.Other)
                    return result;
                else
                    return TextLineMode.SingleLine;
            }
            // Setting the default MultiLine clears the local value rather than storing it, so only
            // a non-default mode is held locally; the WidthZoom, CharSpace, LineSpaceMode and
            // LineSpaceLength setters follow the same pattern with their own defaults.
            set
            {
                if (value == TextLineMode.MultiLine)
                    ClearValue(LineModeProperty);
                else
                    SetValue(LineModeProperty, value);
            }
        }

        /// <summary>
        /// This is the horizontal scale applied at render time. Layout divides the box width and
        /// the row character spacing by it so that, once scaled, they match the box. ChangePosition
        /// clamps the values it computes to the range 0.01 to 99.99.
        /// </summary>
        public static readonly DependencyProperty WidthZoomProperty = DependencyProperty.Register("WidthZoom", typeof(double), typeof(FullTextBlock), new UIPropertyMetadata(1.0, OnVisualValueChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Common")]
        [Description("文本宽度方向缩放倍数。")]
        public double WidthZoom
        {
            get { return (double)GetValue(WidthZoomProperty); }
            set
            {
                if (MyLengthHelper.Equals(value, 1))
                    ClearValue(WidthZoomProperty);
                else
                    SetValue(WidthZoomProperty, value);
            }
        }

        /// <summary>
        /// In single and wrapped lines this gap is divided by WidthZoom before use. In Couplet it
        /// is the vertical gap between characters in a column and is used as set.
        /// </summary>
        public static readonly DependencyProperty CharSpaceProperty = DependencyProperty.Register("CharSpace", typeof(double), typeof(FullTextBlock), new UIPropertyMetadata(0.0, OnVisualValueChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Common")]
        [Description("字符间距。")]
        public double CharSpace
        {
            get { return (double)GetValue(CharSpaceProperty); }
            set
            {
                if (MyLengthHelper.Equals(value, 0))
                    ClearValue(CharSpaceProperty);
                else
                    SetValue(CharSpaceProperty, value);
            }
        }

        /// <summary>
        /// The gap between rows, or between columns in Couplet, is derived in
        /// DrawnLines.GetLineSpace. Line1_2, Line1_5 and Line2_0 add 0.2, 0.5 and 1.0 times the
        /// tallest row height (or the widest column width). Custom uses LineSpaceLength, and Single
        /// adds nothing.
        /// </summary>
        public static readonly DependencyProperty LineSpaceModeProperty = DependencyProperty.Register("LineSpaceMode", typeof(TextLineSpace), typeof(FullTextBlock), new UIPropertyMetadata(TextLineSpace.Single, OnVisualValueChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Common")]
        [Description("文本行间距模式。")]
        public TextLineSpace LineSpaceMode
        {
            get { return (TextLineSpace)GetValue(LineSpaceModeProperty); }
            set
            {
                if (value == TextLineSpace.Single)
                    ClearValue(LineSpaceModeProperty);
                else
                    SetValue(LineSpaceModeProperty, value);
            }
        }

        /// <summary>
        /// Only read when LineSpaceMode is Custom; in Couplet it is divided by WidthZoom because
        /// columns are spaced horizontally under the scale.
        /// </summary>
        public static readonly DependencyProperty LineSpaceLengthProperty = DependencyProperty.Register("LineSpaceLength", typeof(double), typeof(FullTextBlock), new UIPropertyMetadata(0.0, OnVisualValueChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Common")]
        [Description("文本行间距长度（行间距模式为自定义时有效）。")]
        public double LineSpaceLength
        {
            get { return (double)GetValue(LineSpaceLengthProperty); }
            set
            {
                if (MyLengthHelper.Equals(value, 0))
                    ClearValue(LineSpaceLengthProperty);
                else
                    SetValue(LineSpaceLengthProperty, value);
            }
        }

        /// <summary>
        /// Caches the fitted font size for SingleLine and Couplet. A negative value means it is not
        /// computed yet, so GetFontSize refits on its next call.
        /// </summary>
        protected double _fontSize = -1;

        /// <summary>
        /// A negative value means no override. ChangePosition sets these to a proposed size so
        /// measuring runs against that size instead of the rendered one, then restores -1.
        /// </summary>
        protected double _actualWidth = -1;
        protected new double ActualWidth
        {
            get { return _actualWidth >= 0 ? _actualWidth : base.ActualWidth; }
            // Any width change invalidates the cached font size, because the fitted size depends
            // on the box being measured.
            set
            {
                _actualWidth = value;
                _fontSize = -1;
            }
        }
        protected double _actualHeight = -1;
        protected new double ActualHeight
        {
            get { return _actualHeight >= 0 ? _actualHeight : base.ActualHeight; }
            // As with ActualWidth, the override wins when it is non-negative, and setting it
            // discards the fitted font size.
            set
            {
                _actualHeight = value;
                _fontSize = -1;
            }
        }

        /// <summary>
        /// Bold and italic are kept by fontStyleHelper rather than as dependency properties here,
        /// and are hidden from designer serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FontBold
        {
            get { return fontStyleHelper.FontBold; }
            set { fontStyleHelper.FontBold = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FontItalic
        {
            get { return fontStyleHelper.FontItalic; }
            set { fontStyleHelper.FontItalic = value; }
        }

        /// <summary>
        /// Unlike the layout properties, Underline and Strikethrough push their value into
        /// fontStyleHelper. GetFormattedText then applies the helper's TextDecorations to each
        /// character.
        /// </summary>
        public static readonly DependencyProperty UnderlineProperty = DependencyProperty.Register("Underline", typeof(bool), typeof(FullTextBlock), new UIPropertyMetadata(false, OnUnderlineChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Text")]
        [Description("下划线")]
        public bool Underline
        {
            get { return (bool)GetValue(UnderlineProperty); }
            set { SetValue(UnderlineProperty, value); }
        }

        public static readonly DependencyProperty StrikethroughProperty = DependencyProperty.Register("Strikethrough", typeof(bool), typeof(FullTextBlock), new UIPropertyMetadata(false, OnStrikethroughChanged));
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Text")]
        [Description("删除线")]
        public bool Strikethrough
        {
            get { return (bool)GetValue(StrikethroughProperty); }
            set { SetValue(StrikethroughProperty, value); }
        }

        /// <summary>
        /// This helper is created in the instance constructor and is shared by FontBold, FontItalic
        /// and the decoration callbacks.
        /// </summary>
        protected FontStyleHelper fontStyleHelper;

        #endregion

        #region 构造函数

        /// <summary>
        /// Points the default style at this type and overrides the inherited font, alignment and
        /// foreground properties so that changing any of them runs OnVisualValueChanged.
        /// </summary>
        static FullTextBlock()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(typeof(FullTextBlock)));
            // Content defaults to the top left; OnRender treats Left and Top as an offset of zero.
            Control.HorizontalContentAlignmentProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(HorizontalAlignment.Left, OnVisualValueChanged));
            Control.VerticalContentAlignmentProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(VerticalAlignment.Top, OnVisualValueChanged));

            Control.FontFamilyProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(OnVisualValueChanged, OnDummyCoerceValueCallback));
            // The default size is 9, but SingleLine and Couplet ignore it and fit a size to the
            // box height; only MultiLine and empty text draw at this property's value.
            Control.FontSizeProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(9.0, OnVisualValueChanged, OnDummyCoerceValueCallback));
            Control.FontStretchProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(OnVisualValueChanged, OnDummyCoerceValueCallback));
            Control.FontStyleProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(OnVisualValueChanged, OnDummyCoerceValueCallback));
            Control.FontWeightProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(FontWeights.Normal, OnVisualValueChanged, OnDummyCoerceValueCallback));
            Control.ForegroundProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(Brushes.Black, OnVisualValueChanged, OnDummyCoerceValueCallback));
        }

        public FullTextBlock()
        {
            // The helper has to exist before any delegating property or decoration callback
            // reaches it.
            fontStyleHelper = new FontStyleHelper(this);
            // Redraws once loaded; going through this class's InvalidateVisual also clears the
            // cached font size.
            this.Loaded += new System.Windows.RoutedEventHandler(FullTextBlock_Loaded);
        }
        #endregion
        #region 属性面板
        public UcPropertyPage CreatePropertyPage()
        {
            return new UcPropText(this);
        }
        #endregion

        #region 运行时数据

        /// <summary>
        /// Replaces the text with runtime data and reports the size the text needs in preferSize.
        /// The size comes from the laid-out text, with its width multiplied by WidthZoom. If the
        /// text lays out to nothing, the incoming preferSize is left as it was. A stretched
        /// horizontal alignment or MultiLine keeps the current width, and vertical Stretch keeps
        /// the current height, so those axes follow the box rather than the text.
        /// </summary>
        public void ApplyShownData(string shownData, ref Size? preferSize)
        {
            // Unchanged data returns at once without touching preferSize.
            if (Text == shownData)
                return;

            Text = shownData;
            // The new text is laid out at the current font size, which in SingleLine or Couplet is
            // the size fitted to the box height and may come from the cache.
            DrawnLines lines = GetDrawnTexts(LineMode, GetFontSize());
            if (lines.Count > 0)
            {
                Rect rect = lines.drawnRect;
                preferSize = new Size(rect.Width * WidthZoom, rect.Height);
            }

            // preferSize can only still be empty here if the text laid out to nothing and the
            // caller passed no size; in that case nothing further is adjusted.
            if (!preferSize.HasValue)
                return;

            if (HorizontalContentAlignment == HorizontalAlignment.Stretch || LineMode == TextLineMode.MultiLine)
                preferSize = new Size(ActualWidth, preferSize.Value.Height);

            if (VerticalContentAlignment != VerticalAlignment.Stretch)
                return;

            preferSize = new Size(preferSize.Value.Width, ActualHeight);
        }

        #endregion

        #region 字体相关

        /// <summary>
        /// For SingleLine and Couplet with non-empty text, this finds the font size at which the
        /// laid-out text is as tall as the box, using proportional correction. It starts with the
        /// box height as the font size, measures, multiplies by height divided by measured height,
        /// and repeats up to ten times. It stops once the measured height lies within 0.0001 below
        /// the box height. Example: a box 20 high with text measuring 26 at size 20 gives 20×20/26
        /// ≈ 15.4 for the next try.
        /// </summary>
        public double GetFontSize()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                switch (LineMode)
                {
                    case TextLineMode.SingleLine:
                    case TextLineMode.Couplet:
                        if (_fontSize < 0)
                        {
                            double max = ActualHeight;
                            _fontSize = max;
                            for (int i = 0; i < 10; i++)
                            {
                                // Stops at a fixed lower bound instead of shrinking further, so a
                                // very small box still gets a usable size.
                                if (_fontSize < 3.779527559055118)
                                {
                                    _fontSize = 3.779527559055118;
                                    break;
                                }

                                // In Couplet the measured height is that of the tallest column, so
                                // the fit makes the longest column fill the box height.
                                double size = CalcContentSize(LineMode, _fontSize).Height;
                                // 增加判断字体高度需要在可控制的范围内
                                if (size < max - 0.0001 || size > max)
                                    _fontSize = _fontSize * (max / size);
                                else
                                    break;
                            }
                        }
                        return _fontSize;
                }
            }

            // MultiLine and empty text use the FontSize property as set, and the cache is neither
            // read nor filled.
            return base.FontSize;
        }

        /// <summary>
        /// Applies an explicit font size and reports the resulting size. rate compares the new size
        /// with the current effective one, so in MultiLine the width scales with it. For example,
        /// going from 10 to 15 turns a 100-wide box into 150, while the height comes from the text
        /// re-wrapped at the new size.
        /// </summary>
        public void SetFontSize(double fontSize, ref Size? preferSize)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                double rate = fontSize / GetFontSize();
                // Clears the fitted cache so the next GetFontSize call refits instead of returning
                // the old size.
                _fontSize = -1;

                DrawnLines lines = GetDrawnTexts(LineMode, fontSize);
                if (lines.Count > 0)
                {
                    Rect rect = lines.drawnRect;
                    preferSize = new Size(rect.Width * WidthZoom, rect.Height);
                }

                if (preferSize.HasValue && LineMode == TextLineMode.MultiLine)
                    preferSize = new Size(ActualWidth * rate, preferSize.Value.Height);
            }

            // The property is set in every case, even for empty text, although SingleLine and
            // Couplet draw at the fitted size instead.
            base.FontSize = fontSize;
        }

        /// <summary>
        /// Measures the text at a given font size, with its width multiplied by WidthZoom. When
        /// nothing is laid out it falls back to the current box size, which GetFontSize's loop then
        /// accepts as already fitting.
        /// </summary>
        protected Size CalcContentSize(TextLineMode lineMode, double fontSize)
        {
            DrawnLines lines = GetDrawnTexts(lineMode, fontSize);
            if (lines.Count <= 0)
                return new Size(ActualWidth, ActualHeight);

            Rect rect = lines.drawnRect;
            return new Size(rect.Width * WidthZoom, rect.Height);
        }

        /// <summary>
        /// Proposes an initial size by laying out the text at font size 200. minSize is never
        /// changed, and empty text leaves both sizes untouched.
        /// </summary>
        public void CalcInitSize(ref Size minSize, ref Size preferSize)
        {
            if (string.IsNullOrEmpty(Text))
                return;

            preferSize = CalcContentSize(LineMode, 200);
        }

        #endregion

        /// <summary>
        /// Adjusts a proposed resize so the text still fits. The proposed width and height override
        /// ActualWidth and ActualHeight while it runs, and each pass re-lays the text at the font
        /// size fitted to the current height, for at most ten passes. MultiLine reports the wrapped
        /// height at the new width. With AllowChangeAll the box is kept and WidthZoom changes so
        /// the text becomes exactly as wide as the box. Otherwise the height shrinks until the text
        /// fits the width, and the result is written back into changeInfo.
        /// </summary>
        public void ChangePosition(ItemPositionChangeInfo changeInfo)
        {
            try
            {
                if (changeInfo.NewWidth != null)
                    ActualWidth = (double)changeInfo.NewWidth;
                if (changeInfo.NewHeight != null)
                    ActualHeight = (double)changeInfo.NewHeight;

                for (int i = 9; i >= 0; i--)
                {
                    DrawnLines lines = GetDrawnTexts(LineMode, GetFontSize());
                    if (lines.Count <= 0)
                    {
                        // 正常不会有此情况，以防万一
                        break;
                    }
                    Size size = lines.drawnRect.Size;
                    size.Width = size.Width * WidthZoom;
                    // Wrapping already fits the text to the width, so only the resulting height
                    // needs reporting.
                    if (LineMode == TextLineMode.MultiLine)
                    {
                        changeInfo.NewHeight = lines.drawnRect.Height;
                        break;
                    }

                    if (changeInfo.AllowChangeAll)
                    {
                        if (size.Width >= ActualWidth - 0.0001 && size.Width <= ActualWidth)
                            break;

                        // Scales the zoom by how far the text misses the box. For example, zoom 1,
                        // a box 100 wide and text 125 wide give 0.8; the next pass checks the new
                        // width.
                        double newRate = WidthZoom * ActualWidth / size.Width;
                        // The zoom is clamped to 0.01 through 99.99. If the clamped value equals
                        // the current zoom, another pass cannot change anything, so the loop ends.
                        if (newRate <= 0.01)
                            newRate = 0.01;
                        else if (newRate > 99.99)
                            newRate = 99.99;
                        if (MyLengthHelper.Equals(newRate, WidthZoom))
                            break;
                        WidthZoom = newRate;
                    }
                    else
                    {
                        // Either the text fits or this is the last of the ten passes; in both
                        // cases its measured size becomes the new size.
                        if (size.Width <= ActualWidth || i <= 0)
                        {
                            changeInfo.NewWidth = size.Width;
                            changeInfo.NewHeight = lines.drawnRect.Height;
                            break;
                        }

                        // Shrinks the height in proportion to the overflow. For example, a box 30
                        // high and 100 wide with text 150 wide gives 20. Setting ActualHeight
                        // clears the cached font size, so the next pass refits the text to a
                        // height of 20.
                        double newHeight = ActualHeight * ActualWidth / size.Width;
                        // If the height would drop by no more than 0.001, the shrinking is not
                        // making progress, so the current measurement is accepted even though it
                        // is wider than the box.
                        if (newHeight + 0.001 >= ActualHeight)
                        {
                            changeInfo.NewWidth = size.Width; // 如果到这里了，那么就用这个宽度
                            changeInfo.NewHeight = lines.drawnRect.Height;
                            break;
                        }
                        ActualHeight = newHeight;
                    }
                }
            }
            finally
            {
                // Drops the overrides in every case, exceptions included, so later measuring uses
                // the rendered size again; each setter also clears the fitted font size. Any
                // WidthZoom change made above is kept.
                ActualWidth = -1;
                ActualHeight = -1;
            }
        }

        /// <summary>
        /// Reports the size the text needs at the current font size, with its width multiplied by
        /// WidthZoom, or the current box size when nothing is laid out.
        /// </summary>
        public void OwnerCalcSize(ref Size preferSize)
        {
            DrawnLines lines = GetDrawnTexts(LineMode, GetFontSize());
            if (lines.Count > 0)
            {
                Rect rect = lines.drawnRect;
                preferSize = new Size(rect.Width * WidthZoom, rect.Height);
            }
            else
                preferSize = new Size(ActualWidth, ActualHeight);
        }

        #region 属性与变化的方法

        /// <summary>
        /// Registered only for this type, so d is a FullTextBlock. The flag goes to
        /// fontStyleHelper, whose decorations GetFormattedText reads on the next layout, and the
        /// control is then redrawn.
        /// </summary>
        protected static void OnUnderlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FullTextBlock control = d as FullTextBlock;
            control.fontStyleHelper.Underline = (bool)e.NewValue;
            control.InvalidateVisual();
        }
        protected static void OnStrikethroughChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FullTextBlock control = d as FullTextBlock;
            control.fontStyleHelper.Strikethrough = (bool)e.NewValue;
            control.InvalidateVisual();
        }
        private void FullTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            this.InvalidateVisual();
        }
        #endregion

        #region 其它

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event PropertyChangedHandler PropertyChanged;
        /// <summary>
        /// Relays dependency property changes to PropertyChanged subscribers, except changes to
        /// Text, and does nothing when there are no subscribers.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (PropertyChanged == null || e.Property.Equals(TextProperty))
                return;
            PropertyChanged(this, e);
        }

        /// <summary>
        /// Builds one measurable run with the control's current typeface, foreground and the
        /// helper's decorations, always left to right in the current culture; the layout code calls
        /// it once per character.
        /// </summary>
        protected FormattedText GetFormattedText(string text, double fontSize)
        {
            FormattedText ft = new FormattedText(text,
               CultureInfo.CurrentCulture,
               System.Windows.FlowDirection.LeftToRight,
               new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
               fontSize,
               Foreground);
            if (fontStyleHelper.TextDecorations != null)
                ft.SetTextDecorations(fontStyleHelper.TextDecorations);
            return ft;
        }
        #endregion

        #region 绘制方法

        /// <summary>
        /// Lays the text out again at the current font size and draws each character at its own
        /// point. Horizontal positions are computed in unscaled units (the box width divided by
        /// WidthZoom) because everything is drawn under a horizontal ScaleTransform of WidthZoom.
        /// Couplet aligns the block of columns horizontally and each column's characters
        /// vertically. The other modes align the block of rows vertically and each row's characters
        /// horizontally.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            DrawnLines drawnLines = GetDrawnTexts(LineMode, GetFontSize());
            if (drawnLines.Count <= 0)
                return;

            double baseX = 0, projectXSpace = 0, baseY = 0, projectYSpace = 0;

            double xZoom = WidthZoom;
            // A zoom that MyLengthHelper.Equals treats as 1 skips the transform and is replaced by
            // exactly 1, so dividing by it leaves widths unchanged.
            bool hasZoom = !MyLengthHelper.Equals(xZoom, 1);
            if (!hasZoom) xZoom = 1;

            Rect drawnRect = drawnLines.drawnRect;
            try
            {
                if (hasZoom) 
                    drawingContext.PushTransform(new ScaleTransform(xZoom, 1));

                if (LineMode == TextLineMode.Couplet)
                {
                    switch (HorizontalContentAlignment)
                    {
                        case HorizontalAlignment.Center:
                            // Example: a box 100 wide, zoom 2 and columns 30 wide leave 50 units
                            // after scaling, so the block starts at 10.
                            baseX = (ActualWidth / xZoom - drawnRect.Width) / 2;
                            break;

                        case HorizontalAlignment.Right:
                            baseX = ActualWidth / xZoom - drawnRect.Width;
                            break;

                        // Stretch spreads the spare width evenly between columns, so the first
                        // column starts at the left edge and the last ends at the right; a single
                        // column is centered instead.
                        case HorizontalAlignment.Stretch:
                            if (drawnLines.Count <= 1)
                                baseX = (ActualWidth / xZoom - drawnRect.Width) / 2;
                            else
                                projectXSpace = (ActualWidth / xZoom - drawnRect.Width) / (drawnLines.Count - 1);
                            break;
                    }

                    foreach (DrawnLine line in drawnLines.lines)
                    {
                        double baseLineY = 0, projectLineYSpace = 0;
                        switch (VerticalContentAlignment)
                        {
                            case VerticalAlignment.Center:
                                baseLineY = (ActualHeight - line.drawnRect.Height) / 2;
                                break;

                            case VerticalAlignment.Bottom:
                                baseLineY = ActualHeight - line.drawnRect.Height;
                                break;

                            // This works the same way within a column: extra height is spread
                            // between its characters, and a column with one character is centered.
                            case VerticalAlignment.Stretch:
                                if (line.segments.Count <= 1)
                                    baseLineY = (ActualHeight - line.drawnRect.Height) / 2;
                                else
                                    projectLineYSpace = (ActualHeight - line.drawnRect.Height) / (line.Count - 1);
                                break;
                        }

                        // line.drawnRect.X is the column offset set by Arrange. Segment X is zero
                        // in Couplet, while segment Y holds each character's stacked offset.
                        double x = baseX + line.drawnRect.X;
                        foreach (DrawnSegment segment in line.segments)
                        {
                            drawingContext.DrawText(segment.text, new Point(x + segment.drawnRect.X, baseLineY + segment.drawnRect.Y));
                            baseLineY += projectLineYSpace;
                        }
                        baseX += projectXSpace;
                    }
                }
                else
                {
                    switch (VerticalContentAlignment)
                    {
                        case VerticalAlignment.Center:
                            baseY = (ActualHeight - drawnRect.Height) / 2;
                            break;

                        case VerticalAlignment.Bottom:
                            baseY = ActualHeight - drawnRect.Height;
                            break;

                        case VerticalAlignment.Stretch:
                            if (drawnLines.Count <= 1)
                                baseY = (ActualHeight - drawnRect.Height) / 2;
                            else
                                projectYSpace = (ActualHeight - drawnRect.Height) / (drawnLines.Count - 1);
                            break;
                    }

                    foreach (DrawnLine line in drawnLines.lines)
                    {
                        double baseLineX = 0, projectLineXSpace = 0;
                        switch (HorizontalContentAlignment)
                        {
                            case HorizontalAlignment.Center:
                                baseLineX = (ActualWidth / xZoom - line.drawnRect.Width) / 2;
                                break;

                            case HorizontalAlignment.Right:
                                baseLineX = ActualWidth / xZoom - line.drawnRect.Width;
                                break;

                            // Example: a box 100 wide, zoom 1 and a row 70 wide with 4 characters
                            // leave 30 spare over 3 gaps. Each later character moves 10 further
                            // right, so the last one ends at 100.
                            case HorizontalAlignment.Stretch:
                                if (line.segments.Count <= 1)
                                    baseLineX = (ActualWidth / xZoom - line.drawnRect.Width) / 2;
                                else
                                    projectLineXSpace = (ActualWidth / xZoom - line.drawnRect.Width) / (line.Count - 1);
                                break;
                        }

                        // line.drawnRect.Y is the row offset set by Arrange, and segment X holds
                        // each character's position within the row.
                        double y = baseY + line.drawnRect.Y;
                        foreach (DrawnSegment segment in line.segments)
                        {
                            drawingContext.DrawText(segment.text, new Point(baseLineX + segment.drawnRect.X, y + segment.drawnRect.Y));
                            baseLineX += projectLineXSpace;
                        }
                        baseY += projectYSpace;
                    }
                }
            }
            finally
            {
                // Pops only what was pushed, and runs even if drawing throws, so the context's
                // transform stack stays balanced.
                if (hasZoom) 
                    drawingContext.Pop();
            }
        }

        /// <summary>
        /// Lays out the control's own Text; a derived class can override either overload.
        /// </summary>
        protected virtual DrawnLines GetDrawnTexts(TextLineMode lineMode, double fontSize)
        {
            return GetDrawnTexts(Text, lineMode, fontSize);
        }

        /// <summary>
        /// Splits the text on '\n' into source lines and builds one segment per character.
        /// SingleLine keeps each source line as one row. MultiLine also starts a new row when the
        /// next character would pass the box width. Couplet stacks each source line's characters
        /// downward into a column. Empty text yields no lines, which callers treat as nothing to
        /// draw. Arrange then positions the rows or columns.
        /// </summary>
        protected virtual DrawnLines GetDrawnTexts(string text, TextLineMode lineMode, double fontSize)
        {
            DrawnLines lines = new DrawnLines(lineMode);
            // Only CRLF pairs are merged; a lone '\r' stays in the text and is measured like any
            // other character.
            text = text.Replace("\r\n", "\n");   // 把换行符换成统一的

            int index = 0;
            int endIndex;
            switch (lineMode)
            {
                case TextLineMode.SingleLine:
                    // Divided by WidthZoom because rows are drawn under the horizontal scale:
                    // CharSpace 4 with zoom 2 becomes 2 layout units, which render as 4.
                    double projectLineCharSpace = CharSpace / WidthZoom;
                    for (; index < text.Length; index = endIndex + 1)
                    {
                        endIndex = text.IndexOf('\n', index);
                        string str = endIndex < 0 ? text.Substring(index) : text.Substring(index, endIndex - index);

                        #region 处理一行的
                        double projectCharSpace = 0;
                        DrawnLine line = new DrawnLine();

                        if (str.Length <= 0)
                            str = " ";  // 为了能把空行支持，所以把空格过来
                        foreach (char chr in str)
                        {
                            DrawnSegment segment = new DrawnSegment(GetFormattedText(new string(chr, 1), fontSize));
                            PurifySegmentWidth(segment, fontSize);

                            segment.drawnRect.X += projectCharSpace;
                            line.Add(segment);

                            line.drawnRect.Union(segment.drawnRect);

                            projectCharSpace += projectLineCharSpace + segment.drawnRect.Width;
                        }
                        lines.Add(line);
                        #endregion

                        if (endIndex < 0)
                            break;
                    }
                    break;

                case TextLineMode.MultiLine:
                    double baseCharSpace = CharSpace / WidthZoom;
                    // This is the box width in unscaled units; ActualWidth here may be a size
                    // proposed by ChangePosition.
                    double maxWidth = ActualWidth / WidthZoom;
                    for (; index < text.Length; index = endIndex + 1)
                    {
                        endIndex = text.IndexOf('\n', index);
                        string str = endIndex < 0 ? text.Substring(index) : text.Substring(index, endIndex - index);

                        #region 处理一行的
                        double charSpace = 0;
                        DrawnLine line = new DrawnLine();

                        if (str.Length <= 0)
                            str = " ";  // 为了能把空行支持，所以把空格过来
                        foreach (char chr in str)
                        {
                            DrawnSegment segment = new DrawnSegment(GetFormattedText(new string(chr, 1), fontSize));
                            PurifySegmentWidth(segment, fontSize);

                            // The first character of a row is always placed, even if it alone is
                            // wider than maxWidth, so every row holds at least one character.
                            if (line.Count > 0)
                            {
                                // charSpace is the next character's offset, so this tests its
                                // right edge; wrapping happens per character, not per word.
                                // Example: maxWidth 50, offset 44 and a character 8 wide give 52 >
                                // 50, so the character starts a new row at 0.
                                if (segment.drawnRect.Width + charSpace > maxWidth)
                                {
                                    lines.Add(line);

                                    charSpace = 0;
                                    line = new DrawnLine();
                                }
                            }

                            segment.drawnRect.X += charSpace;
                            line.Add(segment);
                            line.drawnRect.Union(segment.drawnRect);

                            charSpace += baseCharSpace + segment.drawnRect.Width;
                        }

                        lines.Add(line);
                        #endregion

                        if (endIndex < 0)
                            break;
                    }
                    break;

                case TextLineMode.Couplet:
                    // Here CharSpace is the vertical gap between characters and is not divided by
                    // WidthZoom, since the scale only affects X.
                    double lineSpace = CharSpace;
                    for (; index < text.Length; index = endIndex + 1)
                    {
                        endIndex = text.IndexOf('\n', index);
                        string str = endIndex < 0 ? text.Substring(index) : text.Substring(index, endIndex - index);

                        #region 处理一行的
                        double charSpace = 0;
                        DrawnLine line = new DrawnLine();

                        if (str.Length <= 0)
                            str = " ";  // 为了能把空行支持，所以把空格过来
                        foreach (char chr in str)
                        {
                            DrawnSegment segment = new DrawnSegment(GetFormattedText(new string(chr, 1), fontSize));
                            PurifySegmentWidth(segment, fontSize);

                            // Characters are shifted downward, so each column's rect grows in
                            // height while its width is that of the widest character.
                            segment.drawnRect.Y += charSpace;
                            line.Add(segment);
                            line.drawnRect.Union(segment.drawnRect);

                            charSpace += lineSpace + segment.drawnRect.Height;
                        }

                        lines.Add(line);
                        #endregion

                        if (endIndex < 0)
                            break;
                    }
                    break;
            }

            // The split loops stop once index reaches text.Length, so a trailing '\n' never yields
            // its final empty line. This adds that line, one space high, so "ab\n" lays out as two
            // lines.
            if (text.EndsWith("\n"))
            {
                FormattedText space = GetFormattedText(" ", fontSize);
                lines.Add(new DrawnLine(space));
            }

            // Arrange must run after every line is added, because it reads the accumulated
            // drawnRect to derive the spacing before rebuilding it.
            lines.Arrange(this);
            return lines;
        }

        /// <summary>
        /// Gives a character a real width when FormattedText reports almost none, as for a space,
        /// which FormattedText.Width leaves out as trailing whitespace. The width of "A" +
        /// character + "A" minus the width of "AA" is what the character adds between two letters.
        /// </summary>
        protected void PurifySegmentWidth(DrawnSegment segment, double fontSize)
        {
            if (segment.drawnRect.Width >= 0.0001)
                return;

            segment.drawnRect.Width = GetFormattedText("A" + segment.text.Text + "A", fontSize).Width - GetFormattedText("AA", fontSize).Width;
        }

        /// <summary>
        /// Hides UIElement.InvalidateVisual, so redraw requests made through this class also drop
        /// the fitted font size and make WPF re-query command states. It is called on load, resize,
        /// reparenting and decoration changes.
        /// </summary>
        public void InvalidateVisual()
        {
            _fontSize = -1;
            CommandManager.InvalidateRequerySuggested();
            base.InvalidateVisual();
        }

        /// <summary>
        /// A new render size means a new box, so the cached font size has to be refitted.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            base.OnRenderSizeChanged(info);
            InvalidateVisual();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            InvalidateVisual();
        }

        /// <summary>
        /// Returns the value unchanged; the static constructor attaches it to the font and
        /// foreground overrides together with OnVisualValueChanged.
        /// </summary>
        protected static object OnDummyCoerceValueCallback(DependencyObject d, object baseValue)
        {
            return baseValue;
        }
        #endregion

        #region 绘制记录

        /// <summary>
        /// Holds one character's formatted text and its rect. The rect starts at the origin with
        /// the measured size, PurifySegmentWidth may widen it, and layout then shifts it along X in
        /// rows or along Y in columns.
        /// </summary>
        protected class DrawnSegment
        {
            public FormattedText text { get; protected set; }
            public Rect drawnRect;

            public DrawnSegment(FormattedText text)
            {
                this.text = text;
                drawnRect = new Rect(0, 0, text.Width, text.Height);
            }
        }

        /// <summary>
        /// Holds one row, or one column in Couplet, with its DrawnSegments. Add does not update
        /// drawnRect; the layout code unions each segment's rect in itself.
        /// </summary>
        protected class DrawnLine
        {
            public int Count
            {
                get { return segments.Count; }
            }

            public DrawnSegment this[int index]
            {
                get { return segments[index] as DrawnSegment; }
            }

            public ArrayList segments = new ArrayList();
            public Rect drawnRect;

            public DrawnLine()
            {
                drawnRect = new Rect();
            }

            /// <summary>
            /// Builds a one-segment line whose rect is that segment's; it is used for the extra
            /// empty line after a trailing line break.
            /// </summary>
            public DrawnLine(FormattedText text)
            {
                DrawnSegment seg = new DrawnSegment(text);
                segments.Add(seg);
                drawnRect = seg.drawnRect;
            }

            public void Add(DrawnSegment segment)
            {
                segments.Add(segment);
            }
        }

        /// <summary>
        /// Holds the full layout: the rows or columns plus their combined rect. Add unions each
        /// line's rect in as it arrives, and Arrange later repositions the lines and rebuilds the
        /// rect.
        /// </summary>
        protected class DrawnLines
        {
            public TextLineMode Mode { get; protected set; }
            public int Count
            {
                get { return lines.Count; }
            }
            public double CharSpace { get; protected set; }
            public double LineSpace { get; protected set; }
            public DrawnLine this[int index]
            {
                get { return lines[index] as DrawnLine; }
            }

            public ArrayList lines = new ArrayList();
            public Rect drawnRect = new Rect();

            public DrawnLines(TextLineMode mode)
            {
                this.Mode = mode;
            }

            public void Add(DrawnLine line)
            {
                lines.Add(line);
                drawnRect.Union(line.drawnRect);
            }

            /// <summary>
            /// Computes the spacing from the rect built up by Add, then places the lines one after
            /// another with that gap. In Couplet, columns go left to right along X; otherwise rows
            /// go top to bottom along Y. drawnRect is rebuilt from the placed lines, and with no
            /// lines only the spacing is set.
            /// </summary>
            public void Arrange(FullTextBlock textBlock)
            {
                // This must come before drawnRect is reset below, because GetLineSpace scales the
                // tallest row or widest column taken from it.
                CharSpace = GetCharSpace(textBlock);
                LineSpace = GetLineSpace(textBlock);

                if (this.Count <= 0)
                    return;

                double y = 0;
                drawnRect = new Rect();
                if (Mode == TextLineMode.Couplet)
                {
                    foreach (DrawnLine line in lines)
                    {
                        line.drawnRect.X = y;
                        y += line.drawnRect.Width + LineSpace;
                        drawnRect.Union(line.drawnRect);
                    }

                    DrawnLine lastLine = this[this.Count - 1];
                    if (lastLine.Count < 1)
                        return;

                    // Widens the last column to its widest glyph, counting any negative
                    // OverhangTrailing (ink past the glyph's advance), so overhanging glyphs at
                    // the right edge are included in the measured width.
                    double maxWidth = lastLine[0].drawnRect.Width;
                    if (lastLine[0].text.OverhangTrailing < 0)
                        maxWidth -= lastLine[0].text.OverhangTrailing;

                    foreach (DrawnSegment seg in lastLine.segments)
                    {
                        double w = seg.drawnRect.Width;
                        if (seg.text.OverhangTrailing < 0)
                            w -= seg.text.OverhangTrailing;
                        if (maxWidth < w)
                            maxWidth = w;
                    }

                    // The total width grows by the same amount as the last column, since that
                    // column sits at the right edge of the block.
                    drawnRect.Width += maxWidth - lastLine.drawnRect.Width;
                    lastLine.drawnRect.Width = maxWidth;
                }
                else
                {
                    foreach (DrawnLine line in lines)
                    {
                        line.drawnRect.Y = y;
                        y += line.drawnRect.Height + LineSpace;

                        // In rows, the last character's negative OverhangTrailing is added to the
                        // row width; for example, -1.5 adds 1.5, so ink past the final advance
                        // counts toward the measured size.
                        if (line.Count > 0)
                        {
                            FormattedText ft = line[line.Count - 1].text;
                            if (ft.OverhangTrailing < 0)
                                line.drawnRect.Width = line.drawnRect.Width - ft.OverhangTrailing;
                        }
                        drawnRect.Union(line.drawnRect);
                    }
                }
            }

            /// <summary>
            /// Rows are laid out under the horizontal scale, so their gap is divided by WidthZoom;
            /// Couplet gaps are vertical and stay as set.
            /// </summary>
            protected double GetCharSpace(FullTextBlock textBlock)
            {
                if (Mode == TextLineMode.Couplet)
                    return textBlock.CharSpace;
                else
                    return textBlock.CharSpace / textBlock.WidthZoom;
            }

            /// <summary>
            /// Example for rows: a tallest row 20 high with Line1_5 gives a gap of 10. In Couplet
            /// the gap runs horizontally, so it is a fraction of the widest column divided by
            /// WidthZoom, and the Custom length is divided as well.
            /// </summary>
            protected double GetLineSpace(FullTextBlock textBlock)
            {
                if (Mode == TextLineMode.Couplet)
                {
                    switch (textBlock.LineSpaceMode)
                    {
                        case TextLineSpace.Line1_2:
                            return drawnRect.Width * 0.2 / textBlock.WidthZoom;

                        case TextLineSpace.Line1_5:
                            return drawnRect.Width * 0.5 / textBlock.WidthZoom;

                        case TextLineSpace.Line2_0:
                            return drawnRect.Width * 1.0 / textBlock.WidthZoom;

                        case TextLineSpace.Custom:
                            return textBlock.LineSpaceLength / textBlock.WidthZoom;

                        default:
                            return 0;
                    }
                }
                else
                {
                    switch (textBlock.LineSpaceMode)
                    {
                        case TextLineSpace.Line1_2:
                            return drawnRect.Height * 0.2;

                        case TextLineSpace.Line1_5:
                            return drawnRect.Height * 0.5;

                        case TextLineSpace.Line2_0:
                            return drawnRect.Height * 1.0;

                        case TextLineSpace.Custom:
                            return textBlock.LineSpaceLength;

                        default:
                            return 0;
                    }
                }
            }
        }
        #endregion
    }
}
