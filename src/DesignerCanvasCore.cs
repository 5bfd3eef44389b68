/*
 * Drives the label designer: the items are children of this element, the selection is an ordered
 * list of them, and a set of routed commands acts on them. Changes that edit items go through
 * LogChange, which writes all items to XAML before and after and pushes the earlier text on the
 * undo stack only when the two differ; undo and redo swap whole snapshots. The label's properties
 * set its size, printer resolution, zoom and background, and a file is one XAML list of the
 * properties, the data source and the items. The open file's name and the data source are statics
 * shared on DataManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Beldator.Helpers;
using Beldator.Utilities;
using Dz.PaperLibrary;
using Dz.PixelAlignControl;
using RenlaNor.Objects;

namespace RenlaNor
{
	/// <summary>
	/// 选中的项目，按选中的先后排列；foreach 得到 DesignerItem。
	/// </summary>
	public class DesignerItemList : ArrayList
	{
		/// <summary>
		/// new only hides ArrayList's enumerator, so this typed, copying one is used only by a
		/// foreach over a variable typed DesignerItemList; an entry that isn't a DesignerItem comes
		/// out as null.
		/// </summary>
		public new IEnumerator<DesignerItem> GetEnumerator()
		{
			// Over a copy, so the body of a foreach may change the selection.
			foreach (object item in ToArray())
				yield return item as DesignerItem;
		}
	}

	public partial class DesignerCanvas
	{
		#region Commands
		/// <summary>
		/// Each command belongs to DesignerCanvas; the bindings made in AddCommandBindings decide
		/// what it does and when it can run.
		/// </summary>
		public static readonly RoutedCommand FontList = Command("FontList");
		public static readonly RoutedCommand FontSize = Command("FontSize");
		public static readonly RoutedCommand FontBold = Command("FontBold");
		public static readonly RoutedCommand FontItalic = Command("FontItalic");
		public static readonly RoutedCommand FontUnderline = Command("FontUnderline");
		public static readonly RoutedCommand FontStrikethrough = Command("FontStrikethrough");
		public static readonly RoutedCommand ContentLeft = Command("ContentLeft");
		public static readonly RoutedCommand ContentCenter = Command("ContentCenter");
		public static readonly RoutedCommand ContentRight = Command("ContentRight");
		public static readonly RoutedCommand ContentJustify = Command("ContentJustify");
		public static readonly RoutedCommand ContentVertTop = Command("ContentVertTop");
		public static readonly RoutedCommand ContentVertCenter = Command("ContentVertCenter");
		public static readonly RoutedCommand ContentVertBottom = Command("ContentVertBottom");
		public static readonly RoutedCommand ContentVertJustify = Command("ContentVertJustify");
		public static readonly RoutedCommand FontSizeUp = Command("FontSizeUp");
		public static readonly RoutedCommand FontSizeDown = Command("FontSizeDown");
		public static readonly RoutedCommand AlignLeft = Command("AlignLeft");
		public static readonly RoutedCommand AlignTop = Command("AlignTop");
		public static readonly RoutedCommand AlignRight = Command("AlignRight");
		public static readonly RoutedCommand AlignBottom = Command("AlignBottom");
		public static readonly RoutedCommand AlignSameWidth = Command("AlignSameWidth");
		public static readonly RoutedCommand AlignSameHeight = Command("AlignSameHeight");
		public static readonly RoutedCommand AlignSameAll = Command("AlignSameAll");
		public static readonly RoutedCommand AlignHorizontalCenter = Command("AlignHorizontalCenter");
		public static readonly RoutedCommand AlignVerticalCenter = Command("AlignVerticalCenter");
		public static readonly RoutedCommand AlignSameHorizontalGap = Command("AlignSameHorizontalGap");
		public static readonly RoutedCommand AlignSameVerticalGap = Command("AlignSameVerticalGap");
		public static readonly RoutedCommand AlignHorizontalSame = Command("AlignHorizontalSame");
		public static readonly RoutedCommand AlignVerticalSame = Command("AlignVerticalSame");
		/// <summary>CommandParameter: the angle added, "90", "-90" or "180".</summary>
		public static readonly RoutedCommand Rotate = Command("Rotate");

		static RoutedCommand Command(string name)
		{
			return new RoutedCommand(name, typeof(DesignerCanvas));
		}

		/// <summary>
		/// Only execution is wrapped; the canExecute handler is bound as given, so asking whether a
		/// command can run takes no snapshot.
		/// </summary>
		void AddCommand(RoutedCommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
		{
			// Every command is logged for undo when it changes the items.
			CommandBindings.Add(new CommandBinding(command, (sender, e) => LogChange(() => executed(sender, e)), canExecute));
		}

		void AddCommandBindings()
		{
			AddCommand(FontList, FontList_Executed, FontList_Enabled);
			AddCommand(FontSize, FontSize_Executed, FontSize_Enabled);
			AddCommand(FontBold, FontBold_Executed, FontBold_Enabled);
			AddCommand(FontItalic, FontItalic_Executed, FontItalic_Enabled);
			AddCommand(FontUnderline, FontUnderline_Executed, FontUnderline_Enabled);
			AddCommand(FontStrikethrough, FontStrikethrough_Executed, FontStrikethrough_Enabled);
			AddCommand(ContentLeft, ContentLeft_Executed, ContentLeft_Enabled);
			AddCommand(ContentCenter, ContentCenter_Executed, ContentCenter_Enabled);
			AddCommand(ContentRight, ContentRight_Executed, ContentRight_Enabled);
			AddCommand(ContentJustify, ContentJustify_Executed, ContentJustify_Enabled);
			AddCommand(ContentVertTop, ContentVertTop_Executed, ContentVertTop_Enabled);
			AddCommand(ContentVertCenter, ContentVertCenter_Executed, ContentVertCenter_Enabled);
			AddCommand(ContentVertBottom, ContentVertBottom_Executed, ContentVertBottom_Enabled);
			AddCommand(ContentVertJustify, ContentVertJustify_Executed, ContentVertJustify_Enabled);
			AddCommand(FontSizeUp, FontSizeUp_Executed, FontSizeUp_Enabled);
			AddCommand(FontSizeDown, FontSizeDown_Executed, FontSizeDown_Enabled);
			AddCommand(AlignLeft, AlignLeft_Executed, Alignment_Enabled_ChangePos2N);
			AddCommand(AlignTop, AlignTop_Executed, Alignment_Enabled_ChangePos2N);
			AddCommand(AlignRight, AlignRight_Executed, Alignment_Enabled_ChangePos2N);
			AddCommand(AlignBottom, AlignBottom_Executed, Alignment_Enabled_ChangePos2N);
			AddCommand(AlignSameWidth, AlignSameWidth_Executed, Alignment_Enabled_ChangeWidthN);
			AddCommand(AlignSameHeight, AlignSameHeight_Executed, Alignment_Enabled_ChangeHeightN);
			AddCommand(AlignSameAll, AlignSameAll_Executed, Alignment_Enabled_ChangeHeightN);
			AddCommand(AlignHorizontalCenter, AlignHorizontalCenter_Executed, Alignment_Enabled_ChangePos1N);
			AddCommand(AlignVerticalCenter, AlignVerticalCenter_Executed, Alignment_Enabled_ChangePos1N);
			AddCommand(AlignSameHorizontalGap, AlignSameHorizontalGap_Executed, Alignment_Enabled_ChangePos3N);
			AddCommand(AlignSameVerticalGap, AlignSameVerticalGap_Executed, Alignment_Enabled_ChangePos3N);
			AddCommand(AlignHorizontalSame, AlignHorizontalSame_Executed, Alignment_Enabled_ChangePos2N);
			AddCommand(AlignVerticalSame, AlignVerticalSame_Executed, Alignment_Enabled_ChangePos2N);
			AddCommand(Rotate, Rotate_Executed, Selection_Enabled1N);
			// The right-click menus' Properties: of the item when one is selected, else of the label.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties, (sender, e) =>
			{
				// Not wrapped in LogChange: OnItemProperty logs its own change, and the label
				// dialog marks the label changed without an undo step.
				if (SelectedCount == 1) OnItemProperty(FirstSelected(content => true), true);
				else OnLabelProperty();
			}));
		}

		bool? GetElementIsChecked(FrameworkElement element)
		{
			// A toggle button (and a checkable menu item) has already flipped IsChecked when it
			// runs its command, so the state it showed before the click is the reverse.
			if (element is ToggleButton)
				return !(element as ToggleButton).IsChecked;
			else if (element is MenuItem)
				return (element as MenuItem).IsCheckable ? !(element as MenuItem).IsChecked : (element as MenuItem).IsChecked;
			// Any other element gives null, meaning no state before the click is known.
			return null;
		}
		#endregion Commands

		#region Fields
		/// <summary>Rate of the zoom control's 100 %, used until another rate is chosen.</summary>
		const double DefaultZoomRate = 0.7;
		/// <summary>Size asked from CalcInitSize for a new item: 10 mm square.</summary>
		const double DefaultItemSize = 37.79527559055118;
		/// <summary>Offset of pasted items from their source.</summary>
		const double PasteOffset = 10;

		/// <summary>
		/// Kept in order of selection; SelectItem and DeselectItem keep each entry's IsSelected in
		/// step with membership here.
		/// </summary>
		protected DesignerItemList selectedItems = new DesignerItemList();
		/// <summary>
		/// 0 means no rate chosen yet: readers fall back to DefaultZoomRate, and HorizontalZoom and
		/// VerticalZoom give 1.
		/// </summary>
		protected double viewZoomRate = 0;
		/// <summary>
		/// Each entry is a XAML snapshot of all items taken before a change; redoLog holds
		/// snapshots taken before an undo, and any new logged change clears it.
		/// </summary>
		protected Stack<string> undoLog = new Stack<string>();
		protected Stack<string> redoLog = new Stack<string>();
		/// <summary>
		/// Taken when a drag starts and set back to null when it stops, whether the drag was
		/// committed or cancelled.
		/// </summary>
		protected string dragSnapshot = null;
		/// <summary>
		/// The item under in-place edit; inPlaceText is its text when the edit began, against which
		/// EndInPlaceEdit tells whether anything was typed.
		/// </summary>
		protected DesignerItem inPlaceItem = null;
		protected string inPlaceText = null;
		/// <summary>
		/// Set by ApplyLabelProperty and shown by DesignerCanvas_LayoutUpdated; null with no
		/// background or when the picture can't be loaded.
		/// </summary>
		protected BitmapSource backgroundImage = null;
		/// <summary>
		/// Temporary copy of the label type's picture; owned here, disposed when ApplyLabelProperty
		/// runs again, and its name is handed to the label property dialog.
		/// </summary>
		protected TempFile labelDefinedImageFile = null;

		/// <summary>
		/// Replaced as a whole by LoadLabel, so a reference held elsewhere may point to the
		/// previous label's properties.
		/// </summary>
		public LabelProperty labelProperty { get; protected set; }
		public ObjectType CurrentObject { get; set; }
		public DesignerItemList SelectedItems { get { return selectedItems; } }
		public int SelectedCount { get { return selectedItems.Count; } }
		/// <summary>The label's lock: no item moves.</summary>
		public bool IsLocked { get { return labelProperty.IsLocked; } }
		/// <summary>
		/// Set by CommitLog, Undo, Redo and the property and data dialogs; cleared only by
		/// LoadLabel and a successful DoSaveFile.
		/// </summary>
		public bool IsChanged { get; protected set; }
		public bool InPlaceEdit { get { return inPlaceItem != null; } }
		/// <summary>
		/// Non-null exactly while InPlaceEdit is true: both are set together in BeginInPlaceEdit
		/// and cleared together in EndInPlaceEdit.
		/// </summary>
		public TextBox inPlaceTextBox { get; protected set; }

		/// <summary>Printer dots per inch of the label; 0 while the printer is unknown.</summary>
		public int LabelDpiX { get; protected set; }
		public int LabelDpiY { get; protected set; }


		public event EventHandler ZoomRateChanged;
		public event CenterViewRequestHandler CenterViewRequest;
		#endregion Fields

		/// <summary>
		/// ApplyLabelProperty, last, reads labelProperty for size, printer and background, so the
		/// properties are created first.
		/// </summary>
		public DesignerCanvas()
		{
			labelProperty = new LabelProperty();
			AddCommandBindings();
			LayoutUpdated += DesignerCanvas_LayoutUpdated;
			ApplyLabelProperty();
		}

		#region Selection
		/// <summary>
		/// Searches in selection order, so with several matches the earliest selected wins; the
		/// filter sees the item's Content, not the item.
		/// </summary>
		public DesignerItem FirstSelected(ItemFilter filter)
		{
			foreach (DesignerItem item in selectedItems)
				if (filter(item.Content)) return item;
			return null;
		}

		public int CountSelected(ItemFilter filter)
		{
			int count = 0;
			foreach (DesignerItem item in selectedItems)
				if (filter(item.Content)) count++;
			return count;
		}

		/// <summary>
		/// An item already selected keeps its place in the order. InvalidateRequerySuggested makes
		/// the commands' enabled checks run again, since they may depend on the selection.
		/// </summary>
		public void SelectItem(DesignerItem item, bool keepOtherSelected)
		{
			if (!keepOtherSelected)
			{
				// DeselectItem removes from selectedItems during this loop; the copying enumerator
				// of DesignerItemList allows that.
				foreach (DesignerItem other in selectedItems)
					if (other != item) DeselectItem(other);
			}
			if (!selectedItems.Contains(item))
			{
				item.IsSelected = true;
				selectedItems.Add(item);
			}
			CommandManager.InvalidateRequerySuggested();
		}

		public void DeselectItem(DesignerItem item)
		{
			item.IsSelected = false;
			selectedItems.Remove(item);
			CommandManager.InvalidateRequerySuggested();
		}

		public void DeselectAll()
		{
			foreach (DesignerItem item in selectedItems)
				DeselectItem(item);
		}

		/// <summary>All items, or only the selected ones, in z-order.</summary>
		protected ArrayList GetZOrderItems(bool selectedOnly)
		{
			ArrayList items = new ArrayList();
			// Children order is drawing order; a child that isn't a DesignerItem, such as the
			// in-place text box, is left out.
			foreach (UIElement child in Children)
			{
				DesignerItem item = child as DesignerItem;
				if (item != null && (!selectedOnly || item.IsSelected))
					items.Add(item);
			}
			return items;
		}

		public ArrayList GetZOrderSelectedItems()
		{
			return GetZOrderItems(true);
		}

		/// <summary>
		/// Deselected before removal, so the selection never holds an item that has left the
		/// designer; all removals make one undo step.
		/// </summary>
		public void DeleteSelected()
		{
			LogChange(() =>
			{
				foreach (DesignerItem item in GetZOrderSelectedItems())
				{
					DeselectItem(item);
					Children.Remove(item);
				}
			});
		}
		#endregion Selection

		#region Position and size
		/// <summary>
		/// 270 % 180 and 90 % 180 both give 90, so those count as turned; 0 and 180 give 0 and
		/// don't.
		/// </summary>
		static bool IsQuarterTurned(DesignerItem item)
		{
			return item.RotateAngle % 180 == 90;
		}

		public void SetPos(DesignerItem item, double left, double top)
		{
			SetLeft(item, left);
			SetTop(item, top);
		}

		/// <summary>Size of the item on the label.</summary>
		public void SetSize(DesignerItem item, double width, double height)
		{
			item.Width = width;
			item.Height = height;
		}

		/// <summary>Size of the item's content, not turned.</summary>
		public Size GetSize(DesignerItem item)
		{
			// Width and Height are the item's frame on the label; for a quarter-turned item the
			// content is that frame with its sides swapped, e.g. a 40×100 frame at 90° holds
			// 100×40 content.
			return IsQuarterTurned(item) ? new Size(item.Height, item.Width) : new Size(item.Width, item.Height);
		}

		/// <summary>Gives the item its content's size (not turned), keeping its left and top.</summary>
		public void UpdateItemSize_NR(DesignerItem item, double width, double height)
		{
			if (IsQuarterTurned(item))
				SetSize(item, height, width);
			else
				SetSize(item, width, height);
		}

		/// <summary>
		/// The content reports its minimum in its own sides, which is swapped back to frame sides
		/// for a turned item; content that isn't IItemContent gives 1×1. The preferred size it
		/// fills in is not used here.
		/// </summary>
		public static Size GetItemMinSize(DesignerItem item)
		{
			bool turned = IsQuarterTurned(item);
			Size minSize = new Size(1, 1);
			Size preferSize = turned ? new Size(item.Height, item.Width) : new Size(item.Width, item.Height);
			IItemContent content = item.Content as IItemContent;
			if (content != null)
				content.CalcInitSize(ref minSize, ref preferSize);
			return turned ? new Size(minSize.Height, minSize.Width) : minSize;
		}

		public void BetterPosition(DesignerItem item)
		{
			BetterPosition(item, true);
		}

		/// <summary>
		/// With recalcSize the content works out its own size again; then the item is moved
		/// back onto the label where it sticks out.
		/// </summary>
		public void BetterPosition(DesignerItem item, bool recalcSize)
		{
			IOwnerCalcSize content = item.Content as IOwnerCalcSize;
			if (recalcSize && content != null)
			{
				Size size = GetSize(item);
				content.OwnerCalcSize(ref size);
				UpdateItemSize_NR(item, size.Width, size.Height);
			}
			// Example: label width 200, item at left 180 and width 50 moves to left 150; an item
			// wider than the label ends at left 0 and still sticks out on the right.
			double left = GetLeft(item), top = GetTop(item);
			if (left + item.Width > Width) left = Width - item.Width;
			if (top + item.Height > Height) top = Height - item.Height;
			SetPos(item, Math.Max(0, left), Math.Max(0, top));
		}

		public void ChangeDimension(DesignerItem item, double? width, double? height)
		{
			// Like a resize handle: one side as a middle handle, both as a corner.
			ChangePosition(item, new ItemPositionChangeInfo(!(width.HasValue && height.HasValue)) { NewWidth = width, NewHeight = height });
		}

		public void ChangePosition(DesignerItem item, ItemPositionChangeInfo info)
		{
			// A copy in the content's own (not turned) sides, so the content's changes stay with
			// this item.
			bool turned = IsQuarterTurned(item);
			ItemPositionChangeInfo change = new ItemPositionChangeInfo(info.AllowChangeAll)
			{
				NewX = info.NewX,
				NewY = info.NewY,
				NewWidth = turned ? info.NewHeight : info.NewWidth,
				NewHeight = turned ? info.NewWidth : info.NewHeight
			};
			// Only a FullTextBlock that is also IOwnerCalcSize may alter the change before it is
			// applied; other contents take it as given.
			FullTextBlock text = item.Content as FullTextBlock;
			if (item.Content is IOwnerCalcSize && text != null)
				text.ChangePosition(change);

			// Back to frame sides: for a turned item the content's width is the frame's height.
			double? width = turned ? change.NewHeight : change.NewWidth;
			double? height = turned ? change.NewWidth : change.NewHeight;
			if (change.NewX.HasValue) SetLeft(item, change.NewX.Value);
			if (change.NewY.HasValue) SetTop(item, change.NewY.Value);
			if (width.HasValue) item.Width = width.Value;
			if (height.HasValue) item.Height = height.Value;
		}

		/// <summary>Turns the item's frame a quarter round its centre.</summary>
		public void CenterRotateItem90(DesignerItem item)
		{
			// With a centre of (20, 50) and a 40×100 frame, the item becomes 100×40 at left -30,
			// top 30, keeping the centre. RotateAngle is not changed here.
			double centerX = item.CenterHorizontal, centerY = item.CenterVertical;
			double width = item.Width, height = item.Height;
			SetSize(item, height, width);
			SetPos(item, centerX - height / 2, centerY - width / 2);
		}
		#endregion Position and size

		#region Undo
		/// <summary>
		/// null when the items can't be written; LogChange and CommitLog then log nothing for that
		/// change.
		/// </summary>
		protected string GetSnapshot()
		{
			try { return ItemsToXaml(GetZOrderItems(false)); }
			catch { return null; }
		}

		/// <summary>
		/// The restored items are new objects parsed from XAML, so the edit is ended without
		/// accepting and the selection cleared before all old items are removed. A snapshot that
		/// can't be parsed leaves the label with no items.
		/// </summary>
		protected void RestoreSnapshot(string snapshot)
		{
			EndInPlaceEdit(false);
			DeselectAll();
			foreach (DesignerItem item in GetZOrderItems(false))
				Children.Remove(item);
			ArrayList items = XamlContentToItems(snapshot);
			if (items != null)
			{
				foreach (object obj in items)
					if (obj is DesignerItem) Children.Add(obj as DesignerItem);
			}
			// The restored items may show other kinds of data than the ones removed.
			UpdateSpyInfo();
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>Runs a change and logs the items as they were before it, if it changed them.</summary>
		protected void LogChange(Action change)
		{
			// The snapshot comparison decides: a change that leaves the XAML the same, such as a
			// cancelled dialog, adds no undo step. CommitLog runs in finally, so a change that
			// throws halfway is still logged if it changed anything.
			string before = GetSnapshot();
			try
			{
				change();
			}
			finally
			{
				CommitLog(before);
			}
		}

		protected void CommitLog(string before)
		{
			// Whole-label XAML is compared; a new entry clears redo, so redo only works straight
			// after undo.
			if (before == null || before == GetSnapshot())
				return;
			undoLog.Push(before);
			redoLog.Clear();
			IsChanged = true;
			UpdateSpyInfo();
		}

		protected void ClearLog()
		{
			undoLog.Clear();
			redoLog.Clear();
		}

		/// <summary>
		/// The current state goes on redo before restoring, so undo then redo returns here. The
		/// label is marked changed even when undo reaches the saved state.
		/// </summary>
		public void Undo()
		{
			if (undoLog.Count <= 0) return;
			redoLog.Push(GetSnapshot());
			RestoreSnapshot(undoLog.Pop());
			IsChanged = true;
		}

		public void Redo()
		{
			if (redoLog.Count <= 0) return;
			undoLog.Push(GetSnapshot());
			RestoreSnapshot(redoLog.Pop());
			IsChanged = true;
		}

		/// <summary>
		/// The snapshot before the drag lets StopLogItemDragging make the whole drag one undo step.
		/// </summary>
		public void StartLogItemDragging()
		{
			dragSnapshot = GetSnapshot();
			foreach (DesignerItem item in selectedItems)
				item.UpdateSizeChromeInfo(true);
		}

		public void StopLogItemDragging(bool canceled)
		{
			foreach (DesignerItem item in selectedItems)
				item.UpdateSizeChromeInfo(false);
			string before = dragSnapshot;
			dragSnapshot = null;
			// A cancelled drag puts back the state from before it and leaves no undo step.
			if (canceled)
			{
				if (before != null) RestoreSnapshot(before);
			}
			else
				CommitLog(before);
		}
		#endregion Undo

		#region Copy and paste
		protected static string ItemsToXaml(ICollection items)
		{
			// Written in one call as the items of a list, whose namespace is not the program's, so
			// that they carry its prefix (kmlms:DesignerItem), by which SystemInfo knows a copy.
			return XamlWriter.Save(new ArrayList(items));
		}

		/// <summary>
		/// Throws on malformed XAML; gives null when the root isn't an ArrayList.
		/// </summary>
		protected static ArrayList XamlToItems(string xaml)
		{
			return XamlReader.Parse(xaml) as ArrayList;
		}

		/// <summary>
		/// null for no items or when they can't be written.
		/// </summary>
		public string ItemsToXamlContent(ICollection items)
		{
			if (items == null || items.Count <= 0) return null;
			try { return ItemsToXaml(items); }
			catch { return null; }
		}

		public ArrayList XamlContentToItems(string xaml)
		{
			// Text not starting with '<', e.g. plain text, is not parsed at all.
			if (string.IsNullOrEmpty(xaml) || xaml[0] != '<') return null;
			try { return XamlToItems(xaml); }
			catch { return null; }
		}

		/// <summary>
		/// text is replaced only when the clipboard has text; the result is false for empty text or
		/// when clipboard access throws.
		/// </summary>
		public bool GetClipboardText(ref string text)
		{
			try
			{
				if (!Clipboard.ContainsText()) return false;
				text = Clipboard.GetText();
				return !string.IsNullOrEmpty(text);
			}
			catch { return false; }
		}

		/// <summary>
		/// Adds the items selected: moved by PasteOffset from their source, or with their top left
		/// corner at position.
		/// </summary>
		public void CloneItems(ArrayList items, Point? position)
		{
			// The given objects themselves are added, not copies; CloneItems(string, Point) gets
			// fresh ones by parsing XAML.
			if (items == null) return;
			ArrayList newItems = new ArrayList();
			double left = double.MaxValue, top = double.MaxValue;
			foreach (object obj in items)
			{
				DesignerItem item = obj as DesignerItem;
				if (item == null) continue;
				newItems.Add(item);
				left = Math.Min(left, GetLeft(item));
				top = Math.Min(top, GetTop(item));
			}
			if (newItems.Count <= 0) return;
			// Items at (30, 40) and (50, 20) have their corner at (30, 20); with position (100,
			// 100) they move by (70, 80) to (100, 120) and (120, 100). Without a position each
			// moves by 10.
			double dx = position.HasValue ? position.Value.X - left : PasteOffset;
			double dy = position.HasValue ? position.Value.Y - top : PasteOffset;
			LogChange(() =>
			{
				DeselectAll();
				foreach (DesignerItem item in newItems)
				{
					SetPos(item, GetLeft(item) + dx, GetTop(item) + dy);
					Children.Add(item);
					SelectItem(item, true);
				}
			});
			Focus();
		}

		public void CloneItems(string xaml, Point position)
		{
			CloneItems(XamlContentToItems(xaml), position);
		}
		#endregion Copy and paste

		#region Insert and mouse
		/// <summary>
		/// Image asks for a file first; cancelling gives null and InsertItem then adds nothing.
		/// Types not listed here, Select included, give null.
		/// </summary>
		protected Control CreateContent(ObjectType type)
		{
			switch (type)
			{
			case ObjectType.Text:
				return new FullTextBlock();
			case ObjectType.Barcode1D:
				return new Barcode1DEncoding();
			case ObjectType.Barcode2D:
				return new Barcode2DQrCode();
			case ObjectType.Image:
				string file = BitmapHelper.SelectImageFile(null, this);
				return string.IsNullOrEmpty(file) ? null : new ObjectImage(file);
			case ObjectType.Rectangle:
				return new ObjectRectangle();
			case ObjectType.Line:
				return new ObjectLine();
			}
			return null;
		}

		/// <summary>Creates an item of the type at the point, sized by its content, and selects it.</summary>
		protected void InsertItem(ObjectType type, Point point)
		{
			Control content = CreateContent(type);
			if (content == null) return;
			// Laid out first at the size of the label, so the content can measure itself; a code at
			// the default size, since its modules grow with the space it is given.
			bool code = type == ObjectType.Barcode1D || type == ObjectType.Barcode2D;
			DesignerItem item = new DesignerItem { Content = content, Width = code ? DefaultItemSize : Width, Height = code ? DefaultItemSize : Height };
			LogChange(() =>
			{
				SetPos(item, point.X, point.Y);
				Children.Add(item);
				item.UpdateLayout();
				Size minSize = new Size(1, 1), preferSize = new Size(DefaultItemSize, DefaultItemSize);
				IItemContent itemContent = content as IItemContent;
				if (itemContent != null)
					itemContent.CalcInitSize(ref minSize, ref preferSize);
				// Larger than the label: made smaller to fit, keeping its shape.
				double scale = Math.Min(1, Math.Min(Width / preferSize.Width, Height / preferSize.Height));
				// Label 300×200 with preferred 600×100: scale = min(1, min(0.5, 2)) = 0.5, giving
				// 300×50; a preferred size within the label keeps scale 1. The minimum size then
				// wins over the scaled one.
				SetSize(item, Math.Max(minSize.Width, preferSize.Width * scale), Math.Max(minSize.Height, preferSize.Height * scale));
				item.UpdateLayout();
				// Pulls an item inserted near the right or bottom edge back onto the label.
				BetterPosition(item);
				SelectItem(item, false);
			});
		}

		/// <summary>A click on the label or around it (ContainerCanvas).</summary>
		public void OnParentMouseDown(MouseButtonEventArgs e)
		{
			// Only a left click inside the label with an object tool, not Select, inserts; any
			// other click without Ctrl or Shift clears the selection.
			EndInPlaceEdit(true);
			Focus();
			Point point = e.GetPosition(this);
			if (CurrentObject != ObjectType.Select && e.ChangedButton == MouseButton.Left
				&& point.X >= 0 && point.Y >= 0 && point.X < Width && point.Y < Height)
				InsertItem(CurrentObject, point);
			else if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
				DeselectAll();
		}

		public void OnParentMouseWheel(MouseWheelEventArgs e)
		{
			// Only with Ctrl held; the event is marked handled so it goes no further.
			if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
			e.Handled = true;
			// Steps of 0.1 below 1, 0.2 below 2, 0.5 above.
			double rate = viewZoomRate > 0 ? viewZoomRate : DefaultZoomRate;
			// The step is fixedRate / 10: 0.1, 0.2 or 0.5.
			int fixedRate = rate < 1 ? 1 : (rate < 2 ? 2 : 5);
			rate = GetFixedZoomRate(rate + 0.001, fixedRate) + (e.Delta > 0 ? fixedRate : -fixedRate) / 10.0;
			SetViewZoomRate(rate);
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// A click outside the text being edited ends the edit; the designer takes the keyboard
			// for the commands.
			if (!(InPlaceEdit && inPlaceTextBox.IsMouseOver))
			{
				EndInPlaceEdit(true);
				if (!IsKeyboardFocusWithin) Focus();
			}
			// A double click on an item opens its properties.
			if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left && CurrentObject == ObjectType.Select)
			{
				DependencyObject element = e.OriginalSource as DependencyObject;
				// Walks up from the clicked visual to its DesignerItem, stopping at the designer,
				// so a double click on empty label finds none.
				while (element != null && element != this && !(element is DesignerItem))
					element = VisualTreeHelper.GetParent(element);
				if (element is DesignerItem)
				{
					e.Handled = true;
					OnItemProperty(element as DesignerItem, true);
					return;
				}
			}
			base.OnPreviewMouseDown(e);
		}

		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonUp(e);
			if (e.Handled || CurrentObject != ObjectType.Select) return;
			// The menus hang on named elements: CMLabel with nothing selected, CMSingle with one
			// item, CMMulti with more.
			string name = SelectedCount == 0 ? "CMLabel" : (SelectedCount == 1 ? "CMSingle" : "CMMulti");
			FrameworkElement host = FindName(name) as FrameworkElement;
			if (host == null || host.ContextMenu == null) return;
			if (SelectedCount == 1)
			{
				// Font and content-alignment entries show only when the single item has a font;
				// with several items they keep their last visibility.
				Visibility fontVisibility = FirstSelected(content => content is IFontFamily) != null ? Visibility.Visible : Visibility.Collapsed;
				foreach (string menuName in new string[] { "MIFontProperties", "MIContentAlign", "MIFontAlignSeparator" })
				{
					UIElement menuItem = FindName(menuName) as UIElement;
					if (menuItem != null) menuItem.Visibility = fontVisibility;
				}
			}
			Focus();
			// Opened by code rather than by the element, placed over the designer.
			host.ContextMenu.PlacementTarget = this;
			host.ContextMenu.IsOpen = true;
			e.Handled = true;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			// F2 edits the text of the selected text item in place.
			if (e.Key == Key.F2 && !InPlaceEdit && SelectedCount == 1)
			{
				e.Handled = true;
				// For a selected item that isn't text this gives null and BeginInPlaceEdit does
				// nothing, though the key is already handled.
				BeginInPlaceEdit(FirstSelected(content => content is FullTextBlock));
			}
		}
		#endregion Insert and mouse

		#region In-place edit
		protected void BeginInPlaceEdit(DesignerItem item)
		{
			FullTextBlock content = item == null ? null : item.Content as FullTextBlock;
			if (content == null) return;
			// Only a constant text is typed; other data comes from its source.
			if (content.ItemData == null)
				inPlaceText = content.Text;
			else if (content.ItemData.DataType == DataType.Const)
				inPlaceText = content.ItemData.DataValue;
			else
				return;

			inPlaceItem = item;
			// Laid over the item at its left, top and width, growing downward as text wraps; Enter
			// adds a line, so leaving the box accepts and Escape cancels.
			inPlaceTextBox = new TextBox
			{
				Text = inPlaceText,
				AcceptsReturn = true,
				TextWrapping = TextWrapping.Wrap,
				FontFamily = content.FontFamily,
				Width = item.Width,
				MinHeight = item.Height
			};
			SetLeft(inPlaceTextBox, GetLeft(item));
			SetTop(inPlaceTextBox, GetTop(item));
			inPlaceTextBox.LostKeyboardFocus += (sender, e) => EndInPlaceEdit(true);
			inPlaceTextBox.PreviewKeyDown += (sender, e) =>
			{
				if (e.Key != Key.Escape) return;
				e.Handled = true;
				EndInPlaceEdit(false);
			};
			// A child of the designer, which GetZOrderItems skips because it isn't a DesignerItem.
			Children.Add(inPlaceTextBox);
			inPlaceTextBox.Focus();
			// All text selected, so typing replaces it.
			inPlaceTextBox.SelectAll();
		}

		protected void EndInPlaceEdit(bool accept)
		{
			if (inPlaceItem == null) return;
			DesignerItem item = inPlaceItem;
			TextBox textBox = inPlaceTextBox;
			// Cleared first: removing the box takes its focus and comes back here.
			inPlaceItem = null;
			inPlaceTextBox = null;
			Children.Remove(textBox);
			Focus();
			// Unchanged text adds no undo step and leaves IsChanged as it is.
			if (accept && textBox.Text != inPlaceText)
				LogChange(() => SetItemText(item, textBox.Text));
		}

		/// <summary>
		/// With data, the typed text becomes the data value and the shown text is derived from it;
		/// without, it is shown as typed. A new preferred size resizes the item, and
		/// BetterPosition(false) only keeps it on the label without asking the content to
		/// recompute.
		/// </summary>
		protected void SetItemText(DesignerItem item, string text)
		{
			IItemData content = item.Content as IItemData;
			Size? preferSize = null;
			if (content.ItemData != null)
			{
				content.ItemData.DataValue = text;
				content.ItemData.UpdateShownData();
				text = content.ItemData.ShownValue;
			}
			content.ApplyShownData(text, ref preferSize);
			if (preferSize.HasValue)
				UpdateItemSize_NR(item, preferSize.Value.Width, preferSize.Value.Height);
			BetterPosition(item, false);
		}
		#endregion In-place edit

		#region Properties
		public void OnItemProperty(DesignerItem item, bool selectItem)
		{
			if (item == null) return;
			EndInPlaceEdit(true);
			if (selectItem) SelectItem(item, false);
			// The dialog runs inside LogChange: a cancel returns before any resize and, changing
			// nothing, logs nothing. With the OwnerCalc flag the content's own computed size
			// replaces the dialog's preferred size.
			LogChange(() =>
			{
				ItemPropertyDialog dialog = new ItemPropertyDialog(item);
				if (!dialog.ShowDialog(this)) return;
				Size? preferSize = dialog.PreferSize;
				UcPPChangeType change = dialog.ChangeType;
				IOwnerCalcSize content = item.Content as IOwnerCalcSize;
				if (change.HasFlag(UcPPChangeType.OwnerCalc) && content != null)
				{
					Size size = GetSize(item);
					content.OwnerCalcSize(ref size);
					preferSize = size;
				}
				if (preferSize.HasValue)
				{
					UpdateItemSize_NR(item, preferSize.Value.Width, preferSize.Value.Height);
					BetterPosition(item, false);
				}
			});
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Label settings are not in the item snapshots, so this change marks the label changed but
		/// can't be undone.
		/// </summary>
		public void OnLabelProperty()
		{
			EndInPlaceEdit(true);
			LabelPropertyDialog dialog = new LabelPropertyDialog(labelProperty, labelDefinedImageFile == null ? null : labelDefinedImageFile.Name);
			if (!dialog.ShowDialog(this)) return;
			IsChanged = true;
			ApplyLabelProperty();
		}

		public bool ShowExternalDataProperty()
		{
			// After a new data source, items showing database data are refreshed.
			if (!DataManager.theDataManager.ShowExternalDataProperty(this)) return false;
			IsChanged = true;
			UpdateSpyInfo();
			OnInfoChanged(InfoChangeType.DatabaseData);
			return true;
		}

		/// <summary>Size, printer resolution and background of the label from labelProperty.</summary>
		protected void ApplyLabelProperty()
		{
			// Label sizes are millimetres; × 96 / 25.4 gives device-independent units, e.g. 50 mm
			// gives about 189.
			Width = labelProperty.LabelWidth * 96 / 25.4;
			Height = labelProperty.LabelHeight * 96 / 25.4;

			int dpiX = 0, dpiY = 0;
			labelProperty.GetPrinterDpi(ref dpiX, ref dpiY);
			LabelDpiX = dpiX;
			LabelDpiY = dpiY;
			if (dpiX > 0)
			{
				// Inherited by the items, which align to the printer's dots.
				PixelAlignControl.SetDpiX(this, dpiX);
				PixelAlignControl.SetDpiY(this, dpiY);
				// The rate in use, or the default, is applied again through SetViewZoomRate with
				// the new DPI.
				double rate = viewZoomRate > 0 ? viewZoomRate : DefaultZoomRate;
				viewZoomRate = 0;
				SetViewZoomRate(rate);
			}
			else
			{
				// With the printer unknown the items lose the DPI and the view is unscaled,
				// HorizontalZoom and VerticalZoom giving 1.
				ClearValue(PixelAlignControl.DpiXProperty);
				ClearValue(PixelAlignControl.DpiYProperty);
				RenderTransform = Transform.Identity;
				InvokeZoomRateChanged();
			}

			// The background: the chosen file, or else the picture of the label type.
			if (labelDefinedImageFile != null)
			{
				// The previous type picture is deleted each time, even when the same label type
				// comes again.
				labelDefinedImageFile.Dispose();
				labelDefinedImageFile = null;
			}
			string imageFile = labelProperty.BackgroundFile.GetActualName(DataManager.theLabelFile);
			string path = Group.GetPathName(labelProperty.LabelType);
			// The label type's picture applies only when the label names no background file of its
			// own.
			if (string.IsNullOrEmpty(imageFile) && !string.IsNullOrEmpty(path))
			{
				string paperFile = PaperSync.GetPaperPath() + path + ".kpp";
				EepromFile.PaperInfo info = new EepromFile.PaperInfo();
				if (EepromFile.LoadPaperInfo(paperFile, ref info) && !string.IsNullOrEmpty(info.imageFileExt))
				{
					TempFile tempFile = new TempFile();
					string tempName = tempFile.Name;
					// When the picture can't be extracted the temp file is deleted and no picture
					// is used.
					if (EepromFile.LoadPaperImage(paperFile, tempName))
					{
						// Named with the picture's extension, so the loader can tell its format.
						tempFile.Name = tempName + "." + info.imageFileExt;
						FileName.MoveFile(tempName, tempFile.Name);
						labelDefinedImageFile = tempFile;
						imageFile = tempFile.Name;
					}
					else
						tempFile.Dispose();
				}
			}
			try { backgroundImage = string.IsNullOrEmpty(imageFile) ? null : BitmapHelper.LoadImage(imageFile); }
			catch { backgroundImage = null; }
		}

		/// <summary>Keeps MainWindow's background and print boundary over the label.</summary>
		void DesignerCanvas_LayoutUpdated(object sender, EventArgs e)
		{
			// Runs after every layout pass; each element is found by name and skipped when absent.
			// Sizes are label units times zoom, e.g. width 378 at HorizontalZoom 2 covers 756.
			System.Windows.Shapes.Shape rect = FindName("rectBackground") as System.Windows.Shapes.Shape;
			Image image = FindName("imgBackground") as Image;
			Border boundary = FindName("xPrintBoundary") as Border;
			double width = Width * HorizontalZoom, height = Height * VerticalZoom;
			if (rect != null)
			{
				if (rect.Stroke == null) rect.Stroke = Brushes.Gray;
				SetLeft(rect, GetLeft(this));
				SetTop(rect, GetTop(this));
				rect.Width = width;
				rect.Height = height;
			}
			if (image != null)
			{
				// Source and look are set only when the picture changed, so later layout passes
				// leave them alone.
				if (image.Source != backgroundImage)
				{
					// Over the items, so they show through it.
					image.Source = backgroundImage;
					image.Stretch = Stretch.Fill;
					image.Opacity = 0.4;
				}
				SetLeft(image, GetLeft(this));
				SetTop(image, GetTop(this));
				image.Width = width;
				image.Height = height;
			}
			UIElement boundaryParent = boundary == null ? null : VisualTreeHelper.GetParent(boundary) as UIElement;
			// The boundary sits in another parent, so the label's corner shifted by the
			// adjustments in millimetres is translated into that parent's coordinates; skipped
			// while the designer isn't visible.
			if (boundaryParent != null && IsVisible)
			{
				// Where the printer puts the label: moved by the label's adjustments.
				Point point = TranslatePoint(new Point(labelProperty.LeftAdjust * 96 / 25.4, labelProperty.TopAdjust * 96 / 25.4), boundaryParent);
				if (boundary.BorderBrush == null) boundary.BorderBrush = Brushes.Red;
				boundary.BorderThickness = new Thickness(1);
				boundary.HorizontalAlignment = HorizontalAlignment.Left;
				boundary.VerticalAlignment = VerticalAlignment.Top;
				boundary.Margin = new Thickness(point.X, point.Y, 0, 0);
				boundary.Width = width;
				boundary.Height = height;
			}
		}
		#endregion Properties

		#region Live data
		/// <summary>Asks SystemInfo for the kinds of change the items' data show.</summary>
		protected void UpdateSpyInfo()
		{
			// The kinds of all items are ORed, so SystemInfo hears of each kind at least one item
			// shows; items without data add nothing.
			InfoChangeType type = InfoChangeType.None;
			foreach (DesignerItem item in GetZOrderItems(false))
			{
				IItemData content = item.Content as IItemData;
				if (content == null || content.ItemData == null) continue;
				content.ItemData.UpdateInfoType();
				type |= content.ItemData.InfoType;
			}
			SystemInfo.SetSpyInfoChangeType(this, type);
		}

		/// <summary>
		/// Only items whose data has this kind and whose shown value changed are redrawn; those
		/// giving a new preferred size are resized and kept on the label. None of this enters the
		/// undo log.
		/// </summary>
		public void OnInfoChanged(InfoChangeType type)
		{
			foreach (DesignerItem item in GetZOrderItems(false))
			{
				IItemData content = item.Content as IItemData;
				if (content == null || content.ItemData == null || !content.ItemData.HasInfoType(type)) continue;
				if (!content.ItemData.UpdateShownData()) continue;
				Size? preferSize = null;
				content.ApplyShownData(content.ItemData.ShownValue, ref preferSize);
				if (!preferSize.HasValue) continue;
				UpdateItemSize_NR(item, preferSize.Value.Width, preferSize.Value.Height);
				BetterPosition(item, false);
			}
		}
		#endregion Live data

		#region Zoom
		public const double MinZoomRate = 0.1;
		public double ViewZoomRate { get { return viewZoomRate; } set { viewZoomRate = value; } }
		public Size Viewport { get; set; }
		/// <summary>Screen units for a label unit: the rate is screen pixels for a printer dot.</summary>
		public double HorizontalZoom { get { return (LabelDpiX > 0 && viewZoomRate > 0) ? viewZoomRate * LabelDpiX / 96.0 : 1.0; } }
		/// <summary>
		/// At rate 1 and 203 dpi, 203 / 96 ≈ 2.11: with a 96 DPI screen one printer dot takes one
		/// screen pixel.
		/// </summary>
		public double VerticalZoom { get { return (LabelDpiY > 0 && viewZoomRate > 0) ? viewZoomRate * LabelDpiY / 96.0 : 1.0; } }
		#endregion Zoom

		#region File
		string LabelFileFilter
		{
			// In the form "Name (*ext)|*ext", the name taken from the application's resources.
			get { return string.Format("{0} (*{1})|*{1}", Application.Current.Resources["LabelFileType"], App.EditFileExtension); }
		}

		protected void SetLabelFile(string fileName)
		{
			// Shared with DataManager; an empty string, never null, for a label not yet saved.
			DataManager.theLabelFile = fileName ?? string.Empty;
			// The window title follows the open label file; MainWindow copies it to its title bar.
			Window window = Window.GetWindow(this);
			if (window != null)
				window.Title = string.IsNullOrEmpty(DataManager.theLabelFile) ? Application.Current.Resources["NewLabelTitle"] as string : System.IO.Path.GetFileName(DataManager.theLabelFile);
		}

		/// <summary>Puts a label in the designer: its properties, data source and items.</summary>
		protected void LoadLabel(LabelProperty property, DataManager data, ArrayList items)
		{
			// Order matters: the old items go, the shared data manager is reset and refilled from
			// the label's source (a failing source is ignored and leaves no rows), then the
			// properties and items are set, and OnInfoChanged(All) fills in every item's shown
			// data from that cache.
			EndInPlaceEdit(false);
			DeselectAll();
			foreach (DesignerItem item in GetZOrderItems(false))
				Children.Remove(item);

			DataManager dataManager = DataManager.theDataManager;
			dataManager.ClearCache();
			dataManager.CurrentRow = 0;
			// A source that gives no rows leaves no record of the label before.
			dataManager.CurrentValues = null;
			dataManager.DataTotalRows = 0;
			dataManager.ExternalDataType = data == null ? ExternalDataType.None : data.ExternalDataType;
			dataManager.ConnectionString = data == null ? null : data.ConnectionString;
			dataManager.DataTableDesc = data == null ? null : data.DataTableDesc;
			try { dataManager.CacheData(); }
			catch { }

			labelProperty = property;
			foreach (object obj in items)
				if (obj is DesignerItem) Children.Add(obj as DesignerItem);
			// A loaded label starts with no undo history and counts as unchanged.
			ClearLog();
			IsChanged = false;
			ApplyLabelProperty();
			UpdateSpyInfo();
			OnInfoChanged(InfoChangeType.All);
			InvokeCenterViewRequest();
			CommandManager.InvalidateRequerySuggested();
		}

		public bool OnNewFile(bool force)
		{
			// force skips the question about saving the current label.
			if (!force && !QuerySaveFile()) return false;
			SetLabelFile(string.Empty);
			LoadLabel(new LabelProperty(), null, new ArrayList());
			return true;
		}

		public bool OnOpenFile()
		{
			if (!QuerySaveFile()) return false;
			OpenFileDialog dialog = new OpenFileDialog { Filter = LabelFileFilter, DefaultExt = App.EditFileExtension };
			if (!dialog.ShowDialog(this)) return false;
			// false: saving was already asked about above.
			return OnOpenFile(dialog.FileName, false);
		}

		/// <summary>Opens a label file; querySave first asks to save the current label.</summary>
		public bool OnOpenFile(string fileName, bool querySave)
		{
			if (querySave && !QuerySaveFile()) return false;
			string oldFile = DataManager.theLabelFile;
			try
			{
				// Set first: file names in the label are taken from its folder while it is read.
				DataManager.theLabelFile = fileName;
				LabelProperty property = null;
				DataManager data = null;
				ArrayList items = new ArrayList();
				// One XAML list: the LabelProperty, DataManager and DesignerItems are sorted out
				// by type and anything else is ignored. A file without a LabelProperty is refused.
				foreach (object obj in XamlToItems(File.ReadAllText(fileName)))
				{
					if (obj is LabelProperty) property = obj as LabelProperty;
					else if (obj is DataManager) data = obj as DataManager;
					else if (obj is DesignerItem) items.Add(obj);
				}
				if (property == null) throw new FileFormatException();
				SetLabelFile(fileName);
				LoadLabel(property, data, items);
				return true;
			}
			catch (Exception ex)
			{
				// A failure while reading or parsing puts back the previous file name and leaves
				// the current label as it was.
				DataManager.theLabelFile = oldFile;
				MyMessageBox.Show(this, Application.Current.Resources["OpenFileFailed"] + "\n" + ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>Writes the label: its properties, the data source and the items.</summary>
		public bool DoSaveFile(string fileName)
		{
			// A label with no name yet goes to Save As, which comes back here with the chosen
			// name.
			if (string.IsNullOrEmpty(fileName)) return DoSaveAsFile();
			EndInPlaceEdit(true);
			try
			{
				// A fresh object that takes only these three source settings from the shared data
				// manager.
				DataManager data = new DataManager();
				data.ExternalDataType = DataManager.theDataManager.ExternalDataType;
				data.ConnectionString = DataManager.theDataManager.ConnectionString;
				data.DataTableDesc = DataManager.theDataManager.DataTableDesc;
				// Properties, data source, then the items in drawing order: the list OnOpenFile
				// reads back.
				ArrayList objects = new ArrayList { labelProperty, data };
				objects.AddRange(GetZOrderItems(false));
				File.WriteAllText(fileName, ItemsToXaml(objects), Encoding.UTF8);
				SetLabelFile(fileName);
				IsChanged = false;
				return true;
			}
			catch (Exception ex)
			{
				MyMessageBox.Show(this, Application.Current.Resources["SaveFileFailed"] + "\n" + ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		public bool DoSaveAsFile()
		{
			SaveFileDialog dialog = new SaveFileDialog { Filter = LabelFileFilter, DefaultExt = App.EditFileExtension, FileName = DataManager.theLabelFile };
			if (!dialog.ShowDialog(this)) return false;
			string oldFile = DataManager.theLabelFile, newFile = dialog.FileName;
			if (!string.Equals(oldFile, newFile, StringComparison.OrdinalIgnoreCase))
			{
				// File names kept relative to the label go on pointing at the same files.
				DataManager.theLabelFile = newFile;
				DataManager.theDataManager.UpdateActualDataFile(oldFile, newFile);
				// Each name is taken as it resolves against the old file and recorded again with
				// the new one.
				labelProperty.BackgroundFile = new SuperFileName(newFile, labelProperty.BackgroundFile.GetActualName(oldFile));
				foreach (DesignerItem item in GetZOrderItems(false))
				{
					ObjectImage image = item.Content as ObjectImage;
					if (image != null && image.FileName != null)
						image.FileName = new SuperFileName(newFile, image.FileName.GetActualName(oldFile));
				}
			}
			return DoSaveFile(newFile);
		}

		/// <summary>Asks to save a changed label; false cancels.</summary>
		public bool QuerySaveFile()
		{
			EndInPlaceEdit(true);
			if (!IsChanged) return true;
			// Yes saves, asking for a name if the label has none; No discards; Cancel or closing
			// the box gives false.
			switch (MyMessageBox.Show(this, Application.Current.Resources["SaveChangesConfirm"] as string, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
			{
			case MessageBoxResult.Yes:
				return DoSaveFile(DataManager.theLabelFile);
			case MessageBoxResult.No:
				return true;
			default:
				return false;
			}
		}
		#endregion File
	}
}
