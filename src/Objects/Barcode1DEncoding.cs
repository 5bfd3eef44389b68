/*
 * Wraps a 1D barcode control as a label item. ApplyShownData pushes text into the base control.
 * CalcInitSize derives minimum and preferred sizes from the rendered bar widths plus any readable
 * text. Underline and strikethrough flags flow through a shared FontStyleHelper into
 * TextDecorations. Every dependency-property change except Text is forwarded to PropertyChanged
 * subscribers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Dz.Barcode1D.Encoding.Windows.WPF;
using Dz.Barcode1D.Encoding;
using Dz.PixelAlignControl;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 1D 编码控件。
	/// </summary>
	public class Barcode1DEncoding : Barcode1DControl, IItemData, IPropertyChanged, IFontStyle
	{
		/// <summary>
		/// Created in the constructor, it holds the bold, italic, underline and strikethrough state
		/// that the font properties and change callbacks read and write; the font properties below
		/// dereference it directly.
		/// </summary>
		protected FontStyleHelper fontStyleHelper;

		/// <summary>
		/// 有下划线。
		/// </summary>
		public static readonly DependencyProperty UnderlineProperty = DependencyProperty.Register("Underline",
			typeof(bool), typeof(Barcode1DEncoding),
			new UIPropertyMetadata(false, OnUnderlineChanged));
		/// <summary>
		/// 有删除线。
		/// </summary>
		public static readonly DependencyProperty StrikethroughProperty = DependencyProperty.Register("Strikethrough",
			typeof(bool), typeof(Barcode1DEncoding),
			new UIPropertyMetadata(false, OnStrikethroughChanged));

		/// <summary>
		/// Shared by every instance and filled at type initialization from the application
		/// resources, so Application.Current must exist when the type is first used.
		/// </summary>
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc
		{
			TypeName = (string)(Application.Current.Resources["ObjectBarcode1DName"]),
			IconFile = "Images\\ObjectBarcode1D.png"
		};
		public new ItemTypeDesc ItemTypeDesc { get { return _itemTypeDesc; } }
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		[Description("对象数据。")]
		public DataProperty ItemData
		{
			get { return (DataProperty)GetValue(DataProperty.ItemDataProperty); }
			// Assigning null clears the local value, so the property falls back to its registered
			// default instead of holding a local null.
			set { if (value == null) ClearValue(DataProperty.ItemDataProperty); else SetValue(DataProperty.ItemDataProperty, value); }
		}

		/// <summary>
		/// Bold and italic have no storage of their own here; they forward to the helper and are
		/// hidden from designer serialization.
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
		/// 有下划线。
		/// </summary>
		[Category("Text"), Description("下划线")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public bool Underline
		{
			get { return (bool)GetValue(UnderlineProperty); }
			set { SetValue(UnderlineProperty, value); }
		}
		/// <summary>
		/// 有删除线。
		/// </summary>
		[Category("Text"), Description("删除线")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public bool Strikethrough
		{
			get { return (bool)GetValue(StrikethroughProperty); }
			set { SetValue(StrikethroughProperty, value); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		#region 构造
		public Barcode1DEncoding()
		{
			fontStyleHelper = new FontStyleHelper(this);
			if (ItemData == null)
				ClearValue(DataProperty.ItemDataProperty);
		}
		#endregion

		public UcPropertyPage CreatePropertyPage()
		{
			return new UcPropBarcode1D(this);
		}
		public void ApplyShownData(string shownData, ref Size? preferSize)
		{
			// Returns early on equal text; preferSize is never read or changed by this method.
			if (Text == shownData)
				return;
			Text = shownData;
		}
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			// Leaves both sizes exactly as passed in when the barcode is invalid or has no shown
			// width.
			if (!Valid || barShownTotalWidth <= 0)
				return;
			var helper = GetPixelAlignHelper();
			double bw = helper.PixelToWidth(barShownTotalWidth);
			if (barShownWidths[0] == 1)		// first bar is blank, then double it!
				bw *= 2;
			double bwMin = helper.PixelToWidth(barShownMinWidth);
			// With readable text, the text height is at least 1.5 mm and the bar height at least 2
			// mm, and the minimum height stacks bar, margin and text. For example, a text height
			// of 10 gives a minimum height of 10 + margin + 10 and a preferred height of 20 +
			// margin + 10. The preferred width is the larger of the bar width and 1.5 times the
			// text width.
			if (ReadableTextPosition != ReadableTextPosition.None
				&& !string.IsNullOrEmpty(ReadableText))
			{
				var ft = GetFormattedText(FontSize);
				double tw = ft.Width;
				double th = Math.Max(5.669291338582677, ft.Height);		// 5.669291338582677 = 1.5 mm
				double bh = Math.Max(7.559055118110236, th);
				// 当有可读文本区域时，条码最小高度约束为 7.559055118110236（=2.0 mm），可读文本最小高度为 5.669291338582677；
				minSize = new Size(Math.Max(bwMin, tw), bh
					+ BarcodeTextMargin + th);
				preferSize = new Size(
					Math.Max(bw, tw * 1.50),		// sometimes text width > bar width
					Math.Max(7.559055118110236, 2 * th)
					+ BarcodeTextMargin + th);
			}
			else
			{
				// 当没有可读文本时，MinBarHeight（对象最小高度）约束为 7.559055118110236（=2.0 mm）；
				minSize = new Size(bwMin, 7.559055118110236);
				// Without text, the preferred height is a third of the bar width but not below 2
				// mm; for example, a bar width of 90 gives 30.
				preferSize = new Size(bw, Math.Max(7.559055118110236, bw / 3));
			}
		}

		protected static void OnUnderlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Updates the helper first so TextDecorations is rebuilt from both flags together,
			// then redraws; the strikethrough callback below follows the same order.
			var me = d as Barcode1DEncoding;
			me.fontStyleHelper.Underline = (bool)e.NewValue;
			me.TextDecorations = me.fontStyleHelper.TextDecorations;
			me.InvalidateVisual();
		}

		protected static void OnStrikethroughChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = d as Barcode1DEncoding;
			me.fontStyleHelper.Strikethrough = (bool)e.NewValue;
			me.TextDecorations = me.fontStyleHelper.TextDecorations;
			me.InvalidateVisual();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			// Text changes are never forwarded, and nothing is raised when there are no
			// subscribers.
			if (PropertyChanged == null || e.Property.Equals(TextProperty))
				return;
			PropertyChanged(this, e);
		}
	}
}
