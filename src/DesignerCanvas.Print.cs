using System.Collections;
using System.Windows;

namespace RenlaNor
{
	public partial class DesignerCanvas
	{
		/// <summary>
		/// Prints the label: the print setting dialog, then the pages (LabelPrinter.DoPrint).
		/// </summary>
		public void DoPrint()
		{
			LabelPrinter.DoPrint(this, GetPrintItems(), labelProperty);
		}

		/// <summary>
		/// The label's printed items (IsPrint) in drawing order. They stay on the designer: the
		/// preview and the printer draw copies of them.
		/// </summary>
		public ArrayList GetPrintItems()
		{
			ArrayList items = new ArrayList();
			foreach (UIElement element in Children)
			{
				DesignerItem item = element as DesignerItem;
				if (item != null && item.IsPrint) items.Add(item);
			}
			return items;
		}
	}
}
