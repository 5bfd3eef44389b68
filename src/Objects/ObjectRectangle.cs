/*
 * Draws a rectangle, rounded rectangle, circle or ellipse as a label item, chosen by
 * RectangleType, which also selects the type description reported by ItemTypeDesc. Line width,
 * fill and corner radius are dependency properties that trigger a visual refresh. OnRender decides
 * between filling and stroking, insets the stroke so it stays inside the bounds, and clamps radii
 * to the available space. Every dependency-property change is forwarded to PropertyChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dz.PixelAlignControl;
using System.ComponentModel;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 矩形框。
	/// </summary>
	public class ObjectRectangle : PixelAlignControl, IItemContent, IPropertyChanged
	{
		static ObjectRectangle()
		{
			// 弃用内部资源式静态定义方式，改用代码构造方式，
			// 以关闭应用程序时避免引起 System.ComponentModel.Win32Exception 异常。
			// 此异常只是关闭浪费时间，功能并没受影响。
			_itemTypeDescRectangle = new ItemTypeDesc
			{
				TypeName = (string)(Application.Current.Resources["ObjectRectangleName"]),
				IconFile = "Images\\ObjectRectangle.png"
			};

			// The three descriptions differ only in name and share one icon.
			_itemTypeDescCircle = new ItemTypeDesc
			{
				TypeName = (string)(Application.Current.Resources["ObjectCircleName"]),
				IconFile = "Images\\ObjectRectangle.png"
			};

			_itemTypeDescEllipse = new ItemTypeDesc
			{
				TypeName = (string)(Application.Current.Resources["ObjectEllipseName"]),
				IconFile = "Images\\ObjectRectangle.png"
			};

			// Dependency Properties
			RectTypeProperty = DependencyProperty.Register("RectType", typeof(ObjectRectType), typeof(ObjectRectangle),
				new UIPropertyMetadata(ObjectRectType.Rectangle, OnVisualValueChanged));
			LineWidthProperty = DependencyProperty.Register("LineWidth",
				typeof(double), typeof(ObjectRectangle),
				new UIPropertyMetadata(3.779527559055118, OnVisualValueChanged));		// 1 mm
			InternalFillProperty = DependencyProperty.Register("InternalFill",
				typeof(bool), typeof(ObjectRectangle),
				new UIPropertyMetadata(false, OnVisualValueChanged));
			RoundWidthProperty = DependencyProperty.Register("RoundWidth",
				typeof(double), typeof(ObjectRectangle),
				new UIPropertyMetadata(7.559055118110236, OnVisualValueChanged));		// 2 mm

			// Override Dependency Properties
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectRectangle),
				new FrameworkPropertyMetadata(typeof(ObjectRectangle)));
			Control.ForegroundProperty.OverrideMetadata(typeof(ObjectRectangle),
				new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, OnVisualValueChanged));
		}

		private static ItemTypeDesc _itemTypeDescRectangle;
		private static ItemTypeDesc _itemTypeDescCircle;
		private static ItemTypeDesc _itemTypeDescEllipse;
		public new ItemTypeDesc ItemTypeDesc
		{
			get
			{
				// RoundRectangle and any other value report the rectangle description.
				switch (RectangleType)
				{
					case ObjectRectType.Circle:
						return _itemTypeDescCircle;
					case ObjectRectType.Ellipse:
						return _itemTypeDescEllipse;
					default:
						return _itemTypeDescRectangle;
				}
			}
		}

		public static readonly DependencyProperty RectTypeProperty;
		public static readonly DependencyProperty LineWidthProperty;
		public static readonly DependencyProperty InternalFillProperty;
		public static readonly DependencyProperty RoundWidthProperty;

		/// <summary>
		/// 矩形框类型。
		/// </summary>
		[Category("Common"), Description("矩形框类型。")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public ObjectRectType RectangleType
		{
			get { return (ObjectRectType)GetValue(RectTypeProperty); }
			set { SetValue(RectTypeProperty, value); }
		}
		/// <summary>
		/// 线宽。
		/// </summary>
		[Category("Common"), Description("线宽。")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public double LineWidth
		{
			get { return (double)GetValue(LineWidthProperty); }
			set { SetValue(LineWidthProperty, value); }
		}
		/// <summary>
		/// 内部填充。
		/// </summary>
		[Category("Common"), Description("内部填充。")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public bool InternalFill
		{
			get { return (bool)GetValue(InternalFillProperty); }
			set { SetValue(InternalFillProperty, value); }
		}
		/// <summary>
		/// 圆角宽度。
		/// </summary>
		[Category("Common"), Description("圆角宽度。")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public double RoundWidth
		{
			get { return (double)GetValue(RoundWidthProperty); }
			set { SetValue(RoundWidthProperty, value); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		public UcPropertyPage CreatePropertyPage()
		{
			return new UcPropRectangle(this);
		}
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			var helper = GetPixelAlignHelper();
			minSize = new Size(helper.PixelToWidth(1), helper.PixelToHeight(1));
			// Preferred is a 10 mm square regardless of the incoming preferSize, and the minimum
			// is one pixel each way.
			preferSize = new Size(37.79527559055118, 37.79527559055118);		// 10 mm
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			Pen pen = null;
			Brush brush = null;
			var rc = new Rect(0, 0, ActualWidth, ActualHeight);
			// Draws filled when InternalFill is set or when the stroke would reach the centre; a
			// 20 by 10 control with LineWidth 5 meets 5 >= 5 and is filled.
			if (InternalFill == true
				|| LineWidth >= Math.Min(ActualWidth, ActualHeight) / 2)
			{
				brush = Foreground;
			}
			else
			{
				// The pen is centred on the path, so the rectangle is inset by half the line width
				// per side; 40 by 40 with width 4 becomes (2, 2, 36, 36).
				pen = new Pen(Foreground, LineWidth);
				// 修整矩形大小，线宽约束在矩形内部
				rc.X += LineWidth / 2;
				rc.Y += LineWidth / 2;
				rc.Width -= LineWidth;
				rc.Height -= LineWidth;
			}
			switch (RectangleType)
			{
				case ObjectRectType.RoundRectangle:
					// The corner radius is clamped to half the smaller side; for example,
					// RoundWidth 7.56 on a 36 by 10 area gives 5.
					double radius = Math.Min(RoundWidth, Math.Min(rc.Width, rc.Height) / 2);
					drawingContext.DrawRoundedRectangle(brush, pen, rc, radius, radius);
					break;
				case ObjectRectType.Circle:
					// A circle uses half the smaller side as its radius, centred in the area, so a
					// non-square control leaves empty space along its longer side.
					radius = Math.Min(rc.Width, rc.Height) / 2;
					drawingContext.DrawEllipse(brush, pen, rc.Center(), radius, radius);
					break;
				case ObjectRectType.Ellipse:
					// An ellipse fills the area using half its width and half its height as radii.
					drawingContext.DrawEllipse(brush, pen, rc.Center(), rc.Width / 2, rc.Height / 2);
					break;
				default:
					drawingContext.DrawRectangle(brush, pen, rc);
					break;
			}
		}
	}
}
