/*
 * Property page for a rectangle's type, fill flag, line width and corner rounding width. Widths
 * are kept on the item in 1/96-inch units and shown in millimetres, converted with 96/25.4 in each
 * direction. The round-width row is visible only for RoundRectangle. Any edit after loading sets
 * the change flag, and AcceptChanges then writes all four values back.
 */
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using RenlaNor.Objects;

namespace RenlaNor
{
    public partial class UcPropRectangle : UcPropertyPage
    {
        protected ObjectRectangle Item;

        public UcPropRectangle()
        {
            InitializeComponent();
        }

        public UcPropRectangle(ObjectRectangle item)
            : this()
        {
            Item = item;
        }

        override public UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!ContentIsChanged) return UcPPChangeType.None;

            Item.RectangleType = cboRectType.GetSelectedTag<ObjectRectType>();
            Item.InternalFill = chkInternalFill.IsChecked.Value;
            // Converts millimetres to 1/96-inch units: 1 mm becomes 96/25.4, about 3.78.
            Item.LineWidth = txtLineWidth.GetLength() * 96.0 / 25.4;
            Item.RoundWidth = txtRoundWidth.GetLength() * 96.0 / 25.4;

            return UcPPChangeType.General;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cboRectType.SelectEnum(Item.RectangleType);
            chkInternalFill.IsChecked = Item.InternalFill;
            txtLineWidth.Text = MyLengthHelper.ToString(Item.LineWidth * 25.4 / 96);
            txtRoundWidth.Text = MyLengthHelper.ToString(Item.RoundWidth * 25.4 / 96);
            // Runs the visibility update once for the loaded type, because earlier selection
            // events may have returned at the IsLoaded guard. This call also sets the flag, which
            // is cleared just below.
            cboRectType_SelectionChanged(this, null);

            ContentIsChanged = false;
        }

        private void cboRectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;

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
