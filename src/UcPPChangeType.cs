/*
 * Bit flags, one bit each, so several changes combine with | and None means nothing changed.
 */
using System;

namespace RenlaNor
{
    /// <summary>
    /// 属性页接受修改后，项目所发生的变化。
    /// </summary>
    [Flags]
    public enum UcPPChangeType
    {
        None = 0,
        General = 0x01,
        Position = 0x02,
        Dimension = 0x04,
        OwnerCalc = 0x08,
        ItemData = 0x10
    }
}
