/*
 * The contract for item content filled from a DataProperty: it shows a value and may propose a new
 * size.
 */
using System.Windows;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 由数据填充的项目。
	/// </summary>
	public interface IItemData : IItemContent
	{
		DataProperty ItemData { get; set; }
		/// <summary>显示数据，并给出新的合适大小。</summary>
		void ApplyShownData(string shownData, ref Size? preferSize);
	}
}
