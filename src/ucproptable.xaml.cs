/*
 * Property page for an ObjectTable with the same editing as the rectangle page: border type, fill
 * flag, line width and corner rounding width. Widths are converted between millimetres in the text
 * boxes and 1/96-inch units on the item. AcceptChanges returns None when nothing was edited after
 * loading; otherwise it writes all four values and returns General.
 */
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using RenlaNor.Objects;

namespace RenlaNor
{
    public partial class UcPropTable : UcPropertyPage
    {
        protected ObjectTable Item;

        public UcPropTable()
        {
            InitializeComponent();
        }

        public UcPropTable(ObjectTable item)
            : this()
        {
            Item = item;
        }

        override public UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!ContentIsChanged) return UcPPChangeType.None;

            Item.RectangleType = cboRectType.GetSelectedTag<ObjectRectType>();
            Item.InternalFill = chkInternalFill.IsChecked.Value;
            Item.LineWidth = txtLineWidth.GetLength() * 96.0 / 25.4;
            Item.RoundWidth = txtRoundWidth.GetLength() * 96.0 / 25.4;

            return UcPPChangeType.General;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cboRectType.SelectEnum(Item.RectangleType);
            chkInternalFill.IsChecked = Item.InternalFill;
            // This reverses the conversion in AcceptChanges, so 3.78 units shows as about 1 mm;
            // the text formatting is left to MyLengthHelper.
            txtLineWidth.Text = MyLengthHelper.ToString(Item.LineWidth * 25.4 / 96);
            txtRoundWidth.Text = MyLengthHelper.ToString(Item.RoundWidth * 25.4 / 96);
            cboRectType_SelectionChanged(this, null);

            ContentIsChanged = false;
        }

        private void cboRectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;

            // The row is Hidden rather than Collapsed, so it keeps its layout space when the round
            // width does not apply.
            gridRoundWidth.Visibility =
                cboRectType.GetSelectedTag<ObjectRectType>() == ObjectRectType.RoundRectangle ?
                Visibility.Visible : Visibility.Hidden;
            ContentIsChanged = true;
        }

        private void chkInternalFill_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;

            ContentIsChanged = true;
        }

        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded) return;

            ContentIsChanged = true;
        }
    }
}
