/*
 * Property page for the two PDF417 encoding settings of a Barcode2DPDF417 item. Loading selects
 * the item's encode mode and error correction level in two combo boxes, and a user change in
 * either one sets the change flag. AcceptChanges then writes both selected tags back and reports
 * General, or None if nothing changed.
 */
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using RenlaNor.Objects;

namespace RenlaNor
{
    public partial class UcPropPDF417 : UcPropertyPage
    {
        protected Barcode2DPDF417 Item;

        public UcPropPDF417()
        {
            InitializeComponent();
        }

        public UcPropPDF417(Barcode2DPDF417 item)
            : this()
        {
            Item = item;
        }

        override public UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!ContentIsChanged) return UcPPChangeType.None;

            Item.CodeEncodeMode = cboCodeEncodeMode.GetSelectedTag<Dz.PDF417Net.Encoding.CodeEncodingMode>();
            Item.ErrorCorrectLevel = cboErrorCorrectionLevel.GetSelectedTag<Dz.PDF417Net.Encoding.ErrorCorrectionLevel>();

            return UcPPChangeType.General;
        }

        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            cboCodeEncodeMode.SelectEnum(Item.CodeEncodeMode);
            cboErrorCorrectionLevel.SelectEnum(Item.ErrorCorrectLevel);

            // Selecting entries above can raise cbo_SelectionChanged once the control is loaded,
            // so the flag is reset afterwards.
            ContentIsChanged = false;
        }

        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;

            ContentIsChanged = true;
        }
    }
}
