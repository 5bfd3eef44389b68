// Stands in for the maker's outside library Gma.QrCodeNet.Encoding (Windows.WPF), which can't be had.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Gma.QrCodeNet.Encoding.Windows.Render;
using ZXing;
using ZXing.QrCode.Internal;

namespace Gma.QrCodeNet.Encoding.Windows.WPF
{
	/// <summary>
	/// A QR code drawn in whole printer pixels: every module matrixModuleSize pixels square, as
	/// many as the control's size allows, with the quiet zone round it.
	/// </summary>
	public class QrCodeImgControl : Dz.PixelAlignControl.PixelAlignControl
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
			typeof(string), typeof(QrCodeImgControl), new UIPropertyMetadata("1234567890", OnCodeValueChanged));
		public static readonly DependencyProperty QuietZoneModuleProperty = DependencyProperty.Register("QuietZoneModule",
			typeof(QuietZoneModules), typeof(QrCodeImgControl), new UIPropertyMetadata(QuietZoneModules.Two, OnCodeValueChanged));
		public static readonly DependencyProperty ErrorCorrectLevelProperty = DependencyProperty.Register("ErrorCorrectLevel",
			typeof(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel), typeof(QrCodeImgControl),
			new UIPropertyMetadata(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.M, OnCodeValueChanged));

		static QrCodeImgControl()
		{
			ForegroundProperty.OverrideMetadata(typeof(QrCodeImgControl), new FrameworkPropertyMetadata(Brushes.Black, OnVisualValueChanged));
		}

		public QrCodeImgControl()
		{
			Encode();
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		public QuietZoneModules QuietZoneModule
		{
			get { return (QuietZoneModules)GetValue(QuietZoneModuleProperty); }
			set { SetValue(QuietZoneModuleProperty, value); }
		}
		public Gma.QrCodeNet.Encoding.ErrorCorrectionLevel ErrorCorrectLevel
		{
			get { return (Gma.QrCodeNet.Encoding.ErrorCorrectionLevel)GetValue(ErrorCorrectLevelProperty); }
			set { SetValue(ErrorCorrectLevelProperty, value); }
		}

		/// <summary>
		/// False when Text doesn't fit in a QR code.
		/// </summary>
		public bool Valid { get; private set; }
		/// <summary>
		/// Width of the symbol in modules, quiet zone included.
		/// </summary>
		public int MatrixWidth { get; private set; }

		private ByteMatrix matrix;
		protected int matrixModuleSize;

		private static void OnCodeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((QrCodeImgControl)d).Encode();
			OnVisualValueChanged(d, e);
		}

		private void Encode()
		{
			string text = Text ?? string.Empty;
			var hints = new Dictionary<EncodeHintType, object>();
			if (text.Any(c => c > 0xff))
				hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
			var level = new[] { ZXing.QrCode.Internal.ErrorCorrectionLevel.L, ZXing.QrCode.Internal.ErrorCorrectionLevel.M,
				ZXing.QrCode.Internal.ErrorCorrectionLevel.Q, ZXing.QrCode.Internal.ErrorCorrectionLevel.H }[(int)ErrorCorrectLevel];
			try
			{
				matrix = Encoder.encode(text, level, hints).Matrix;
				Valid = true;
			}
			catch (Exception)
			{
				matrix = null;
				Valid = false;
			}
			MatrixWidth = matrix == null ? 0 : matrix.Width + 2 * (int)QuietZoneModule;
			CalcShownPixels();
		}

		private void CalcShownPixels()
		{
			var helper = GetPixelAlignHelper();
			int pixels = (int)Math.Min(ActualWidth / helper.PixelToWidth(1), ActualHeight / helper.PixelToHeight(1));
			matrixModuleSize = MatrixWidth > 0 ? Math.Max(1, pixels / MatrixWidth) : 0;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			CalcShownPixels();
			if (!Valid)
				return;
			var helper = GetPixelAlignHelper();
			double moduleWidth = helper.PixelToWidth(matrixModuleSize);
			double moduleHeight = helper.PixelToHeight(matrixModuleSize);
			int quiet = (int)QuietZoneModule;
			DrawModules(drawingContext, (x, y) => matrix[x, y] == 1, matrix.Width, matrix.Height, quiet, quiet, moduleWidth, moduleHeight);
		}
	}
}
