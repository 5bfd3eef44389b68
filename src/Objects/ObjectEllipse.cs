/*
 * Defines the shape choices and a WPF control that draws one of them in its Foreground brush
 * across its own layout box. A static constructor builds shared type descriptors from application
 * resources and registers the dependency properties, all wired to one change callback. On each
 * render pass, OnRender reads those properties to choose a filled shape or an inset stroked
 * outline, then picks the drawing call by RectangleType. Every dependency-property change is also
 * forwarded through PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;

using Dz.PixelAlignControl;

using System.Printing;
using System.Windows.Markup;


namespace RenlaNor.Objects
{
    /// <summary>
    /// 矩形框类型。
    /// </summary>
    [TypeConverter(typeof(EnumExTypeConvert<ObjectRectType>))]
    [ValueSerializer(typeof(EnumExValueSerializer<ObjectRectType>))]
    public enum ObjectRectType
    {
        /// <summary>
        /// 矩形体。
        /// </summary>
        [StringEnumDesc(Resource = "ObjectTableName")] Rectangle,
        /// <summary>
        /// 倒圆角矩形体。
        /// </summary>
        [StringEnumDesc(Resource = "ObjectRoundRectangleName")] RoundRectangle,
        /// <summary>
        /// 圆型。
        /// </summary>
        [StringEnumDesc(Resource = "ObjectCircleName")] Circle,
        /// <summary>
        /// 椭圆形。
        /// </summary>
        [StringEnumDesc(Resource = "ObjectEllipseName")] Ellipse
    }


    /// <summary>
    /// 圆形或椭圆形(或矩形体)，作为编排界面的绘图元素之一。
    /// </summary>
    public class ObjectTable : PixelAlignControl, IItemContent, IPropertyChanged, IObjectSize
    {
        static ItemTypeDesc _itemTypeDescRectangle, _itemTypeDescCircle, _itemTypeDescEllipse;
        /// <summary>
        /// Runs once before the type is first used and reads Application.Current.Resources, so an
        /// Application holding these keys must exist by then; a missing key leaves that
        /// descriptor's TypeName null.
        /// </summary>
        static ObjectTable()
        {
            _itemTypeDescRectangle = new ItemTypeDesc
            {
                TypeName = (string)System.Windows.Application.Current.Resources["ObjectTableName"],
                IconFile = @"Images\ObjectRectangle.png"
            };


            _itemTypeDescCircle = new ItemTypeDesc
            {
                TypeName = (string)System.Windows.Application.Current.Resources["ObjectCircleName"],
                IconFile = @"Images\ObjectRectangle.png"
            };


            _itemTypeDescEllipse = new ItemTypeDesc
            {
                TypeName = (string)System.Windows.Application.Current.Resources["ObjectEllipseName"],
                IconFile = @"Images\ObjectRectangle.png"
            };



            // Registered under the name "RectType", so XAML, bindings and styles use that name
            // while the CLR wrapper is RectangleType; the default is Rectangle.
            RectTypeProperty = DependencyProperty.Register("RectType", typeof(ObjectRectType), typeof(ObjectTable),
                                                            new UIPropertyMetadata(ObjectRectType.Rectangle,
                                                            OnVisualValueChanged));
            LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(double), typeof(ObjectTable),
                                                            new UIPropertyMetadata(3.779527559055118,
                                                            OnVisualValueChanged));
            InternalFillProperty = DependencyProperty.Register("InternalFill", typeof(bool), typeof(ObjectTable),
                                                            new UIPropertyMetadata(false,
                                                            OnVisualValueChanged));
            RoundWidthProperty = DependencyProperty.Register("RoundWidth", typeof(double), typeof(ObjectTable),
                                                            new UIPropertyMetadata(7.559055118110236,
                                                            OnVisualValueChanged));
            // Lets a theme style keyed by this type apply by default; the Foreground override
            // makes black the default and sends colour changes through the same callback as the
            // shape properties.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectTable),
                                                                new FrameworkPropertyMetadata(typeof(ObjectTable)));
            Control.ForegroundProperty.OverrideMetadata(typeof(ObjectTable),
                                                        new FrameworkPropertyMetadata(
                                                                System.Windows.Media.Brushes.Black, OnVisualValueChanged));
        }

        public ItemTypeDesc ItemTypeDesc
        {
            get
            {

                // RoundRectangle has no case here, so it and any other value get the rectangle
                // descriptor.
                switch (RectangleType)
                {
                    case ObjectRectType.Circle:
                        return _itemTypeDescCircle;
                    case ObjectRectType.Ellipse:
                        return _itemTypeDescEllipse;

                }

                return _itemTypeDescRectangle;
            }
        }

        public static readonly DependencyProperty RectTypeProperty;
        /// <summary>
        /// 矩形框类型。
        /// </summary>
        [Description("矩形框类型。"), Category("Common"),EditorBrowsable(EditorBrowsableState.Always),Browsable(true)]
        public ObjectRectType RectangleType
        {
            get { return (ObjectRectType)GetValue(RectTypeProperty); }
            set { SetValue(RectTypeProperty, value); }
        }

        public static readonly DependencyProperty LineWidthProperty;
        /// <summary>
        /// 线宽。
        /// </summary>
        [Description("线宽。"),EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Browsable(true)]
        public double LineWidth
        {
            get { return (double)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        public static readonly DependencyProperty InternalFillProperty;
        /// <summary>
        /// 内部填充。
        /// </summary>
        [Description("内部填充。"),EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Browsable(true)]
        public bool InternalFill
        {
            get { return (bool)GetValue(InternalFillProperty); }
            set { SetValue(InternalFillProperty, value); }
        }

        public static readonly DependencyProperty RoundWidthProperty;
        /// <summary>
        /// 圆角宽度。
        /// </summary>
        [Description("圆角宽度。"),Browsable(true),EditorBrowsable(EditorBrowsableState.Always), Category("Common")]
        public double RoundWidth
        {
            get { return (double)GetValue(RoundWidthProperty); }
            set { SetValue(RoundWidthProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event PropertyChangedHandler PropertyChanged;

        public UcPropertyPage CreatePropertyPage()
        {
            return new UcPropTable(this);
        }

        /// <summary>
        /// The base runs first, then PropertyChanged subscribers get the same args for every
        /// dependency property change, not just the four declared here.
        /// </summary>
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Both parameters are outputs: the minimum is the base class's pixel-align helper
        /// converting 1 in each axis, and the preferred size is a fixed square.
        /// </summary>
        public void CalcInitSize(ref System.Windows.Size minSize, ref System.Windows.Size preferSize)
        {
            PixelAlignHelper helper = GetPixelAlignHelper();
            minSize = new Size(helper.PixelToWidth(1), helper.PixelToHeight(1));
            preferSize = new Size(37.79527559055118, 37.79527559055118);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Pen pen = null;
            Brush brush = null;
            Rect rect = new Rect(0, 0, ActualWidth, ActualHeight);
            // Fill instead of stroke when asked, or when the line is at least half the smaller
            // side, since such a stroke would cover the interior; it also stops the inset below
            // from making Width or Height negative, which Rect rejects. Example: 100x40 with
            // LineWidth 20 gives 20 >= 20, so the box is filled; a zero-size box always fills.
            if (InternalFill || LineWidth >= Math.Min(ActualWidth, ActualHeight) / 2)
            {
                brush = Foreground;
            }
            else
            {
                // A WPF pen stroke is centred on the geometry edge, so the rect is inset by half
                // the line width on each side to keep the stroke inside the control: 100x40 with
                // LineWidth 3 becomes X=1.5, Y=1.5, 97x37.
                pen = new Pen(Foreground, LineWidth);
                rect.X += LineWidth / 2;
                rect.Y += LineWidth / 2;
                rect.Width -= LineWidth;
                rect.Height -= LineWidth;
            }

            switch (RectangleType)
            {
                case ObjectRectType.RoundRectangle:
                    // The radius is capped at half the smaller side so opposite corners cannot
                    // overlap: for 97x37, RoundWidth 30 becomes 18.5.
                    double cRoundWidth = Math.Min(RoundWidth, Math.Min(rect.Width, rect.Height) / 2);
                    drawingContext.DrawRoundedRectangle(brush, pen, rect, cRoundWidth, cRoundWidth);
                    break;
                case ObjectRectType.Circle:
                    // Uses the smaller side, so 97x37 gives a radius 18.5 circle at the centre
                    // with the extra width left empty.
                    double cRadius = Math.Min(rect.Width, rect.Height) / 2;
                    drawingContext.DrawEllipse(brush, pen, rect.Center(), cRadius, cRadius);
                    break;
                case ObjectRectType.Ellipse:
                    drawingContext.DrawEllipse(brush, pen, rect.Center(), rect.Width / 2, rect.Height / 2);
                    break;
                // Rectangle and any value without its own case draw a plain rectangle.
                default:
                    drawingContext.DrawRectangle(brush, pen, rect);
                    break;
            }
        }
    }
}
