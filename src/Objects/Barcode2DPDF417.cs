/*
 * Wraps a PDF417 control as a label item, passing shown data into Text and sizing itself from the
 * matrix dimensions. All dependency-property changes except Text go to PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Dz.PDF417Net.Encoding.Windows.WPF;
using Dz.PixelAlignControl;

namespace RenlaNor.Objects
{
	/// <summary>
	/// PDF417 条码。
	/// </summary>
	public class Barcode2DPDF417 : PDF417Control, IItemData, IPropertyChanged
	{
		public new ItemTypeDesc ItemTypeDesc { get { return _itemTypeDesc; } }
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc
		{
			TypeName = (string)(Application.Current.Resources["ObjectPDF417Name"]),
			IconFile = "Images\\ObjectPDF417.png"
		};

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		[Description("对象数据。")]
		public DataProperty ItemData
		{
			get { return (DataProperty)GetValue(DataProperty.ItemDataProperty); }
			set { if (value == null) ClearValue(DataProperty.ItemDataProperty); else SetValue(DataProperty.ItemDataProperty, value); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		public UcPropertyPage CreatePropertyPage()
		{
			return new UcPropPDF417(this);
		}
		public void ApplyShownData(string shownData, ref Size? preferSize)
		{
			if (Text == shownData)
				return;
			Text = shownData;
		}
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			// Sizes stay unchanged while the symbol is invalid or has no horizontal pixel size.
			if (!Valid || barHorizontalPixels <= 0)
				return;
			var helper = GetPixelAlignHelper();
			// The minimum is one pixel per column and three per row; for 30 columns and 10 rows
			// that is 30 by 30 pixels, converted through the pixel-align helper.
			minSize = new Size(helper.PixelToWidth(MatrixCols), helper.PixelToHeight(3 * MatrixRows));
			// A bar width of 3 pixels or less is raised to a 3 by 9 pixel module for the preferred
			// size. Otherwise the current bar pixel sizes are kept; for example, 4 by 12 on 30 by
			// 10 gives 120 by 120 pixels.
			if (barHorizontalPixels <= 3)
				preferSize = new Size(helper.PixelToWidth(3 * MatrixCols), helper.PixelToHeight(9 * MatrixRows));
			else
				preferSize = new Size(helper.PixelToWidth(barHorizontalPixels * MatrixCols), helper.PixelToHeight(barVerticalPixels * MatrixRows));
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			if (PropertyChanged == null || e.Property.Equals(TextProperty))
				return;
			PropertyChanged(this, e);
		}
	}
}
