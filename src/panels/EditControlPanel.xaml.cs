/*
 * A palette of tool buttons that tracks the chosen editing tool in _SelectedItem and highlights
 * the matching button. A click highlights the button, stores the tool and raises the bubbling
 * SelectionChanged routed event. Setting SelectedItem from code only re-highlights through Refresh
 * and Select and raises no event. Highlighting clears the listed buttons before marking one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;


namespace RenlaNor.panels
{
    /// <summary>
    /// EditControlPanel.xaml 的交互逻辑
    /// </summary>
    public partial class EditControlPanel : UserControl
    {

        /// <summary>
        /// Bubbles, so an ancestor can handle it and read SelectedItem from the panel given as the
        /// event's source.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(EditControlPanel));
        [Description("發生於當選擇某個項目。")]
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public enum EnumSelectItem
        {
            Selection,
            Text,
            Barcode,
            QRCode,
            Image,
            Form,
            Frame,
            Line,
            Database
        }

        EnumSelectItem _SelectedItem = EnumSelectItem.Selection;
        /// <summary>
        /// 取得或設定值，選擇項目。
        /// </summary>
        [Description("取得或設定值，選擇項目。"), Category("Common Properties")]
        public EditControlPanel.EnumSelectItem SelectedItem
        {
            get { return _SelectedItem; }
            // Repaints the highlights via Refresh but raises no SelectionChanged.
            set { _SelectedItem = value; Refresh(); }
        }

       
        public EditControlPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selected buttons get an opaque blue brush; unselected ones go transparent.
        /// </summary>
        private void _SetSelectedStatus(Button sender, bool status)
        {
            if (status)
                sender.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 255));
            else
                sender.Background = System.Windows.Media.Brushes.Transparent;
        }
        /// <summary>
        /// Covers btn0 to btn4 and btn6 to btn8; btn5 is not in this list.
        /// </summary>
        private void _ClearAllSelected()
        {
            _SetSelectedStatus(btn0, false);
            _SetSelectedStatus(btn1, false);
            _SetSelectedStatus(btn2, false);
            _SetSelectedStatus(btn3, false);
            _SetSelectedStatus(btn4, false);
            _SetSelectedStatus(btn6, false);
            _SetSelectedStatus(btn7, false);
            _SetSelectedStatus(btn8, false);
        }

        private void _Select(Button sender)
        {
            _ClearAllSelected();
            _SetSelectedStatus(sender, true);
        }

        /// <summary>
        /// Maps each tool to its button; Form has no case, so Select(Form) leaves the current
        /// highlight as it is.
        /// </summary>
        public void Select(EnumSelectItem item)
        {
            switch (item)
            {
                case EnumSelectItem.Selection:
                    _Select(btn0);
                    break;
                case EnumSelectItem.Text:
                    _Select(btn1);
                    break;
                case EnumSelectItem.Barcode:
                    _Select(btn2);
                    break;
                case EnumSelectItem.QRCode:
                    _Select(btn3);
                    break;
                case EnumSelectItem.Image:
                    _Select(btn4);
                    break;
                case EnumSelectItem.Frame:
                    _Select(btn6);
                    break;
                case EnumSelectItem.Line:
                    _Select(btn7);
                    break;
                case EnumSelectItem.Database:
                    _Select(btn8);
                    break;
            }
        }

        public void Refresh()
        {
            Select(_SelectedItem);
        }

        /// <summary>
        /// Highlights first, then writes the tool for the button's Name straight into the field,
        /// bypassing the setter so Refresh does not run again. An unmatched Name leaves the stored
        /// tool unchanged, but SelectionChanged is still raised.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            _Select(btn);
            switch (btn.Name)
            {
                case "btn0":
                    _SelectedItem = EnumSelectItem.Selection;
                    break;
                case "btn1":
                    _SelectedItem = EnumSelectItem.Text;
                    break;
                case "btn2":
                    _SelectedItem = EnumSelectItem.Barcode;
                    break;
                case "btn3":
                    _SelectedItem = EnumSelectItem.QRCode;
                    break;
                case "btn4":
                    _SelectedItem = EnumSelectItem.Image;
                    break;
                case "btn5":
                    _SelectedItem = EnumSelectItem.Form;
                    break;
                case "btn6":
                    _SelectedItem = EnumSelectItem.Frame;
                    break;
                case "btn7":
                    _SelectedItem = EnumSelectItem.Line;
                    break;
                case "btn8":
                    _SelectedItem = EnumSelectItem.Database;
                    break;
            }
            this.RaiseEvent(new RoutedEventArgs(EditControlPanel.SelectionChangedEvent));
        }
    }
}
