// Stands in for the maker's outside library Dz (Dz.Barcode1D.Encoding.Windows.WPF), which can't be had.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ZXing;
using ZXing.OneD;

namespace Dz.Barcode1D.Encoding.Windows.WPF
{
	/// <summary>
	/// A 1D barcode (Code 39, Interleaved 2 of 5, Codabar, Code 128) drawn in whole printer pixels,
	/// every module the same number of pixels wide, with its readable text above or below.
	/// </summary>
	public class Barcode1DControl : Dz.PixelAlignControl.PixelAlignControl
	{
		private const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
		private const string CodabarChars = "0123456789-$:/.+ABCD";

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
			typeof(string), typeof(Barcode1DControl), new UIPropertyMetadata("1234567890", OnCodeValueChanged));
		public static readonly DependencyProperty CodeEncodeTypeProperty = DependencyProperty.Register("CodeEncodeType",
			typeof(CodeEncodingType), typeof(Barcode1DControl), new UIPropertyMetadata(CodeEncodingType.Code128, OnCodeValueChanged));
		public static readonly DependencyProperty VerifyCharTypeProperty = DependencyProperty.Register("VerifyCharType",
			typeof(VerifyCharType), typeof(Barcode1DControl), new UIPropertyMetadata(VerifyCharType.None, OnCodeValueChanged));
		public static readonly DependencyProperty ShowStartStopCharProperty = DependencyProperty.Register("ShowStartStopChar",
			typeof(bool), typeof(Barcode1DControl), new UIPropertyMetadata(false, OnCodeValueChanged));
		public static readonly DependencyProperty CodabarLeadingCharProperty = DependencyProperty.Register("CodabarLeadingChar",
			typeof(CodabarLeadingChar), typeof(Barcode1DControl), new UIPropertyMetadata(CodabarLeadingChar.A, OnCodeValueChanged));
		public static readonly DependencyProperty CodabarTailingCharProperty = DependencyProperty.Register("CodabarTailingChar",
			typeof(CodabarLeadingChar), typeof(Barcode1DControl), new UIPropertyMetadata(CodabarLeadingChar.A, OnCodeValueChanged));
		public static readonly DependencyProperty Code128CodeSetProperty = DependencyProperty.Register("Code128CodeSet",
			typeof(Code128CodeSet), typeof(Barcode1DControl), new UIPropertyMetadata(Code128CodeSet.Auto, OnCodeValueChanged));
		public static readonly DependencyProperty ReadableTextPositionProperty = DependencyProperty.Register("ReadableTextPosition",
			typeof(ReadableTextPosition), typeof(Barcode1DControl), new UIPropertyMetadata(ReadableTextPosition.Bottom, OnVisualValueChanged));
		public static readonly DependencyProperty BarcodeTextMarginProperty = DependencyProperty.Register("BarcodeTextMargin",
			typeof(double), typeof(Barcode1DControl), new UIPropertyMetadata(0.0, OnVisualValueChanged));

		static Barcode1DControl()
		{
			ForegroundProperty.OverrideMetadata(typeof(Barcode1DControl), new FrameworkPropertyMetadata(Brushes.Black, OnVisualValueChanged));
			FontFamilyProperty.OverrideMetadata(typeof(Barcode1DControl), new FrameworkPropertyMetadata(OnVisualValueChanged));
			FontSizeProperty.OverrideMetadata(typeof(Barcode1DControl), new FrameworkPropertyMetadata(OnVisualValueChanged));
			FontStyleProperty.OverrideMetadata(typeof(Barcode1DControl), new FrameworkPropertyMetadata(OnVisualValueChanged));
			FontWeightProperty.OverrideMetadata(typeof(Barcode1DControl), new FrameworkPropertyMetadata(OnVisualValueChanged));
		}

		public Barcode1DControl()
		{
			Encode();
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		public CodeEncodingType CodeEncodeType
		{
			get { return (CodeEncodingType)GetValue(CodeEncodeTypeProperty); }
			set { SetValue(CodeEncodeTypeProperty, value); }
		}
		public VerifyCharType VerifyCharType
		{
			get { return (VerifyCharType)GetValue(VerifyCharTypeProperty); }
			set { SetValue(VerifyCharTypeProperty, value); }
		}
		public bool ShowStartStopChar
		{
			get { return (bool)GetValue(ShowStartStopCharProperty); }
			set { SetValue(ShowStartStopCharProperty, value); }
		}
		public CodabarLeadingChar CodabarLeadingChar
		{
			get { return (CodabarLeadingChar)GetValue(CodabarLeadingCharProperty); }
			set { SetValue(CodabarLeadingCharProperty, value); }
		}
		public CodabarLeadingChar CodabarTailingChar
		{
			get { return (CodabarLeadingChar)GetValue(CodabarTailingCharProperty); }
			set { SetValue(CodabarTailingCharProperty, value); }
		}
		public Code128CodeSet Code128CodeSet
		{
			get { return (Code128CodeSet)GetValue(Code128CodeSetProperty); }
			set { SetValue(Code128CodeSetProperty, value); }
		}
		public ReadableTextPosition ReadableTextPosition
		{
			get { return (ReadableTextPosition)GetValue(ReadableTextPositionProperty); }
			set { SetValue(ReadableTextPositionProperty, value); }
		}
		/// <summary>
		/// Gap between the bars and the readable text, in WPF units.
		/// </summary>
		public double BarcodeTextMargin
		{
			get { return (double)GetValue(BarcodeTextMarginProperty); }
			set { SetValue(BarcodeTextMarginProperty, value); }
		}
		/// <summary>
		/// Set by the owner from its own underline and strikethrough, so it is not written with it.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TextDecorationCollection TextDecorations { get; set; }

		/// <summary>
		/// False when the symbology can't encode Text.
		/// </summary>
		public bool Valid { get; private set; }
		/// <summary>
		/// The text shown with the bars: Text with its check character and, if asked, its start
		/// and stop characters.
		/// </summary>
		public string ReadableText { get; private set; }

		/// <summary>
		/// Modules of the encoded symbol, true for a bar.
		/// </summary>
		private bool[] modules;
		/// <summary>
		/// Widths in printer pixels of the bars and spaces as shown, starting with a bar.
		/// </summary>
		protected int[] barShownWidths;
		/// <summary>
		/// Width in printer pixels of the symbol as shown.
		/// </summary>
		protected int barShownTotalWidth;
		/// <summary>
		/// Width in printer pixels of the symbol at one pixel a module.
		/// </summary>
		protected int barShownMinWidth;

		private static void OnCodeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Barcode1DControl)d).Encode();
			OnVisualValueChanged(d, e);
		}

		private void Encode()
		{
			string text = Text ?? string.Empty;
			string shown = text;
			try
			{
				switch (CodeEncodeType)
				{
				case CodeEncodingType.Code39:
					if (VerifyCharType == VerifyCharType.Mod43)
						text += Code39Check(text);
					modules = new Code39Writer().encode(text);
					shown = ShowStartStopChar ? "*" + text + "*" : text;
					break;
				case CodeEncodingType.Interleaved2Of5:
					if (VerifyCharType == VerifyCharType.Mod10)
						text += Mod10Check(text);
					modules = new ITFWriter().encode(text);
					shown = text;
					break;
				case CodeEncodingType.Codabar:
					string start = CodabarLeadingChar.ToString(), stop = CodabarTailingChar.ToString();
					if (VerifyCharType == VerifyCharType.Mod16)
						text += CodabarCheck(start + text + stop);
					modules = new CodaBarWriter().encode(start + text + stop);
					shown = ShowStartStopChar ? start + text + stop : text;
					break;
				default:
					var hints = new Dictionary<EncodeHintType, object>();
					if (Code128CodeSet != Code128CodeSet.Auto)
						hints[EncodeHintType.FORCE_CODE_SET] = Code128CodeSet.ToString();
					modules = new Code128Writer().encode(text, hints);
					break;
				}
				Valid = modules.Length > 0;
			}
			catch (Exception)
			{
				// The symbology refuses the text.
				modules = new bool[0];
				Valid = false;
			}
			ReadableText = Valid ? shown : text;
			CalcShownWidths();
		}

		private static char Code39Check(string text)
		{
			int sum = 0;
			foreach (char c in text)
			{
				int value = Code39Chars.IndexOf(c);
				if (value < 0)
					throw new ArgumentException("Invalid Code 39 character: " + c);
				sum += value;
			}
			return Code39Chars[sum % 43];
		}

		private static char Mod10Check(string text)
		{
			int sum = 0, weight = 3;
			for (int i = text.Length - 1; i >= 0; i--, weight = 4 - weight)
			{
				if (text[i] < '0' || text[i] > '9')
					throw new ArgumentException("Invalid digit: " + text[i]);
				sum += (text[i] - '0') * weight;
			}
			return (char)('0' + (10 - sum % 10) % 10);
		}

		/// <summary>
		/// The check character over all characters, start and stop ones included; it goes
		/// before the stop character.
		/// </summary>
		private static char CodabarCheck(string symbol)
		{
			int sum = 0;
			foreach (char c in symbol)
			{
				int value = CodabarChars.IndexOf(c);
				if (value < 0)
					throw new ArgumentException("Invalid Codabar character: " + c);
				sum += value;
			}
			return CodabarChars[(16 - sum % 16) % 16];
		}

		/// <summary>
		/// Makes every module as many whole printer pixels wide as the control's width allows,
		/// at least one.
		/// </summary>
		private void CalcShownWidths()
		{
			barShownMinWidth = modules.Length;
			int pixels = (int)(ActualWidth / GetPixelAlignHelper().PixelToWidth(1));
			int moduleWidth = modules.Length > 0 ? Math.Max(1, pixels / modules.Length) : 1;
			barShownTotalWidth = modules.Length * moduleWidth;
			var widths = new List<int>();
			for (int i = 0; i < modules.Length; i++)
			{
				if (i > 0 && modules[i] == modules[i - 1])
					widths[widths.Count - 1] += moduleWidth;
				else
					widths.Add(moduleWidth);
			}
			barShownWidths = widths.ToArray();
		}

		protected FormattedText GetFormattedText(double fontSize)
		{
			var ft = new FormattedText(ReadableText ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
				new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), fontSize, Foreground,
				VisualTreeHelper.GetDpi(this).PixelsPerDip);
			if (TextDecorations != null)
				ft.SetTextDecorations(TextDecorations);
			return ft;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			CalcShownWidths();
			if (!Valid)
				return;

			var helper = GetPixelAlignHelper();
			double barTop = 0, barHeight = ActualHeight;
			FormattedText ft = null;
			if (ReadableTextPosition != ReadableTextPosition.None && !string.IsNullOrEmpty(ReadableText))
			{
				ft = GetFormattedText(FontSize);
				barHeight = Math.Max(0, ActualHeight - ft.Height - BarcodeTextMargin);
				if (ReadableTextPosition == ReadableTextPosition.Top)
					barTop = ActualHeight - barHeight;
			}

			double x = 0;
			for (int i = 0; i < barShownWidths.Length; i++)
			{
				double width = helper.PixelToWidth(barShownWidths[i]);
				if (i % 2 == 0)
					drawingContext.DrawRectangle(Foreground, null, new Rect(x, barTop, width, barHeight));
				x += width;
			}

			if (ft != null)
			{
				double textX = (helper.PixelToWidth(barShownTotalWidth) - ft.Width) / 2;
				double textY = ReadableTextPosition == ReadableTextPosition.Top ? 0 : barHeight + BarcodeTextMargin;
				drawingContext.DrawText(ft, new Point(textX, textY));
			}
		}
	}
}
