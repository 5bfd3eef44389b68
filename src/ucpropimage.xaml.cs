/*
 * Property page for choosing an image file and a colour mode for an ObjectImage. Loading fills the
 * file text box and one of three radio buttons from the item, then clears the change flag. The
 * pick button and the radios set the flag again. AcceptChanges writes the remembered path and the
 * chosen mode back only when the flag is set, and reports a General change.
 */
using System.Windows;
using System.Windows.Controls;
using RenlaNor.Objects;

namespace RenlaNor
{
    public partial class UcPropImage : UcPropertyPage
    {
        protected ObjectImage Item;
        /// <summary>
        /// Holds the path from GetActualName or from the file picker; it stays null if the item had
        /// no file and none was picked.
        /// </summary>
        protected string FileName;

        protected static string baseFileName
        { get { return DataManager.theLabelFile; } }

        public UcPropImage()
        {
            InitializeComponent();
        }

        public UcPropImage(ObjectImage item)
            : this()
        {
            Item = item;
        }

        override public UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            if (!ContentIsChanged) return UcPPChangeType.None;

            // The path is wrapped together with the label file name from DataManager, the same
            // pairing the picker handler uses to build the shown name.
            Item.FileName = new SuperFileName(baseFileName, FileName);
            // Gray wins if its radio is checked, then true colour, and black and white otherwise.
            Item.ColorMode = !this.radioGrayColor.IsChecked.Value ? (!radioTrueColor.IsChecked.Value ? ImageColorMode.BlackWhite : ImageColorMode.TrueColor) : ImageColorMode.GrayColor;

            return UcPPChangeType.General;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Item.FileName != null)
            {
                FileName = Item.FileName.GetActualName(baseFileName);
                txtImageFile.Text = Item.FileName.GetShownName();
            }
            switch (Item.ColorMode)
            {
            case ImageColorMode.TrueColor:
                radioTrueColor.IsChecked = true;
                break;

            case ImageColorMode.GrayColor:
                radioGrayColor.IsChecked = true;
                break;

            default:
                radioBlackWhite.IsChecked = true;
                break;
            }

            // Checking a radio above fires radio_Checked, which has no IsLoaded guard, so the flag
            // is cleared last.
            ContentIsChanged = false;
        }

        private void btnSelectImageFile_Click(object sender, RoutedEventArgs e)
        {
            string retval = BitmapHelper.SelectImageFile(FileName, this);
            // A cancelled or empty selection leaves the path, the text box and the change flag as
            // they were.
            if (string.IsNullOrEmpty(retval)) return;

            FileName = retval;
            txtImageFile.Text = new SuperFileName(baseFileName, retval).GetShownName();

            ContentIsChanged = true;
        }

        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            ContentIsChanged = true;
        }
    }
}
