/*
 * Lets the user pick the label's external data type, connection and table, then writes the choice
 * into the shared DataManager. The constructor stores the starting values and Window_Loaded puts
 * them into the controls. Changing the type, browsing or leaving the connection box calls
 * ListTables, which re-queries the source, records listedConnection and refreshes the enabled
 * state through UpdateControls. OK applies the new settings only once the tables listed match the
 * typed connection; if caching the new source fails, the manager's previous settings are restored.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Beldator.Helpers;
using Microsoft.Win32;

namespace RenlaNor
{
    /// <summary>
    /// Chooses the external data of the label: its type, its file or ODBC connection string and
    /// the table whose rows fill the Database items.
    /// </summary>
    public partial class ExternalDataSetting : Window
    {
        protected DataManager theDataManager;
        protected ExternalDataType dataType;
        protected string connectionString;

        // The connection whose tables cboTable lists.
        protected string listedConnection = null;
        /// <summary>
        /// Starts true so the SelectionChanged handlers do nothing while the window is built and
        /// the type combo is set in Window_Loaded, before the connection text is in place.
        /// </summary>
        protected bool internalChange = true;

        /// <summary>
        /// Takes the type and connection from the data manager, with the stored connection resolved
        /// against DataManager.theLabelFile by GetActualName.
        /// </summary>
        public ExternalDataSetting(DataManager dataManager)
            : this(dataManager, dataManager.ExternalDataType, dataManager.ConnectionString.GetActualName(DataManager.theLabelFile))
        {
        }

        public ExternalDataSetting(DataManager dataManager, ExternalDataType dataType, string connectionString)
        {
            this.theDataManager = dataManager;
            this.dataType = dataType;
            this.connectionString = connectionString;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cboDataType.SelectEnum(dataType);
            txtConnection.Text = connectionString;
            internalChange = false;
            // Prefers the manager's current table name; with no table, the first listed table ends
            // up selected.
            ListTables(theDataManager.DataTableDesc == null ? null : theDataManager.DataTableDesc.Name);
        }

        /// <summary>
        /// Lists the tables of the chosen source and selects wantedTable, or else the first one.
        /// </summary>
        protected void ListTables(TableName wantedTable)
        {
            cboTable.Items.Clear();
            listedConnection = txtConnection.Text;
            ArrayList dataTables = new ArrayList();
            int startRow = 0, totalRows = 0;
            // Only dataTables is read afterward; startRow and totalRows are passed by reference
            // but their results are discarded.
            DataManager.FetchData(cboDataType.GetSelectedTag<ExternalDataType>(), listedConnection, null,
                ref startRow, 0, null, dataTables, ref totalRows);
            foreach (TableName tableName in dataTables)
            {
                int i = cboTable.Items.Add(tableName);
                // Index 0 is always selected first so a table is chosen whenever any exist, and a
                // later match overrides it: with tables A, B, C and wantedTable B, index 0 is
                // selected, then index 1.
                if (i == 0 || tableName.CompareTo(wantedTable) == 0)
                    cboTable.SelectedIndex = i;
            }
            UpdateControls();
        }

        protected void UpdateControls()
        {
            bool hasData = cboDataType.GetSelectedTag<ExternalDataType>() != ExternalDataType.None;
            txtConnection.IsEnabled = hasData;
            btnBrowse.IsEnabled = hasData;
            cboTable.IsEnabled = hasData;
            // With type None, OK is always allowed; otherwise a table must be selected.
            btnOK.IsEnabled = !hasData || cboTable.SelectedItem != null;
        }

        private void cboDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalChange) return;
            // The table selected for the old type is passed as the preferred one, so a table with
            // the same name stays selected if the new source has it.
            ListTables(cboTable.SelectedItem as TableName);
        }

        private void cboTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalChange) return;
            UpdateControls();
        }

        private void txtConnection_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Re-queries only when the text differs from what was last listed, so focus leaving an
            // unchanged box costs nothing.
            if (txtConnection.Text != listedConnection)
                ListTables(cboTable.SelectedItem as TableName);
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            ExternalDataType type = cboDataType.GetSelectedTag<ExternalDataType>();
            if (type == ExternalDataType.ODBC)
            {
                string odbc = ODBCSelector.SelectODBC();
                // A cancelled or empty ODBC choice leaves the connection and table list as they
                // were.
                if (string.IsNullOrEmpty(odbc)) return;
                txtConnection.Text = odbc;
            }
            else
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (type == ExternalDataType.Excel)
                    dialog.Filter = "Excel|*.xls;*.xlsx;*.xlsm;*.xlsb";
                else if (type == ExternalDataType.Access)
                    dialog.Filter = "Access|*.mdb;*.accdb";
                else
                    dialog.Filter = "*.txt;*.csv|*.txt;*.csv";
                dialog.FileName = txtConnection.Text;
                // Returning on cancel keeps the old path and skips the re-listing below.
                if (!dialog.ShowCommonDialog(this)) return;
                txtConnection.Text = dialog.FileName;
            }
            ListTables(cboTable.SelectedItem as TableName);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ExternalDataType type = cboDataType.GetSelectedTag<ExternalDataType>();
            TableName table = cboTable.SelectedItem as TableName;
            // A connection typed and confirmed with Enter shows its tables first.
            if (type != ExternalDataType.None && txtConnection.Text != listedConnection)
            {
                ListTables(table);
                return;
            }
            // A source without a table cannot be applied, so the dialog stays open.
            if (type != ExternalDataType.None && table == null) return;

            // The typed text is tied to the label file, the same base the constructor used to
            // resolve the stored connection.
            SuperFileName connection = new SuperFileName(DataManager.theLabelFile, txtConnection.Text);
            // The same source keeps its current record; another one starts at the first.
            bool sameSource = type == theDataManager.ExternalDataType && connection.CompareTo(theDataManager.ConnectionString) == 0
                && theDataManager.DataTableDesc != null && table != null && table.CompareTo(theDataManager.DataTableDesc.Name) == 0;
            // What the data manager holds, put back when the new source fails.
            ExternalDataType oldType = theDataManager.ExternalDataType;
            SuperFileName oldConnection = theDataManager.ConnectionString;
            TableDesc oldTableDesc = theDataManager.DataTableDesc;
            int oldRow = theDataManager.CurrentRow;
            // CurrentRow is reset to 0 only when the source differs, so choosing the same type,
            // connection and table keeps the record shown.
            theDataManager.ClearCache();
            theDataManager.ExternalDataType = type;
            if (!sameSource) theDataManager.CurrentRow = 0;
            if (type == ExternalDataType.None)
            {
                theDataManager.ConnectionString = null;
                theDataManager.DataTableDesc = null;
                theDataManager.DataTotalRows = 0;
                theDataManager.CurrentValues = null;
            }
            else
            {
                theDataManager.ConnectionString = connection;
                // Builds a new table description from a copy of the selected name, with null as
                // its second argument.
                theDataManager.DataTableDesc = new TableDesc(new TableName(table), null);
                // On failure all four saved values go back and the old source is cached again
                // before the message, and the dialog stays open.
                if (!theDataManager.CacheData())
                {
                    theDataManager.ExternalDataType = oldType;
                    theDataManager.ConnectionString = oldConnection;
                    theDataManager.DataTableDesc = oldTableDesc;
                    theDataManager.CurrentRow = oldRow;
                    theDataManager.CacheData();
                    MyMessageBox.Show(this, (string)Application.Current.Resources["ExternalDataFailed"],
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            // Closes with a true result only after the manager holds the new, successfully cached
            // settings or has been cleared for None.
            this.EndDialog(true);
        }
    }
}
