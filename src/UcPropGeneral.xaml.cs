/*
 * Property page for editing a designer item's position, size, rotation, lock and print flags. The
 * Loaded handler shows position and size in millimetres, converted from the item's
 * device-independent pixels, and the edit handlers only mark the page as changed. AcceptChanges
 * converts the millimetres back to pixels, compares them with the item to build the change flags,
 * and writes the values back through the parent canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace RenlaNor
{
    /// <summary>
    /// UcPropGeneral.xaml 的交互逻辑
    /// </summary>
    public partial class UcPropGeneral : UcPropertyPage
    {
        public DesignerItem Item { get; set; }

        public UcPropGeneral()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns None without touching the item unless an edit was made; otherwise General is
        /// always set, and Position or Dimension is added when the entered values differ from the
        /// current ones.
        /// </summary>
        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!ContentIsChanged)
                return UcPPChangeType.None;

            UcPPChangeType ret = UcPPChangeType.General;
            // Pixels = mm * 96 / 25.4, so an entry of 10 mm becomes about 37.8 pixels before the
            // comparison.
            if (!MyLengthHelper.Equals(Canvas.GetLeft(Item), txtLeft.GetLength() * 96 / 25.4) ||
                !MyLengthHelper.Equals(Canvas.GetTop(Item), txtTop.GetLength() * 96 / 25.4))
                ret |= UcPPChangeType.Position;

            if (!MyLengthHelper.Equals(Item.Width, txtWidth.GetLength() * 96 / 25.4) ||
                !MyLengthHelper.Equals(Item.Height, txtHeight.GetLength() * 96 / 25.4))
                ret |= UcPPChangeType.Dimension;

            DesignerCanvas canvas = VisualTreeHelper.GetParent(Item) as DesignerCanvas;
            canvas.SetPos(Item, txtLeft.GetLength() * 96 / 25.4, txtTop.GetLength() * 96 / 25.4);
            canvas.SetSize(Item, txtWidth.GetLength() * 96 / 25.4, txtHeight.GetLength() * 96 / 25.4);

            // The radios are tested in the order 90, 180, 270, so when none of them is checked the
            // angle falls back to 0.
            Item.RotateAngle = radioRotate90.IsChecked.Value ? 90 : radioRotate180.IsChecked.Value ? 180 : radioRotate270.IsChecked.Value ? 270 : 0;
            Item.IsLocked = chkLock.IsChecked.Value;
            Item.IsPrint = !chkPrint.IsChecked.Value; //Ä¬ÈÏ²»´òÓ¡

            if (ret.HasFlag(UcPPChangeType.Dimension))
                preferSize = canvas.GetSize(Item);

            return ret;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Item == null)
                return;

            txtLeft.Text = MyLengthHelper.ToString(Canvas.GetLeft(Item) * 25.4 / 96.0);
            txtTop.Text = MyLengthHelper.ToString(Canvas.GetTop(Item) * 25.4 / 96.0);
            txtWidth.Text = MyLengthHelper.ToString(Item.Width * 25.4 / 96.0);
            txtHeight.Text = MyLengthHelper.ToString(Item.Height * 25.4 / 96.0);

            switch (Item.RotateAngle)
            {
                case 180:
                    radioRotate180.IsChecked = true;
                    break;
                case 270:
                    radioRotate270.IsChecked = true;
                    break;
                case 90:
                    radioRotate90.IsChecked = true;
                    break;
                default:
                    radioRotate0.IsChecked = true;
                    break;
            }

            chkLock.IsChecked = Item.IsLocked;
            // The check box is inverted: checked means the item is not printed.
            chkPrint.IsChecked = !Item.IsPrint;

            // Filling the controls above raises the change handlers, so the flag is cleared last
            // and an unedited page reports no changes.
            ContentIsChanged = false;
        }

        #region Öµ¸Ä±äÊÂ¼þ
        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            ContentIsChanged = true;
        }

        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            ContentIsChanged = true;
        }

        private void check_Checked(object sender, RoutedEventArgs e)
        {
            ContentIsChanged = true;
        }
        #endregion
    }
}
