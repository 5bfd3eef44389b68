/*
 * Holds a printer's label print parameters as nullable values, where null means not known and,
 * when saving, leave as stored. Setting PrinterName classifies the printer, and that
 * classification decides whether LoadPrinterSetting and SavePrinterSetting use an ini file or
 * printer data accessed through an opened printer handle. Values come either from the printer
 * itself, through the name constructor, or from a LabelProperty, which loads the stored values
 * first and then overwrites them with the label's. ChangePrintParameters writes the values and can
 * queue a restore of the previous ones for when the dispatcher goes idle.
 */
using System;
using System.Windows.Forms;
using System.Windows.Threading;

namespace RenlaNor
{
    public class PrinterSetting : MyPrinterSetting, System.ICloneable
    {
        /// <summary>
        /// Sentinel that LoadPrinterSetting accepts for quality, darkness, speed and gap type even
        /// though it lies above each Max limit.
        /// </summary>
        public const int SameAsPrinter = 0xff;
        /// <summary>
        /// Inclusive upper bounds checked when reading printer data; a stored value above its
        /// bound, other than SameAsPrinter, is loaded as null.
        /// </summary>
        public const int MaxPrintQuality = 2;
        public const int MaxPrintDarkness = 19;
        public const int DefPrintDarkness = 5;
        public const int MaxPrintSpeed = 4;
        public const int DefPrintSpeed = 2;
        public const int MaxGapType = 3;

        /// <summary>
        /// Chooses where parameters are kept; Unknown makes LoadPrinterSetting return true without
        /// reading anything and SavePrinterSetting return false.
        /// </summary>
        protected enum PrinterParamType
        {
            Unknown,
            IniFile,
            PrtData,
        };

        public string PrinterName 
        {
            get { return printerName; }
            set
            {
                printerName = value;
                // The printer-data check runs first, so a name that both lookups accept is treated
                // as PrtData. ParamType is set only here, so it follows every name change.
                if ( MyLocalPrinters.IsPrtDataPrinter(printerName) )
                    ParamType = PrinterParamType.PrtData;
                else if ( MyLocalPrinters.IsIniPrinter(printerName) )
                    ParamType = PrinterParamType.IniFile;
                else
                    ParamType = PrinterParamType.Unknown;
            }
        }
        protected string printerName = string.Empty;
        public byte PrinterType = 0;

        protected PrinterParamType ParamType;

        public int? PageWidth = null; // dots. invalid if it is null
        public int? PageHeight = null; // dots. invalid if it is null
        /// <summary>
        /// Direction, PageWidth and PageHeight are filled only from a LabelProperty; neither load
        /// nor save reads or writes them.
        /// </summary>
        public PrintDirection? Direction = null;
        public int? PrintQuality = null; // 0 to 2, 0xff for production none
        public int? PrintDarkness = null; // 0 to 19, 0xff for production none
        public int? PrintSpeed = null; // 0 to 4, 0xff for production none
        public int? GapType = null; // 0-3, 0xff for production none
        public int? GapLength = null; // mm * 100

        public PrinterSetting()
            : base()
        {
        }

        /// <summary>
        /// Loads the stored parameters at once; if loading fails the nullable fields stay null.
        /// </summary>
        public PrinterSetting(string printerName)
            : this()
        {
            this.PrinterName = printerName;
            LoadPrinterSetting();
        }

        public PrinterSetting(LabelProperty prop) : this()
        {
            // A null label leaves the name empty, so later loads and saves return false.
            if ( null == prop )
                return;
            
            this.PrinterName = prop.PrinterName;
            LoadPrinterSetting();

            int dpiX = 0, dpiY = 0;
            // When the printer resolution is unavailable the page size stays null.
            if ( prop.GetPrinterDpi(ref dpiX, ref dpiY) )
            {
                // Millimetres to dots, truncated after adding 0.1 so tiny floating errors don't
                // lose a dot: 25.4 mm at 300 dpi may compute as 299.9999, and adding 0.1 makes it
                // 300.
                PageWidth  = (int)(prop.LabelWidth  * dpiX / 25.4 + 0.1);
                PageHeight = (int)(prop.LabelHeight * dpiY / 25.4 + 0.1);
            }
            Direction = prop.PrintDirection;
            PrintQuality = prop.PrintQuality;
            PrintDarkness = prop.DarknessAdjust;
            PrintSpeed = prop.SpeedAdjust;
            GapType = (int)prop.GapType; // the definition of gap type is same
            // Stored as hundredths of a millimetre, rounded: 2.456 mm gives 245.6 + 0.5 = 246.1,
            // so 246.
            GapLength = (int)(prop.GapLength * 100 + 0.5);
        }

        public bool LoadPrinterSetting()
        {
            string name = this.PrinterName;
            if ( string.IsNullOrEmpty(name) )
                return false;

            IntPtr hPrinter = System.IntPtr.Zero;
            try
            {
                int value = 0;

                // An Unknown type matches no case and still reaches return true.
                switch ( this.ParamType )
                {
                case PrinterParamType.IniFile:
                    string iniFileName = MyLocalPrinters.GetIniPrinterIniFile(name);
                    if ( string.IsNullOrEmpty(iniFileName) )
                        return false;

                    Beldator.Utilities.IniFile iniSet = new Beldator.Utilities.IniFile(iniFileName);

                    // The ini file holds no quality value, so on this path it is always null.
                    PrintQuality = null;
                    // -1 is the default for a missing key; any negative value is loaded as null.
                    int darkness = iniSet.GetValue("KP4300", "KP_DENSITY", -1);
                    PrintDarkness = (darkness >= 0) ? darkness : (int?)null;

                    int speed = iniSet.GetValue("KP4300", "KP_SPEED", -1);
                    PrintSpeed = (speed >= 0) ? speed : (int?)null;

                    int gapType = iniSet.GetValue("KP4300", "KP_PAPER_GAP", -1);
                    GapType = (gapType >= 0) ? gapType : (int?)null;

                    int gapLength = iniSet.GetValue("KP4300", "KP_GAP_WIDTH", -1);
                    GapLength = (gapLength >= 0) ? gapLength : (int?)null;

                    break;

                case PrinterParamType.PrtData:
                    hPrinter = OpenPrinter(name);
                    if ( IntPtr.Zero == hPrinter )
                        return false;

                    // && binds before ?:, so a failed read or an out-of-range value gives null;
                    // for darkness 0xff and 12 are kept, 25 becomes null. Reusing value is
                    // harmless because a failed read never uses it.
                    PrintQuality = GetPrinterData(hPrinter, "PrintQuality", ref value) && 
                                    (value == SameAsPrinter || value <= MaxPrintQuality) ? value : (int?)null;

                    PrintDarkness = GetPrinterData(hPrinter, "PrintDarkness", ref value) && 
                                    (value == SameAsPrinter || value <= MaxPrintDarkness) ? value : (int?)null;

                    PrintSpeed = GetPrinterData(hPrinter, "PrintSpeed", ref value) && 
                                    (value == SameAsPrinter || value <= MaxPrintSpeed) ? value : (int?)null;

                    GapType = GetPrinterData(hPrinter, "GapType", ref value) && 
                                    (value == SameAsPrinter || value <= MaxGapType) ? value : (int?)null;

                    // Gap length is taken as read, with no range check.
                    GapLength = GetPrinterData(hPrinter, "GapLength", ref value) ? value : (int?)null;
                    break;
                }

                return true;
            }
            catch
            {
                // Any exception from the ini file or printer calls reports failure; fields already
                // assigned keep their new values.
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns, so an opened handle is closed.
                if ( hPrinter != System.IntPtr.Zero )
                    ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// Writes only non-null fields, so a null leaves the stored value as it was.
        /// </summary>
        public bool SavePrinterSetting()
        {
            string name = this.PrinterName;
            if ( String.IsNullOrEmpty(name) )
                return false;

            IntPtr hPrinter = System.IntPtr.Zero;
            try
            {
                switch ( this.ParamType )
                {
                case PrinterParamType.IniFile:
                    string iniFileName = MyLocalPrinters.GetIniPrinterIniFile(name);
                    if ( string.IsNullOrEmpty(iniFileName) )
                        return false;

                    Beldator.Utilities.IniFile iniSet = new Beldator.Utilities.IniFile(iniFileName);
                    // Print quality is not written on the ini path, matching the load side.
                    if ( PrintDarkness != null )
                        iniSet.SetValue("KP4300", "KP_DENSITY", (int)PrintDarkness);

                    if ( PrintSpeed != null )
                        iniSet.SetValue("KP4300", "KP_SPEED", (int)PrintSpeed);

                    if ( GapType != null )
                        iniSet.SetValue("KP4300", "KP_PAPER_GAP", (int)GapType);

                    if ( GapLength != null )
                        iniSet.SetValue("KP4300", "KP_GAP_WIDTH", (int)GapLength);

                    return true;

                case PrinterParamType.PrtData:
                    hPrinter = OpenPrinter(name);
                    if ( IntPtr.Zero == hPrinter )
                        return false;

                    if ( PrintQuality != null )
                        SetPrinterData(hPrinter, "PrintQuality", (uint)PrintQuality);

                    if ( PrintDarkness != null )
                        SetPrinterData(hPrinter, "PrintDarkness", (uint)PrintDarkness);

                    if ( PrintSpeed != null )
                        SetPrinterData(hPrinter, "PrintSpeed", (uint)PrintSpeed);

                    if ( GapType != null )
                        SetPrinterData(hPrinter, "GapType", (uint)GapType);

                    if ( GapLength != null )
                        SetPrinterData(hPrinter, "GapLength", (uint)GapLength);

                    return true;
                }
            }
            catch
            {
            }
            finally
            {
                if ( hPrinter != System.IntPtr.Zero )
                    ClosePrinter(hPrinter);
            }

            // Reached for Unknown printers and after any exception.
            return false;
        }

        /// <summary>
        /// With recoverLater false this is just a save; otherwise the currently stored values are
        /// captured so they can be put back later.
        /// </summary>
        public bool ChangePrintParameters(bool recoverLater)
        {
            if ( !recoverLater )
                return SavePrinterSetting();

            // after printing, older printer param will be recovered
            PrinterSetting oldSetting = new PrinterSetting(this.PrinterName);

            // The snapshot must be taken before this save, or it would read back the new values.
            bool ret = SavePrinterSetting();
            // The restore is queued on the calling thread's dispatcher at ApplicationIdle
            // priority, so it runs only after that dispatcher has handled higher-priority work; if
            // the thread runs no dispatcher loop it never runs. The returned value reflects only
            // the first save.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new MethodInvoker(() => oldSetting.SavePrinterSetting()), DispatcherPriority.ApplicationIdle);
            return ret;
        }

        object ICloneable.Clone()
        {
            // The fields declared here are values, nullable values or a string, so changes to the
            // copy's fields don't affect the original.
            return this.MemberwiseClone(); // MemberwiseClone() is a shallow copy
        }

        public PrinterSetting Clone()
        {
            // Typed wrapper over the explicit interface method, so callers get a PrinterSetting
            // without casting.
            return ((ICloneable)this).Clone() as PrinterSetting;
        }
    }
}
