/*
 * The designer's current editing mode, either selecting or the item type a click inserts, plus
 * delegate types for filtering item contents, toggling an item, and centring the view.
 */
namespace RenlaNor
{
    /// <summary>
    /// 设计器当前的编辑对象：选择，或者点击标签时插入的项目类型。
    /// </summary>
    public enum ObjectType
    {
        Select,
        Text,
        Barcode1D,
        Barcode2D,
        Image,
        Rectangle,
        Line
    }

    /// <summary>选择项目内容的过滤条件。</summary>
    public delegate bool ItemFilter(object content);

    /// <summary>对项目设置开关状态。</summary>
    public delegate void ItemActionCheck(DesignerItem item, bool isChecked);

    /// <summary>请求把视图移到标签的中心。</summary>
    public delegate void CenterViewRequestHandler(DesignerCanvas sender);
}
