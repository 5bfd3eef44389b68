/*
 * Draws a solid horizontal or vertical bar as a label item by filling its whole area with
 * Foreground. CalcInitSize picks the orientation from the size it is handed, and every
 * dependency-property change is forwarded to PropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dz.PixelAlignControl;
using System.ComponentModel;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 竖线或横线。
	/// </summary>
	public class ObjectLine : PixelAlignControl, IItemContent, IPropertyChanged
	{
		static ObjectLine()
		{
			// 弃用内部资源式静态定义方式，改用代码构造方式，
			// 以关闭应用程序时避免引起 System.ComponentModel.Win32Exception 异常。
			// 此异常只是关闭浪费时间，功能并没受影响。
			_itemTypeDesc = new ItemTypeDesc
			{
				TypeName = (string)(Application.Current.Resources["ObjectLineName"]),
				IconFile = "Images\\ObjectLine.png"
			};

			// Override Dependency Properties
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectLine),
				new FrameworkPropertyMetadata(typeof(ObjectLine)));
			Control.ForegroundProperty.OverrideMetadata(typeof(ObjectLine),
				new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, OnVisualValueChanged));
		}

		private static ItemTypeDesc _itemTypeDesc;
		public new ItemTypeDesc ItemTypeDesc { get { return _itemTypeDesc; } }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		public UcPropertyPage CreatePropertyPage()
		{
			// This item has no property page, so callers receive null.
			return null;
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
			// The incoming preferred size acts as an orientation hint: 10 by 50 becomes a vertical
			// line, while 0 by 50 fails the width check and becomes horizontal. Either way the
			// minimum is one pixel each way.
			if (preferSize.Width > 0.001 && preferSize.Height > preferSize.Width)
			{	// 竖线
				minSize = new Size(helper.PixelToWidth(1), helper.PixelToHeight(1));
				preferSize = new Size(3.779527559055118, 75.59055118110236);		// 1 mm x 20 mm
			}
			else
			{	// 横线
				minSize = new Size(helper.PixelToWidth(1), helper.PixelToHeight(1));
				preferSize = new Size(75.59055118110236, 3.779527559055118);		// 20 mm x 1 mm
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			// Fills the whole area with no outline, so the line's thickness is the control's own
			// width or height.
			drawingContext.DrawRectangle(Foreground, null,
				new Rect(0, 0, ActualWidth, ActualHeight));
		}
	}
}
