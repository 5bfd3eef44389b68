/*
 * Adds a Center extension returning a Rect's midpoint, e.g. (0,0)-(10,20) gives (5,10).
 */
using System.Windows;
using System.Windows.Controls;

namespace RenlaNor
{
    internal static class RectExtension
    {
        internal static Point Center(this Rect rc)
        {
            return new Point((rc.Left + rc.Right) / 2, (rc.Top + rc.Bottom) / 2);
        }
    }
}
