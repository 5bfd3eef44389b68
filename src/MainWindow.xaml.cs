/*
 * Hosts the label designer. Construction loads the paper library and ties the title label to
 * Title. Once the window loads, every DLL beside the executable is passed to
 * MyApplication.LoadLibrary. The handlers turn clicks from the function panel, tool panel, zoom
 * control and font pickers into calls on the MyDesigner canvas. Editing commands act on the
 * in-place text box while MyDesigner.InPlaceEdit is set, and on the selected items otherwise.
 * Closing is cancelled unless the designer's save query allows it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Beldator.Helpers;
using Beldator.Utilities;
using RenlaNor.Objects;
using RenlaNor.panels;
using RenlaNor;

namespace RenlaNor
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		//保存窗体位置, ...
		protected SaveWindowPosition swp;

		[DllImport("user32.dll")]
		public static extern bool SetSysColors(int cElements, int[] lpaElements, int[] lpaRgbValues);

		public MainWindow()
		{
			// Initialize resources and event handlers
			this.InitializeComponent();

			// Reading PaperLibrary here triggers its one-time load, local sync and filtering
			// during construction, instead of at first use.
			Dz.PaperLibrary.Papers library = PapersInfo.PaperLibrary;

			// give the document canvas the keyboard focus so that
			// keyboard shortcuts involving CTRL and SHIFT keys,
			// as well as the ESC key work from the get-go
			System.Windows.Input.FocusManager.SetFocusedElement(this, MyDesigner);

			// The title bar follows the window title, which the designer sets on every new, open and save.
			System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TitleProperty, typeof(Window)).AddValueChanged(this, (s, e) => xWindowTitle.Content = Title);

			SystemInfo.CheckChange();

			//自动记住窗口位置
			swp = new SaveWindowPosition(this, App.RegPath + "MainWindow");
		}

		#region Window Event Handlers
		private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
		{
			using(new OverrideBusyCursor())
			{
				string[] files = System.IO.Directory.GetFiles(FileName.GetFilePath(Process.GetCurrentProcess().MainModule.FileName), "*.dll");
				if(files != null && files.Count() > 0)
				{
					foreach(var file in files)
						MyApplication.LoadLibrary(file);
				}
			}
		}

		private void RibbonWindow_Activated(object sender, System.EventArgs e)
		{
			SystemInfo.CheckChange();
		}

		/// <summary>
		/// A false return from QuerySaveFile sets Cancel, so the window stays open.
		/// </summary>
		private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//does the user want to save the file before closing?
			e.Cancel = !MyDesigner.QuerySaveFile();
		}

		#endregion

		/// <summary>
		/// A single click drags the window by its custom title bar, and a double click toggles
		/// between maximized and normal.
		/// </summary>
		private void bdrWindowTitle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if(e.ClickCount == 1)
			{
				this.DragMove();
			}
			else if(e.ClickCount == 2)//双击放大
			{
				if(this.WindowState != System.Windows.WindowState.Maximized)
				{
					this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
					this.WindowState = System.Windows.WindowState.Maximized;
				}
				else
				{
					this.WindowState = System.Windows.WindowState.Normal;
				}
			}
		}
		private void Window_StateChanged(object sender, System.EventArgs e)
		{
			switch(this.WindowState)
			{
			case System.Windows.WindowState.Normal:
				break;
			case System.Windows.WindowState.Minimized:
				break;
			case System.Windows.WindowState.Maximized:
				break;
			}
		}

		//function panel

		private void functionPanel_StlectionChanged(object sender, RoutedEventArgs e)
		{
			// Open, new and save can change the current file, so the title label is refreshed
			// after each of them; print leaves it alone.
			switch(functionPanel.Selected)
			{
				case FunctionPanel.EnumSelectionItem.Open:
					MyDesigner.OnOpenFile();
					this.xWindowTitle.Content = this.Title;
					break;
				case FunctionPanel.EnumSelectionItem.Print:
					MyDesigner.DoPrint();
					break;
				case FunctionPanel.EnumSelectionItem.NewFile:
					MyDesigner.OnNewFile(false);
					this.xWindowTitle.Content = this.Title;
					break;
				case FunctionPanel.EnumSelectionItem.Save:
					MyDesigner.DoSaveFile(DataManager.theLabelFile);
					this.xWindowTitle.Content = this.Title;
					break;
			}
		}

		private void functionPanel_Click(object sender, RoutedEventArgs e)
		{
			// The clicked item arrives in e.OriginalSource as a ClickEventParam rather than
			// through the sender.
			FunctionPanel.ClickEventParam eClick = e.OriginalSource as FunctionPanel.ClickEventParam;
			switch(eClick.Item)
			{
				case FunctionPanel.EnumFunctionItem.SaveAs:
					MyDesigner.DoSaveAsFile();
					this.xWindowTitle.Content = this.Title;
					break;
				case FunctionPanel.EnumFunctionItem.Preview:
					// The preview takes the designer's print items and label properties and copies
					// this window's size, position and state, so it opens over it. ShowDialog
					// blocks until the preview closes.
					previewDialog pd = new previewDialog(MyDesigner.GetPrintItems(), MyDesigner.labelProperty);
					pd.Width = this.Width;
					pd.Height = this.Height;
					pd.WindowStartupLocation = this.WindowStartupLocation;
					pd.Left = this.Left;
					pd.Top = this.Top;
					pd.UpdateLayout();
					pd.WindowState = this.WindowState;
					pd.ShowDialog();
					break;
				case FunctionPanel.EnumFunctionItem.Language:
					{
						// After confirmation the stored language toggles between zh-CN and en-US;
						// any stored value other than zh-CN switches to zh-CN. Only the saved
						// setting changes here.
						string language = Properties.Settings.Default.Language;
						if(System.Windows.MessageBox.Show((string)System.Windows.Application.Current.Resources["LanguageChangeConfirm"], (string)System.Windows.Application.Current.Resources["LanguageChangeTitle"], MessageBoxButton.OKCancel) == MessageBoxResult.OK)
						{
							if(language.Equals("zh-CN"))
							{
								Properties.Settings.Default.Language = "en-US";
							}
							else
							{
								Properties.Settings.Default.Language = "zh-CN";
							}
							Properties.Settings.Default.Save();
							System.Windows.MessageBox.Show((string)System.Windows.Application.Current.Resources["LanguageChangeDone"]);
						}
					}
					break;
				case FunctionPanel.EnumFunctionItem.Copy:
					// Outside text editing, the selected items are serialized to XAML in Z order.
					// An empty result breaks out there and leaves the clipboard unchanged.
					using(new OverrideBusyCursor())
					{
						if(MyDesigner.InPlaceEdit)
						{
							MyDesigner.inPlaceTextBox.Copy();
						}
						else
						{
							var xamlContent = MyDesigner.ItemsToXamlContent(MyDesigner.GetZOrderSelectedItems());

							if(string.IsNullOrEmpty(xamlContent))
								break;

							System.Windows.Clipboard.SetDataObject(xamlContent);
						}
					}
					break;
				case FunctionPanel.EnumFunctionItem.Paste:
					using(new OverrideBusyCursor())
					{
						string clipboardText = string.Empty;
						if(MyDesigner.GetClipboardText(ref clipboardText))
						{
							// GetClipboardText fills clipboardText by reference, and nothing is
							// pasted when it returns false. While editing, the text replaces the
							// text box selection; otherwise it is read as XAML items and cloned
							// onto the canvas.
							if(MyDesigner.InPlaceEdit)
								MyDesigner.inPlaceTextBox.SelectedText = clipboardText;
							else
								MyDesigner.CloneItems(MyDesigner.XamlContentToItems(clipboardText), null);
						}

					}
					break;
				// Undo, Redo and Delete act on the in-place text box while editing, and on the
				// designer's history or selection otherwise.
				case FunctionPanel.EnumFunctionItem.Undo:
					if(MyDesigner.InPlaceEdit)
						MyDesigner.inPlaceTextBox.Undo();
					else
						MyDesigner.Undo();
					break;
				case FunctionPanel.EnumFunctionItem.Redo:
					if(MyDesigner.InPlaceEdit)
						MyDesigner.inPlaceTextBox.Redo();
					else
						MyDesigner.Redo();
					break;
				case FunctionPanel.EnumFunctionItem.Attribute:
					MyDesigner.OnLabelProperty();
					break;
				case FunctionPanel.EnumFunctionItem.Delete:
					if(MyDesigner.InPlaceEdit)
						MyDesigner.inPlaceTextBox.SelectedText = string.Empty;
					else
						MyDesigner.DeleteSelected();
					break;
			}
		}

		//edit control panel

		private void editControlPanel_SelectionChanged(object sender, RoutedEventArgs e)
		{
			// Each tool item sets the kind of object the designer creates next. Frame maps to
			// Rectangle, Barcode to Barcode1D and QRCode to Barcode2D. Database leaves the tool
			// unchanged and opens the external data properties.
			switch(editControlPanel.SelectedItem)
			{
				case EditControlPanel.EnumSelectItem.Selection:
					MyDesigner.CurrentObject = ObjectType.Select;
					break;
				case EditControlPanel.EnumSelectItem.Text:
					MyDesigner.CurrentObject = ObjectType.Text;
					break;
				case EditControlPanel.EnumSelectItem.Barcode:
					MyDesigner.CurrentObject = ObjectType.Barcode1D;
					break;
				case EditControlPanel.EnumSelectItem.QRCode:
					MyDesigner.CurrentObject = ObjectType.Barcode2D;
					break;
				case EditControlPanel.EnumSelectItem.Image:
					MyDesigner.CurrentObject = ObjectType.Image;
					break;
				case EditControlPanel.EnumSelectItem.Frame:
					MyDesigner.CurrentObject = ObjectType.Rectangle;
					break;
				case EditControlPanel.EnumSelectItem.Line:
					MyDesigner.CurrentObject = ObjectType.Line;
					break;
				case EditControlPanel.EnumSelectItem.Database:
					MyDesigner.ShowExternalDataProperty();
					break;
			}
		}

		//zoom control

		private void ZoomControl_ValueChanged(object sender, RoutedEventArgs e)
		{
			// From 100 to 400 percent the rates are 0.7 times the nominal percentage, so the 200
			// percent item passes 1.4.
			switch(this.zoom.Value)
			{
				case com.ZoomControl.EnumZoomItem._75Percent:
					MyDesigner.SetViewZoomRate(0.5);
					break;
				case com.ZoomControl.EnumZoomItem._100Percent:
					MyDesigner.SetViewZoomRate(0.7);
					break;
				case com.ZoomControl.EnumZoomItem._200Percent:
					MyDesigner.SetViewZoomRate(1.4);
					break;
				case com.ZoomControl.EnumZoomItem._300Percent:
					MyDesigner.SetViewZoomRate(2.1);
					break;
				case com.ZoomControl.EnumZoomItem._400Percent:
					MyDesigner.SetViewZoomRate(2.8);
					break;
				case com.ZoomControl.EnumZoomItem.Full:
					if(!(MyDesigner.LabelDpiX > 0))
						return;
					if(e == null)
						MyDesigner.ViewZoomRate = 0.0;
					// Fit to window: label millimetres times DPI over 25.4 gives pixels, and the
					// smaller of the two viewport ratios keeps the whole label visible. For a 50
					// by 30 mm label at 203 DPI (about 400 by 240 pixels) in an 800 by 600
					// viewport, the ratios are 2.0 and 2.5, so the rate is 2.0.
					MyDesigner.SetViewZoomRate(Math.Min(MyDesigner.Viewport.Width / (MyDesigner.labelProperty.LabelWidth * MyDesigner.LabelDpiX / 25.4), MyDesigner.Viewport.Height / (MyDesigner.labelProperty.LabelHeight * MyDesigner.LabelDpiY / 25.4)));

					break;
			}
		}

		private void FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var fontSize = FontSize;
			if(fontSize == null)
				return;

			double size = 0;
			// Items change only when the picker yields a size. The command requery runs either way
			// so that command states refresh.
			if(fontSize.GetSize(ref size))
			{
				foreach(var item in MyDesigner.SelectedItems)
					MyDesigner.SetItemFontSize(item, size);
			}
			CommandManager.InvalidateRequerySuggested();
		}

		private void FontList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var familyMenu = FontList;

			if(familyMenu == null || MyDesigner == null)
				return;

			var item = familyMenu.SelectedItem as MyFontFamily;
			if(item == null)
				return;
			var fontFamily = item.FontFamily;
			foreach(var designItem in MyDesigner.SelectedItems)
			{
				var ctrl = designItem.Content;
				// Only items whose content implements IFontFamily take the font. Each change is
				// wrapped on its own, so a failing item leaves the rest to be processed, and
				// BetterPosition follows every successful change.
				if(ctrl is Objects.IFontFamily)
				{
					try
					{
						(ctrl as Control).FontFamily = fontFamily;
						this.MyDesigner.BetterPosition(designItem);
					}
					catch { }
				}
			}
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
