/*
 * Defines a control drawn by its default style, with the item it decorates as data context, as
 * ResizeAdorner passes its designer item in. Two flags are there for that style to use.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

namespace RenlaNor
{
    // 控制对象，实际继承自控制类，以便多处引用，来实现相同功能（数据绑定相同）的控制
    public class ResizeChrome : Control
    {
        // 拖动的时候边缘颜色加深
        public static readonly DependencyProperty HighlightCornerProperty =
            DependencyProperty.Register("HighlightCorner", typeof(bool), typeof(ResizeChrome), new FrameworkPropertyMetadata(false));
        //属性窗口将显示的属性(设计控件属性)
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HighlightCorner
        {
            get { return (bool)GetValue(HighlightCornerProperty); }
            // Only true is stored locally; false clears the local value, so the default of false
            // or a styled value applies.
            set { if (value) SetValue(HighlightCornerProperty, value);else ClearValue(HighlightCornerProperty); }
        }

        // 显示边界线
        public static readonly DependencyProperty ShowResizeBorderProperty =
            DependencyProperty.Register("ShowResizeBorder", typeof(bool), typeof(ResizeChrome), new FrameworkPropertyMetadata(true));
        
        //属性窗口将显示的属性(设计控件属性)
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowResizeBorder
        {
            get { return (bool)GetValue(ShowResizeBorderProperty); }
            // Mirrors HighlightCorner around a default of true: only false is stored, and true
            // clears the local value.
            set { if (value) ClearValue(ShowResizeBorderProperty); else SetValue(ShowResizeBorderProperty, value); }
        }

        static ResizeChrome()
        {
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeChrome), new FrameworkPropertyMetadata(typeof(ResizeChrome)));
        }


        public ResizeChrome()
            : base()
        {

        }

        public ResizeChrome(object context)
            : base()
        {
            // Bindings in the template resolve against the given object.
            DataContext = context;
        }
    }
}
