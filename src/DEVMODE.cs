/*
 * Lays out the Win32 DEVMODEW structure field by field, so that a block of device settings can be
 * marshalled into managed fields. Order, types and sizes must match the native layout exactly,
 * because sequential layout places each field by its position.
 */
using System.Runtime.InteropServices;

namespace RenlaNor
{
    /// <summary>
    /// The Win32 DEVMODEW structure, as PrinterSettings.GetHdevmode returns it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEVMODE
    {
        /// <summary>
        /// ByValTStr with SizeConst 32 under CharSet.Unicode is an inline buffer of 32 UTF-16
        /// characters, 64 bytes, not a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        /// <summary>
        /// A bit mask telling which of the following fields hold values.
        /// </summary>
        public int dmFields;
        /// <summary>
        /// dmOrientation through dmPrintQuality are the printer view of a native union whose other
        /// member holds display position and orientation.
        /// </summary>
        public short dmOrientation;
        public short dmPaperSize;
        public short dmPaperLength;
        public short dmPaperWidth;
        public short dmScale;
        public short dmCopies;
        public short dmDefaultSource;
        public short dmPrintQuality;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;

        /// <summary>
        /// Default value with every field zero, returned when the driver's DEVMODE can't be read.
        /// </summary>
        public static DEVMODE s_Empty;
    }
}
