/*
 * A WPF dialog that edits a DesignerItem through up to three property pages. The general page is
 * always built, the data page only when the content is IItemData, and the defined page only when
 * the content is IItemContent and returns one. Each page sits in the shared gridContainer, is
 * linked to its tab through the tab's Tag, and is shown only while its tab is selected. On OK,
 * every page that reports changes applies them, and their change flags and preferred size are
 * combined into the dialog's result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using Beldator.Helpers;
using RenlaNor.Objects;
using System.Collections.Generic;

namespace RenlaNor
{
	/// <summary>
	/// ItemPropertyDialog.xaml 的交互逻辑
	/// </summary>

	public partial class ItemPropertyDialog : Window
	{
		protected DesignerItem item;
		protected UcPropGeneral propGeneral;
		protected UcPropData propData;
		protected UcPropertyPage propDefined;
		/// <summary>
		/// Maps an item content type to the page control type whose tab was last selected; being
		/// static, it carries that choice across every dialog instance.
		/// </summary>
		protected static Dictionary<Type, Type> s_LastSelectedTab = new Dictionary<Type, Type>();

		public Size? PreferSize { get; protected set; }
		public UcPPChangeType ChangeType { get; protected set; }
		public bool ContentIsChanged
		{
			get
			{
				return ((propGeneral != null && propGeneral.ContentIsChanged) ||
					(propData != null && propData.ContentIsChanged) ||
					(propDefined != null && propDefined.ContentIsChanged));
			}
		}

		public ItemPropertyDialog()
		{
			this.InitializeComponent();
		}

		public ItemPropertyDialog(DesignerItem item)
			: this()
		{
			this.item = item;
			Object content = item.Content;

			this.propGeneral = new UcPropGeneral();
			this.propGeneral.Item = item;
			SetTabControl(tabGeneral, this.propGeneral);

			if (content is IItemData)
			{
				this.propData = new UcPropData();
				this.propData.Item = content as IItemData;
				SetTabControl(tabData, this.propData);
			}
			else
				this.tabCtrl.Items.Remove(tabData);

			// The font tab is removed in every case.
			this.tabCtrl.Items.Remove(tabFont);

			if (content is IItemContent)
				propDefined = (content as IItemContent).CreatePropertyPage();
			if (propDefined != null)
			{
				// Safe to cast here because propDefined can only be non-null when the content is
				// IItemContent.
				ItemTypeDesc itd = (item.Content as IItemContent).ItemTypeDesc;

				this.imgDefined.Source = MyApplication.LoadImage(itd.IconFile);
				this.tbDefined.Text = itd.TypeName;
				SetTabControl(tabDefined, propDefined);
			}
			else
				this.tabCtrl.Items.Remove(tabDefined);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			LoadSelectedTab();
			// Called with null arguments because SetTabControl collapses every page, so without
			// this call no page would be visible until the user changes tabs.
			tabCtrl_SelectionChanged(this, null);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			SaveSelectedTab();
		}

		protected void SetTabControl(TabItem tab, UserControl ctrl)
		{
			ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
			ctrl.VerticalAlignment = VerticalAlignment.Stretch;
			ctrl.Visibility = Visibility.Collapsed;
			// Making each page a focus scope lets it keep its own focused element while hidden.
			FocusManager.SetIsFocusScope(ctrl, true);
			tab.Tag = ctrl;
			gridContainer.Children.Add(ctrl);
		}

		private void tabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (TabItem ti in this.tabCtrl.Items)
			{
				Control content = ti.Tag as Control;

				if (content != null)
				{
					if (ti.IsSelected)
					{
						content.Visibility = Visibility.Visible;
						content.Focus();
					}
					else
						content.Visibility = Visibility.Collapsed;
				}
			}
		}

		protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// When focus would move from a button to the window itself, marking the event handled
			// stops that change instead of passing it to the base handler.
			if (e.NewFocus == this && e.OldFocus is System.Windows.Controls.Primitives.ButtonBase)
				e.Handled = true;
			else
				base.OnPreviewLostKeyboardFocus(e);
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (ContentIsChanged)
			{
				Size? newSize = null;
				UcPPChangeType change = UcPPChangeType.None;
				if ((propGeneral != null) && propGeneral.ContentIsChanged)
					change |= propGeneral.AcceptChanges(ref newSize);
				if ((propData != null) && propData.ContentIsChanged)
					change |= propData.AcceptChanges(ref newSize);
				if ((propDefined != null) && propDefined.ContentIsChanged)
					change |= propDefined.AcceptChanges(ref newSize);

				// If pages report changes but every AcceptChanges returns None, the dialog still
				// ends with false.
				if (change != UcPPChangeType.None)
				{
					this.PreferSize = newSize;
					this.ChangeType = change;
					this.EndDialog(true);
				}
				else
					this.EndDialog(false);
			}
			else
				this.EndDialog(false);
		}

		protected void LoadSelectedTab()
		{
			if (this.item == null)
				return;
			Type type = item.Content.GetType();

			// The empty statement is intended: the || chain tries the stored page, then the data
			// page, then the defined page, and stops at the first SelectTab that succeeds; if none
			// does, the default selection stays.
			if ((s_LastSelectedTab.ContainsKey(type) && SelectTab(s_LastSelectedTab[type])) ||
				(propData != null && SelectTab(propData.GetType())) ||
				(propDefined != null && SelectTab(propDefined.GetType())))
				;
		}

		protected void SaveSelectedTab()
		{
			if (this.item == null)
				return;
			// Stores the page control's type, not the tab, because LoadSelectedTab matches on that
			// type.
			Type type = (tabCtrl.SelectedItem as TabItem).Tag.GetType();

			s_LastSelectedTab[item.Content.GetType()] = type;
		}

		protected bool SelectTab(Type contentType)
		{
			foreach (TabItem ti in this.tabCtrl.Items)
			{
				// Matches the exact runtime type only, so a subclass of contentType does not
				// count.
				if (ti.Tag.GetType().Equals(contentType))
				{
					ti.IsSelected = true;
					return true;
				}
			}
			return false;
		}
	}
}
