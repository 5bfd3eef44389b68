/*
 * Asks a native ODBC selector DLL for a connection string, falling back to an empty string.
 */
namespace RenlaNor
{
    using System.Runtime.InteropServices;
    using System.Text;

    public class ODBCSelector
    {
        [DllImport("Dz.ODBCSelector.dll", EntryPoint="DZODBCSelector", CharSet=CharSet.Ansi)]
        private static extern int DZODBCSelector(StringBuilder connectionString);
        public static string SelectODBC()
        {
            try
            {
                // The native call fills this buffer. A zero result or any exception, such as a
                // missing DLL, yields string.Empty.
                StringBuilder connectionString = new StringBuilder(0x100A);
                if (DZODBCSelector(connectionString) != 0)
                {
                    return connectionString.ToString();
                }
            }
            catch
            {
            }
            return string.Empty;
        }
    }
}
