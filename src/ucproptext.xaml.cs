/*
 * Property page for the text layout of a FullTextBlock: line mode, width zoom, character spacing
 * and line spacing. Loading copies the item into three radios, a numeric up-down holding the zoom
 * as a percentage, length boxes in millimetres and a line-space combo, then clears the change
 * flag. Each handler skips events raised before loading and otherwise marks the page changed.
 * AcceptChanges converts the values back and reports OwnerCalc instead of General.
 */
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using RenlaNor.Objects;

namespace RenlaNor
{
    public partial class UcPropText : UcPropertyPage
    {
        protected FullTextBlock Item;

        public UcPropText()
        {
            InitializeComponent();
        }

        public UcPropText(FullTextBlock item)
            : this()
        {
            Item = item;
        }

        override public UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!ContentIsChanged) return UcPPChangeType.None;

            // If none of the three radios is checked, LineMode keeps its old value.
            if (lineModeSingleLine.IsChecked.Value) Item.LineMode = TextLineMode.SingleLine;
            else if (lineModeMultiLine.IsChecked.Value) Item.LineMode = TextLineMode.MultiLine;
            else if (lineModeCouplet.IsChecked.Value) Item.LineMode = TextLineMode.Couplet;
            // A percentage of 115 is stored as a zoom of 1.15.
            Item.WidthZoom = widthZoom.Value / 100.0;
            Item.CharSpace = txtCharSpace.GetLength() * 96.0 / 25.4;
            Item.LineSpaceMode = cboLineSpaceMode.GetSelectedTag<TextLineSpace>();
            // The custom length is written only for Custom, so the other modes leave the stored
            // length untouched.
            if (Item.LineSpaceMode == TextLineSpace.Custom)
                Item.LineSpaceLength = txtLineSpaceLength.GetLength() * 96.0 / 25.4;

            return UcPPChangeType.OwnerCalc;
        }

        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            switch (Item.LineMode)
            {
            case TextLineMode.MultiLine:
                lineModeMultiLine.IsChecked = true;
                break;
            case TextLineMode.Couplet:
                lineModeCouplet.IsChecked = true;
                break;
            default:
                lineModeSingleLine.IsChecked = true;
                break;
            }
            // The 0.1 offset keeps floating-point error from truncating the percentage: 1.15 * 100
            // comes out slightly under 115, and adding 0.1 before the cast still yields 115.
            widthZoom.Value = (int)(Item.WidthZoom * 100 + 0.1);
            txtCharSpace.Text = MyLengthHelper.ToString(Item.CharSpace * 25.4 / 96);

            cboLineSpaceMode.SelectEnum(Item.LineSpaceMode);
            if (Item.LineSpaceMode == TextLineSpace.Custom) {
                txtLineSpaceLength.IsEnabled = true;
                lblLineSpaceLength.IsEnabled = true;
                txtLineSpaceLength.Text = MyLengthHelper.ToString(Item.LineSpaceLength * 25.4 / 96);
            }

            ContentIsChanged = false;
        }

        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;

            ContentIsChanged = true;
        }

        void widthZoom_OnValueChanging(object sender, NumericUpDown.ValueChangingArgs e)
        {
            if (!IsLoaded) return;

            // Arrow steps snap to multiples of ten. Going up, a new value of 115 drops to 110;
            // going down, 95 rises to 100. Values above 9990 going up, or below 10 going down, are
            // left as they are.
            switch (e.Reason)
            {
            case NumericUpDown.ValueChangeReason.ArrowUp:
                if (e.newValue > 9990) break;
                e.newValue = (e.newValue / 10) * 10;
                break;
            case NumericUpDown.ValueChangeReason.ArrowDown:
                if (e.newValue < 10) break;
                e.newValue = ((e.newValue + 9) / 10) * 10;
                break;
            }

            ContentIsChanged = true;
        }

        private void cboLineSpaceMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;

            if (cboLineSpaceMode.GetSelectedTag<TextLineSpace>() == TextLineSpace.Custom)
            {
                txtLineSpaceLength.IsEnabled = true;
                lblLineSpaceLength.IsEnabled = true;
                // On loading, the length box is filled only when the mode is Custom, so the first
                // switch to Custom fills it here from the item's stored length.
                if (string.IsNullOrEmpty(txtLineSpaceLength.Text))
                    txtLineSpaceLength.Text = MyLengthHelper.ToString(Item.LineSpaceLength * 25.4 / 96);
                // Focus moves to the length box only when the choice was made from the open
                // drop-down list.
                if (this.cboLineSpaceMode.IsDropDownOpen)
                    txtLineSpaceLength.FocusSelectAll();
            }
            else
            {
                txtLineSpaceLength.IsEnabled = false;
                lblLineSpaceLength.IsEnabled = false;
            }

            ContentIsChanged = true;
        }

        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded) return;

            ContentIsChanged = true;
        }
    }
}
