/*
 * Two enums of label print settings; neither sets values, so each member's value is its place in
 * the list, from 0.
 */
namespace RenlaNor
{
    /// <summary>
    /// 打印方向；顺序与标签属性窗口的列表相同。
    /// </summary>
    public enum PrintDirection
    {
        Horizontal,
        RotateLeft90,
        RotateRight90,
        Rotate180
    }

    /// <summary>
    /// 标签纸的间隙类型；数值与打印机的间隙类型相同（连续纸、间隙、黑标、孔）。
    /// </summary>
    public enum PaperGapType
    {
        None,
        Gap,
        Black,
        Hole
    }
}
