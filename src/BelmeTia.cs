/*
 * Loads cursors, images and native libraries for a WPF application, rounds and formats lengths to
 * at most two decimals, and calls the Windows spooler through winspool.drv and printui.dll.
 * MyPrinterSetting wraps the spooler: OpenPrinter returns a handle that the caller must release
 * with ClosePrinter, and GetDriverInfo6 reads the driver's name, manufacturer and hardware ID
 * through that handle. MyLocalPrinters is a combo box that joins the installed printers with the
 * PT3100P devices returned by PT3100P.GetDeviceList. It ranks them by vendor names found in the
 * printer name or in the driver info, and preselects the best-ranked one, falling back to the
 * system default queue. FindPT3100PPrinters fills two static arrays that GetPT3100PPrintInfo later
 * reads by matching index, so it must run before any lookup.
 */
using System;
using System.Linq;
using System.Printing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Beldator.Helpers;
using Microsoft.Win32;
using System.Windows.Input;
using printers;

namespace RenlaNor
{
    /// <summary>
    ///应用程序数据管理类，Application.xaml的函数
    /// </summary>
    public static class MyApplication
    {
        /// <summary>
        /// Binds LoadLibraryW with Unicode marshaling; the result is the module handle, or zero
        /// when Windows cannot load the file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr loadLibrary(string fileName);

        /// <summary>
        ///加载光标资源
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static System.Windows.Input.Cursor LoadCursor(string fileName)
        {
            try
            {
                // The name is resolved as a relative URI against the application's resources, so a
                // bare file name like "busy.cur" refers to a resource in the running application.
                System.Uri source = new System.Uri(fileName, UriKind.Relative);
                return new System.Windows.Input.Cursor(System.Windows.Application.GetResourceStream(source).Stream);
            }
            catch
            {
                // Any failure, such as a malformed URI or a missing resource, yields null instead
                // of an exception, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        ///加载图像资源
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource LoadImage(string fileName)
        {
            try
            {
                // BitmapFrame.Create decodes the first frame of the resource stream into an
                // ImageSource.
                System.Uri source = new System.Uri(fileName, UriKind.Relative);
                return System.Windows.Media.Imaging.BitmapFrame.Create(System.Windows.Application.GetResourceStream(source).Stream);
            }
            catch
            {
                // As with LoadCursor, any failure gives null.
                return null;
            }
        }

        /// <summary>
        ///加载动态链接库
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static IntPtr LoadLibrary(string fileName)
        {
            try
            {
                // A load failure inside Windows returns zero without throwing; the catch only
                // covers exceptions raised by the interop call itself.
                return loadLibrary(fileName);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }
    }

    /// <summary>
    ///长度助手类
    /// </summary>
    public static class MyLengthHelper
    {
        /// <summary>
        ///标记数字位数
        /// </summary>
        public enum TSDL
        {
            /// <summary>
            /// Zero, one or two decimal places for ToString.
            /// </summary>
            Digital_0,
            Digital_1,
            Digital_2,
        }

        /// <summary>
        ///比较
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool Equals(double x, double y)
        {
            // Two lengths count as equal when they differ by less than 0.0001, so 1.00005 equals
            // 1.0.
            return (Math.Abs(x - y) < 0.0001);
        }

        /// <summary>
        ///2位数，向下取整
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static double Floor(double x)
        {
            // Truncates toward negative infinity at two decimals: 1.239 gives 123.9, floored to
            // 123, which is 1.23; -1.231 gives -123.1, floored to -124, which is -1.24.
            return Math.Floor(x * 100.0) / 100.0;
        }

        /// <summary>
        ///2位数，向上取整
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static double Ceiling(double x)
        {
            // Rounds up at two decimals: 1.231 gives 123.1, ceiled to 124, which is 1.24.
            return Math.Ceiling(x * 100.0) / 100.0;
        }

        /// <summary>
        ///转字符串：最多保留二位小数（0~2位小数）
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string ToString(double x)
        {
            // Two decimals is the default precision.
            return ToString(x, TSDL.Digital_2);
        }

        /// <summary>
        ///转字符串：最多保留指定位数的小数（0~2位小数，小数部分会被四舍五入）
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string ToString(double x, TSDL digitalLen)
        {
            // The sign is removed first so the integer arithmetic below always works on a
            // non-negative value and the minus sign is added back at the end.
            bool bMinus = x < 0;
            if (bMinus) x = -x;
            string s = "";

            switch (digitalLen)
            {
                case TSDL.Digital_0:
                    // Adding 0.5 before the cast to long rounds halves up: 2.5 gives 3 and 2.4
                    // gives 2.
                    s = string.Format("{0}", (long)(x + 0.5));
                    break;

                case TSDL.Digital_1:
                    {
                        // Scaled to tenths and rounded: 3.06 gives 31, printed as "3.1"; 3.04
                        // gives 30, whose zero remainder prints just "3".
                        long i = (long)(x * 10.0 + 0.5);
                        if ((i % 10) == 0)
                            s = string.Format("{0}", i / 10);

                        else
                            s = string.Format("{0}.{1}", i / 10, i % 10);
                    }
                    break;

                // Covers Digital_2 and any other enum value.
                default:
                    {
                        // Scaled to hundredths and rounded, then trailing zeros dropped: 1.5 gives
                        // 150 and prints "1.5", 2.999 gives 300 and prints "3", and 1.237 gives
                        // 124 and prints "1.24".
                        long i = (long)(x * 100.0 + 0.5);
                        if ((i % 100) == 0)
                            s = string.Format("{0}", i / 100);

                        else if ((i % 10) == 0)
                            s = string.Format("{0}.{1}", i / 100, (i / 10) % 10);

                        else
                            s = string.Format("{0}.{1}{2}", i / 100, (i / 10) % 10, i % 10);
                    }
                    break;
            }

            // A negative value that rounds to zero, such as -0.001, prints as "0" without a minus
            // sign.
            return bMinus && s != "0" ? "-" + s : s;
        }

        /// <summary>
        ///转字符串：最多保留二位小数（小数部分会被四舍五入），0.0时返回空字符串ZTE
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string ToStringZTE(double x)
        {
            // Uses the tolerant Equals above, so anything within 0.0001 of zero gives an empty
            // string.
            return Equals(x, 0) ? "" : ToString(x);
        }

        /// <summary>
        ///字符串转通用长度
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static double FromString(string s)
        {
            return FromString(s, 0.0);
        }

        /// <summary>
        /// 字符串转通用长度
        /// </summary>
        /// <param name="s"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static double FromString(string s, double defaultValue)
        {
            double d;
            // double.TryParse uses the current culture, and a null, empty or unparsable string
            // falls back to defaultValue, which is then rounded the same way.
            if (!double.TryParse(s, out d))
                d = defaultValue;

            // Rounds to two decimals, halves away from zero: "1.256" gives 125.6 + 0.5, truncated
            // to 126, which is 1.26; "-1.5" gives -150 - 0.5, truncated to -150, which is -1.5.
            return (long)(d * 100.0 + (d < 0 ? -0.5 : 0.5)) / 100.0;
        }
    }

    /// <summary>
    /// 打印机属性函数
    /// </summary>
    public class MyPrinterSetting
    {
        #region NTAPI       
        /// <summary>
        /// Win32 return and mode constants used with the spooler calls below; REG_DWORD marks a
        /// four-byte value in SetPrinterData.
        /// </summary>
        public const UInt32 ERROR_SUCCESS = 0;
        public const UInt32 DM_PROMPT = 4;
        public const UInt32 IDOK = 1;
        public const UInt32 IDCANCEL = 2;
        public const uint REG_SZ = 1;
        public const uint REG_DWORD = 4;

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr handle);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr GlobalUnlock(IntPtr handle);

        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        public static extern int DocumentProperties(
            IntPtr hWnd,
            IntPtr hPrinter/* [in] handle to printer object*/,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pDeviceName,   /* [in]  device name*/
            IntPtr pDevModeOutput,  /* [out] modified device mode */
            IntPtr pDevModeInput,  /* [in] original device mode */
            UInt32 fMode  /* [in]  mode options */);

        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        public static extern int PrinterProperties(
                        IntPtr hwnd, /* [in] handle to parent window*/
                        IntPtr hPrinter /* [in] handle to printer object*/);

        /// <summary>
        /// OpenPrinter overload that takes a raw pointer for the defaults; passing IntPtr.Zero
        /// opens the printer with default access.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        private static extern int OpenPrinter(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pPrinterName, /* [in] string specifying printer object */
            out IntPtr hPrinter, /* [out] printer object handle */
            IntPtr pDefault /* [in] printer defaults to object style */);

        /// <summary>
        /// Sequential layout of the Win32 PRINTER_DEFAULTS passed by reference to OpenPrinter; only
        /// DesiredAccess is set here.
        /// </summary>
        private struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public uint DesiredAccess;
        }
        private const uint PRINTER_ACCESS_ADMINISTER = 0x00000004;
        private const uint PRINTER_ACCESS_USE = 0x0008;
        private const uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        /// <summary>
        /// Combines standard required rights with administer and use rights, which asks for full
        /// control of the printer object.
        /// </summary>
        private const uint PRINTER_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED | PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE;


        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        private static extern int OpenPrinter(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pPrinterName, /* [in] string specifying printer object */
            out IntPtr hPrinter, /* [out] printer object handle */
            ref PRINTER_DEFAULTS pDefault);

        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        public static extern int ClosePrinter(
            IntPtr phPrinter /* [in] printer object handle */);

        /// <summary>
        /// Sequential layout mirroring the level-2 printer info; field order must match the native
        /// structure for marshaling to line up.
        /// </summary>
        public struct PRINTER_INFO_2
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pServerName;      // If NULL, the local print server is used.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pPrinterName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pShareName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pPortName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pDriverName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pComment;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pLocation;
            public IntPtr pDevMode;                  // pointer to DEVMODE structure
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pSepFile;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pPrintProcessor;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pDatatype;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string pParameters;
            public IntPtr pSecurityDescriptor;            // Not used by Microsoft Windows 95/98/Me.
            public int Attributes;
            public int Priority;
            public int DefaultPriority;
            public int StartTime;                  // In minutes UTC.
            public int UntilTime;                  // In minutes UTC.
            public int Status;
            public int cJobs;
            public int AveragePPM;

            /// <summary>
            /// Static default instance with every string null and every number zero.
            /// </summary>
            public static PRINTER_INFO_2 s_Empty;
        }

        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        public static extern int GetPrinter(
               IntPtr hPrinter,
               UInt32 Level,
               IntPtr pPrinter,
               UInt32 cbBuf,
               ref UInt32 pcbNeeded);

        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        public static extern int SetPrinter(IntPtr hPrinter, UInt32 Level, IntPtr pPrinter, UInt32 Command);

        [System.Runtime.InteropServices.DllImport("winspool.drv", EntryPoint = "GetPrinterData")]
        protected static extern UInt32 GetPrinterDataUInt(
                                 IntPtr hPrinter,
                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]   string pValueName,
                                 ref UInt32 pType,
                                 ref UInt32 pData,
                                 UInt32 nSize,
                                 ref UInt32 pcbNeeded);

        /// <summary>
        /// Reads a four-byte printer data value; success is reported only when the spooler returns
        /// ERROR_SUCCESS, and pData is left to the spooler on failure.
        /// </summary>
        public static bool GetPrinterData(IntPtr hPrinter, string pValueName, ref UInt32 pData)
        {
            UInt32 type = 0;
            UInt32 needLen = 0;
            return ERROR_SUCCESS == GetPrinterDataUInt(hPrinter, pValueName, ref type, ref pData, 4, ref needLen);
        }

        public static bool GetPrinterData(IntPtr hPrinter, string pValueName, ref int pData)
        {
            // Reads into an unsigned temporary and writes pData only when the read succeeded, so a
            // failed read leaves the caller's value unchanged.
            UInt32 value = 0;
            if (!GetPrinterData(hPrinter, pValueName, ref value))
                return false;

            pData = (int)value;
            return true;
        }

        [System.Runtime.InteropServices.DllImport("winspool.drv", EntryPoint = "SetPrinterData")]
        protected static extern UInt32 SetPrinterDataUInt(
                                    IntPtr hPrinter,
                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pValueName,
                                    UInt32 Type,
                                    ref UInt32 pData,
                                    uint cbData);

        public static bool SetPrinterData(IntPtr hPrinter, string pValueName, UInt32 pData)
        {
            // Always stores the value as a four-byte REG_DWORD.
            return (ERROR_SUCCESS == SetPrinterDataUInt(hPrinter, pValueName, REG_DWORD, ref pData, 4));
        }

        public static IntPtr OpenPrinter(string printerName)
        {
            {
                // Returns an open printer handle, or IntPtr.Zero when neither attempt works; a
                // non-zero handle must be released with ClosePrinter.
                IntPtr hPrinter = IntPtr.Zero;
                try
                {
                    // The first attempt asks for full access, which the spooler may refuse to a
                    // non-administrator.
                    PRINTER_DEFAULTS pd = new PRINTER_DEFAULTS { DesiredAccess = PRINTER_ALL_ACCESS };
                    if (OpenPrinter(printerName, out hPrinter, ref pd) != 0)
                    {
                        if (hPrinter != IntPtr.Zero)
                            return hPrinter;
                    }
                }
                catch
                {
                }
                try
                {
                    // The fallback opens with default access, which can still serve read calls
                    // such as GetPrinterDriver.
                    if (OpenPrinter(printerName, out hPrinter, IntPtr.Zero) != 0)
                    {
                        if (hPrinter != IntPtr.Zero)
                            return hPrinter;
                    }
                }
                catch
                {
                }
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Sequential layout of the level-6 driver info; the private date and version fields keep
        /// the later manufacturer and hardware ID fields at their native offsets.
        /// </summary>
        public struct DRIVER_INFO_6
        {
            public UInt32 cVersion;  // 1 (95/98/Me, 2000/XP), 3 (2000/XP), 4 (Vista and higher)
            [MarshalAs(UnmanagedType.LPStr)]
            public string pName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pEnvironment;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDriverPath;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataFile; // Not used by Microsoft Windows 2000/XP.
            [MarshalAs(UnmanagedType.LPStr)]
            public string pConfigFile; // Not used by Microsoft Windows 2000/XP.
            [MarshalAs(UnmanagedType.LPStr)]
            public string pHelpFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDependentFiles; // Not used by Microsoft Windows 2000/XP.
            [MarshalAs(UnmanagedType.LPStr)]
            public string pMonitorName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDefaultDataType;  // Not used by Microsoft Windows 2000/XP.
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszzPreviousNames;
            private System.Runtime.InteropServices.ComTypes.FILETIME ftDriverDate; // Not used by Microsoft Windows 95/98/Me.
            private ulong dwlDriverVersion_1;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pszMfgName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszOEMUrl;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszHardwareID;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszProvider;
            /// <summary>
            /// Default instance with null strings, returned by GetDriverInfo6 whenever the driver
            /// info cannot be read.
            /// </summary>
            public static DRIVER_INFO_6 s_Empty;
        }

        [System.Runtime.InteropServices.DllImport("winspool.drv")]
        protected static extern UInt32 GetPrinterDriver(IntPtr hPrinter, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pEnvironment,
                                                                    UInt32 Level, // 版本 1（95 / 98/Me、2000 / xp）、3（2000 / xp）、和 4（vista 或更高版本）
                                                                    IntPtr pDriverInfo, Int32 cbBuf, ref Int32 pcbNeeded);

        public static DRIVER_INFO_6 GetDriverInfo6(IntPtr hPrinter)
        {
            // Reads the level-6 driver info in two passes, first asking only for the needed size
            // and then filling a buffer of that size.
            if (hPrinter == IntPtr.Zero)
                return DRIVER_INFO_6.s_Empty;

            IntPtr pDrvInfo = IntPtr.Zero;
            int bufferNeeded = 0;
            try
            {
                // A null environment means the current one; with a zero-size buffer this call
                // fails but sets bufferNeeded to the size required.
                GetPrinterDriver(hPrinter, null, 6, pDrvInfo, 0, ref bufferNeeded);
                if (bufferNeeded > 0)
                {
                    // Ten spare bytes are allocated beyond the reported size.
                    pDrvInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufferNeeded + 10);
                    // The spooler returns non-zero on success, so a result different from
                    // ERROR_SUCCESS (zero) is the success case and the buffer is converted to the
                    // structure.
                    if (ERROR_SUCCESS != GetPrinterDriver(hPrinter, null, 6, pDrvInfo, bufferNeeded, ref bufferNeeded))
                        return (DRIVER_INFO_6)System.Runtime.InteropServices.Marshal.PtrToStructure(pDrvInfo, typeof(DRIVER_INFO_6));
                }
            }
            catch
            {
            }
            finally
            {
                // Runs on every path, including the early return above, so the unmanaged buffer is
                // always released.
                if (pDrvInfo != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pDrvInfo);
            }

            return DRIVER_INFO_6.s_Empty;
        }

        /// <summary>
        ///方法重载
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public static bool DocumentProperties(System.Windows.DependencyObject owner, string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return false;

            // "/e" asks printui for the printing preferences dialog of the named printer; owner is
            // not used.
            return RunPrintUI(printerName, "/e");
        }

        public static bool PrinterProperties(System.Windows.DependencyObject owner, string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return false;

            // "/p" asks printui for the printer properties dialog; owner is not used.
            return RunPrintUI(printerName, "/p");
        }

        private static bool RunPrintUI(string printerName, string argument)
        {
            // The name is wrapped in double quotes on the command line, so a name that itself
            // contains a quote is rejected before anything is started.
            if (printerName.IndexOf('"') >= 0)
                return false;

            // OverrideBusyCursor is held for the whole launch and wait, and disposed when the
            // method returns.
            using (new OverrideBusyCursor())
            {
                try
                {
                    using (System.Diagnostics.Process pr = new System.Diagnostics.Process())
                    {
                        // For a printer named Office and "/p" the command line is:
                        // printui.dll,PrintUIEntry /n "Office" /p.
                        argument = "printui.dll,PrintUIEntry /n \"" + printerName + "\" " + argument;
                        pr.StartInfo = new System.Diagnostics.ProcessStartInfo("rundll32.exe", argument);
                        if (!pr.Start())
                            return false;

                        // Waits at most 10000 milliseconds for the dialog process to become idle;
                        // the result is false if it does not do so in time.
                        return pr.WaitForInputIdle(10000);
                    }
                }
                catch
                {
                    // Start failures, such as rundll32 not being found, are reported as false.
                    return false;
                }
            }
        }
        #endregion
    }

    /// <summary>
    ///本地打印机列表
    /// </summary>
    public class MyLocalPrinters : CommandComboBox
    {
        public static string[] InstalledPrinters
        {
            get
            {
                // Re-queried on every read, so the list reflects printers added or removed since
                // the last call.
                PrinterSettings.StringCollection sc = PrinterSettings.InstalledPrinters;
                string[] ret = new string[sc.Count];
                sc.CopyTo(ret, 0);
                // Sorted case-insensitively under the current culture, so "brother" and "Canon"
                // keep alphabetical order regardless of case.
                Array.Sort(ret, new System.Collections.CaseInsensitiveComparer());
                return ret;
            }
        }

        public string SelectedPrinter
        {
            get
            {
                // A negative index means nothing is selected, and an empty string is returned.
                return (SelectedIndex < 0) ? string.Empty : Items[SelectedIndex] as string;
            }
            set
            {
                // Null or empty clears the selection.
                if (string.IsNullOrEmpty(value))
                    SelectedIndex = -1;

                else
                {
                    // First pass: an exact name match, ignoring case, wins.
                    for (int i = 0; i < Items.Count; ++i)
                    {
                        if ((Items[i] as string).Equals(value, StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedIndex = i;
                            return;
                        }
                    }

                    // Second pass: either name may be a prefix of the other, so "Office" selects
                    // "Office Laser" and "Office Laser (Copy 1)" also selects "Office Laser"; the
                    // first item in list order wins.
                    for (int i = 0; i < Items.Count; ++i)
                    {
                        var name = Items[i] as string;
                        if (name.StartsWith(value, StringComparison.OrdinalIgnoreCase) || value.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedIndex = i;
                            return;
                        }
                    }

                    // No match clears the selection instead of keeping the previous one.
                    SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Kept in step with _PT3100PPrinterNames: entry i of the names belongs to entry i of the
        /// devices.
        /// </summary>
        private static PT3100P.DeviceInfo[] _PT3100PDevices;
        private static string[] _PT3100PPrinterNames;

        /// <summary>
        /// Looks for PT3100P printers on the serial ports and names each "PT3100P " and its port,
        /// so that IsPT3100P knows the name and GetPT3100PPrintInfo finds the device.
        /// </summary>
        public static string[] FindPT3100PPrinters()
        {
            // Both arrays are replaced together on every call, so a later lookup sees only the
            // most recent device list.
            _PT3100PDevices = PT3100P.GetDeviceList();
            _PT3100PPrinterNames = _PT3100PDevices.Select(device => "PT3100P " + device.Port).ToArray();
            return _PT3100PPrinterNames;
        }

        /// <summary>
        /// Returns null before FindPT3100PPrinters has run or when no generated name matches.
        /// </summary>
        public static PT3100P.DeviceInfo GetPT3100PPrintInfo(string printName)
        {
            if (_PT3100PPrinterNames == null || _PT3100PDevices == null)
                return null;

            for (int i = 0; i < _PT3100PPrinterNames.Length; i++)
            {
                // The comparison is exact and case-sensitive, so the name must be passed as
                // FindPT3100PPrinters built it.
                if (_PT3100PPrinterNames[i].Equals(printName))
                {
                    return _PT3100PDevices[i];
                }
            }
            return null;
        }

        public static bool IsPT3100P(string printName)
        {
            // A name shorter than the prefix cannot match, which also keeps Substring from going
            // out of range.
            if (printName.Length < "PT3100P".Length)
            {
                return false;
            }
            // The prefix check is case-sensitive: "PT3100P COM3" matches, "pt3100p COM3" does not.
            return printName.Substring(0, "PT3100P".Length).Equals("PT3100P");
        }

        /// <summary>
        ///构造已安装的打印机列表，按厂商优先级排序。
        /// </summary>
        public MyLocalPrinters()
        {
            // Printers are ranked: 8 for names containing BrimeVio, 5 for names containing
            // Beldator, 4 for other printers whose driver reports one of the vendors, and 1 for
            // the rest.
            string[] allPrinters = InstalledPrinters.Concat(FindPT3100PPrinters()).ToArray();
            // The copied names are the same installed names, in the same order, as the first part
            // of allPrinters.
            Array.Copy(InstalledPrinters, 0, allPrinters, 0, InstalledPrinters.Length);

            if (allPrinters != null && allPrinters.Count() > 0)
            {
                byte[] ranks = new byte[allPrinters.Count()];

                for (int i = 0; i < ranks.Count(); ++i)
                {
                    // A name containing BrimeVio ranks 8; otherwise a name containing Beldator
                    // ranks 5; anything else starts at 1.
                    ranks[i] = allPrinters[i].IndexOf("BrimeVio", StringComparison.OrdinalIgnoreCase) >= 0 ? (byte)8 :
                               (allPrinters[i].IndexOf("Beldator", StringComparison.OrdinalIgnoreCase) >= 0 || allPrinters[i].IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0) ? (byte)5 : (byte)1;

                    // Only rank-1 names pay for opening the printer and reading its driver info.
                    if (ranks[i] == 1 && IsPrtDataPrinter(allPrinters[i]))
                        ranks[i] = 4;
                }

                // Items are added from the highest rank down, and within a rank in the sorted
                // order of allPrinters. With ranks A=1, "BrimeVio X"=8 and "Beldator Y"=5, the
                // list becomes "BrimeVio X" (selected), "Beldator Y", A.
                for (byte rank = 9; rank >= 1; --rank)
                {
                    for (int i = 0; i < allPrinters.Count(); ++i)
                    {
                        if (ranks[i] == rank)
                        {
                            // Only the first item of rank above 1 is selected; rank-1 items never
                            // set the selection here.
                            if (rank > 1 && this.SelectedIndex < 0)
                                this.SelectedIndex = this.Items.Add(allPrinters[i]);
                            else
                                this.Items.Add(allPrinters[i]);
                        }
                    }
                }

                // When no vendor printer exists, the system default queue is selected through the
                // prefix-tolerant SelectedPrinter setter.
                if (this.SelectedIndex < 0 && this.Items.Count > 0)
                {
                    using (System.Printing.LocalPrintServer printServer = new LocalPrintServer())
                    using (PrintQueue queue = printServer.DefaultPrintQueue)
                    {
                        if (queue != null)
                            SelectedPrinter = queue.Name;
                    }
                    // If the default queue did not match any item, the first item is selected so
                    // the list never opens empty-handed.
                    if (this.SelectedIndex < 0)
                        this.SelectedIndex = 0;
                }
            }
        }

        public static System.Printing.PrintQueue GetPrintQueue(string printerName)
        {
            try
            {
                using (System.Printing.LocalPrintServer printServer = new LocalPrintServer())
                {
                    // The queue is opened on a local print server that is disposed when the using
                    // block ends; any failure, such as an unknown name, gives null.
                    return new PrintQueue(printServer, printerName);
                }
            }
            catch
            {
                return null;
            }
        }

        public static bool IsIniPrinter(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return false;

            // Names containing KP100 or KP4300 anywhere, ignoring case, count as ini printers.
            return printerName.IndexOf("KP100", StringComparison.OrdinalIgnoreCase) >= 0
                || printerName.IndexOf("KP4300", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string GetIniPrinterIniFile(string printerName)
        {
            if (!IsIniPrinter(printerName))
                return string.Empty;

            // Builds the Windows folder path as returned by GetSafePath, then appends Temp\ and
            // the printer name with .ini; for a non-ini printer the result is empty.
            return Beldator.Utilities.FileName.GetSafePath(Environment.GetFolderPath(System.Environment.SpecialFolder.Windows)) + @"Temp\" + printerName + ".ini";
        }

        public static bool IsPrtDataPrinter(string printerName)
        {
            // Opens with the fallback logic of MyPrinterSetting.OpenPrinter, so a printer that
            // cannot be opened at all counts as not matching.
            IntPtr hPrinter = MyPrinterSetting.OpenPrinter(printerName);
            if (hPrinter == IntPtr.Zero)
                return false;

            bool bRet = IsPrtDataPrinter(hPrinter);
            // The handle is closed here because this overload opened it; the IntPtr overload
            // leaves closing to its caller.
            MyPrinterSetting.ClosePrinter(hPrinter);

            return bRet;
        }

        public static bool IsPrtDataPrinter(IntPtr hPrinter)
        {
            if (hPrinter == IntPtr.Zero)
                return false;

            // When the driver info cannot be read, s_Empty comes back with a null name and the
            // check below gives false.
            MyPrinterSetting.DRIVER_INFO_6 info6 = MyPrinterSetting.GetDriverInfo6(hPrinter);
            // Requires a driver name plus BrimeVio or BeldatorTech, ignoring case, in either the
            // hardware ID or the manufacturer name.
            return !string.IsNullOrEmpty(info6.pName)
                && ((!string.IsNullOrEmpty(info6.pszHardwareID) && info6.pszHardwareID.IndexOf("BrimeVio", StringComparison.OrdinalIgnoreCase) >= 0)
                || (!string.IsNullOrEmpty(info6.pszMfgName) && info6.pszMfgName.IndexOf("BrimeVio", StringComparison.OrdinalIgnoreCase) >= 0)
                || (!string.IsNullOrEmpty(info6.pszHardwareID) && info6.pszHardwareID.IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0)
                || (!string.IsNullOrEmpty(info6.pszMfgName) && info6.pszMfgName.IndexOf("BeldatorTech", StringComparison.OrdinalIgnoreCase) >= 0));

        }
    }
}
