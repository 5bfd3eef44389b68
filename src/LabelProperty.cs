/*
 * Keeps the settings of one label page as dependency properties: printer name, size and offsets in
 * millimetres, print direction, quality, darkness, speed, gap type and length, and a background
 * image. Most setters clear the local value when given the registered default, so only values that
 * differ are kept locally. GetPrinterDpi is the one method with logic: it asks
 * System.Drawing.Printing for the chosen printer's resolution and returns it only when both axes
 * are usable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Drawing.Printing;
using RenlaNor.Objects;

namespace RenlaNor
{
    // 界面属性六：LabelProperty: 标签类型:
    public class LabelProperty : PropertyChangedObject
    {
        /// <summary>
        /// 标签类型名称
        /// </summary> 
        public static readonly DependencyProperty LabelTypeProperty =
            DependencyProperty.Register("LabelType", typeof(string), typeof(LabelProperty),
            new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Free text name of the label type; any value, including null, is stored as given.
        /// </summary>
        [Description("标签类型名称。")]
        public string LabelType { get { return (string)GetValue(LabelTypeProperty); } set { SetValue(LabelTypeProperty, value); } }

        /// <summary>
        /// 标签是否锁定
        /// </summary> 
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), typeof(LabelProperty),
            new UIPropertyMetadata(false));
        /// <summary>
        /// Only true is stored; false clears the local value back to the false default.
        /// </summary>
        [Description("标签类型名称。")]
        public bool IsLocked { get { return (bool)GetValue(IsLockedProperty); } set { if (value) SetValue(IsLockedProperty, value); else ClearValue(IsLockedProperty); } }

        /// <summary>
        /// 标签使用的打印机名称
        /// </summary> 
        public static readonly DependencyProperty PrinterNameProperty =
            DependencyProperty.Register("PrinterName", typeof(string), typeof(LabelProperty),
            new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Read by GetPrinterDpi; an empty name makes that method return false.
        /// </summary>
        [Description("标签使用的打印机名称。")]
        public string PrinterName { get { return (string)GetValue(PrinterNameProperty); } set { SetValue(PrinterNameProperty, value); } }

        /// <summary>标签宽度（毫米）</summary>
        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register("LabelWidth", typeof(double), typeof(LabelProperty),
            new UIPropertyMetadata(100.0));
        /// <summary>
        /// Width and height are plain millimetre values with defaults 100 and 60; their setters
        /// store any value, including zero or negative ones.
        /// </summary>
        [Description("标签宽度（以毫米为单位）。")]
        public double LabelWidth { get { return (double)GetValue(LabelWidthProperty); } set { SetValue(LabelWidthProperty, value); } }

        /// <summary>标签高度（毫米）</summary>
        public static readonly DependencyProperty LabelHeightProperty =
            DependencyProperty.Register("LabelHeight", typeof(double), typeof(LabelProperty),
            new UIPropertyMetadata(60.0));
        [Description("标签高度（以毫米为单位）。")]
        public double LabelHeight { get { return (double)GetValue(LabelHeightProperty); } set { SetValue(LabelHeightProperty, value); } }

        /// <summary>标签打印方向</summary>
        public static readonly DependencyProperty PrintDirectionProperty =
            DependencyProperty.Register("PrintDirection", typeof(PrintDirection), typeof(LabelProperty),
            new UIPropertyMetadata(PrintDirection.Horizontal));
        /// <summary>
        /// Horizontal is the default and is cleared rather than stored.
        /// </summary>
        [Description("标签打印方向。")]
        public PrintDirection PrintDirection { get { return (PrintDirection)GetValue(PrintDirectionProperty); } set { if (value == PrintDirection.Horizontal) ClearValue(PrintDirectionProperty); else SetValue(PrintDirectionProperty, value); } }

        /// <summary>
        /// True only for RotateLeft90 and RotateRight90; any other direction prints in portrait.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool PrintLandscape { get { switch (PrintDirection) { case PrintDirection.RotateLeft90: case PrintDirection.RotateRight90: return true; default: return false; } } }

        /// <summary>标签打印质量。值越大质量越好。255表示默认值</summary>
        public static readonly DependencyProperty PrintQualityProperty =
            DependencyProperty.Register("PrintQuality", typeof(int), typeof(LabelProperty),
            new UIPropertyMetadata(PrinterSetting.SameAsPrinter));
        /// <summary>
        /// Quality, darkness and speed all default to PrinterSetting.SameAsPrinter, and assigning
        /// that value clears the local value; other numbers are stored without range checks.
        /// </summary>
        [Description("标签打印质量。")]
        public int PrintQuality { get { return (int)GetValue(PrintQualityProperty); } set { if (value == PrinterSetting.SameAsPrinter) ClearValue(PrintQualityProperty); else SetValue(PrintQualityProperty, value); } }

        /// <summary>标签打印浓度调整。-10~10, 值越大越浓, 255表示默认值</summary>
        public static readonly DependencyProperty DarknessAdjustProperty =
            DependencyProperty.Register("DarknessAdjust", typeof(int), typeof(LabelProperty),
            new UIPropertyMetadata(PrinterSetting.SameAsPrinter));
        [Description("标签打印浓度。")]
        public int DarknessAdjust { get { return (int)GetValue(DarknessAdjustProperty); } set { if (value == PrinterSetting.SameAsPrinter) ClearValue(DarknessAdjustProperty); else SetValue(DarknessAdjustProperty, value); } }

        /// <summary>标签打印速度调整。-2~2, 值越大越快, 255表示默认值</summary>
        public static readonly DependencyProperty SpeedAdjustProperty =
            DependencyProperty.Register("SpeedAdjust", typeof(int), typeof(LabelProperty),
            new UIPropertyMetadata(PrinterSetting.SameAsPrinter));
        [Description("标签打印速度。")]
        public int SpeedAdjust { get { return (int)GetValue(SpeedAdjustProperty); } set { if (value == PrinterSetting.SameAsPrinter) ClearValue(SpeedAdjustProperty); else SetValue(SpeedAdjustProperty, value); } }

        /// <summary>标签间隔类型</summary>
        public static readonly DependencyProperty GapTypeProperty =
            DependencyProperty.Register("GapType", typeof(PaperGapType), typeof(LabelProperty),
            new UIPropertyMetadata(PaperGapType.Gap));
        /// <summary>
        /// Gap is the default type and is cleared rather than stored.
        /// </summary>
        [Description("纸张边界分隔类型。")]
        public PaperGapType GapType { get { return (PaperGapType)GetValue(GapTypeProperty); } set { if (value == PaperGapType.Gap) ClearValue(GapTypeProperty); else SetValue(GapTypeProperty, value); } }

        /// <summary>标签间隔距离（毫米）</summary>
        public static readonly DependencyProperty GapLengthProperty =
            DependencyProperty.Register("GapLength", typeof(double), typeof(LabelProperty),
            new UIPropertyMetadata(3.0));
        /// <summary>
        /// Values that MyLengthHelper.Equals matches to 3 clear the local value, which then reads
        /// back as the 3.0 default.
        /// </summary>
        [Description("纸张间隔长度（以毫米为单位）。")]
        public double GapLength { get { return (double)GetValue(GapLengthProperty); } set { if (MyLengthHelper.Equals(value, 3)) ClearValue(GapLengthProperty); else SetValue(GapLengthProperty, value); } }

        /// <summary>标签左偏距离（毫米）</summary>
        public static readonly DependencyProperty LeftAdjustProperty =
            DependencyProperty.Register("LeftAdjust", typeof(double), typeof(LabelProperty),
            new UIPropertyMetadata(0.0));
        /// <summary>
        /// Offsets matched to 0 by MyLengthHelper.Equals are cleared, so a zero offset is not
        /// stored locally.
        /// </summary>
        [Description("左侧微调（以毫米为单位）。")]
        public double LeftAdjust     { get { return (double)GetValue(LeftAdjustProperty);     } set { if(MyLengthHelper.Equals(value, 0)) ClearValue(LeftAdjustProperty); else SetValue(LeftAdjustProperty,     value); } }

        /// <summary>标签上偏距离（毫米）</summary>
        public static readonly DependencyProperty TopAdjustProperty =
            DependencyProperty.Register("TopAdjust", typeof(double), typeof(LabelProperty),
            new UIPropertyMetadata(0.0));
        [Description("顶部微调（以毫米为单位）。")]
        public double TopAdjust      { get { return (double)GetValue(TopAdjustProperty);      } set { if (MyLengthHelper.Equals(value, 0)) ClearValue(TopAdjustProperty); else SetValue(TopAdjustProperty, value); } }

        /// <summary>背景图片绝对路径</summary>
        public static readonly DependencyProperty BackgroundFileProperty =
            DependencyProperty.Register("BackgroundFile", typeof(SuperFileName), typeof(LabelProperty),
            new UIPropertyMetadata(SuperFileName.Empty));
        /// <summary>
        /// Null or an empty SuperFileName clears the value, which then reads back as
        /// SuperFileName.Empty.
        /// </summary>
        [Description("背景图片文件绝对位置。")]
        public SuperFileName BackgroundFile { get { return (SuperFileName)GetValue(BackgroundFileProperty); } set { if (value == null || value.IsEmpty) ClearValue(BackgroundFileProperty); else SetValue(BackgroundFileProperty, value); } }

        /// <summary>
        /// 获取分辨率，成功则返回true, dpiX, dpiY 皆 10~10000
        /// </summary>
        public bool GetPrinterDpi(ref int DpiX, ref int DpiY)
        {
            // Without a printer name there is nothing to query, and DpiX and DpiY stay as passed
            // in.
            if (string.IsNullOrEmpty(PrinterName))
                return false;

            try
            {
                // Selects the named printer and reads the resolution of its default page settings.
                PrinterSettings ps = new PrinterSettings();
                ps.PrinterName = PrinterName;
                if (ps.DefaultPageSettings == null) return false;
                int x, y;
                //PT-3100P 指定分辨率会导致图形在标签左上方输出，故指定180*180
                if (MyLocalPrinters.IsPT3100P(PrinterName))
                {
                    x = 180;
                    y = 180;
                }
                else
                {
                    x = ps.DefaultPageSettings.PrinterResolution.X;
                    y = ps.DefaultPageSettings.PrinterResolution.Y;
                }
                // When only one axis is reported the other copies it, so X 0 and Y 203 become 203
                // by 203; when both are 0 they stay 0 and fail the check below.
                if (x == 0 && y != 0)
                    x = y;
                else if (y == 0 && x != 0)
                    y = x;

                // Both axes must be at least 10 before the ref parameters are written; otherwise
                // they keep their incoming values.
                if (x >= 10 && y >= 10)
                {
                    DpiX = x;
                    DpiY = y;
                    return true;
                }
            }
            catch { }

            // Any exception while reading the printer settings also ends here, returning false
            // with DpiX and DpiY untouched.
            return false;
        }
    }
}
