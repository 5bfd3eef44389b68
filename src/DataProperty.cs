/*
 * Describes one data source for printed content and turns it into display text. DataType selects
 * how the source is read: Const and Sequence use DataValue, while Database, Document, System,
 * DateTime and Clipboard read FieldName, which is reused through derived views such as
 * SequenceStep, DateFormat/TimeFormat and ClipboardPrefix. UpdateInfoType condenses the type and
 * FieldName into InfoChangeType flags, StepDiff advances the digit run inside a sequence value,
 * and UpdateShownData computes the current text into ShownValue. Change notification reaches the
 * base class only for DataValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using RenlaNor.Objects;

namespace RenlaNor
{
    public class DataProperty : PropertyChangedObject
    {
        /// <summary>
        /// Data marks wrap a name in braces, so CombineDataMark(s_DataMarkDate) gives "{Date}";
        /// field marks use square brackets in the same way.
        /// </summary>
        public static readonly string s_DataMarkBegin = "{"; // {DataMark}
        public static readonly string s_DataMarkEnd = "}";
        public static readonly string s_FieldMarkBegin = "["; // [FieldMark|1|3]
        public static readonly string s_FieldMarkEnd = "]";

        public static readonly string s_DataMarkDate = "Date"; // {Date} 日期
        public static readonly string s_DataMarkYear = "Year"; // {Year} 年
        public static readonly string s_DataMarkMonth = "Month"; // {Month} 月
        public static readonly string s_DataMarkDay = "Day"; // {Day} 日
        public static readonly string s_DataMarkHour = "Hour"; // {Hour} 时
        public static readonly string s_DataMarkMinute = "Minute"; // {Minute} 分
        public static readonly string s_DataMarkSecond = "Second"; // {Second} 秒

        public static readonly string s_DataMarkClipboard = "Clipboard"; // {Clipboard} 剪贴板

        /// <summary>
        /// 数据扩展
        /// </summary>
        public static readonly DependencyProperty ItemDataProperty =
            DependencyProperty.Register("ItemData", typeof(DataProperty), typeof(PropertyChangedObject),
            new UIPropertyMetadata(null));

        /// <summary>
        /// 信息变化类型
        /// </summary>
        public static readonly DependencyProperty InfoTypeProperty =
            DependencyProperty.Register("InfoType", typeof(InfoChangeType), typeof(PropertyChangedObject),
            new UIPropertyMetadata(InfoChangeType.None));
        /// <summary>
        /// Holds the flags computed by UpdateInfoType; setting None clears the local value instead
        /// of storing it, so the property reads back its None default.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InfoChangeType InfoType { get { return (InfoChangeType)GetValue(InfoTypeProperty); } protected set { if (value == InfoChangeType.None) ClearValue(InfoTypeProperty); else SetValue(InfoTypeProperty, value); } }

        /// <summary>
        /// 数据类型
        /// </summary>
        public static readonly DependencyProperty DataTypeProperty =
            DependencyProperty.Register("DataType", typeof(DataType), typeof(DataProperty),
            new UIPropertyMetadata(DataType.Const));
        /// <summary>
        /// Const is the metadata default, so assigning it clears the local value; every other type
        /// is stored.
        /// </summary>
        [Description("数据类型。")]
        public DataType DataType { get { return (DataType)GetValue(DataTypeProperty); } set { if (value == DataType.Const) ClearValue(DataTypeProperty); else SetValue(DataTypeProperty, value); } }

        /// <summary>
        /// 数据值
        /// </summary>
        public static readonly DependencyProperty DataValueProperty =
            DependencyProperty.Register("DataValue", typeof(string), typeof(DataProperty),
            new UIPropertyMetadata("1234567890"));
        /// <summary>
        /// Reads "1234567890" when never set; StepDiff rewrites this value and treats null or empty
        /// as "0".
        /// </summary>
        [Description("数据值，常量和序列号使用。")]
        public string DataValue { get { return (string)GetValue(DataValueProperty); } set { SetValue(DataValueProperty, value); } }

        /// <summary>
        /// 字段名
        /// </summary>
        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register("FieldName", typeof(string), typeof(DataProperty),
            new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Null or empty clears the local value, which reads back as string.Empty; the derived
        /// properties below all parse or rebuild this one string.
        /// </summary>
        [Description("列名称/变量名，外部数据、文档数据、系统数据、日期时间格式。")]
        public string FieldName { get { return (string)GetValue(FieldNameProperty); } set { if (string.IsNullOrEmpty(value)) ClearValue(FieldNameProperty); else SetValue(FieldNameProperty, value); } }

        /// <summary>
        /// Reads FieldName as the sequence increment, falling back to 1 when it is empty or not a
        /// number; setting 1 clears FieldName, so "5" means step 5 and nothing means step 1.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long SequenceStep { get { long step; if (long.TryParse(FieldName, out step)) return step; else return 1; } set { if (value == 1) FieldName = null; else FieldName = value.ToString(); } }

        /// <summary>
        /// DateFormat is the part of FieldName before the first '|', or all of it when there is no
        /// '|'; setting it rebuilds FieldName as date + "|" + current TimeFormat, so
        /// "yyyy-MM-dd|HH:mm:ss" splits into "yyyy-MM-dd" and "HH:mm:ss".
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DateFormat { get { if (string.IsNullOrEmpty(FieldName)) return string.Empty; int i = FieldName.IndexOf('|'); if (i >= 0) return FieldName.Substring(0, i); else return FieldName; } set { FieldName = (value ?? string.Empty) + "|" + TimeFormat; } }
        /// <summary>
        /// TimeFormat is everything after the first '|', and empty when there is none; setting it
        /// keeps DateFormat and replaces only the tail.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TimeFormat { get { if (string.IsNullOrEmpty(FieldName)) return string.Empty; int i = FieldName.IndexOf('|'); if (i >= 0) return FieldName.Substring(i + 1); else return string.Empty; } set { FieldName = DateFormat + "|" + (value ?? string.Empty); } }

        /// <summary>
        /// Another view of FieldName: the text that clipboard contents must start with before they
        /// are shown.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ClipboardPrefix { get { return FieldName; } set { FieldName = value; } }

        #region 辅助函数

        /// <summary>生成数据引用标记。</summary>
        /// <param name="dataMark">数据标记名。</param>
        /// <returns>完整数据引用。</returns>
        public static string CombineDataMark(string dataMark)
        {
            return s_DataMarkBegin + dataMark + s_DataMarkEnd;
        }

        /// <summary>生成字段引用标记。</summary>
        /// <param name="fieldMark">字段标记名。</param>
        /// <returns>完整字段引用。</returns>
        public static string CombineFieldMark(string fieldMark)
        {
            return s_FieldMarkBegin + fieldMark + s_FieldMarkEnd;
        }

        /// <summary>判断信息变化类型。</summary>
        /// <param name="type">要查询的变化类型。</param>
        /// <returns>是否查询到。</returns>
        public bool HasInfoType(InfoChangeType type)
        {
            // True when any bit of the given type is set in InfoType, so passing several flags
            // combined asks whether at least one of them is present.
            return (InfoType & type) != 0;
        }

        /// <summary>自动计算信息变化类型。</summary>
        public void UpdateInfoType()
        {
            // Starts from None so Const, and types whose field is empty, end with no flags; the
            // result replaces InfoType rather than adding to it.
            InfoChangeType type = InfoChangeType.None;
            switch (DataType)
            {
                case DataType.Sequence:
                    type |= InfoChangeType.SequenceData;
                    break;
                case DataType.Database:
                    // Database, Document and System only count as changing information once a
                    // field name is set.
                    if (!string.IsNullOrEmpty(FieldName))
                        type |= InfoChangeType.DatabaseData;
                    break;
                case DataType.Document:
                    if (!string.IsNullOrEmpty(FieldName))
                        type |= InfoChangeType.DocumentData;
                    break;
                case DataType.System:
                    if (!string.IsNullOrEmpty(FieldName))
                        type |= InfoChangeType.SystemData;
                    break;
                case DataType.DateTime:
                    if (!string.IsNullOrEmpty(DateFormat))
                        type |= InfoChangeType.Date;
                    if (!string.IsNullOrEmpty(TimeFormat))
                    {
                        // A time format containing "ss" shows seconds and gets TimeSS; other time
                        // formats get Time. For "yyyy-MM-dd|HH:mm:ss" the result is Date plus
                        // TimeSS.
                        if (TimeFormat.IndexOf("ss") >= 0)
                            type |= InfoChangeType.TimeSS;
                        else
                            type |= InfoChangeType.Time;
                    }
                    break;
                case DataType.Clipboard:
                    type |= InfoChangeType.Clipboard;
                    break;
            }
            InfoType = type;
        }

        protected override void RaisePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only a change of DataValue is passed on to the base notification; changes of every
            // other dependency property stop here.
            if (!e.Property.Equals(DataValueProperty))
                return;

            base.RaisePropertyChanged(e);
        }
        #endregion

        #region 序列号

        /// <summary>
        /// The parameterless forms move one step; each step is SequenceStep units, so with
        /// FieldName "5" StepNext(2) adds 10 and StepPrev(2) subtracts 10.
        /// </summary>
        public bool StepNext() { return StepNext(1); }

        /// <summary>序列项下一项。</summary>
        /// <param name="count">偏移量（可一次跳多步）。</param>
        /// <returns>是否成功加1。</returns>
        public bool StepNext(long count) { return StepDiff(SequenceStep * count); }

        public bool StepPrev() { return StepPrev(1); }

        /// <summary>序列项上一项。</summary>
        /// <param name="count">偏移量（可一次跳多步）。</param>
        /// <returns>是否成功减1。</returns>
        public bool StepPrev(long count) { return StepDiff(-SequenceStep * count); }

        /// <summary>
        /// Changes the last run of digits in DataValue by diff, keeping the text around it and the
        /// run's zero padding. Returns false without changing anything when diff is 0, the type is
        /// not Sequence, there is no digit, or the run does not parse as a non-negative long.
        /// </summary>
        public bool StepDiff(long diff)
        {
            if (diff == 0 || DataType != DataType.Sequence)
                return false;

            string strSeq = DataValue;
            if (string.IsNullOrEmpty(strSeq))
                strSeq = "0";
            // Scans from the end for the last digit; "AB0099X" gives iSeqEnd 5.
            int iSeqEnd = -1;
            for (int i = strSeq.Length - 1; i >= 0; i--)
            {
                if (char.IsDigit(strSeq[i]))
                {
                    iSeqEnd = i;
                    break;
                }
            }
            if (iSeqEnd < 0)
                return false;

            // Walks back over the digits before it, stopping after 19 digits so the run can fit a
            // long; for "AB0099X" iSeqStart becomes 2 and len is 4.
            int iSeqStart = iSeqEnd;
            while (iSeqStart > 0)
            {
                if (!char.IsDigit(strSeq[iSeqStart - 1]))
                    break;
                if (iSeqEnd - iSeqStart >= 18)
                    break;
                --iSeqStart;
            }
            int len = iSeqEnd - iSeqStart + 1;

            long value = 0;
            if (!long.TryParse(strSeq.Substring(iSeqStart, len), out value) || value < 0)
                return false;
            // A zero run cannot be decreased, and this is reported as failure rather than as an
            // unchanged success.
            if (value == 0 && diff < 0)
                return false;

            // Results below zero are clamped to 0, so "5" with diff -10 becomes "0".
            long temp = value + diff; // 可以修改递增步长
            if (temp < 0)
                temp = 0;
            string strSeqN = temp.ToString();
            // Left-pads with zeros to the original run length, so "AB0099X" plus 1 becomes
            // "AB0100X"; a longer result widens the run, as "A99" plus 1 becomes "A100".
            if (strSeqN.Length < len)
                strSeqN = new string('0', len - strSeqN.Length) + strSeqN;
            this.DataValue = strSeq.Substring(0, iSeqStart) + strSeqN + strSeq.Substring(iSeqEnd + 1);
            return true;
        }

        #endregion

        #region 显示数据

        /// <summary>
        /// Formats the current local time with DateFormat and TimeFormat separately; a format that
        /// throws leaves its part empty, and two non-empty parts are joined with one space.
        /// </summary>
        protected string GetShownTime()
        {
            DateTime now = DateTime.Now;

            // 日期
            string date = string.Empty;
            try
            {
                string format;
                format = DateFormat;
                if (!string.IsNullOrEmpty(format))
                    date = now.ToString(format);
            }
            catch { }

            // 时间
            string time = string.Empty;
            try
            {
                string format;
                format = TimeFormat;
                if (!string.IsNullOrEmpty(format))
                    time = now.ToString(format);
            }
            catch { }

            if (string.IsNullOrEmpty(date))
            {
                if (string.IsNullOrEmpty(time))
                    return string.Empty;
                else
                    return time;
            }
            else
            {
                if (string.IsNullOrEmpty(time))
                    return date;
                else
                    return date + " " + time;
            }
        }

        /// <summary>
        /// Returns the clipboard text with a case-insensitive ClipboardPrefix removed and the rest
        /// trimmed, so prefix "SN:" and clipboard "sn: 123 " give "123"; text lacking the prefix,
        /// or empty after trimming, falls back to the "{Clipboard}" mark.
        /// </summary>
        protected string GetShownClipboard()
        {
            string text = SystemInfo.CurrentClipboard;
            if (!string.IsNullOrEmpty(text))
            {
                if (!string.IsNullOrEmpty(ClipboardPrefix))
                    text = text.StartsWith(ClipboardPrefix, StringComparison.OrdinalIgnoreCase) ? text.Substring(ClipboardPrefix.Length).Trim() : string.Empty;

                if (!string.IsNullOrEmpty(text))
                    return text;
            }

            if (string.IsNullOrEmpty(text))
                text = CombineDataMark(s_DataMarkClipboard);
            return text;
        }

        public bool UpdateShownData()
        {
            // Starts from the current shown text, which the Database lookup receives by reference
            // as its starting value.
            string newValue = this.ShownValue;
            switch (DataType)
            {
                case DataType.Database:
                    DataManager.theDataManager.GetExternalDataValue(this.FieldName, ref newValue);
                    break;
                case DataType.Document:
                case DataType.System:
                    // Document and System data are shown as their mark, so FieldName "Date" shows
                    // "{Date}".
                    newValue = CombineDataMark(this.FieldName);
                    break;
                case DataType.DateTime:
                    newValue = GetShownTime();
                    break;
                case DataType.Clipboard:
                    newValue = GetShownClipboard();
                    break;
                // Const, Sequence and any other type show DataValue as it is.
                default:
                    newValue = DataValue;
                    break;
            }

            // Returns true only when the text differs, so callers can skip redrawing when nothing
            // changed.
            if (newValue == ShownValue)
                return false;

            ShownValue = newValue;
            return true;
        }

        /// <summary>
        /// 显示数据
        /// </summary>
        public static readonly DependencyProperty ShownValueProperty =
            DependencyProperty.Register("ShownValue", typeof(string), typeof(DataProperty),
            new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Null or empty clears the local value, so it reads back as string.Empty, the value
        /// UpdateShownData compares against.
        /// </summary>
        [Description("显示数据。")]
        public string ShownValue { get { return (string)GetValue(ShownValueProperty); } set { if (string.IsNullOrEmpty(value)) ClearValue(ShownValueProperty); else SetValue(ShownValueProperty, value); } }
        #endregion
    }
}
