// Stands in for the maker's outside library Dz.PDF417Net.Encoding (Windows.WPF), which can't be had.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ZXing;
using ZXing.Common;
using ZXing.PDF417;
using ZXing.PDF417.Internal;

namespace Dz.PDF417Net.Encoding.Windows.WPF
{
	/// <summary>
	/// A PDF417 symbol drawn in whole printer pixels: every module barHorizontalPixels wide and
	/// every row barVerticalPixels high, as many as the control's size allows.
	/// </summary>
	public class PDF417Control : Dz.PixelAlignControl.PixelAlignControl
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
			typeof(string), typeof(PDF417Control), new UIPropertyMetadata("1234567890", OnCodeValueChanged));
		public static readonly DependencyProperty CodeEncodeModeProperty = DependencyProperty.Register("CodeEncodeMode",
			typeof(CodeEncodingMode), typeof(PDF417Control), new UIPropertyMetadata(CodeEncodingMode.Auto, OnCodeValueChanged));
		public static readonly DependencyProperty ErrorCorrectLevelProperty = DependencyProperty.Register("ErrorCorrectLevel",
			typeof(ErrorCorrectionLevel), typeof(PDF417Control), new UIPropertyMetadata(ErrorCorrectionLevel.Level2, OnCodeValueChanged));

		static PDF417Control()
		{
			ForegroundProperty.OverrideMetadata(typeof(PDF417Control), new FrameworkPropertyMetadata(Brushes.Black, OnVisualValueChanged));
		}

		public PDF417Control()
		{
			Encode();
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		public CodeEncodingMode CodeEncodeMode
		{
			get { return (CodeEncodingMode)GetValue(CodeEncodeModeProperty); }
			set { SetValue(CodeEncodeModeProperty, value); }
		}
		public ErrorCorrectionLevel ErrorCorrectLevel
		{
			get { return (ErrorCorrectionLevel)GetValue(ErrorCorrectLevelProperty); }
			set { SetValue(ErrorCorrectLevelProperty, value); }
		}

		/// <summary>
		/// False when Text can't be encoded with the chosen mode.
		/// </summary>
		public bool Valid { get; private set; }
		/// <summary>
		/// Width of the symbol in modules.
		/// </summary>
		public int MatrixCols { get; private set; }
		/// <summary>
		/// Number of rows of the symbol.
		/// </summary>
		public int MatrixRows { get; private set; }

		private BitMatrix matrix;
		protected int barHorizontalPixels;
		protected int barVerticalPixels;

		private static void OnCodeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PDF417Control)d).Encode();
			OnVisualValueChanged(d, e);
		}

		private void Encode()
		{
			string text = Text ?? string.Empty;
			var hints = new Dictionary<EncodeHintType, object>
			{
				{ EncodeHintType.MARGIN, 0 },
				{ EncodeHintType.PDF417_ASPECT_RATIO, PDF417AspectRatio.A1 },	// one matrix line a row
				{ EncodeHintType.ERROR_CORRECTION, (PDF417ErrorCorrectionLevel)ErrorCorrectLevel },
				{ EncodeHintType.PDF417_COMPACTION, CodeEncodeMode == CodeEncodingMode.Text ? Compaction.TEXT
					: CodeEncodeMode == CodeEncodingMode.Byte ? Compaction.BYTE
					: CodeEncodeMode == CodeEncodingMode.Numeric ? Compaction.NUMERIC : Compaction.AUTO }
			};
			if (text.Any(c => c > 0xff))
				hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
			try
			{
				matrix = new PDF417Writer().encode(text, BarcodeFormat.PDF_417, 0, 0, hints);
				// The writer turns a symbol taller than wide by a quarter turn clockwise; the
				// start pattern's white ninth module tells the upright one.
				if (matrix.Height > 8 && matrix[8, 0])
					matrix = Unrotate(matrix);
				Valid = true;
			}
			catch (Exception)
			{
				matrix = null;
				Valid = false;
			}
			MatrixCols = matrix == null ? 0 : matrix.Width;
			MatrixRows = matrix == null ? 0 : matrix.Height;
			CalcShownPixels();
		}

		private static BitMatrix Unrotate(BitMatrix rotated)
		{
			var upright = new BitMatrix(rotated.Height, rotated.Width);
			for (int y = 0; y < rotated.Height; y++)
				for (int x = 0; x < rotated.Width; x++)
					if (rotated[x, y])
						upright[rotated.Height - 1 - y, x] = true;
			return upright;
		}

		private void CalcShownPixels()
		{
			var helper = GetPixelAlignHelper();
			int width = (int)(ActualWidth / helper.PixelToWidth(1));
			int height = (int)(ActualHeight / helper.PixelToHeight(1));
			barHorizontalPixels = MatrixCols > 0 ? Math.Max(1, width / MatrixCols) : 0;
			barVerticalPixels = MatrixRows > 0 ? Math.Max(1, height / MatrixRows) : 0;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			CalcShownPixels();
			if (!Valid)
				return;
			var helper = GetPixelAlignHelper();
			double moduleWidth = helper.PixelToWidth(barHorizontalPixels);
			double rowHeight = helper.PixelToHeight(barVerticalPixels);
			DrawModules(drawingContext, (x, y) => matrix[x, y], MatrixCols, MatrixRows, 0, 0, moduleWidth, rowHeight);
		}
	}
}
