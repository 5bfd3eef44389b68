/*
 * Base for property pages: when the page itself gets keyboard focus it passes focus on with
 * MoveFocusNext, and derived pages override AcceptChanges to apply edits and report what changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaNor.Properties;
using Beldator.Helpers;

namespace RenlaNor
{
    /// <summary>
    /// 属性界面的标准基类。
    /// </summary>
    public class UcPropertyPage : UserControl
    {
        #region 公开属性
        /// <summary>属性值发生了更改。</summary>
        public virtual bool ContentIsChanged
        {
            get; protected set;
        }
        #endregion

        #region 自建函数
        public UcPropertyPage()
        {
            GotKeyboardFocus += UcPropertyPage_GotKeyboardFocus;
        }

        private void UcPropertyPage_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only focus landing on the page itself is moved; focus on a child is left alone.
            if (e.NewFocus != this)
                return;

            this.MoveFocusNext();
        }

        /// <summary>接受窗口修改。</summary>
        /// <param name="preferSize">新的显示大小。</param>
        /// <returns>是否更新参数。</returns>
        public virtual UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            // The base page changes nothing and leaves preferSize as given.
            return UcPPChangeType.None;
        }
        #endregion
    }
}
