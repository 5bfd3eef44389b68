/*
 * Holds the results of dragging an item: a caller sets only the values that moved, and
 * AllowChangeAll is fixed when the object is constructed.
 */
namespace RenlaNor.Objects
{
	/// <summary>
	/// 拖动改变项目位置和大小时的新值；null 表示不变。
	/// </summary>
	public class ItemPositionChangeInfo
	{
		public ItemPositionChangeInfo(bool allowChangeAll)
		{
			AllowChangeAll = allowChangeAll;
		}

		/// <summary>是否允许同时改变宽度和高度。</summary>
		public bool AllowChangeAll { get; private set; }
		public double? NewX { get; set; }
		public double? NewY { get; set; }
		public double? NewWidth { get; set; }
		public double? NewHeight { get; set; }
	}
}
