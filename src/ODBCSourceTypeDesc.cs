/*
 * Holds a database name and a data source address, both starting empty.
 */
namespace RenlaNor
{
    public class ODBCSourceTypeDesc
    {
        public string Database = string.Empty;    // 数据库名称
        public string DataSource = string.Empty;  // 服务器地址及端口
    }
}
