/*
 * Flags naming the kinds of changing information that item data depends on, and the callback
 * interface that receives them; one call can carry several flags combined.
 */
using System;

namespace RenlaNor
{
    /// <summary>
    /// 信息变化类型：项目数据所依赖的、可能变化的信息。
    /// </summary>
    [Flags]
    public enum InfoChangeType
    {
        None = 0,
        Date = 0x01,
        Time = 0x02,
        TimeSS = 0x04,
        Clipboard = 0x08,
        DatabaseData = 0x10,
        SequenceData = 0x20,
        DocumentData = 0x40,
        SystemData = 0x80,
        /// <summary>
        /// All combines every defined flag, giving 0xFF.
        /// </summary>
        All = Date | Time | TimeSS | Clipboard | DatabaseData | SequenceData | DocumentData | SystemData
    }

    /// <summary>
    /// 接收信息变化通知的对象（SystemInfo 调用）。
    /// </summary>
    public interface ISpyInfoChange
    {
        void OnInfoChanged(InfoChangeType type);
    }
}
