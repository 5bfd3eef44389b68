/*
 * A WPF property page that edits which data source an item shows and previews the resulting value.
 * It keeps one working DataProperty per DataType in a dictionary, so switching types back and
 * forth keeps earlier edits to each type. UserControl_Loaded clones the item's data, fills the
 * controls and then runs the type-selection handler. Each control handler writes into
 * m_CurrProperty, refreshes txtShownData from ShownValue and sets ContentIsChanged. AcceptChanges
 * later hands the working property back to the item. While the page is registered through
 * SystemInfo.SetSpyInfoChangeType, OnInfoChanged keeps the date, time and clipboard previews
 * current.
 */
namespace RenlaNor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Beldator.Helpers;
    using RenlaNor.Objects;

    public partial class UcPropData : UcPropertyPage, ISpyInfoChange
    {
        /// <summary>
        /// The item being edited. Loaded and the type-selection handler both do nothing while it is
        /// null.
        /// </summary>
        public IItemData Item { get; set; }

        /// <summary>
        /// Starts true, so handlers raised during InitializeComponent and Loaded's own control
        /// setup return early. Every handler checks it before touching m_CurrProperty.
        /// </summary>
        protected bool internalChange = true;
        /// <summary>
        /// Entries are created lazily the first time a type is selected. Loaded seeds the item's
        /// own type with the cloned data.
        /// </summary>
        protected Dictionary<DataType, DataProperty> m_typeToProperty = new Dictionary<DataType, DataProperty>();
        /// <summary>
        /// The property currently being edited, and always the dictionary entry for the selected
        /// type once a selection has been handled.
        /// </summary>
        protected DataProperty m_CurrProperty = null;
        /// <summary>
        /// The first XAML item of cboFieldName. It is captured before Items.Clear removes it, then
        /// reused both as the disabled placeholder and as the template cloned for each field.
        /// </summary>
        protected ComboBoxItem fieldItemNone = null;
        /// <summary>
        /// Null until the user toggles the multi-line box; after that it holds their last choice.
        /// </summary>
        protected bool? isMultiLineChecked = null;
        public UcPropData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns None when nothing was edited or when the working copy is XAML-equal to the
        /// item's data. Otherwise it assigns the working property to the item, recomputes its shown
        /// value and passes that to ApplyShownData, which may adjust preferSize.
        /// </summary>
        public override UcPPChangeType AcceptChanges(ref Nullable<Size> preferSize)
        {
            if (!ContentIsChanged) return UcPPChangeType.None;
            try
            {
                if (m_CurrProperty.XamlEquals(Item.ItemData)) return UcPPChangeType.None;
                Item.ItemData = m_CurrProperty;
                m_CurrProperty.UpdateShownData();
                Item.ApplyShownData(m_CurrProperty.ShownValue, ref preferSize);
                return UcPPChangeType.ItemData;
            }
            catch {}
            // Any exception while applying is swallowed; the change is still reported when the
            // item has already taken the new ItemData.
            return m_CurrProperty != null && Item.ItemData == m_CurrProperty ? UcPPChangeType.ItemData : UcPPChangeType.None;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Item == null) return;
            // Keeps the SelectString and SelectEnum calls below from firing handlers that would
            // write into a property not yet prepared.
            internalChange = true;
            // Must run before SelectString so the stored field name can be found among the rebuilt
            // items.
            FillFieldNames();
            DataProperty data = Item.ItemData;
            if (data == null)
            {
                // An item with no data starts from a default DataProperty, and its default
                // DataType picks the initial type.
                data = new DataProperty();
            }
            else
            {
                switch (data.DataType)
                {
                    case DataType.Sequence:
                        SetSequenceStep(data.SequenceStep);
                        break;
                    case DataType.Database:
                        cboFieldName.SelectString(data.FieldName);
                        break;
                    case DataType.Document:
                    case DataType.System:
                        cboVariableName.SelectString(data.FieldName);
                        break;
                    case DataType.DateTime:
                        cboDateFormat.SelectString(data.DateFormat);
                        cboTimeFormat.SelectString(data.TimeFormat);
                        break;
                    case DataType.Clipboard:
                        txtClipboardPrefix.Text = data.ClipboardPrefix;
                        break;
                }
            }
            // Edits go to a clone, so the item's own data is untouched until AcceptChanges
            // compares the two and assigns.
            m_CurrProperty = data.Clone() as DataProperty;
            m_CurrProperty.UpdateShownData();
            m_typeToProperty[data.DataType] = m_CurrProperty;
            cboDataType.SelectEnum<DataType>(data.DataType);
            // Refreshes the date and time format previews. The shown text is not rewritten here
            // because internalChange is still true.
            OnInfoChanged(InfoChangeType.All);
            internalChange = false;
            // The flag is cleared first because the handler returns early while it is set.
            // ContentIsChanged is then reset because the handler ends by setting it.
            cboDataType_SelectionChanged(this, null);
            ContentIsChanged = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SystemInfo.SetSpyInfoChangeType(this, InfoChangeType.None);
        }

        /// <summary>
        /// Formats the step with an explicit sign for positive values: 5 becomes "+5", -3 stays
        /// "-3" and 0 stays "0".
        /// </summary>
        protected void SetSequenceStep(long step)
        {
            string newstep = step.ToString();
            if (step > 0) newstep = "+" + newstep;
            cboSequenceStep.SelectContent(newstep, true);
        }

        /// <summary>
        /// When an external data source with fields exists, adds one clone of the template per
        /// field, passing ShownName twice. With no fields, only the template is shown, selected and
        /// disabled.
        /// </summary>
        protected void FillFieldNames()
        {
            if (fieldItemNone == null) fieldItemNone = cboFieldName.Items[0] as ComboBoxItem;
            cboFieldName.Items.Clear();
            if (DataManager.theDataManager.ExternalDataType != ExternalDataType.None)
            {
                TableDesc tableDesc = DataManager.theDataManager.DataTableDesc;
                if (tableDesc != null && tableDesc.FieldCount > 0)
                {
                    foreach (FieldName fn in tableDesc.Fields)
                        cboFieldName.Items.Add(fieldItemNone.Clone(fn.ShownName, fn.ShownName));
                }
            }
            if (cboFieldName.Items.Count > 0)
            {
                cboFieldName.IsEnabled = true;
            }
            else
            {
                cboFieldName.Items.Add(fieldItemNone);
                cboFieldName.IsEnabled = false;
                cboFieldName.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// For the Date and TimeSS flags, each format item's DataContext becomes the current time
        /// formatted with its Tag. A format that throws leaves that item's old preview. The shown
        /// text is refreshed only when the current type uses the changed info.
        /// </summary>
        public void OnInfoChanged(InfoChangeType type)
        {
            bool sameDataType = false;
            if ((type & InfoChangeType.Date) != 0)
            {
                DateTime now = DateTime.Now;
                foreach (ComboBoxItem item in cboDateFormat.Items)
                {
                    try
                    {
                        string format = item.Tag as string;
                        if (!String.IsNullOrEmpty(format)) item.DataContext = now.ToString(format);
                    }
                    catch {}
                }
                // Both date and time blocks compute the same test, so running both leaves the
                // result unchanged.
                sameDataType = m_CurrProperty.DataType == DataType.DateTime;
            }
            if ((type & InfoChangeType.TimeSS) != 0)
            {
                DateTime now = DateTime.Now;
                foreach (ComboBoxItem item in cboTimeFormat.Items)
                {
                    try
                    {
                        string format = item.Tag as string;
                        if (!String.IsNullOrEmpty(format)) item.DataContext = now.ToString(format);
                    }
                    catch {}
                }
                sameDataType = m_CurrProperty.DataType == DataType.DateTime;
            }
            if ((type & InfoChangeType.Clipboard) != 0 && m_CurrProperty.DataType == DataType.Clipboard)
                sameDataType = true;
            if (sameDataType && !internalChange)
            {
                // Set during the write so txtShownData_TextChanged ignores this programmatic
                // update.
                internalChange = true;
                m_CurrProperty.UpdateShownData();
                txtShownData.Text = m_CurrProperty.ShownValue;
                internalChange = false;
            }
        }

        /// <summary>
        /// Captured the first time a type is laid out, so the margin can be restored after Const
        /// moves the shown-data grid up.
        /// </summary>
        private Nullable<Thickness> originalShownDataMargin = null;

        /// <summary>
        /// Runs on user selection and once from Loaded. It swaps m_CurrProperty to the chosen type,
        /// shows only that type's option panel, registers for matching info changes and refreshes
        /// the preview.
        /// </summary>
        private void cboDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded || Item == null || internalChange) return;
            try
            {
                internalChange = true;
                var selType = cboDataType.GetSelectedTag<DataType>();
                if (!m_typeToProperty.ContainsKey(selType))
                {
                    // A newly used type is seeded from the controls on screen. For example,
                    // switching from Const to Sequence carries the typed text over as DataValue.
                    DataProperty newItem = new DataProperty();
                    newItem.DataType = selType;
                    switch (selType)
                    {
                        case DataType.Const:
                        case DataType.Sequence:
                            newItem.DataValue = txtShownData.Text;
                            break;
                        case DataType.Database:
                            // A field is picked automatically only when real fields exist and none
                            // is selected. Otherwise FieldName stays unset.
                            if (cboFieldName.Items.Count > 0 && cboFieldName.IsEnabled && cboFieldName.SelectedIndex < 0)
                            {
                                cboFieldName.SelectedIndex = 0;
                                newItem.FieldName = cboFieldName.GetSelectedTag();
                            }
                            break;
                        case DataType.DateTime:
                            newItem.DateFormat = cboDateFormat.GetSelectedTag();
                            newItem.TimeFormat = cboTimeFormat.GetSelectedTag();
                            break;
                        case DataType.Clipboard:
                            newItem.ClipboardPrefix = txtClipboardPrefix.Text;
                            break;
                    }
                    m_typeToProperty[selType] = newItem;
                }
                m_CurrProperty = m_typeToProperty[selType];
                // Hidden rather than Collapsed, so the panels keep their layout space.
                gridFieldName.Visibility = selType == DataType.Database ? Visibility.Visible : Visibility.Hidden;
                gridVariableName.Visibility = (selType == DataType.Document || selType == DataType.System) ? Visibility.Visible : Visibility.Hidden;
                gridSequenceStep.Visibility = selType == DataType.Sequence ? Visibility.Visible : Visibility.Hidden;
                gridDateFormat.Visibility = selType == DataType.DateTime ? Visibility.Visible : Visibility.Hidden;
                gridClipboard.Visibility = selType == DataType.Clipboard ? Visibility.Visible : Visibility.Hidden;
                // Tells SystemInfo which notifications to deliver to OnInfoChanged. Const,
                // Sequence and other types in the default branch register None.
                var infoChange = InfoChangeType.None;
                switch (selType)
                {
                    case DataType.Sequence:
                        txtShownData.IsReadOnly = false;
                        txtShownData.Focus();
                        break;
                    case DataType.Database:
                        infoChange |= InfoChangeType.DatabaseData;
                        txtShownData.IsReadOnly = true;
                        cboFieldName.Focus();
                        break;
                    case DataType.Document:
                    case DataType.System:
                        infoChange |= (selType == DataType.System ? InfoChangeType.SystemData : InfoChangeType.DocumentData);
                        txtShownData.IsReadOnly = true;
                        cboVariableName.Focus();
                        break;
                    case DataType.DateTime:
                        infoChange |= (InfoChangeType.Date | InfoChangeType.Time | InfoChangeType.TimeSS);
                        txtShownData.IsReadOnly = true;
                        cboDateFormat.Focus();
                        break;
                    case DataType.Clipboard:
                        infoChange |= InfoChangeType.Clipboard;
                        txtShownData.IsReadOnly = true;
                        txtClipboardPrefix.FocusSelectAll();
                        break;
                    default:
                        txtShownData.IsReadOnly = false;
                        txtShownData.Focus();
                        break;
                }
                SystemInfo.SetSpyInfoChangeType(this, infoChange);
                m_CurrProperty.UpdateShownData();
                txtShownData.Text = m_CurrProperty.ShownValue;
                internalChange = false;
                // Multi-line editing is offered only where the shown text is editable.
                if (txtShownData.IsReadOnly)
                {
                    chkMultiLine.Visibility = Visibility.Hidden;
                    txtShownData.AcceptsReturn = false;
                }
                else
                {
                    chkMultiLine.Visibility = Visibility.Visible;
                    // Snapshot the user's own choice before setting IsChecked: the
                    // Checked/Unchecked handler overwrites isMultiLineChecked, and the last line
                    // here restores it so a forced check for text with line breaks is not
                    // remembered as the user's choice.
                    var oldMultiLineChecked = isMultiLineChecked;
                    // Text that already contains CR or LF forces multi-line; for example "a\nb" is
                    // checked whatever the user chose before.
                    if (txtShownData.Text.IndexOfAny(new char[] { '\r', '\n' }) >= 0)
                        chkMultiLine.IsChecked = true;
                    else
                    {
                        if (oldMultiLineChecked.HasValue)
                            chkMultiLine.IsChecked = oldMultiLineChecked;
                        else
                            chkMultiLine.IsChecked = false;
                    }
                    // IsChecked was just set to true or false, so Value cannot be null here.
                    txtShownData.AcceptsReturn = chkMultiLine.IsChecked.Value;
                    isMultiLineChecked = oldMultiLineChecked;
                }
                if (!originalShownDataMargin.HasValue) originalShownDataMargin = gridShownData.Margin;
                // Const has no option panel, so its shown-data grid is raised to the field-name
                // grid's top.
                if (selType == DataType.Const)
                {
                    Thickness margin = gridShownData.Margin;
                    margin.Top = gridFieldName.Margin.Top;
                    gridShownData.Margin = margin;
                }
                else gridShownData.Margin = originalShownDataMargin.Value;
            }
            catch { internalChange = false; }
            // Reached even after a caught failure, so any type switch counts as an edit.
            ContentIsChanged = true;
        }

        /// <summary>
        /// Copies typed text into DataValue only for types whose stored value is the text itself.
        /// Read-only types return early.
        /// </summary>
        private void txtShownData_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (internalChange || txtShownData.IsReadOnly) return;
            switch (m_CurrProperty.DataType)
            {
                case DataType.Const:
                case DataType.Sequence:
                case DataType.Document:
                case DataType.System:
                    m_CurrProperty.DataValue = txtShownData.Text;
                    ContentIsChanged = true;
                    break;
            }
        }

        /// <summary>
        /// Records the box state as the user's choice and applies it to whether Return inserts line
        /// breaks.
        /// </summary>
        private void chkMultiLine_Checked(object sender, RoutedEventArgs e)
        {
            isMultiLineChecked = chkMultiLine.IsChecked;
            txtShownData.AcceptsReturn = chkMultiLine.IsChecked.Value;
        }

        private void cboFieldName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalChange || m_CurrProperty.DataType != DataType.Database) return;
            m_CurrProperty.FieldName = cboFieldName.GetSelectedTag();
            m_CurrProperty.UpdateShownData();
            txtShownData.Text = m_CurrProperty.ShownValue;
            ContentIsChanged = true;
        }

        private void cboVariableName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalChange) return;
            switch (m_CurrProperty.DataType)
            {
                case DataType.Document:
                case DataType.System:
                    m_CurrProperty.FieldName = cboVariableName.GetSelectedTag();
                    m_CurrProperty.UpdateShownData();
                    txtShownData.Text = m_CurrProperty.ShownValue;
                    ContentIsChanged = true;
                    break;
            }
        }

        private void cboSequenceStep_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The step text, such as "+5", is stored in FieldName as a string.
            if (!internalChange && m_CurrProperty.DataType == DataType.Sequence && cboSequenceStep.SelectedItem != null)
            {
                m_CurrProperty.FieldName = cboSequenceStep.GetSelectedContent();
                ContentIsChanged = true;
            }
        }

        /// <summary>
        /// PreviewTextInput fires before the typed character reaches the combobox. BeginInvoke
        /// defers reading Text until the input has been applied. MethodInvoker serves only as the
        /// delegate type.
        /// </summary>
        private void cboSequenceStep_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (internalChange || m_CurrProperty.DataType != DataType.Sequence) return;
            ContentIsChanged = true;
            Dispatcher.BeginInvoke((MethodInvoker)(() => m_CurrProperty.FieldName = cboSequenceStep.Text));
        }

        /// <summary>
        /// StepPrev on the property moves its value back by the step; the preview is then
        /// recomputed.
        /// </summary>
        private void btnStepPrev_Click(object sender, RoutedEventArgs e)
        {
            if (internalChange || m_CurrProperty.DataType != DataType.Sequence) return;
            m_CurrProperty.StepPrev();
            m_CurrProperty.UpdateShownData();
            txtShownData.Text = m_CurrProperty.ShownValue;
            ContentIsChanged = true;
        }

        /// <summary>
        /// Mirror of btnStepPrev_Click, moving forward with StepNext.
        /// </summary>
        private void btnStepNext_Click(object sender, RoutedEventArgs e)
        {
            if (internalChange || m_CurrProperty.DataType != DataType.Sequence) return;
            m_CurrProperty.StepNext();
            m_CurrProperty.UpdateShownData();
            txtShownData.Text = m_CurrProperty.ShownValue;
            ContentIsChanged = true;
        }

        /// <summary>
        /// The date and time format handlers change only their own half of the format before
        /// recomputing the combined preview.
        /// </summary>
        private void cboDateFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalChange || m_CurrProperty.DataType != DataType.DateTime) return;
            m_CurrProperty.DateFormat = cboDateFormat.GetSelectedTag();
            m_CurrProperty.UpdateShownData();
            txtShownData.Text = m_CurrProperty.ShownValue;
            ContentIsChanged = true;
        }

        private void cboTimeFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalChange || m_CurrProperty.DataType != DataType.DateTime) return;
            m_CurrProperty.TimeFormat = cboTimeFormat.GetSelectedTag();
            m_CurrProperty.UpdateShownData();
            txtShownData.Text = m_CurrProperty.ShownValue;
            ContentIsChanged = true;
        }

        /// <summary>
        /// The preview is refreshed through OnInfoChanged, which rewrites the text only while the
        /// type is Clipboard and no internal change is running.
        /// </summary>
        private void txtClipboardPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (internalChange || m_CurrProperty.DataType != DataType.Clipboard) return;
            m_CurrProperty.ClipboardPrefix = txtClipboardPrefix.Text;
            OnInfoChanged(InfoChangeType.Clipboard);
            ContentIsChanged = true;
        }
    }
}
