/*
 * Shows an image file as a label item through two caches. UpdateContentCache loads fileBitmap from
 * FileName resolved against the current label file, and UpdateVisualCache derives shownBitmap from
 * it according to ColorMode, so the visual step depends on the content step having run. FileName
 * changes go to the content callback, while ColorMode and Foreground go to the visual one.
 * OnRender stretches shownBitmap over the whole control, and every dependency-property change is
 * forwarded to PropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Dz.PixelAlignControl;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 图像对象。
	/// </summary>
	public class ObjectImage : ContentCacheControl, IItemContent, IPropertyChanged
	{
		/// <summary>
		/// All static state is assigned here, and the resource lookup needs Application.Current to
		/// exist when the type is first used.
		/// </summary>
		static ObjectImage()
		{
			_itemTypeDesc = new ItemTypeDesc
			{
				TypeName = (string)(Application.Current.Resources["ObjectImageName"]),
				IconFile = "Images\\ObjectImage.png"
			};

			// Dependency Properties
			FileNameProperty = DependencyProperty.Register("FileName",
				typeof(SuperFileName), typeof(ObjectImage),
				new UIPropertyMetadata(default(SuperFileName), OnContentValueChanged));
			ColorModeProperty = DependencyProperty.Register("ColorMode",
				typeof(ImageColorMode), typeof(ObjectImage),
				new UIPropertyMetadata(ImageColorMode.BlackWhite, OnVisualValueChanged));

			// Override Dependency Properties
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectImage),
				new FrameworkPropertyMetadata(typeof(ObjectImage)));
			// Foreground is overridden to default to black and to trigger the visual refresh.
			Control.ForegroundProperty.OverrideMetadata(typeof(ObjectImage),
				new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, OnVisualValueChanged));
		}
		private static ItemTypeDesc _itemTypeDesc;
		public new ItemTypeDesc ItemTypeDesc { get { return _itemTypeDesc; } }

		public static readonly DependencyProperty FileNameProperty;
		public static readonly DependencyProperty ColorModeProperty;

		/// <summary>
		/// 图片文件名称。
		/// </summary>
		[Category("Common"), Description("图片文件名称。")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public SuperFileName FileName
		{
			get { return (SuperFileName)GetValue(FileNameProperty); }
			// Null or empty names clear the local value instead of being stored.
			set { if (value == null || value.IsEmpty) ClearValue(FileNameProperty); else SetValue(FileNameProperty, value); }
		}
		/// <summary>
		/// 图片显示颜色模式。
		/// </summary>
		[Category("Common"), Description("图片显示颜色模式。")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public ImageColorMode ColorMode
		{
			get { return (ImageColorMode)GetValue(ColorModeProperty); }
			// BlackWhite is the registered default, so setting it clears the local value rather
			// than storing it.
			set { if (value == ImageColorMode.BlackWhite) ClearValue(ColorModeProperty); else SetValue(ColorModeProperty, value); }
		}

		/// <summary>
		/// Image names are built and resolved against this label file name.
		/// </summary>
		protected static string baseFileName { get { return DataManager.theLabelFile; } }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		#region Construct
		public ObjectImage()
			: base()
		{
		}
		public ObjectImage(string imageFile)
			: base()
		{
			this.FileName = new SuperFileName(baseFileName, imageFile);
		}
		#endregion

		public override void UpdateContentCache()
		{
			// A missing file name drops the loaded bitmap, so the next visual update yields no
			// image.
			if (FileName == null)
				fileBitmap = null;
			else
				fileBitmap = BitmapHelper.LoadImage(FileName.GetActualName(baseFileName));
		}
		public override void UpdateVisualCache()
		{
			if (fileBitmap == null)
				shownBitmap = null;
			else if (ColorMode == ImageColorMode.TrueColor)
			{
				// True color shares the loaded bitmap with no conversion.
				shownBitmap = fileBitmap;
			}
			else
			{
				var bmpSource = new FormatConvertedBitmap();
				// Source and DestinationFormat must be set between BeginInit and EndInit for the
				// conversion to take effect.
				bmpSource.BeginInit();
				bmpSource.Source = fileBitmap;
				switch (ColorMode)
				{
					case ImageColorMode.GrayColor:
						bmpSource.DestinationFormat = System.Windows.Media.PixelFormats.Gray8;
						break;
					case ImageColorMode.BlackWhite:
					// Any unlisted mode falls back to black and white.
					default:
						bmpSource.DestinationFormat = System.Windows.Media.PixelFormats.BlackWhite;
						break;
				}
				bmpSource.EndInit();
				shownBitmap = bmpSource;
			}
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
			// The minimum is 16 by 16 pixels; the preferred size is the bitmap's pixel size, or 96
			// by 96 when nothing is loaded.
			minSize = new Size(helper.PixelToWidth(16), helper.PixelToHeight(16));
			if (shownBitmap == null)
				preferSize = new Size(helper.PixelToWidth(96), helper.PixelToHeight(96));
			else
				preferSize = new Size(helper.PixelToWidth(shownBitmap.PixelWidth), helper.PixelToHeight(shownBitmap.PixelHeight));
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			if (shownBitmap == null)
				return;
			// The image is stretched to the full control size without keeping its aspect ratio.
			drawingContext.DrawImage(shownBitmap,
				new Rect(0, 0, ActualWidth, ActualHeight));
		}

		protected BitmapSource fileBitmap;
		protected BitmapSource shownBitmap;

		public UcPropertyPage CreatePropertyPage() { return new UcPropImage(this); }
	}
}
