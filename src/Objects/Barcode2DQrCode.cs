/*
 * Wraps a QR code control as a label item, copying shown data into Text and sizing itself from the
 * matrix width and module size. Every dependency-property change other than Text is forwarded to
 * PropertyChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Gma.QrCodeNet.Encoding.Windows.WPF;
using Dz.PixelAlignControl;

namespace RenlaNor.Objects
{
	/// <summary>
	/// QR码。
	/// </summary>
	public class Barcode2DQrCode : QrCodeImgControl, IItemData, IPropertyChanged
	{
		public new ItemTypeDesc ItemTypeDesc { get { return _itemTypeDesc; } }
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc
		{
			TypeName = (string)(Application.Current.Resources["ObjectBarcode2DName"]),
			IconFile = "Images\\ObjectBarcode2D.png"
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
			return new UcPropQrCode(this);
		}
		public void ApplyShownData(string shownData, ref Size? preferSize)
		{
			if (Text == shownData)
				return;
			Text = shownData;
		}
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			// Nothing is computed while the code is invalid or the module size is not positive.
			if (!Valid || matrixModuleSize <= 0)
				return;
			var helper = GetPixelAlignHelper();
			// 目前 QRCode 规定最小矩阵宽度是 21
			double matrixSide = helper.PixelToWidth(MatrixWidth);
			// The minimum is a square one pixel per module across the matrix.
			minSize = new Size(matrixSide, matrixSide);
			// Module sizes below 5 are raised to 5, so a module size of 3 makes the preferred side
			// five times the minimum side.
			int module = Math.Max(5, matrixModuleSize);
			preferSize = new Size(module * matrixSide, module * matrixSide);
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			if (PropertyChanged == null || e.Property.Equals(TextProperty))
				return;
			PropertyChanged(this, e);
		}
	}
}
