/*
 * A find-record dialog that either jumps to a record number or searches one field of the data
 * manager's rows for a text, then moves the data manager to the chosen row. On load it builds the
 * field list from the table description and restores the last mode, field, search history and
 * options from a registry subkey. On OK it acts and writes those settings back. A search runs from
 * the UI-reading DoSearch() to a range search that fetches rows from the data manager in batches
 * of 100, and then to a scan of each fetched DataTable. Rows are zero-based in the search, while
 * the record number box shows them one-based.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Beldator.Helpers;
using Microsoft.Win32;

namespace RenlaNor
{
    public partial class DataSearchDialog : Window
    {
        /// <summary>
        /// Supplies the row counts, the current row and the row batches for searching, and moves to
        /// the chosen row through MoveTo.
        /// </summary>
        protected DataManager theDataManager;

        /// <summary>
        /// Registry subkey where the dialog keeps its mode, field, options and up to ten past
        /// search strings between sessions.
        /// </summary>
        protected string RegPath = (App.RegPath + "SearchWindow");

        public DataSearchDialog(DataManager dataManager)
        {
            this.theDataManager = dataManager;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The box is one-based: with 500 rows its maximum is 500, and current row 0 shows as
            // 1.
            this.numudRecordNo.MaxValue = this.theDataManager.DataTotalRows;
            this.numudRecordNo.Value = this.theDataManager.CurrentRow + 1;
            // The label's XAML text serves as a format string, and the total row count fills its
            // placeholder.
            this.lblRecordNoRange.Content = string.Format(this.lblRecordNoRange.Content as string, this.theDataManager.DataTotalRows);
            // The first XAML item is kept as a template, then the list is emptied and refilled
            // with one clone per field, so an item's index is the field index that DoSearch()
            // passes to the scan.
            ComboBoxItem field0 = this.cboIndexField.Items[0] as ComboBoxItem;
            this.cboIndexField.Items.Clear();
            // Field names come from the static DataManager.theDataManager, not from the instance
            // passed to the constructor.
            TableDesc tableDesc = DataManager.theDataManager.DataTableDesc;
            if ((tableDesc != null) && (tableDesc.FieldCount > 0))
            {
                foreach (FieldName fName in tableDesc.Fields)
                {
                    this.cboIndexField.Items.Add(field0.Clone(fName.ShownName, fName.ShownName));
                }
            }

            using (RegistryKey key = RegistryKeyExtension.OpenSubKey(this.RegPath, false)) 
            {
                // A stored SearchType of 1, written after a successful search, restores search
                // mode; 0 or a missing value restores move-to-record mode.
                if (key.GetInt("SearchType", 0) != 0)
                    this.radioSearchRecord.IsChecked = true;
                else
                    this.radioMoveToRecord.IsChecked = true;

                this.cboIndexField.SelectString(key.GetString("IndexField"));

                // History entries are numbered from SearchString1 and read until the first missing
                // or empty one, so a gap ends the list.
                int k = 1;
                while (true)
                {
                    string strSearch = key.GetString("SearchString" + k);
                    if (!string.IsNullOrEmpty(strSearch))
                    {
                        this.cboSearchContent.Items.Add(strSearch);
                        k++;
                    }
                    else
                        break;
                }
                if (this.cboSearchContent.Items.Count > 0)
                    this.cboSearchContent.SelectedIndex = 0;

                this.chkCaseSensitive.IsChecked = key.GetBool("CaseSensitive", false);
                this.chkEntireFieldMatch.IsChecked = key.GetBool("EntireFieldMatch", false);
                this.chkSearchAntiDir.IsChecked = key.GetBool("SearchAntiDir", false);
            }

            // Falls back to the first field when the saved field name matched no item.
            if ((this.cboIndexField.SelectedItem == null) && (this.cboIndexField.Items.Count > 0))
                this.cboIndexField.SelectedItem = this.cboIndexField.Items[0];
        }

        /// <summary>
        /// Options for one search, built from the controls by DoSearch(); strSearch is already
        /// uppercased when bCaseSensitive is false.
        /// </summary>
        private class SearchCondition
        {
            public int nFieldIndex;
            public string strSearch;
            public bool bCaseSensitive;
            public bool bEntireFieldMatch;
            public bool bSearchAntiDir;
        }

        /// <summary>
        /// Scans one fetched batch and returns the row index within that table, or -1. Forward mode
        /// goes from startRow to the last row; backward mode goes from the last row down to
        /// startRow inclusive, e.g. five rows with startRow 0 are checked as 4, 3, 2, 1, 0.
        /// </summary>
        private int DoSearch(DataTable table, int startRow, SearchCondition condition)
        {
            if ((table == null) || (condition == null))
                return (-1);
            // An empty table also ends here, since startRow 0 is not below a row count of 0.
            if ((condition.nFieldIndex < 0) || (condition.nFieldIndex >= table.Columns.Count) 
                || (startRow >= table.Rows.Count))
                return (-1);

            //the starting row
            int nRow = (condition.bSearchAntiDir) ? (table.Rows.Count - 1) : startRow;

            do
            {
                DataRow row = table.Rows[nRow];
                // Null cells compare as empty text, so an empty search string with whole-field
                // matching finds them.
                string strContent = row.IsNull(condition.nFieldIndex) ? 
                    string.Empty : row[condition.nFieldIndex].ToString();
                if (string.IsNullOrEmpty(strContent))
                    strContent = string.Empty;

                //just prepare for case-sensitive test
                if (!condition.bCaseSensitive)
                    strContent = strContent.ToUpper();

                // Only the cell text is uppercased here; the caller uppercased the search string
                // once, so case-insensitive tests compare uppercase with uppercase. Equals and
                // Contains compare ordinally.
                if (condition.bEntireFieldMatch)
                {
                    if (strContent.Equals(condition.strSearch))
                        return (nRow);
                }
                else
                {
                    if (strContent.Contains(condition.strSearch))
                        return (nRow);
                }

                if (condition.bSearchAntiDir)
                {
                    // A backward scan stops after startRow has been checked; the while condition
                    // only ends a forward scan.
                    if (nRow <= startRow)
                        break;
                    nRow--;
                }
                else
                    nRow++;
            } while (nRow < table.Rows.Count);

            return (-1);
        }

        /// <summary>
        /// Searches the data manager's rows from startRow to endRow inclusive and returns an
        /// absolute row index or -1, asking FetchData for at most 100 rows at a time.
        /// </summary>
        private int DoSearch(int startRow, int endRow, SearchCondition condition)
        {
            if (startRow > endRow) return (-1);

            int nCurrRow = startRow;

            Int32 nReadCnt = 100;        
            // A backward scan walks batches from endRow down to row 0 and does not use startRow.
            // With endRow 249 the batches are 150..249, then 50..149, then a short batch 0..49,
            // after which the start is 0 and -1 is returned.
            if (condition.bSearchAntiDir)
            {
                Int32 nStartRow = endRow + 1;
                Int32 nMatchedRow;
                do
                {
                    if (nStartRow >= nReadCnt)
                        nStartRow -= nReadCnt;
                    else
                    {
                        if (nStartRow <= 0) 
                            return (-1);
                        nReadCnt = nStartRow;
                        nStartRow = 0;
                    }
                    DataTable table = theDataManager.FetchData(nStartRow, nReadCnt);
                    if (table == null) return (-1);

                    // Each batch is scanned from its own end, so a hit is the highest matching row
                    // in that batch.
                    nMatchedRow = DoSearch(table, 0, condition);
                } while (nMatchedRow < 0);

                return (nStartRow + nMatchedRow);
            }
            
            // Forward batches shrink at the end of the range: startRow 10 and endRow 240 read
            // 10..109, then 110..209, then 31 rows 210..240; the next pass computes a count of 0
            // and stops.
            while (true)
            {
                //read data, to search
                if (nCurrRow + nReadCnt >= endRow)
                {
                    nReadCnt = endRow + 1 - nCurrRow;
                    if (nReadCnt <= 0)
                        break;
                }
                
                // A null or empty batch ends the search with -1; otherwise the cursor advances by
                // the rows actually returned.
                DataTable table = theDataManager.FetchData(nCurrRow, nReadCnt);
                if ((table != null) && (table.Rows.Count > 0))
                {
                    //search 
                    Int32 row = DoSearch(table, 0, condition);
                    if (row >= 0)
                        return (nCurrRow + row); //seached

                    nCurrRow += table.Rows.Count;
                }
                else
                    return (-1);
            }
            return (-1);
        }

        /// <summary>
        /// Reads the options from the controls and searches the whole table starting next to the
        /// current row, wrapping around once, so a forward search tests the current row last.
        /// </summary>
        private int DoSearch()
        {
            SearchCondition condition = new SearchCondition() 
            { 
                nFieldIndex = this.cboIndexField.SelectedIndex,
                strSearch = this.cboSearchContent.Text,
                bCaseSensitive = this.chkCaseSensitive.IsChecked.Value,
                bEntireFieldMatch = this.chkEntireFieldMatch.IsChecked.Value,
                bSearchAntiDir = this.chkSearchAntiDir.IsChecked.Value
            };

            // Every cell contains an empty string, so an empty search switches to whole-field
            // matching and finds only empty or null cells.
            if (string.IsNullOrEmpty(condition.strSearch))
                condition.bEntireFieldMatch = true;
            else if (!condition.bCaseSensitive)
                condition.strSearch = condition.strSearch.ToUpper(); 

            int row;
            // Backward: rows before the current one are tried first, then the range from the
            // current row to the end. When CurrentRow is 0 the first range is empty and returns -1
            // at once.
            if (condition.bSearchAntiDir)
            {
                row = DoSearch(0, theDataManager.CurrentRow - 1, condition);
                if (row < 0)
                    row = DoSearch(theDataManager.CurrentRow, theDataManager.DataTotalRows - 1, condition);
            }
            else
            {
                // Forward: rows after the current one to the end, then from row 0 up to and
                // including the current row.
                row = DoSearch(theDataManager.CurrentRow + 1, theDataManager.DataTotalRows - 1, condition);
                if (row < 0)
                    row = DoSearch(0, theDataManager.CurrentRow, condition);
            }

            return (row);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.radioMoveToRecord.IsChecked.Value)
            {
                // Converts the one-based record number back to a zero-based row.
                this.theDataManager.MoveTo(this.numudRecordNo.Value - 1);
                using (RegistryKey key = RegistryKeyExtension.OpenSubKey(this.RegPath, true))
                {
                    if (key != null)
                        key.SetInt("SearchType", 0);
                }
                this.EndDialog(true);
            }
            else if (this.radioSearchRecord.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(this.cboSearchContent.Text))
                {
                    // An empty search asks for confirmation first, defaulting to No; declining
                    // leaves the dialog open.
                    if (MyMessageBox.Show(this, App.Current.Resources["QuerySearchEmpty"] as string, 
                        MessageBoxButton.YesNo, MessageBoxImage.Question, 
                        MessageBoxResult.No) != MessageBoxResult.Yes)
                        return;
                }
                int nFoundRow = DoSearch();
                if (nFoundRow < 0)
                {
                    // When nothing matches, the dialog stays open and focus goes to the search
                    // text for another try.
                    MyMessageBox.Show(this, (string)App.Current.Resources["SearchFailed"],
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.cboSearchContent.Focus();
                }
                else
                {
                    this.theDataManager.MoveTo(nFoundRow);
                    using (RegistryKey key = RegistryKeyExtension.OpenSubKey(this.RegPath, true))
                    {
                        if (key != null)
                        {
                            key.SetInt("SearchType", 1);
                            key.SetString("IndexField", this.cboIndexField.GetSelectedTag());
                            string currSearchKey = this.cboSearchContent.Text;

                            //strSearch must be the first option
                            if ((this.cboSearchContent.Items.Count == 0) 
                                || ((this.cboSearchContent.Items[0] as string) != currSearchKey))
                            {
                                // The history is rewritten only when the text differs from the
                                // first entry. The current text becomes SearchString1, and the
                                // older entries follow from SearchString2 up to SearchString10,
                                // skipping blanks and case-insensitive duplicates of the current
                                // text.
                                key.SetString("SearchString1", currSearchKey);

                                const int nMaxSearch = 10;
                                int k = 2;
                                foreach (string strSearch in this.cboSearchContent.Items)
                                {
                                    if (!string.IsNullOrEmpty(strSearch) 
                                        && !strSearch.Equals(currSearchKey, System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        key.SetString("SearchString" + k, strSearch);
                                        if (k >= nMaxSearch)
                                            break;
                                        k++;
                                    }
                                }
                            }

                            // The options are saved only after a successful search; an OK in
                            // move-to-record mode stores only the mode.
                            key.SetBool("CaseSensitive", this.chkCaseSensitive.IsChecked.Value);
                            key.SetBool("EntireFieldMatch", this.chkEntireFieldMatch.IsChecked.Value);
                            key.SetBool("SearchAntiDir", this.chkSearchAntiDir.IsChecked.Value);
                        }
                    }
                    this.EndDialog(true);
                }
            }
        }

        /// <summary>
        /// The two modes exclude each other: each handler clears the other radio button, enables
        /// only its own panel and focuses that panel's input.
        /// </summary>
        private void radioMoveToRecord_Checked(object sender, RoutedEventArgs e)
        {
            this.radioSearchRecord.IsChecked = false;
            this.panelMoveToRecord.IsEnabled = true;
            this.panelSearchRecord.IsEnabled = false;
            this.numudRecordNo.Focus();
        }

        private void radioSearchRecord_Checked(object sender, RoutedEventArgs e)
        {
            this.radioMoveToRecord.IsChecked = false;
            this.panelSearchRecord.IsEnabled = true;
            this.panelMoveToRecord.IsEnabled = false;
            this.cboSearchContent.Focus();
        }
    }
}
