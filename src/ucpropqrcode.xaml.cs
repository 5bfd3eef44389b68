/*
 * Property page for the quiet zone size and error correction level of a Barcode2DQrCode item.
 * Loading selects the item's two values in combo boxes, and a selection change after loading sets
 * the change flag. AcceptChanges then reads each selected tag as the QR library's enum and writes
 * it back. It reports General, or None if nothing changed.
 */
using System.Windows;
using System.Windows.Controls;
using Beldator.Helpers;
using RenlaNor.Objects;

namespace RenlaNor
{
    public partial class UcPropQrCode : UcPropertyPage
    {
        protected Barcode2DQrCode Item;

        public UcPropQrCode()
        {
            InitializeComponent();
        }

        public UcPropQrCode(Barcode2DQrCode item)
            : this()
        {
            Item = item;
        }

        override public UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!ContentIsChanged) return UcPPChangeType.None;

            Item.QuietZoneModule = cboQuietZoneModule.GetSelectedTag<Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules>();
            Item.ErrorCorrectLevel = cboErrorCorrectionLevel.GetSelectedTag<Gma.QrCodeNet.Encoding.ErrorCorrectionLevel>();

            return UcPPChangeType.General;
        }

        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            cboQuietZoneModule.SelectEnum(Item.QuietZoneModule);
            cboErrorCorrectionLevel.SelectEnum(Item.ErrorCorrectLevel);

            ContentIsChanged = false;
        }

        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the page is loaded, such as those during
            // InitializeComponent, are ignored here.
            if (!IsLoaded) return;

            ContentIsChanged = true;
        }
    }
}
