/*
 * A toolbar that reports two kinds of clicks as bubbling routed events. Mode buttons (new file,
 * open, print, save) update _Selected through Select and then raise SelectionChanged, so a handler
 * reads Selected afterwards. Command buttons raise FunctionClick carrying a ClickEventParam that
 * names the command. The click handler dispatches by the button's Name, so each button's Name must
 * match one of its cases.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace RenlaNor.panels
{
    /// <summary>
    /// FunctionPanel.xaml 的交互逻辑
    /// </summary>
    public partial class FunctionPanel : UserControl
    {
        /// <summary>
        /// Raised only after Selected has been updated, and carries no payload.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(FunctionPanel));
        [Description("發生於當Value以某種方式來變更屬性。")]
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// The command travels as a ClickEventParam passed as the RoutedEventArgs source argument,
        /// so handlers must cast that source to read Item.
        /// </summary>
        public static readonly RoutedEvent FunctionClickEvent = EventManager.RegisterRoutedEvent("FunctionClick", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(FunctionPanel));
        [Description("發生於當Value以某種方式來變更屬性。")]
        public event RoutedEventHandler FunctionClick
        {
            add { AddHandler(FunctionClickEvent, value); }
            remove { RemoveHandler(FunctionClickEvent, value); }
        }

        public enum EnumEventType
        {
            TapeTypeChanged,
            TapeLengthChanged,
            TapeMarginChanged,
            TapeOrientationChanged,
            PurposeChanged
        }

        public enum EnumSelectionItem
        {
            NewFile, Open, Save, Print
        }

        EnumSelectionItem _Selected = EnumSelectionItem.NewFile;
        /// <summary>
        /// 取得或設定值，選取項目。
        /// </summary>
        [Description("取得或設定值，選取項目。"), Category("Common Properties")]
        public FunctionPanel.EnumSelectionItem Selected
        {
            get { return _Selected; }
            // Runs Refresh, which clears the mode highlights; no SelectionChanged is raised.
            set { _Selected = value; Refresh(); }
        }

        public enum EnumFunctionItem
        {
            Preview, SaveAs,
            Copy, Paste, Redo, Undo, Delete, Attribute, Language
        }

        /// <summary>
        /// Payload naming which command button was clicked.
        /// </summary>
        public class ClickEventParam
        {
            public EnumFunctionItem Item;
            public ClickEventParam(EnumFunctionItem e)
            {
                Item = e;
            }
        }

        public FunctionPanel()
        {
            InitializeComponent();
        }

        private void _SetButtonSelected(Button ctrl, bool sel)
        {
            if (sel)
            {
                // Dark blue marks a selected button; null leaves no background brush.
                ctrl.Background = new SolidColorBrush(Color.FromArgb(255, 50, 101, 183));
            }
            else
            {
                ctrl.Background = null;
            }
        }

        /// <summary>
        /// Only the four mode buttons are cleared; command buttons are never highlighted by this
        /// code.
        /// </summary>
        private void _ClearAllSelected()
        {
            _SetButtonSelected(btn_open, false);
            _SetButtonSelected(btn0, false);
            _SetButtonSelected(btn2, false);
            _SetButtonSelected(btn3, false);
        }

        /// <summary>
        /// Clears every mode highlight, then records the item; each case stores the value it
        /// tested, so for the four named values this equals assigning item, and no button is
        /// highlighted again here.
        /// </summary>
        public void Select(EnumSelectionItem item)
        {
            _ClearAllSelected();
            switch (item)
            {
                case EnumSelectionItem.Open:
                    _Selected = EnumSelectionItem.Open;
                    break;
                case EnumSelectionItem.NewFile:
                    _Selected = EnumSelectionItem.NewFile;
                    break;
                case EnumSelectionItem.Print:
                    _Selected = EnumSelectionItem.Print;
                    break;
                case EnumSelectionItem.Save:
                    _Selected = EnumSelectionItem.Save;
                    break;
            }
        }

        public void Refresh()
        {
            Select(_Selected);
        }

        /// <summary>
        /// Mode buttons call Select before raising SelectionChanged, so handlers see the new
        /// Selected; command buttons leave Selected alone. btn6 raises Undo and btn7 raises Redo. A
        /// Name with no case does nothing and raises no event.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            Button ctrl = (Button)sender;
            switch (ctrl.Name)
            {
                case "btn_open":
                    Select(EnumSelectionItem.Open);
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.SelectionChangedEvent));
                    break;
                case "xBtnPreview":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Preview)));
                    break;
                case "xBtnSaveAs":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.SaveAs)));
                    break;
                case "xBtnLanguage":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Language)));
                    break;
                case "btn0":
                    Select(EnumSelectionItem.NewFile);
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.SelectionChangedEvent));
                    break;
                case "btn2":
                    Select(EnumSelectionItem.Print);
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.SelectionChangedEvent));
                    break;
                case "btn3":
                    Select(EnumSelectionItem.Save);
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.SelectionChangedEvent));
                    break;
                case "btn4":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Copy)));
                    break;
                case "btn5":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Paste)));
                    break;
                case "btn6":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Undo)));
                    break;
                case "btn7":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Redo)));
                    break;
                case "btn_attribute":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Attribute)));
                    break;
                case "btn_delete":
                    this.RaiseEvent(new RoutedEventArgs(FunctionPanel.FunctionClickEvent, new ClickEventParam(EnumFunctionItem.Delete)));
                    break;
            }

        }
    }
}
