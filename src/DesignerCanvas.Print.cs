using System.Collections;
using System.Windows;

namespace RenlaNor
{
	public partial class DesignerCanvas
	{
		/// <summary>
		/// Prints the label: the print setting dialog, then the pages (LabelPrinter.DoPrint). Sequence
		/// values the label keeps after the job are a change of the label, as any edit. The dialog
		/// belongs to owner, or else to the designer.
		/// </summary>
		public void DoPrint(FrameworkElement owner = null)
		{
			LogChange(() => LabelPrinter.DoPrint(owner ?? this, GetPrintItems(), labelProperty));
		}

		/// <summary>
		/// The label's printed items (IsPrint) in drawing order. They stay on the designer: the
		/// preview and the printer draw copies of them.
		/// </summary>
		public ArrayList GetPrintItems()
		{
			ArrayList items = new ArrayList();
			foreach (DesignerItem item in GetZOrderItems(false))
				if (item.IsPrint) items.Add(item);
			return items;
		}
	}
}
