/*
 * Supplies the designer canvas's command handlers for font, text alignment, item alignment,
 * sizing, rotation and zoom. Most commands come as a pair: an _Enabled handler sets CanExecute
 * from the current selection and may copy an item's state back into the toggle button, menu item
 * or combo box passed as the command parameter. The matching _Executed handler applies the change
 * to each selected item whose content implements the needed interface. Toggle commands share
 * UpdateToggleButtonIsChecked and ApplyToggleButtonIsChecked, and font size goes through
 * GetItemFontSize and SetItemFontSize. After a change, Executed handlers call
 * CommandManager.InvalidateRequerySuggested so WPF re-runs the _Enabled handlers and the controls
 * show the new state.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using RenlaNor.Objects;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Clipboard = System.Windows.Clipboard;
using Binding = System.Windows.Data.Binding;
using ComboBox = System.Windows.Controls.ComboBox;

namespace RenlaNor
{
	public partial class DesignerCanvas : Canvas,ISpyInfoChange
	{
		#region Event CanExecut
		/// <summary>
		/// Only ToggleButton and MenuItem carry a check state here; any other element is left
		/// untouched.
		/// </summary>
		void SetElementIsChecked(FrameworkElement element, bool isChecked)
		{
			if (element is ToggleButton) (element as ToggleButton).IsChecked = isChecked;
			else if (element is MenuItem) (element as MenuItem).IsChecked = isChecked;
		}
		/// <summary>
		/// The filter given here reads the property value itself, not just the content type. So a
		/// Bold button is checked when FirstSelected finds an item whose content is bold.
		/// </summary>
		void UpdateToggleButtonIsChecked(CanExecuteRoutedEventArgs e, ItemFilter filter)
		{
			FrameworkElement element = e.Parameter as FrameworkElement;
			// The parameter must be the control to update; without one there is nothing to sync.
			if (element == null) return;

			// A disabled command always shows unchecked, even if some item has the property set.
			if (e.CanExecute) SetElementIsChecked(element, (FirstSelected(filter) != null));//顯示第一個符合item的屬性
			else SetElementIsChecked(element, false);
		}
		/// <summary>
		/// Toggles by reading the parameter control's current check state and applying its inverse,
		/// so all matching selected items end up with the same value whatever each had before.
		/// </summary>
		void ApplyToggleButtonIsChecked(ExecutedRoutedEventArgs e, ItemFilter filter, ItemActionCheck action)
		{
			bool? isChecked = GetElementIsChecked(e.Parameter as FrameworkElement);
			// A null state means the parameter was not a control with a readable check state, so
			// nothing is changed.
			if (isChecked == null) return;
			bool newCheck = !isChecked.Value;
			foreach (DesignerItem item in this.SelectedItems)
			{
				// Each item's action runs in its own try block, so one item that throws does not
				// stop the rest.
				if (filter(item.Content))
					try	{ action(item, newCheck); } catch { }
			}
			// Makes WPF re-query CanExecute, which runs the _Enabled handlers and refreshes the
			// buttons' check marks.
			CommandManager.InvalidateRequerySuggested();
		}

		#region FontList
		/// <summary>
		/// Applies the font chosen in the font combo box to every selected item that implements
		/// IFontFamily.
		/// </summary>
		private void FontList_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CommandComboBox.ExecuteParameter param = e.Parameter as CommandComboBox.ExecuteParameter;
			// Only parameters built by CommandComboBox are handled; other invocations of the
			// command are ignored.
			if (param == null) return;
			CommandComboBox source = param.Source; if (source == null) return;

			MyFontFamily myFontFamily = source.SelectedItem as MyFontFamily;
			// A selection that is not a MyFontFamily, such as typed text with no match, changes
			// nothing.
			if (myFontFamily == null) return;
			System.Windows.Media.FontFamily fontFamily = myFontFamily.FontFamily;

			//主从同步，值改变
			foreach (DesignerItem item in this.SelectedItems)
			{
				object content = item.Content;
				// The content is cast to Control. Content that implements IFontFamily without
				// being a Control fails inside the try block and is skipped.
				if (content is IFontFamily)
				{
					try
					{
						(content as Control).FontFamily = fontFamily;
						// Called after the font change so the item is refitted to the text's new
						// measured size.
						BetterPosition(item);
					}
					catch { }
				}
			}
			CommandManager.InvalidateRequerySuggested();
		}
		private void FontList_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled when at least one selected item's content accepts a font family.
			DesignerItem designerItem = FirstSelected(content => content is IFontFamily);

			if (designerItem != null)
			{
				e.CanExecute = true;

				//combobox不等于当前item的字体类型
				ComboBox comb = e.Parameter as ComboBox;
				// The combo box is not overwritten while it has keyboard focus, so the user's
				// typing or browsing is left alone. CanExecute has already been set to true before
				// this return.
				if (comb == null || comb.IsKeyboardFocusWithin)  return;
					Control ctl = designerItem.Content as Control;
					// Shows the first font-capable item's font in the combo box, looked up by the
					// font family's Source name.
					comb.SelectedItem = MyFontFamily.GetMyFontFamily(ctl.FontFamily.Source); //异步同步问题
				}
			else 
				e.CanExecute = false;
		}

		#endregion FontList
		#region FontSize

		/// <summary>
		/// IFontSize2 is tested before IFontSize, so content that implements both reports its size
		/// through GetFontSize. Returns false and 12 for content with no font size, so callers can
		/// skip such items.
		/// </summary>
		bool GetItemFontSize(DesignerItem item, out double fontSize)
		{
			if (item.Content is IFontSize2)
			{
				IFontSize2 content = item.Content as IFontSize2;
				fontSize = content.GetFontSize();
				return true;
			}

			else if (item.Content is IFontSize)
			{ 
				Control content = item.Content as Control;
				fontSize = content.FontSize;//访问fontsize否
				return true;
			}
			else
			{
				fontSize = 12d;
				return false;
			}
		}
		/// <summary>
		/// Convenience form that ignores whether the item has a font size and returns 12 when it
		/// does not.
		/// </summary>
		double GetItemFontSize(DesignerItem item)
		{
			double fontSize;
			GetItemFontSize(item, out fontSize);
			return fontSize;
		}

		//接口字符变长/缩放
		public bool SetItemFontSize(DesignerItem item, double fontSize)
		{
			try
			{
				// BetterPosition runs in every case, but when the content reports its own new size
				// the item is resized from that and recalcSize gets false.
				bool recalcSize = true;
				if (item.Content is IFontSize2)
				{
					IFontSize2 content = item.Content as IFontSize2;
					Size? newSize = null;
					content.SetFontSize(fontSize, ref newSize);
					if (newSize.HasValue)
					{
						// The content computed its own new size, so the item is resized directly
						// to that width and height.
						UpdateItemSize_NR(item, newSize.Value.Width, newSize.Value.Height);
						recalcSize = false;
					}
				}
				else if (item.Content is IFontSize)
					(item.Content as Control).FontSize = fontSize;
				else return false;
				BetterPosition(item, recalcSize);//这句很关键
				return true;
			}
			catch { return false; }
		}

		/// <summary>
		/// Applies the size from the font size combo box to every selected item that supports font
		/// size.
		/// </summary>
		private void FontSize_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CommandComboBox.ExecuteParameter param = e.Parameter as CommandComboBox.ExecuteParameter;
			if (param == null) return;
			MyFontSize myFontSize = param.Source as MyFontSize;//排除非MyFontSize
			// Commands whose Source is not a MyFontSize are ignored.
			if (myFontSize == null) return;

			double fontSize = 0;
			// GetSize fails for text that cannot be read as a size; then no item is changed, but
			// focus handling and requery still run.
			if (myFontSize.GetSize(ref fontSize))
			{
				foreach (DesignerItem item in this.SelectedItems)
					SetItemFontSize(item, fontSize);
			}
			// Compares enum order: reasons declared at or after DropDownClosed end the edit and
			// return focus to the canvas. Reasons declared before it leave focus in the combo box.
			if (param.Reason >= CommandComboBox.ExecuteReason.DropDownClosed)
				if (!this.IsKeyboardFocusWithin) this.Focus();//主从同步
			CommandManager.InvalidateRequerySuggested();
		}
		private void FontSize_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			DesignerItem designerItem = FirstSelected(content =>
			{
				if (content is IFontSize) return true;
				else if (content is IFontSize2) return true;
				else return false;
			});

			if (designerItem != null)
			{
				e.CanExecute = true;//输入状态显示item的光标

				MyFontSize myFontSize = e.Parameter as MyFontSize;//combobox的参数
				// Skipped while the combo box has keyboard focus, so a value being typed is not
				// replaced by the item's size.
				if (myFontSize == null || myFontSize.IsKeyboardFocusWithin)
					return;

				// Shows the first matching item's size; 12 would be shown only for content that
				// has no size, which the filter above excludes.
				myFontSize.Size = GetItemFontSize(designerItem);//异步通知
			}
			else e.CanExecute = false;
		}
		#endregion FontSize
		/// <summary>
		/// Toggles bold on every selected IFontStyle item and refits each one, because bold text
		/// changes the measured width.
		/// </summary>
		private void FontBold_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IFontStyle,
				(item, isChecked) =>
					{
						(item.Content as IFontStyle).FontBold = isChecked;
						BetterPosition(item);
					});
		}
		/// <summary>
		/// CanExecute needs any IFontStyle item, but the check mark needs an item that is actually
		/// bold.
		/// </summary>
		private void FontBold_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IFontStyle) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IFontStyle ?
					(content as IFontStyle).FontBold : false);
		}
		/// <summary>
		/// Same pattern as bold, applied to italic.
		/// </summary>
		private void FontItalic_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IFontStyle,
				(item, isChecked) =>
					{
						(item.Content as IFontStyle).FontItalic = isChecked;
						BetterPosition(item);
					});
		}
		private void FontItalic_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IFontStyle) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IFontStyle ?
					(content as IFontStyle).FontItalic : false);
		}
		/// <summary>
		/// Same pattern as bold, applied to underline.
		/// </summary>
		private void FontUnderline_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IFontStyle,
				(item, isChecked) =>
					{
						(item.Content as IFontStyle).Underline = isChecked;
						BetterPosition(item);
					});
		}
		private void FontUnderline_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IFontStyle) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IFontStyle ?
					(content as IFontStyle).Underline : false);
		}
		/// <summary>
		/// Same pattern as bold, applied to strikethrough.
		/// </summary>
		private void FontStrikethrough_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IFontStyle,
				(item, isChecked) =>
					{
						(item.Content as IFontStyle).Strikethrough = isChecked;
						BetterPosition(item);
					});
		}
		private void FontStrikethrough_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IFontStyle) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IFontStyle ?
					(content as IFontStyle).Strikethrough : false);
		}
		/// <summary>
		/// The action ignores the toggled value and always sets Left, so clicking an already
		/// checked button leaves the alignment at Left. These alignment actions do not call
		/// BetterPosition.
		/// </summary>
		private void ContentLeft_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IHorizontalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left);
		}
		private void ContentLeft_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IHorizontalContentAlignment) != null);
			// The button shows checked only when the item's alignment is exactly Left.
			UpdateToggleButtonIsChecked(e, content =>
				content is IHorizontalContentAlignment ?
					(content as Control).HorizontalContentAlignment == System.Windows.HorizontalAlignment.Left : false);
		}

		private void ContentCenter_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IHorizontalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center);
		}
		private void ContentCenter_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IHorizontalContentAlignment) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IHorizontalContentAlignment ?
					(content as Control).HorizontalContentAlignment == System.Windows.HorizontalAlignment.Center : false);
		}
		private void ContentRight_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IHorizontalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right);
		}
		private void ContentRight_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IHorizontalContentAlignment) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IHorizontalContentAlignment ?
					(content as Control).HorizontalContentAlignment == System.Windows.HorizontalAlignment.Right : false);
		}
		/// <summary>
		/// Justify maps to HorizontalAlignment.Stretch.
		/// </summary>
		private void ContentJustify_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IHorizontalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch);
		}
		private void ContentJustify_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IHorizontalContentAlignment) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IHorizontalContentAlignment ?
					(content as Control).HorizontalContentAlignment == System.Windows.HorizontalAlignment.Stretch : false);
		}
		/// <summary>
		/// Vertical counterpart of the horizontal alignment commands; the toggled value is again
		/// ignored.
		/// </summary>
		private void ContentVertTop_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IVerticalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).VerticalContentAlignment = VerticalAlignment.Top);
		}
		private void ContentVertTop_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IVerticalContentAlignment) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IVerticalContentAlignment ?
					(content as Control).VerticalContentAlignment == VerticalAlignment.Top : false);
		}
		private void ContentVertCenter_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IVerticalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).VerticalContentAlignment = VerticalAlignment.Center);
		}
		private void ContentVertCenter_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IVerticalContentAlignment) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IVerticalContentAlignment ?
					(content as Control).VerticalContentAlignment == VerticalAlignment.Center : false);
		}
		private void ContentVertBottom_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IVerticalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).VerticalContentAlignment = VerticalAlignment.Bottom);
		}
		private void ContentVertBottom_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IVerticalContentAlignment) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IVerticalContentAlignment ?
					(content as Control).VerticalContentAlignment == VerticalAlignment.Bottom : false);
		}
		/// <summary>
		/// Vertical justify maps to VerticalAlignment.Stretch.
		/// </summary>
		private void ContentVertJustify_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ApplyToggleButtonIsChecked(e, content => content is IVerticalContentAlignment,
				(item, isChecked) =>
					(item.Content as Control).VerticalContentAlignment = VerticalAlignment.Stretch);
		}
		private void ContentVertJustify_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (FirstSelected(content => content is IVerticalContentAlignment) != null);
			UpdateToggleButtonIsChecked(e, content =>
				content is IVerticalContentAlignment ?
					(content as Control).VerticalContentAlignment == VerticalAlignment.Stretch : false);
		}
		/// <summary>
		/// Each item steps from its own current size, so items of different sizes each move one
		/// step up rather than all taking one size.
		/// </summary>
		private void FontSizeUp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			double fontSize = 0;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (GetItemFontSize(item, out fontSize))
				{
					fontSize = MyFontSize.NextSize(fontSize);
					SetItemFontSize(item, fontSize);
				}
			}
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// Only the first matching item is checked against the maximum. The 0.01 margin keeps a
		/// size that is at the maximum apart from floating point noise from counting as below it.
		/// </summary>
		private void FontSizeUp_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			DesignerItem designerItem = FirstSelected(content =>
			{
				if (content is IFontSize) return true;
				else if (content is IFontSize2) return true;
				else return false;
			});
			if (designerItem != null)
				e.CanExecute = (GetItemFontSize(designerItem) < MyFontSize.s_MaxFontSize - 0.01);
			else e.CanExecute = false;
		}
		/// <summary>
		/// Mirror of FontSizeUp_Executed, stepping each item down with PrevSize.
		/// </summary>
		private void FontSizeDown_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			double fontSize = 0;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (GetItemFontSize(item, out fontSize))
				{
					fontSize = MyFontSize.PrevSize(fontSize);
					SetItemFontSize(item, fontSize);
				}
			}
			CommandManager.InvalidateRequerySuggested();
		}
		private void FontSizeDown_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			DesignerItem designerItem = FirstSelected(content =>
			{
				if (content is IFontSize) return true;
				else if (content is IFontSize2) return true;
				else return false;
			});
			// Enabled only while the first matching item is more than 0.01 above the minimum size.
			if (designerItem != null)
				e.CanExecute = (GetItemFontSize(designerItem) > MyFontSize.s_MinFontSize + 0.01);
			else e.CanExecute = false;
		}

		#endregion
		#region Alignment&Rotate

		private void Alignment_Enabled_ChangePos1N(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedCount >= 1;
		}
		private void Alignment_Enabled_ChangePos2N(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedCount >= 2;
		}
		private void Alignment_Enabled_ChangePos3N(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedCount >= 3;
		}
		/// <summary>
		/// Counts only items that allow width changes; one acts as the reference and at least one
		/// more must be changed.
		/// </summary>
		private void Alignment_Enabled_ChangeWidthN(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CountSelected(content => !(content is INChangeWidth)) >= 2;
		}
		private void Alignment_Enabled_ChangeHeightN(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CountSelected(content => !(content is INChangeHeight)) >= 2;
		}
		/// <summary>
		/// The item FirstSelected returns is the reference and is not moved. For example, with it
		/// at left 40, every other selected item gets left 40.
		/// </summary>
		private void AlignLeft_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => true);//选取第一个物体 
			if (first == null) return;
			double left = GetLeft(first);//物体的left
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first)
					SetLeft(item, left);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		private void AlignTop_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => true);
			if (first == null) return;
			double top = GetTop(first);
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first)
					SetTop(item, top);
			}
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Matches right edges: reference left 40 and width 100 give right 140, so an item of width
		/// 30 is placed at left 110.
		/// </summary>
		private void AlignRight_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => true);
			if (first == null) return;
			double right = GetLeft(first) + first.Width;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first)
					SetLeft(item, right - item.Width);
			}
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Matches bottom edges the same way, using top plus height of the reference.
		/// </summary>
		private void AlignBottom_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => true);
			if (first == null) return;
			double bottom = GetTop(first) + first.Height;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first)
					SetTop(item, bottom - item.Height);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// The reference must itself allow width changes; items that do not allow it keep their
		/// width.
		/// </summary>
		private void AlignSameWidth_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => !(content is INChangeWidth));
			if (first == null) return;
			double width = first.Width;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first && !(item.Content is INChangeWidth))
					ChangeDimension(item, width, null);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		private void AlignSameHeight_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => !(content is INChangeHeight));
			if (first == null) return;
			double height = first.Height;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first && !(item.Content is INChangeHeight))
					ChangeDimension(item, null, height);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// The reference is chosen by whether its height can change. Its width is copied even if
		/// its own width is fixed.
		/// </summary>
		private void AlignSameAll_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// An item that cannot change width gets only the height.
			DesignerItem first = FirstSelected(content => !(content is INChangeHeight));
			if (first == null) return;
			// Items whose height cannot change are skipped entirely; items whose width cannot
			// change get a null width, so only their height changes.
			double width = first.Width, height = first.Height;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first && !(item.Content is INChangeHeight))
					ChangeDimension(item, item.Content is INChangeWidth ? (double?)null : width, height);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// Centers each item on the canvas itself, not on the selection: canvas width 800 and item
		/// width 200 give left 300.
		/// </summary>
		private void AlignHorizontalCenter_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (DesignerItem item in SelectedItems)
				SetLeft(item, (this.Width - item.Width) / 2d);
			CommandManager.InvalidateRequerySuggested();
		}
		private void AlignVerticalCenter_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (DesignerItem item in SelectedItems)
				SetTop(item, (this.Height - item.Height) / 2d);
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// Orders items by horizontal center, ascending; equal centers compare as 0.
		/// </summary>
		private static int ItemHorizontalCenterComparer(DesignerItem item1, DesignerItem item2)
		{
			double r1 = item1.CenterHorizontal;
			double r2 = item2.CenterHorizontal;
			return r1 > r2 ? 1 : (r1 < r2 ? -1 : 0);
		}
		private void AlignSameHorizontalGap_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Items are sorted by center in the clone and then handled in that order.
			ArrayList array = (ArrayList)(this.SelectedItems.Clone());
			array.Sort(new IItemComparer(ItemHorizontalCenterComparer));
			// With fewer than three items there is no inner item to move, so nothing changes.
			if (array.Count < 3) return;
			DesignerItem itemBefore = array[0] as DesignerItem;
			// The outermost items stay put and the gap between centers is shared evenly. For
			// example, centers 10 and 130 with three items give space (130 - 10) / 2 = 60.
			double space = ((array[array.Count - 1] as DesignerItem).CenterHorizontal - itemBefore.CenterHorizontal) / (array.Count - 1);
			double centerTarget = itemBefore.CenterHorizontal + space;

			for (int i = 1; i <= array.Count - 2; i++, centerTarget += space)
			{
				DesignerItem item = array[i] as DesignerItem;
				// Places the item's center on the target: for a target of 70 and width 20, left
				// becomes 60.
				SetLeft(item, centerTarget - item.Width / 2d);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		private static int ItemVerticalCenterComparer(DesignerItem item1, DesignerItem item2)
		{
			double r1 = item1.CenterVertical;
			double r2 = item2.CenterVertical;
			return r1 > r2 ? 1 : (r1 < r2 ? -1 : 0);
		}
		/// <summary>
		/// Vertical counterpart of AlignSameHorizontalGap_Executed, using centers and heights.
		/// </summary>
		private void AlignSameVerticalGap_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ArrayList array = (ArrayList)(this.SelectedItems.Clone());
			array.Sort(new IItemComparer(ItemVerticalCenterComparer));
			if (array.Count < 3) return;
			DesignerItem itemBefore = array[0] as DesignerItem;
			double space = ((array[array.Count - 1] as DesignerItem).CenterVertical - itemBefore.CenterVertical) / (array.Count - 1);
			double centerTarget = itemBefore.CenterVertical + space;

			for (int i = 1; i <= array.Count - 2; i++, centerTarget += space)
			{
				DesignerItem item = array[i] as DesignerItem;
				SetTop(item, centerTarget - item.Height / 2d);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// Centers every other item on the reference item's horizontal center: a center of 100 and
		/// a width of 40 give left 80.
		/// </summary>
		private void AlignHorizontalSame_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => true);
			if (first == null) return;
			double center = first.CenterHorizontal;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first)
					SetLeft(item, center - item.Width / 2d);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// Same as AlignHorizontalSame_Executed, but on the vertical center and heights.
		/// </summary>
		private void AlignVerticalSame_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DesignerItem first = FirstSelected(content => true);
			if (first == null) return;
			double center = first.CenterVertical;
			foreach (DesignerItem item in this.SelectedItems)
			{
				if (item != first)
					SetTop(item, center - item.Height / 2d);
			}
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// The angle comes as a string parameter such as "90" and is added to each item's
		/// RotateAngle; no wrapping to 360 is done here.
		/// </summary>
		private void Rotate_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			int angle = 0;
			// A parameter that is not a whole-number string leaves every item unrotated.
			if (int.TryParse(e.Parameter as string, out angle))
			{
				foreach (DesignerItem item in this.SelectedItems)
					item.RotateAngle += angle;
			}
			CommandManager.InvalidateRequerySuggested();
		}
		#endregion
		private void Selection_Enabled_1(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedCount == 1;
		}
		/// <summary>
		/// True for no selection as well as for exactly one item.
		/// </summary>
		private void Selection_Enabled_01(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedCount <= 1;
		}
		private void Selection_Enabled1N(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedCount >= 1;
		}
		#region Method

		/// <summary>
		/// Raises ZoomRateChanged only when a handler is attached.
		/// </summary>
		protected void InvokeZoomRateChanged()
		{
			if (ZoomRateChanged != null)
				ZoomRateChanged(this, EventArgs.Empty);
		}
		protected void InvokeCenterViewRequest()
		{
			if (CenterViewRequest != null)
				CenterViewRequest(this);
		}
		/// <summary>
		/// Returns true only when the zoom rate changed and the transform was applied.
		/// </summary>
		public bool SetViewZoomRate(double value)
		{
			// Clamps to the range MinZoomRate to 5 before truncating.
			if (value < MinZoomRate) value = MinZoomRate;
			else if (value > 5d) value = 5d;
			// Truncates to two decimals rather than rounding: 1.237 becomes 1.23.
			value = (long)(value * 100d) / 100.0;
			// An unchanged rate returns false without rebuilding the transform or raising the
			// event.
			if (this.viewZoomRate == value) return false;

			this.viewZoomRate = value;
			// The new rate is stored before this check. With LabelDpiX at zero, negative or NaN
			// the method returns false without applying it, and a later call with the same value
			// also returns false.
			if (!(this.LabelDpiX > 0)) return false;

			// Zoom is applied as a render transform, so the canvas layout size is unchanged and
			// only its drawing is scaled.
			this.RenderTransform = new ScaleTransform(HorizontalZoom, VerticalZoom);
			InvokeZoomRateChanged();
			return true;
		}
		

		/// <summary>
		/// Rounds a zoom rate down to a step of fixedRate tenths, using integer division. fixedRate
		/// 2 gives divisor 5, so 1.37 becomes (long)6.85 / 5 = 1.2, and fixedRate 1 gives 1.3.
		/// </summary>
		internal static double GetFixedZoomRate(double zoomRate, int fixedRate)
		{
			// fixedRate 0 throws DivideByZeroException here. A fixedRate above 10 gives 0, and the
			// next line then returns NaN.
			fixedRate = 10 / fixedRate;
			return (long)(zoomRate * fixedRate) / (double)fixedRate;
		}

        #endregion Method
	}
}
