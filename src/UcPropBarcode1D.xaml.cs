/*
 * A WPF property page that edits a one-dimensional barcode encoding object. On load it copies the
 * object's values into combo boxes, a check box and a margin text box, and shows only the panels
 * that apply to the chosen encoding. Every later edit sets ContentIsChanged, and AcceptChanges
 * writes the values back only when that flag is set. Item must be passed through the second
 * constructor before the page loads or accepts changes.
 */
using System.Windows;
using System.Windows.Controls;
using RenlaNor.Objects;
using Beldator.Helpers;
using Dz.Barcode1D.Encoding;

namespace RenlaNor
{
    /// <summary>
    /// UcPropBarcode1D.xaml 的交互逻辑
    /// </summary>
    public partial class UcPropBarcode1D : UcPropertyPage
    {
        /// <summary>
        /// Only the one-argument constructor sets this; Loaded and AcceptChanges read it without a
        /// null check.
        /// </summary>
        protected RenlaNor.Objects.Barcode1DEncoding Item;

        /// <summary>构造函数</summary>
        public UcPropBarcode1D()
        {
            InitializeComponent();
        }

        /// <summary>构造函数</summary>
        /// <param name="item">要操作的条码1D编码</param>
        public UcPropBarcode1D(RenlaNor.Objects.Barcode1DEncoding item)
            : this()
        {
            Item = item;
        }

        #region [=====(接口)更改 与 保存=====]

        /// <summary>保存</summary>
        public override UcPPChangeType AcceptChanges(ref Size? preferSize)
        {
            // Returning None tells the caller nothing was written.
            if (ContentIsChanged == false) return UcPPChangeType.None;

            Item.CodeEncodeType = cboEncodeType.GetSelectedTag<CodeEncodingType>();
            // Only the verify combo for the chosen encoding is read, so for other encodings
            // VerifyCharType keeps its previous value.
            switch (Item.CodeEncodeType)
            {
                case CodeEncodingType.Code39: Item.VerifyCharType = cboVerifyCharTypeCode39.GetSelectedTag<VerifyCharType>(); break;
                case CodeEncodingType.Interleaved2Of5: Item.VerifyCharType = cboVerifyCharTypeITF25.GetSelectedTag<VerifyCharType>(); break;
                case CodeEncodingType.Codabar: Item.VerifyCharType = cboVerifyCharTypeCodabar.GetSelectedTag<VerifyCharType>(); break;
            }
            Item.ShowStartStopChar = chkShowStartStopChar.IsChecked.Value;
            Item.CodabarLeadingChar = cboCodabarLeadingChar.GetSelectedTag<CodabarLeadingChar>();
            Item.CodabarTailingChar = cboCodabarTailingChar.GetSelectedTag<CodabarLeadingChar>();
            Item.Code128CodeSet = cboCode128CodeSet.GetSelectedTag<Code128CodeSet>();
            Item.ReadableTextPosition = cboReadableTextPosition.GetSelectedTag<ReadableTextPosition>();

            // The text is treated as millimetres and stored at 96 units per inch; for example 2
            // becomes 2 × 96 / 25.4 ≈ 7.56.
            Item.BarcodeTextMargin = MyLengthHelper.FromString(txtBarcodeTextMargin.Text) * 96d / 25.4;

            // preferSize is left untouched; General only reports that values were written.
            return UcPPChangeType.General;
        }

        #endregion

        #region [=====事件及处理程序=====]

        /// <summary>当面板载入时，填充数据</summary>
        private void UcPropertyPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting values here can raise the change handlers, which set ContentIsChanged, so
            // the flag is cleared again at the end of this method.
            cboEncodeType.SelectEnum(Item.CodeEncodeType);
            // Only the verify combo matching the stored encoding gets a value; the other two keep
            // their default selection.
            switch (Item.CodeEncodeType)
            {
                case CodeEncodingType.Code39: cboVerifyCharTypeCode39.SelectEnum(Item.VerifyCharType); break;
                case CodeEncodingType.Interleaved2Of5: cboVerifyCharTypeITF25.SelectEnum(Item.VerifyCharType); break;
                case CodeEncodingType.Codabar: cboVerifyCharTypeCodabar.SelectEnum(Item.VerifyCharType); break;
            }
            chkShowStartStopChar.IsChecked = Item.ShowStartStopChar;
            cboCodabarLeadingChar.SelectEnum(Item.CodabarLeadingChar);
            cboCodabarTailingChar.SelectEnum(Item.CodabarTailingChar);
            cboCode128CodeSet.SelectEnum(Item.Code128CodeSet);
            cboReadableTextPosition.SelectEnum(Item.ReadableTextPosition);
            // This is the reverse of the conversion in AcceptChanges, so a stored 7.56 shows as
            // about 2.
            txtBarcodeTextMargin.Text = MyLengthHelper.ToString(Item.BarcodeTextMargin * 25.4 / 96d);
            // Called directly so the panel visibility matches the loaded values even if no
            // selection event fired.
            cboEncodeType_SelectionChanged(this, null);

            this.ContentIsChanged = false;
        }

        /// <summary>当选择框改变时</summary>
        private void cboEncodeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events raised before the page is loaded, such as those during InitializeComponent,
            // are ignored.
            if (!IsLoaded) return;
            var type = cboEncodeType.GetSelectedTag<CodeEncodingType>();

            gridVerifyCharTypeCode39.Visibility = type == CodeEncodingType.Code39 ? Visibility.Visible : Visibility.Collapsed;
            gridVerifyCharTypeITF25.Visibility = type == CodeEncodingType.Interleaved2Of5 ? Visibility.Visible : Visibility.Collapsed;
            gridVerifyCharTypeCodabar.Visibility = type == CodeEncodingType.Codabar ? Visibility.Visible : Visibility.Collapsed;
            // The start/stop option applies only to Code39 and Codabar.
            gridShowStartStopChar.Visibility = type == CodeEncodingType.Code39 || type == CodeEncodingType.Codabar ? Visibility.Visible : Visibility.Collapsed;
            gridCodabarLeadingTailingChar.Visibility = type == CodeEncodingType.Codabar ? Visibility.Visible : Visibility.Collapsed;
            gridCode128CodeSet.Visibility = type == CodeEncodingType.Code128 ? Visibility.Visible : Visibility.Collapsed;
            // This panel depends on the text position, not on the encoding, which is why the text
            // position combo also routes here.
            gridBarcodeTextMargin.Visibility = cboReadableTextPosition.GetSelectedTag<ReadableTextPosition>() != ReadableTextPosition.None ? Visibility.Visible : Visibility.Collapsed;

            // Every visibility refresh also counts as an edit.
            this.ContentIsChanged = true;
        }

        /// <summary>
        /// 当选中与取消选中“显示起始、终止字符”复选框时
        /// </summary>
        private void chkShowStartStopChar_Checked(object sender, RoutedEventArgs e)
        {
            // Visibility does not depend on this box; the call only marks the content as changed.
            cboEncodeType_SelectionChanged(sender, null);
        }

        /// <summary>
        /// A change of text position can show or hide the margin panel.
        /// </summary>
        private void cboReadableTextPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboEncodeType_SelectionChanged(sender, null);
        }

        /// 当选择框改变时(基础版)
        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A shared handler for combos that only need to mark the page as edited.
            if (!IsLoaded) return;
            this.ContentIsChanged = true;
        }

        /// 当文本发生改变时(基础版)
        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded) return;
            this.ContentIsChanged = true;
        }

        #endregion
    }
}
