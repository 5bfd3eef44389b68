/*
 * Draws millimetre rulers along the top and left edges of a canvas, for subclasses that lay out
 * content in the space beside them. Offset, zoom, visibility, size, brush and font values are
 * dependency properties. Any change to them invalidates the visual so that OnRender redraws the
 * ticks, and visibility or ruler-size changes also call the virtual UpdateChildrenPosition. That
 * hook, empty here, also runs on Loaded, on render-size changes and when the visual parent
 * changes, so a subclass can re-place its children. ViewWidth and ViewHeight report the area left
 * beside the rulers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Globalization;

namespace RenlaNor
{
    /// <summary>
    /// A panel with rulers on it.
    /// </summary>
    public class RulerCanvas : Canvas
    {
        /// <summary>
        /// Fill for both ruler strips and for the corner square where they meet.
        /// </summary>
        public static readonly DependencyProperty RulerBackgroundProperty = DependencyProperty.Register("RulerBackground", typeof(Brush), typeof(RulerCanvas),
            new UIPropertyMetadata(SystemColors.ControlBrush, new PropertyChangedCallback(OnVisualValueChanged)));

        /// <summary>
        /// Hiding a ruler gives its strip back to the view area, so this callback also re-lays out
        /// the children.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalRulerVisibleProperty = DependencyProperty.Register("IsHorizontalRulerVisible", typeof(bool), typeof(RulerCanvas),
            new UIPropertyMetadata(true, new PropertyChangedCallback(OnRulerVisibilityChanged)));
        public static readonly DependencyProperty IsVerticalRulerVisibleProperty = DependencyProperty.Register("IsVerticalRulerVisible", typeof(bool), typeof(RulerCanvas),
            new UIPropertyMetadata(true, new PropertyChangedCallback(OnRulerVisibilityChanged)));
        /// <summary>
        /// Thickness of both rulers in pixels; it sets the strip sizes and the corner square, and
        /// the tick lengths are fractions of it.
        /// </summary>
        public static readonly DependencyProperty RulerHeightProperty = DependencyProperty.Register("RulerHeight", typeof(double), typeof(RulerCanvas),
            new UIPropertyMetadata(36.0, new PropertyChangedCallback(OnRulerSizeChanged)));

        /// <summary>
        /// Zero mark position in unscaled pixels at 96 per inch; on screen, zero sits
        /// HorizontalOffset × HorizontalZoom pixels past the strip's start, so a negative value
        /// moves it off to the left.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(RulerCanvas),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnVisualValueChanged)));
        /// <summary>
        /// Multiplies the tick spacing: at 2, millimetre ticks are about 7.56 pixels apart instead
        /// of 3.78.
        /// </summary>
        public static readonly DependencyProperty HorizontalZoomProperty = DependencyProperty.Register("HorizontalZoom", typeof(double), typeof(RulerCanvas),
            new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnVisualValueChanged)));

        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(RulerCanvas),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnVisualValueChanged)));
        public static readonly DependencyProperty VerticalZoomProperty = DependencyProperty.Register("VerticalZoom", typeof(double), typeof(RulerCanvas),
            new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnVisualValueChanged)));

        /// <summary>
        /// Colours labels of negative positions; because those labels show only the magnitude,
        /// colour alone marks the sign.
        /// </summary>
        public static readonly DependencyProperty NegativeForegroundProperty = DependencyProperty.Register("NegativeForeground", typeof(Brush), typeof(RulerCanvas),
            new UIPropertyMetadata(Brushes.Red, new PropertyChangedCallback(OnVisualValueChanged)));

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Appearance")]
        [Browsable(true)]
        [Description("标尺部分背景色。")]
        public Brush RulerBackground
        {

            get { return (Brush)GetValue(RulerBackgroundProperty); }
            set { SetValue(RulerBackgroundProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Visibility")]
        [Browsable(true)]
        [Description("水平标尺是否可见？")]
        public bool IsHorizontalRulerVisible
        {
            get { return (bool)GetValue(IsHorizontalRulerVisibleProperty); }
            set { SetValue(IsHorizontalRulerVisibleProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Visibility")]
        [Browsable(true)]
        [Description("垂直标尺是否可见？")]
        public bool IsVerticalRulerVisible
        {
            get { return (bool)GetValue(IsVerticalRulerVisibleProperty); }
            set { SetValue(IsVerticalRulerVisibleProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Ruler")]
        [Browsable(true)]
        [Description("标尺高度。")]
        public double RulerHeight
        {
            get { return (double)GetValue(RulerHeightProperty); }
            set { SetValue(RulerHeightProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Ruler")]
        [Browsable(true)]
        [Description("水平标尺坐标原点。")]
        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Ruler")]
        [Browsable(true)]
        [Description("水平标尺坐标缩放比例。")]
        public double HorizontalZoom
        {
            get { return (double)GetValue(HorizontalZoomProperty); }
            set { SetValue(HorizontalZoomProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Ruler")]
        [Browsable(true)]
        [Description("垂直标尺坐标原点。")]
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Ruler")]
        [Browsable(true)]
        [Description("垂直标尺坐标缩放比例。")]
        public double VerticalZoom
        {
            get { return (double)GetValue(VerticalZoomProperty); }
            set { SetValue(VerticalZoomProperty, value); }
        }

        /// <summary>
        /// These reuse the Control font and foreground properties instead of registering new ones;
        /// the static constructor overrides their metadata so that any change redraws the rulers.
        /// </summary>
        [Bindable(true), Category("Appearance")]
        [Localizability(LocalizationCategory.Font)]
        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(Control.FontFamilyProperty); }
            set { SetValue(Control.FontFamilyProperty, value); }
        }

        [Localizability(LocalizationCategory.None)]
        [TypeConverter(typeof(FontSizeConverter)), Category("Appearance"), Bindable(true)]
        public double FontSize
        {
            get { return (double)GetValue(Control.FontSizeProperty); }
            set { SetValue(Control.FontSizeProperty, value); }
        }

        [Category("Appearance"), Bindable(true)]
        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(Control.FontStretchProperty); }
            set { SetValue(Control.FontStretchProperty, value); }
        }

        [Category("Appearance"), Bindable(true)]
        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(Control.FontStyleProperty); }
            set { SetValue(Control.FontStyleProperty, value); }
        }

        [Bindable(true), Category("Appearance")]
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(Control.FontWeightProperty); }
            set { SetValue(Control.FontWeightProperty, value); }
        }

        [Category("Appearance"), Bindable(true)]
        public Brush Foreground
        {
            get { return (Brush)GetValue(Control.ForegroundProperty); }
            set { SetValue(Control.ForegroundProperty, value); }
        }

        [Bindable(true), Category("Appearance")]
        public Brush NegativeForeground
        {
            get { return (Brush)GetValue(NegativeForegroundProperty); }
            set { SetValue(NegativeForegroundProperty, value); }
        }

        /// <summary>
        /// For example, ActualWidth 800 with the default 36-pixel ruler gives 764, or 800 when the
        /// vertical ruler is hidden. ViewHeight does the same with the horizontal ruler.
        /// </summary>
        public double ViewWidth { get { return ActualWidth - (IsVerticalRulerVisible ? RulerHeight : 0); } }
        public double ViewHeight { get { return ActualHeight - (IsHorizontalRulerVisible ? RulerHeight : 0); } }

        static RulerCanvas()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(typeof(RulerCanvas)));
            // No keyboard focus, clipping of anything drawn past the bounds (such as a label near
            // a ruler's end), and pixel snapping to keep the one-pixel ticks sharp.
            UIElement.FocusableProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(false));
            UIElement.ClipToBoundsProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(true));
            UIElement.SnapsToDevicePixelsProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(true));
            Control.FontFamilyProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnVisualValueChanged)));
            // Labels default to size 10.5 on this type.
            Control.FontSizeProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(10.5, new PropertyChangedCallback(OnVisualValueChanged), new CoerceValueCallback(OnDummyCoerceValueCallback)));
            Control.FontStretchProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnVisualValueChanged)));
            Control.FontStyleProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnVisualValueChanged)));
            Control.FontWeightProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnVisualValueChanged)));
            Control.ForegroundProperty.OverrideMetadata(typeof(RulerCanvas), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnVisualValueChanged)));
        }

        public RulerCanvas()
        {
            Loaded += new RoutedEventHandler(RulerCanvas_Loaded);
        }

        /// <summary>
        /// Loaded, size changes and reparenting each re-run the layout hook, since the area beside
        /// the rulers may have moved.
        /// </summary>
        void RulerCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateChildrenPosition();
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            base.OnRenderSizeChanged(info);
            UpdateChildrenPosition();
        }
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            UpdateChildrenPosition();
        }

        /// <summary>
        /// Uses the current culture and a typeface built from this element's font properties,
        /// coloured with NegativeForeground when negative is true and Foreground otherwise.
        /// </summary>
        protected FormattedText GetFormattedText(string Text, bool negative)
            => new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, negative ? NegativeForeground : Foreground);
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (!IsHorizontalRulerVisible && !IsVerticalRulerVisible) return;

            // One frozen pen in Foreground draws every tick and both border lines.
            Pen pen = new Pen(Foreground, 1);
            pen.Freeze();

            // Each strip starts past the other's thickness, so the corner is filled only when both
            // rulers are shown.
            if (IsHorizontalRulerVisible && IsVerticalRulerVisible)
                drawingContext.DrawRectangle(RulerBackground, null, new Rect(0, 0, RulerHeight, RulerHeight));

            // Skipped when the control is no wider than the ruler, which leaves no room for the
            // strip.
            if (IsHorizontalRulerVisible && ActualWidth > RulerHeight)
            {
                double rulerWithOffset = IsVerticalRulerVisible ? RulerHeight : 0;
                drawingContext.DrawRectangle(RulerBackground, null, new Rect(rulerWithOffset, 0, ActualWidth - rulerWithOffset, RulerHeight));

                // One tick per millimetre
                double lineStep = 96 * HorizontalZoom / 25.4;
                // The zoom cancels out, leaving the millimetre index at the strip's start. With
                // zoom 2, offset -20 and ruler 36: lineStep ≈ 7.56 and lineBegin = 40 / 7.56 ≈
                // 5.29, so the first tick is millimetre 6, at 36 + 0.71 × 7.56 ≈ 41.4.
                double lineBegin = (-HorizontalOffset * HorizontalZoom) / lineStep;
                // Rounding up picks the first whole millimetre at or after the strip's start, so
                // no tick lands over the corner.
                long logicalPos = (long)Math.Ceiling(lineBegin);


                double scaledPos = rulerWithOffset + (logicalPos - lineBegin) * lineStep;

                // logicalPos stays the millimetre number of the tick at scaledPos, one step per
                // tick, until the right edge.
                while (scaledPos < ActualWidth)
                {
                    // C# remainders keep their sign, but a zero remainder is exact, so -10 still
                    // gets a label and -5 a half tick.
                    if (logicalPos % 10 == 0)
                    { // x0.0 position, draw string and tall lines
                        // Labels show the millimetre number itself, such as 10 or 20.
                        FormattedText fmtString = GetFormattedText(Math.Abs(logicalPos).ToString(), logicalPos < 0);

                        drawingContext.DrawText(fmtString, new Point(scaledPos + 3, RulerHeight * 0.5 / 20));
                        // Ticks end at the strip's bottom and start at 2/20, 11/20 or 15/20 of
                        // RulerHeight; at the default height of 36 that is 3.6, 19.8 or 27. Text
                        // sits 3 pixels past its tick, 0.9 from the top.
                        drawingContext.DrawLine(pen, new Point(scaledPos, RulerHeight * 2 / 20), new Point(scaledPos, RulerHeight));
                    }
                    else if (logicalPos % 5 == 0)
                    { // x.5 position, short lines
                        drawingContext.DrawLine(pen, new Point(scaledPos, RulerHeight * 11 / 20), new Point(scaledPos, RulerHeight));
                    }
                    else
                    { // x.1, x.2, x.3, x.4, x.6, x.7, x.8, x.9 position, tiny lines
                        drawingContext.DrawLine(pen, new Point(scaledPos, RulerHeight * 15 / 20), new Point(scaledPos, RulerHeight));
                    }

                    scaledPos += lineStep;
                    logicalPos++;
                }
                // Bottom border, started one pixel early to meet the vertical ruler's edge.
                drawingContext.DrawLine(pen, new Point(rulerWithOffset - 1, RulerHeight), new Point(ActualWidth, RulerHeight));
            }

            // The same algorithm as the horizontal ruler with the axes swapped, driven by
            // VerticalOffset and VerticalZoom and running down to ActualHeight.
            if (IsVerticalRulerVisible && ActualHeight > RulerHeight)
            {
                double rulerWithOffset = IsHorizontalRulerVisible ? RulerHeight : 0;
                drawingContext.DrawRectangle(RulerBackground, null, new Rect(0, rulerWithOffset, RulerHeight, ActualHeight - rulerWithOffset));

                // One tick per millimetre
                double lineStep = 96 * VerticalZoom / 25.4;
                double lineBegin = (-VerticalOffset * VerticalZoom) / lineStep;
                long logicalPos = (long)Math.Ceiling(lineBegin);


                double scaledPos = rulerWithOffset + (logicalPos - lineBegin) * lineStep;

                while (scaledPos < ActualHeight)
                {
                    if (logicalPos % 10 == 0)
                    { // x0.0 position, draw string and tall lines
                        FormattedText fmtString = GetFormattedText(Math.Abs(logicalPos).ToString(), logicalPos < 0);

                        // Here the label sits 3 pixels below its tick, and the tick lengths are
                        // measured in from the left edge.
                        drawingContext.DrawText(fmtString, new Point(RulerHeight * 0.5 / 20, scaledPos + 3));
                        drawingContext.DrawLine(pen, new Point(RulerHeight * 2 / 20, scaledPos), new Point(RulerHeight, scaledPos));
                    }
                    else if (logicalPos % 5 == 0)
                    { // x.5 position, short lines
                        drawingContext.DrawLine(pen, new Point(RulerHeight * 11 / 20, scaledPos), new Point(RulerHeight, scaledPos));
                    }
                    else
                    { // x.1, x.2, x.3, x.4, x.6, x.7, x.8, x.9 position, tiny lines
                        drawingContext.DrawLine(pen, new Point(RulerHeight * 15 / 20, scaledPos), new Point(RulerHeight, scaledPos));
                    }

                    scaledPos += lineStep;
                    logicalPos++;
                }

                // Right border, started one pixel early to meet the horizontal ruler's bottom
                // edge.
                drawingContext.DrawLine(pen, new Point(RulerHeight, rulerWithOffset - 1), new Point(RulerHeight, ActualHeight));
            }
        }

        /// <summary>
        /// Subclasses place their children beside the rulers here; it does nothing in this class.
        /// </summary>
        protected virtual void UpdateChildrenPosition()
        {

        }

        /// <summary>
        /// Overridable reaction to a ruler being shown or hidden; by default it re-runs the layout
        /// hook.
        /// </summary>
        protected virtual void OnRulerVisibilityChanged()
        {
            UpdateChildrenPosition();
        }

        /// <summary>
        /// Shared by both visibility properties: layout is updated first, then a redraw is queued.
        /// </summary>
        protected static void OnRulerVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RulerCanvas)d).OnRulerVisibilityChanged();
            ((UIElement)d).InvalidateVisual();
        }

        /// <summary>
        /// A thickness change moves the view area, so children are re-placed before the rulers
        /// redraw.
        /// </summary>
        protected static void OnRulerSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RulerCanvas)d).UpdateChildrenPosition();
            ((UIElement)d).InvalidateVisual();
        }

        /// <summary>
        /// Used for values that affect only drawing, such as offsets, zooms, brushes and fonts; it
        /// queues a redraw without touching layout.
        /// </summary>
        protected static void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).InvalidateVisual();
        }

        /// <summary>
        /// Returns the value unchanged, so coercion never alters FontSize on this type.
        /// </summary>
        protected static object OnDummyCoerceValueCallback(DependencyObject d, object baseValue)
        {
            return baseValue;
        }
    }
}
