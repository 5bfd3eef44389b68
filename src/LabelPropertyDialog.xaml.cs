/*
 * A WPF dialog that edits a LabelProperty in place. Window_Loaded copies the property into the
 * controls, and btnOK_Click writes them back only when contentChanged is set. Picking a paper in
 * the label-type combo loads its size, direction, darkness, speed, gap and optional embedded image
 * from the library's paper file. Edits go through the preview handlers, which mark the content
 * changed, set previewChanged and restart a one-shot DispatcherTimer. Its tick draws the chosen
 * image and a rectangle scaled to the label's aspect ratio. The internalChange flag mutes these
 * handlers while the code sets controls itself.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Beldator.Helpers;
using Beldator.Utilities;
using Dz.PaperLibrary;

namespace RenlaNor
{
	public partial class LabelPropertyDialog : Window
	{
		protected LabelProperty labelProperty;
		protected static string baseFileName { get { return DataManager.theLabelFile; } }
		/// <summary>
		/// Starts true so that change events raised by InitializeComponent and by Window_Loaded's
		/// own assignments are ignored; Window_Loaded clears it at its end.
		/// </summary>
		protected bool internalChange = true;
		/// <summary>
		/// Set when the saved printer name was not among cboPrinters' items and had to be appended
		/// as an extra entry.
		/// </summary>
		protected bool lastPrinterIsInvalid = false;
		/// <summary>
		/// Image the user picked; empty means none. In the preview it takes precedence over the
		/// paper's embedded image and over preUsedDefinedImageFile.
		/// </summary>
		protected string backgroundImageFile = String.Empty;
		/// <summary>
		/// Image path handed in by the caller, previewed only when no other image is set; cleared
		/// once the user picks another label type.
		/// </summary>
		protected string preUsedDefinedImageFile = null;
		/// <summary>
		/// Temp copy of the image embedded in the selected paper file, owned by the dialog and
		/// disposed when replaced or when the window closes.
		/// </summary>
		protected TempFile labelDefinedImageFile = null;
		/// <summary>
		/// Decides whether OK saves. It starts true when the property has no printer name, so OK on
		/// a new label still saves.
		/// </summary>
		protected bool contentChanged = false;
		/// <summary>
		/// 0 means no refresh pending, 0x1 a refresh pending, 0x2 a refresh that must also take
		/// width and height from the new image; handlers only raise it and the tick resets it to 0.
		/// </summary>
		protected byte previewChanged = 0;
		/// <summary>
		/// Resolution assumed for image files when turning pixel counts into label size.
		/// </summary>
		const Double ImageFileDpiX = 300.0;
		const Double ImageFileDpiY = 300.0;
		/// <summary>
		/// Template entries taken from the XAML combo; each group, paper and the user-defined entry
		/// shown later is a clone of one of these.
		/// </summary>
		protected ComboBoxItem labelItemGroup;
		protected ComboBoxItem labelItemPaper;
		protected ComboBoxItem labelUserDefined;
		protected const Double HorizontalMargin = 10.0;
		protected const Double VerticalMargin = 10.0;
		/// <summary>
		/// Null whenever no refresh is pending.
		/// </summary>
		protected DispatcherTimer previewTimer;

		public LabelPropertyDialog(LabelProperty labelProperty, string preUsedDefinedImageFile)
		{
			this.labelProperty = labelProperty;
			this.preUsedDefinedImageFile = preUsedDefinedImageFile;
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if(!String.IsNullOrEmpty(labelProperty.PrinterName))
			{
				// An unknown printer is appended and selected so its name survives a later OK.
				cboPrinters.SelectedPrinter = labelProperty.PrinterName;
				if(cboPrinters.SelectedIndex < 0)
				{
					cboPrinters.SelectedIndex = cboPrinters.Items.Add(labelProperty.PrinterName);
					lastPrinterIsInvalid = true;
				}
			}

			// The templates must be captured before the combo is cleared here or in
			// BuildLabelList.
			labelItemGroup = cboLabelType.Items[0] as ComboBoxItem;
			labelItemPaper = cboLabelType.Items[1] as ComboBoxItem;
			labelUserDefined = cboLabelType.Items[2] as ComboBoxItem;
			if(!String.IsNullOrEmpty(labelProperty.LabelType))
			{
				cboLabelType.Items.Clear();
				cboLabelType.Items.Add(labelUserDefined.Clone(Group.GetPathName(labelProperty.LabelType)));
				cboLabelType.SelectedIndex = 0;
			}
			// The label list is rebuilt later at input priority so the window shows first; until
			// then the combo holds only a single placeholder item named after the saved type. The
			// rebuild is an internal change, so it keeps the label's own settings.
			this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => { internalChange = true; BuildLabelList(labelProperty.LabelType); internalChange = false; }), DispatcherPriority.Input);

			txtLabelWidth.Text = MyLengthHelper.ToString(labelProperty.LabelWidth);
			txtLabelHeight.Text = MyLengthHelper.ToString(labelProperty.LabelHeight);
			// The PrintDirection value doubles as the combo index; out-of-range values leave the
			// selection as it is.
			if((Int32)labelProperty.PrintDirection >= 0 && (Int32)labelProperty.PrintDirection < cboPrintDirection.Items.Count)
				cboPrintDirection.SelectedIndex = (Int32)labelProperty.PrintDirection;
			// Index 0 means same as printer, so setting n maps to index n+1 (quality 2 selects
			// index 3); values above the maximum leave the selection alone. btnOK_Click applies
			// the reverse mapping.
			if(labelProperty.PrintQuality == PrinterSetting.SameAsPrinter)
				cboPrintQuality.SelectedIndex = 0;
			else if(labelProperty.PrintQuality <= PrinterSetting.MaxPrintQuality)
				cboPrintQuality.SelectedIndex = labelProperty.PrintQuality + 1;
			if(labelProperty.DarknessAdjust == PrinterSetting.SameAsPrinter)
				cboPrintDarkness.SelectedIndex = 0;
			else if(labelProperty.DarknessAdjust <= PrinterSetting.MaxPrintDarkness)
				cboPrintDarkness.SelectedIndex = labelProperty.DarknessAdjust + 1;
			if(labelProperty.SpeedAdjust == PrinterSetting.SameAsPrinter)
				cboPrintSpeed.SelectedIndex = 0;
			else if(labelProperty.SpeedAdjust <= PrinterSetting.MaxPrintSpeed)
				cboPrintSpeed.SelectedIndex = labelProperty.SpeedAdjust + 1;
			// Gap combo order is 0 None, 1 Gap, 2 Black, 3 Hole; btnOK_Click reads it back with
			// the same table.
			switch(labelProperty.GapType)
			{
			case PaperGapType.None:
				cboGapType.SelectedIndex = 0;
				break;
			case PaperGapType.Hole:
				cboGapType.SelectedIndex = 3;
				break;
			case PaperGapType.Black:
				cboGapType.SelectedIndex = 2;
				break;
			default:
				cboGapType.SelectedIndex = 1;
				break;
			}
			txtGapLength.Text = MyLengthHelper.ToStringZTE(labelProperty.GapLength);
			txtLeftAdjust.Text = MyLengthHelper.ToStringZTE(labelProperty.LeftAdjust);
			txtTopAdjust.Text = MyLengthHelper.ToStringZTE(labelProperty.TopAdjust);
			SetBackgroundImageFile(labelProperty.BackgroundFile.GetActualName(baseFileName));	// 放在表单设控件的最后。将会自动选中文件名
			contentChanged = String.IsNullOrEmpty(labelProperty.PrinterName);
			// Draws the preview at once; previewChanged is still 0, so the saved width and height
			// are not replaced from the image.
			previewTimer_Tick(this, null);

			// With a saved type the combo holds only the placeholder at this point, so focus goes
			// to the width box instead.
			if(cboLabelType.Items.Count > 1)
				FocusManager.SetFocusedElement(this, cboLabelType);
			else
				FocusManager.SetFocusedElement(this, txtLabelWidth);
			internalChange = false;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if(labelDefinedImageFile == null)
				return;
			labelDefinedImageFile.Dispose();
			// Cleared so a later close or type change does not dispose it twice.
			labelDefinedImageFile = null;
		}

		/// <summary>
		/// Rebuilds the combo from the library tree and puts the user-defined entry last. It
		/// selects the saved type by full path, falling back to FindItem on the path's name part.
		/// Callers hold internalChange so this selection does not reload paper settings.
		/// </summary>
		protected void BuildLabelList(string selectedType)
		{
			cboLabelType.Items.Clear();
			Papers labelLibrary = PapersInfo.PaperLibrary;
			if(labelLibrary != null)
			{
				Group rootGroup = labelLibrary.ShownRoot;
				if(rootGroup != null)
					BuildLabelList(rootGroup, 0);
			}
			cboLabelType.Items.Add(labelUserDefined);
			if(!String.IsNullOrEmpty(selectedType) && labelLibrary != null)
			{
				Item item = labelLibrary.PathFindItem(selectedType);
				if(item == null)
				{
					string name = Group.GetPathName(selectedType);
					item = labelLibrary.FindItem(name);
				}
				cboLabelType.SelectObject(item);
			}
			if(cboLabelType.SelectedIndex < 0)
				cboLabelType.SelectObject(null);
		}

		/// <summary>
		/// Depth first, so each group's entry is followed directly by its contents; groups come
		/// before papers at the same level. Each level indents 12 units, so level 2 gets a left
		/// margin of 24. Tag carries the Group or Item, which the selection code reads back.
		/// </summary>
		protected void BuildLabelList(Group group, int level)
		{
			Thickness margin = new Thickness(level * 12, 0, 0, 0);
			if(group.HasGroup)
			{
				foreach(Group subGroup in group.Groups)
				{
					var item = labelItemGroup.Clone(subGroup.Name, subGroup);
					item.Margin = margin;
					cboLabelType.Items.Add(item);
					BuildLabelList(subGroup, level + 1);
				}
			}
			if(group.HasItem)
			{
				foreach(Item subItem in group.Items)
				{
					var item = labelItemPaper.Clone(subItem.Name, subItem);
					item.Margin = margin;
					cboLabelType.Items.Add(item);
				}
			}
		}

		/// <summary>
		/// A value of zero or less stops and drops the timer; otherwise the timer restarts, so
		/// repeated calls keep postponing a single refresh.
		/// </summary>
		protected void StartPreviewTimer(int milliseconds)
		{
			if(milliseconds <= 0)
			{
				if(previewTimer == null)
					return;
				previewTimer.Tick -= previewTimer_Tick;
				previewTimer.Stop();
				previewTimer = null;
				return;
			}
			if(previewTimer == null)
			{
				previewTimer = new DispatcherTimer();
				previewTimer.Tick += previewTimer_Tick;
			}
			else
			{
				previewTimer.Stop();
			}
			// Splits milliseconds into seconds and remainder, e.g. 2000 gives 2 s 0 ms and 10
			// gives 0 s 10 ms.
			previewTimer.Interval = new TimeSpan(0, 0, 0, milliseconds / 1000, milliseconds % 1000);
			previewTimer.Start();
		}

		/// <summary>
		/// Both sizes must lie within 5 to 1000 inclusive. Width is checked first, so only the
		/// first bad field is focused and reported.
		/// </summary>
		private bool CheckLabelDimension(bool showWarning)
		{
			Double width = txtLabelWidth.GetLength();
			if(width < 5 || width > 1000)
			{
				if(showWarning)
				{
					txtLabelWidth.FocusSelectAll();
					MyMessageBox.Show(this,
						Application.Current.Resources["LabelWidthWrong"] as String,
						MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				return false;
			}
			Double height = txtLabelHeight.GetLength();
			if(height >= 5 && height <= 1000)
				return true;
			if(showWarning)
			{
				txtLabelHeight.FocusSelectAll();
				MyMessageBox.Show(this,
					Application.Current.Resources["LabelHeightWrong"] as String,
					MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			return false;
		}

		private void previewTimer_Tick(object sender, EventArgs e)
		{
			new OverrideBusyCursor(true);
			// Read before previewChanged is reset below.
			Boolean uiChanged = previewChanged == 0x2;

			// Makes the timer one-shot; any later edit starts a new one.
			StartPreviewTimer(0);
			previewChanged = 0;

			try
			{
				BitmapFrame bmf = null;
				string fileName = null;
				// Image order: the user's background file, then the paper's embedded image, then
				// the caller's previous image.
				if(String.IsNullOrEmpty(backgroundImageFile))
				{
					if(labelDefinedImageFile != null)
						fileName = labelDefinedImageFile.Name;
					else if(!String.IsNullOrEmpty(preUsedDefinedImageFile))
						fileName = preUsedDefinedImageFile;
				}
				else
					fileName = backgroundImageFile;
				if(!String.IsNullOrEmpty(fileName))
					bmf = BitmapHelper.LoadImage(fileName);
				imgLabelPreview.Source = bmf;
				// Only after a new file is picked does the image size replace the typed size: 1175
				// px at 300 dpi gives 99.48 mm, plus 0.1 is 99.58, which rounds to 100.
				if(uiChanged)
				{
					if(bmf != null)
					{
						// 使用 +0.1 而非 +0.5 是因为 round 函数会将小于 .5 的数向下取整，
						// 而图片打印时不区分方向，可以防止有些整数被打印为 整数+1
						txtLabelWidth.Text = MyLengthHelper.ToString(Math.Round(bmf.PixelWidth * 25.4 / ImageFileDpiX + 0.1));
						txtLabelHeight.Text = MyLengthHelper.ToString(Math.Round(bmf.PixelHeight * 25.4 / ImageFileDpiY + 0.1));
					}
				}
			}
			catch
			{
				// Any load failure just blanks the image.
				imgLabelPreview.Source = null;
			}
			// Invalid sizes leave the preview rectangle as last drawn.
			if(!CheckLabelDimension(false))
				return;
			Double canvasWidth = canvasPreview.ActualWidth;
			Double canvasHeight = canvasPreview.ActualHeight;
			Double labelWidth = canvasWidth - HorizontalMargin * 2;
			Double labelHeight = canvasHeight - VerticalMargin * 2;
			Double tagWidth = txtLabelWidth.GetLength();
			Double tagHeight = txtLabelHeight.GetLength();
			// Quarter turns swap width and height so the rectangle matches the printed
			// orientation.
			switch((PrintDirection)(cboPrintDirection.SelectedIndex))
			{
			case PrintDirection.RotateLeft90:
			case PrintDirection.RotateRight90:
				tagWidth = txtLabelHeight.GetLength();
				tagHeight = txtLabelWidth.GetLength();
				break;
			}
			// Fits the label into the canvas minus its margins. A 220x170 canvas leaves 200x150; a
			// 100x50 label gives ratios 2 and 3, so height becomes 200*50/100 = 100, and a 200x100
			// rectangle is centred at (10, 35).
			if(labelWidth / tagWidth > labelHeight / tagHeight)
				labelWidth = labelHeight * tagWidth / tagHeight;
			else
				labelHeight = labelWidth * tagHeight / tagWidth;

			rectLabelPreview.Width = labelWidth;
			rectLabelPreview.Height = labelHeight;
			Canvas.SetLeft(rectLabelPreview, (canvasWidth - labelWidth) / 2);
			Canvas.SetTop(rectLabelPreview, (canvasHeight - labelHeight) / 2);
			// The image layer gets the same box as the rectangle and is turned with a
			// LayoutTransform.
			if(imgLabelPreview.Source != null)
			{
				rectLabelPreview.Visibility = Visibility.Visible;
				cntLabelPreview.Visibility = Visibility.Visible;
				cntLabelPreview.Width = labelWidth;
				cntLabelPreview.Height = labelHeight;
				Canvas.SetLeft(cntLabelPreview, (canvasWidth - labelWidth) / 2);
				Canvas.SetTop(cntLabelPreview, (canvasHeight - labelHeight) / 2);

				switch((PrintDirection)(cboPrintDirection.SelectedIndex))
				{
				case PrintDirection.RotateLeft90:
					imgLabelPreview.LayoutTransform = new RotateTransform(-90);
					break;
				case PrintDirection.RotateRight90:
					imgLabelPreview.LayoutTransform = new RotateTransform(90);
					break;
				case PrintDirection.Rotate180:
					imgLabelPreview.LayoutTransform = new RotateTransform(180);
					break;
				default:
					imgLabelPreview.LayoutTransform = null;
					break;
				}
				return;
			}
			// Without an image, only the outline is shown.
			rectLabelPreview.Visibility = Visibility.Visible;
			cntLabelPreview.Visibility = Visibility.Hidden;
		}

		private void content_TextChanged(object sender, TextChangedEventArgs e)
		{
			contentChanged = true;
		}

		private void content_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			contentChanged = true;
		}

		/// <summary>
		/// Typing waits 2 s before refreshing. It sets 0x1 only when nothing is pending, so a
		/// pending 0x2 is kept.
		/// </summary>
		private void preview_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(internalChange)
				return;
			content_TextChanged(sender, e);
			if(previewChanged == 0)
				previewChanged = 0x1;
			StartPreviewTimer(2000);
		}

		/// <summary>
		/// Return with a pending change refreshes at once; otherwise the key passes through.
		/// </summary>
		private void preview_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key != Key.Return || previewChanged == 0)
				return;
			e.Handled = true;
			if(sender is TextBox)
				(sender as TextBox).SelectAll();
			if(sender is FrameworkElement)
				(sender as FrameworkElement).MoveFocusNext();
			previewTimer_Tick(sender, null);
		}

		/// <summary>
		/// Combo and button changes refresh after only 10 ms.
		/// </summary>
		private void preview_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(internalChange)
				return;
			content_SelectionChanged(sender, e);
			if(previewChanged == 0)
				previewChanged = 0x1;
			StartPreviewTimer(10);
		}

		private void SetBackgroundImageFile(string imageFileName)
		{
			// Null is stored as empty; the box shows the name relative to the label file.
			backgroundImageFile = (imageFileName != null) ? imageFileName : String.Empty;
			txtBackgroundImage.Text = SuperFileName.GetShownName(baseFileName, backgroundImageFile);
			txtBackgroundImage.FocusToEnd();
		}

		private void btnSelectImageFile_Click(object sender, RoutedEventArgs e)
		{
			var fileName = BitmapHelper.SelectImageFile(backgroundImageFile, this);
			if(String.IsNullOrEmpty(fileName))
				return;
			SetBackgroundImageFile(fileName);
			preview_SelectionChanged(this, null);	// 这里闹一下，让刷新尽可能快些显示
			// Raised after the call has already set 0x1, so the tick also resizes the label from
			// the new image. The tick cannot run before this line because it fires on the same
			// dispatcher.
			if(previewChanged < 0x2)
				previewChanged = 0x2;
		}

		private void btnClearImageFile_Click(object sender, RoutedEventArgs e)
		{
			// Clearing leaves previewChanged at 0x1, so the typed width and height stay.
			SetBackgroundImageFile(String.Empty);
			preview_SelectionChanged(this, null);	// 这里闹一下，让刷新尽可能快些显示
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Without changes the property is left untouched and the dialog ends with false;
			// otherwise the sizes are validated and every control is copied back.
			if(contentChanged)
			{
				if(!CheckLabelDimension(true))
					return;
				labelProperty.PrinterName = cboPrinters.SelectedPrinter;
				labelProperty.LabelType = GetSelectedLabelType();
				labelProperty.LabelWidth = txtLabelWidth.GetLength();
				labelProperty.LabelHeight = txtLabelHeight.GetLength();
				labelProperty.PrintDirection = (PrintDirection)(cboPrintDirection.SelectedIndex);
				labelProperty.PrintQuality =
					(cboPrintQuality.SelectedIndex == 0) ? PrinterSetting.SameAsPrinter : cboPrintQuality.SelectedIndex - 1;
				labelProperty.DarknessAdjust =
					(cboPrintDarkness.SelectedIndex == 0) ? PrinterSetting.SameAsPrinter : cboPrintDarkness.SelectedIndex - 1;
				labelProperty.SpeedAdjust =
					(cboPrintSpeed.SelectedIndex == 0) ? PrinterSetting.SameAsPrinter : cboPrintSpeed.SelectedIndex - 1;
				switch(cboGapType.SelectedIndex)
				{
				case 0:
					labelProperty.GapType = PaperGapType.None;
					break;
				case 2:
					labelProperty.GapType = PaperGapType.Black;
					break;
				case 3:
					labelProperty.GapType = PaperGapType.Hole;
					break;
				default:
					labelProperty.GapType = PaperGapType.Gap;
					break;
				}
				labelProperty.GapLength = txtGapLength.GetLength();
				labelProperty.LeftAdjust = txtLeftAdjust.GetLength();
				labelProperty.TopAdjust = txtTopAdjust.GetLength();
				// Stored relative to the label file.
				labelProperty.BackgroundFile = new SuperFileName(baseFileName, backgroundImageFile);
				this.EndDialog(true);
			}
			else
			{
				this.EndDialog(false);
			}
		}

		/// <summary>
		/// Returns the paper path only when the selected entry's Tag is an Item; group entries and
		/// anything else give null.
		/// </summary>
		protected string GetSelectedLabelType()
		{
			if(!(cboLabelType.SelectedItem is FrameworkElement))
				return null;
			Item item = (cboLabelType.SelectedItem as FrameworkElement).Tag as Item;
			return (item != null) ? item.Path : null;
		}

		private void cboLabelType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(internalChange)
				return;
			// Held for the whole method so SelectObject and the control assignments below do not
			// re-enter the handlers.
			internalChange = true;
			content_SelectionChanged(sender, e);
			if(labelDefinedImageFile != null)
			{
				labelDefinedImageFile.Dispose();
				labelDefinedImageFile = null;
			}
			// Any new choice drops both the embedded and the caller's previous image.
			preUsedDefinedImageFile = null;
			if(!(cboLabelType.SelectedItem is FrameworkElement))
			{
				cboLabelType.SelectObject(null);
			}
			else
			{
				Group group = (cboLabelType.SelectedItem as FrameworkElement).Tag as Group;
				// A group entry redirects the selection to its first paper.
				if(group != null)
					cboLabelType.SelectObject(group.FirstItem);
			}
			string path = Group.GetPathName(GetSelectedLabelType());
			if(!String.IsNullOrEmpty(path))
			{
				using(new OverrideBusyCursor())
				{
					string itemFileName = PaperSync.GetPaperPath() + path + ".kpp";
					EepromFile.PaperInfo info = new EepromFile.PaperInfo();
					if(EepromFile.LoadPaperInfo(itemFileName, ref info))
					{
						txtLabelWidth.Text = MyLengthHelper.ToString(info.GetLength(info.paperWidth));
						txtLabelHeight.Text = MyLengthHelper.ToString(info.GetLength(info.paperHeight));
						// Flag bits 0x06 choose the direction: 0x02 gives index 1, 0x04 index 3,
						// 0x06 index 2, and none index 0.
						switch(info.paperFlags & 0x06)
						{
						case 0x02:
							cboPrintDirection.SelectedIndex = 1;
							break;
						case 0x04:
							cboPrintDirection.SelectedIndex = 3;
							break;
						case 0x06:
							cboPrintDirection.SelectedIndex = 2;
							break;
						default:
							cboPrintDirection.SelectedIndex = 0;
							break;
						}
						if(info.thickAdjust == PrinterSetting.SameAsPrinter)
							cboPrintDarkness.SelectedIndex = 0;
						else if(info.thickAdjust >= 0 && info.thickAdjust <= PrinterSetting.MaxPrintDarkness)
							cboPrintDarkness.SelectedIndex = info.thickAdjust + 1;
						if(info.speedAdjust == PrinterSetting.SameAsPrinter)
							cboPrintSpeed.SelectedIndex = 0;
						else if(info.speedAdjust >= 0 && info.speedAdjust <= PrinterSetting.MaxPrintSpeed)
							cboPrintSpeed.SelectedIndex = info.speedAdjust + 1;
						// Only the exact masked values 0x80, 0x01 and 0x40 pick Black, None or
						// Hole; anything else gives Gap, e.g. 0x81 gives index 1.
						switch(info.paperFlags & 0xE1)
						{
						case 0x80:
							cboGapType.SelectedIndex = 2;
							break;
						case 0x01:
							cboGapType.SelectedIndex = 0;
							break;
						case 0x40:
							cboGapType.SelectedIndex = 3;
							break;
						default:
							cboGapType.SelectedIndex = 1;
							break;
						}
						txtGapLength.Text = MyLengthHelper.ToStringZTE(info.GetLength(info.gapMargin));
						// Cleared so that the paper's own image is the one previewed.
						SetBackgroundImageFile(String.Empty);

						if(!string.IsNullOrEmpty(info.imageFileExt))
						{
							TempFile tempFile = new TempFile();
							if(EepromFile.LoadPaperImage(itemFileName, tempFile.Name))
							{
								string oldName = tempFile.Name;
								// The extracted file is renamed to carry the paper's image
								// extension; if extraction fails, the temp file is disposed at
								// once.
								tempFile.Name = tempFile.Name + "." + info.imageFileExt;
								FileName.MoveFile(oldName, tempFile.Name);
								labelDefinedImageFile = tempFile;
							}
							else
							{
								tempFile.Dispose();
							}
						}
						cboLabelType.Focus();	// 强制 ComboBox 获得焦点，防止点在图片上后光标乱跳
					}
				}
			}
			internalChange = false;
			// Forced to 0x1 so the refresh keeps the sizes just loaded from the paper file.
			previewChanged = 0x1;
			preview_SelectionChanged(sender, e);
		}

		private void btnLabelRefresh_Click(object sender, RoutedEventArgs e)
		{
			// Syncs the paper library and rebuilds the list while keeping the current paper
			// selected. On failure, a warning is shown and the list stays as it was.
			new OverrideBusyCursor(true);
			cboLabelType.Focus();	// 强制 ComboBox 获得焦点，防止点在图片上后光标乱跳
			string selectedType = GetSelectedLabelType();
			if(PapersInfo.SyncLocal(true))
			{
				internalChange = true;
				BuildLabelList(selectedType);
				internalChange = false;
				previewChanged = 0x1;
				preview_SelectionChanged(sender, null);
			}
			else
			{
				MyMessageBox.Show(this,
					Application.Current.Resources["SyncPaperLibraryFailed"] as String,
					MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
	}
}
