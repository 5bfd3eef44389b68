/*
 * Text box that selects all its text whenever it gains keyboard focus and can measure its own
 * desired size. It comes with TextBox extension methods for focusing, moving the caret and reading
 * numbers or lengths from the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenlaNor
{
    /// <summary>
    /// 获得焦点时全选内容的文本框。
    /// </summary>
    public class MyTextBox : TextBox
    {
        #region 构造和初始化

        public MyTextBox()
        {
            this.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(MyTextBox_GotKeyboardFocus);
        }

        #endregion

        #region 消息处理
        void MyTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.SelectAll();
        }

        #endregion

        #region 其他的公开方法

        /// <summary>
        /// Measures against a 10000 by 10000 bound so the text is nearly unconstrained, then
        /// enforces at least 10 wide and 5 high.
        /// </summary>
        public Size FullSize()
        {
            Size sz = MeasureOverride(new Size(10000, 10000));
            if (sz.Width < 10) sz.Width = 10;
            if (sz.Height < 5) sz.Height = 5;
            return sz;
        }

        #endregion
    }

    public static class TextBoxExtension
    {
        /// <summary>
        /// Selects before focusing; the result only tells whether focus succeeded, the selection is
        /// made either way.
        /// </summary>
        public static bool FocusSelectAll(this TextBox txt)
        {
            txt.SelectAll();
            return txt.Focus();
        }

        public static bool FocusToEnd(this TextBox txt)
        {
            // The caret moves to the end only if focus was obtained; otherwise the selection is
            // left untouched.
            if (!txt.Focus()) return false;
            txt.SelectionLength = 0;
            txt.SelectionStart = txt.Text.Length;
            txt.ScrollToEnd();
            return true;
        }

        public static double GetDouble(this TextBox txt)
        {
            double ret;
            // Unparsable text reads as 0, so callers cannot tell 0 from invalid input.
            if (Double.TryParse(txt.Text, out ret))
                return ret;
            else
                return 0;
        }

        public static double GetLength(this TextBox txt)
        {
            return MyLengthHelper.FromString(txt.Text);
        }
    }
}
