/*
 * Enumerations of where an item's data comes from and of the external source kind a data manager
 * uses.
 */
namespace RenlaNor
{
    /// <summary>
    /// 项目数据的来源类型。
    /// </summary>
    public enum DataType
    {
        Const,
        Sequence,
        Database,
        Document,
        System,
        DateTime,
        Clipboard
    }

    /// <summary>
    /// 外部数据的类型。
    /// </summary>
    public enum ExternalDataType
    {
        None,
        Excel,
        Access,
        Text,
        ODBC
    }
}
