/*
 * Enumerations for font usage rank and the styles a font supports.
 */
using System;

namespace RenlaNor
{
    /// <summary>
    /// 字体的常用等级；小的排在前面。
    /// </summary>
    public enum FamilyFavoriteType
    {
        Favorite1,
        Favorite2,
        Favorite3,
        Favorite4,
        /// <summary>
        /// Normal is 4, so it sorts after Favorite4 and before Favorite5.
        /// </summary>
        Normal,
        Favorite5
    }

    /// <summary>
    /// 字体支持的样式。
    /// </summary>
    [Flags]
    public enum SupportedStyle
    {
        None = 0,
        Normal = 0x01,
        Italic = 0x02,
        Oblique = 0x04
    }
}
