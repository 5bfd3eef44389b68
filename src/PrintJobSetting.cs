/*
 * Holds per-job print options and clones them with a separate PrinterSetting.
 * PrinterSettingsExtension reads a printer's DEVMODE through a global memory handle from
 * PrinterSettings. It locks the handle to get a pointer and copies the structure out. It then
 * unlocks and frees the handle, and returns an empty DEVMODE on failure.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using RenlaNor.Objects;


namespace RenlaNor
{
    public class PrintJobSetting : ICloneable
    {
        public PrinterSetting PrinterSetting;
        /// <summary>
        /// Defaults: one page, one copy, starting at record 1, with automatic page separation and
        /// saving info after printing both on.
        /// </summary>
        public int JobPages = 1;
        public int JobCopies = 1;
        public int StartRecNo = 1;
        public bool AutoSeperatePage = true;
        public bool SaveInfoAfterPrint = true;

        public PrintJobSetting() { }
        /// <summary>
        /// Builds PrinterSetting from the label's properties; the parameterless constructor leaves
        /// it null.
        /// </summary>
        public PrintJobSetting(LabelProperty prop)
            : this()
        {
            PrinterSetting = new PrinterSetting(prop);
        }

        object ICloneable.Clone()
        {
            PrintJobSetting ret = MemberwiseClone() as PrintJobSetting;
            if (ret == null) return null;
            // The clone gets its own PrinterSetting copy so editing one job's printer settings
            // does not change the other; a null PrinterSetting stays null.
            ret.PrinterSetting = PrinterSetting?.Clone();
            return ret;
        }

        /// <summary>
        /// Typed wrapper over the explicit ICloneable.Clone so callers need no cast.
        /// </summary>
        public PrintJobSetting Clone()
        {
            return (this as ICloneable).Clone() as PrintJobSetting;
        }
    }

    public static class PrinterSettingsExtension
    {
        #region API with LockMemory

        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr handle);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalUnlock(IntPtr handle);

        public static DEVMODE GetDevMode(this PrinterSettings ps)
        {
            IntPtr devMode = IntPtr.Zero;
            try
            {
                // Uses the printer's own DefaultPageSettings; the overload below takes page
                // settings from the caller.
                devMode = ps.GetHdevmode(ps.DefaultPageSettings);
                // The return value is copied out of the locked memory before the finally block
                // unlocks and frees the handle.
                return (DEVMODE)Marshal.PtrToStructure(GlobalLock(devMode), typeof(DEVMODE));
            }
            catch { }
            finally
            {
                if (devMode != IntPtr.Zero)
                {
                    GlobalUnlock(devMode);
                    Marshal.FreeHGlobal(devMode);
                }
            }
            // Reached only when an exception was swallowed, giving DEVMODE.s_Empty instead.
            return DEVMODE.s_Empty;
        }

        public static DEVMODE GetDevMode(this PrinterSettings ps, PageSettings pageSettings)
        {
            IntPtr devMode = IntPtr.Zero;
            try
            {
                devMode = ps.GetHdevmode(pageSettings);
                return (DEVMODE)Marshal.PtrToStructure(GlobalLock(devMode), typeof(DEVMODE));
            }
            catch { }
            finally
            {
                if (devMode != IntPtr.Zero)
                {
                    GlobalUnlock(devMode);
                    Marshal.FreeHGlobal(devMode);
                }
            }
            return DEVMODE.s_Empty;
        }
        #endregion
    }
}
