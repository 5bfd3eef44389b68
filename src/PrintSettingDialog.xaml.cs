/*
 * Lets the user edit the printer name, quality/darkness/speed overrides, page count, copies, start
 * record and auto page separation for a print job. The constructor takes a cloned job setting,
 * Window_Loaded copies it into the controls, and btnOK_Click copies the controls back before
 * ending the dialog with true. The value-changed handlers keep start record, page count and copies
 * consistent with each other. They do nothing while internalChange is true, which holds until
 * Window_Loaded has filled every control.
 */
using System.Windows;
using System.Windows.Input;
using Beldator.Helpers;

namespace RenlaNor
{
    /// <summary>
    /// PrintSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PrintSettingDialog : Window
    {
        /// <summary>
        /// Holds the result of jobSetting.Clone(); callers read the edited settings back from here
        /// after the dialog returns true.
        /// </summary>
        public PrintJobSetting JobSetting { get; protected set; }
        protected DataManager theDataManager;
        /// <summary>
        /// Picks which of the three page-count layouts Window_Loaded shows when no external data
        /// rows are cached.
        /// </summary>
        protected bool hasSequenceData;

        public PrintSettingDialog(PrintJobSetting jobSetting, DataManager dataManager, bool hasSequenceData)
        {
            JobSetting = jobSetting.Clone();
            // A missing PrinterSetting is replaced here so that Window_Loaded and btnOK_Click can
            // dereference it without null checks.
            if (JobSetting.PrinterSetting == null) JobSetting.PrinterSetting = new PrinterSetting();
            theDataManager = dataManager;
            this.hasSequenceData = hasSequenceData;
            InitializeComponent();
        }

        /// <summary>
        /// Starts true so that setting control values during loading does not run the value-changed
        /// handlers against half-filled controls.
        /// </summary>
        protected bool internalChange = true;

        // 窗口加载
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 准备例行变量
            cboPrinters.SelectedPrinter = JobSetting.PrinterSetting.PrinterName;
            // If the saved printer name matches no entry, the first listed printer is selected
            // instead.
            if (cboPrinters.SelectedIndex < 0 && cboPrinters.Items.Count > 0) cboPrinters.SelectedIndex = 0;
            // In each of the three combos, index 0 means SameAsPrinter and index n+1 means value
            // n, so a saved quality of 2 selects index 3. A value above the matching maximum
            // leaves the combo unchanged.
            if (JobSetting.PrinterSetting.PrintQuality.HasValue)
            {
                if (JobSetting.PrinterSetting.PrintQuality.Value == PrinterSetting.SameAsPrinter) cboPrintQuality.SelectedIndex = 0; else if (JobSetting.PrinterSetting.PrintQuality.Value <= PrinterSetting.MaxPrintQuality) cboPrintQuality.SelectedIndex = JobSetting.PrinterSetting.PrintQuality.Value + 1;
            }
            if (JobSetting.PrinterSetting.PrintDarkness.HasValue)
            {
                if (JobSetting.PrinterSetting.PrintDarkness.Value == PrinterSetting.SameAsPrinter) cboPrintDarkness.SelectedIndex = 0; else if (JobSetting.PrinterSetting.PrintDarkness.Value <= PrinterSetting.MaxPrintDarkness) cboPrintDarkness.SelectedIndex = JobSetting.PrinterSetting.PrintDarkness.Value + 1;
            }
            if (JobSetting.PrinterSetting.PrintSpeed.HasValue)
            {
                if (JobSetting.PrinterSetting.PrintSpeed.Value == PrinterSetting.SameAsPrinter) cboPrintSpeed.SelectedIndex = 0; else if (JobSetting.PrinterSetting.PrintSpeed.Value <= PrinterSetting.MaxPrintSpeed) cboPrintSpeed.SelectedIndex = JobSetting.PrinterSetting.PrintSpeed.Value + 1;
            }

            // 设置页△页数量
            // 如果使用外部数据，那么页数由总行数确定
            if (theDataManager.CacheCount > 0)
            {
                // In this branch the start number is 1-based and the page count is capped at the
                // data's total rows. A CurrentRow of 0 shows as start number 1.
                gridExternalData.Visibility = System.Windows.Visibility.Visible;
                lblHasSequenceData.Visibility = System.Windows.Visibility.Hidden;
                lblNoSequenceData.Visibility = System.Windows.Visibility.Hidden;
                numericPages.Value = JobSetting.JobPages;
                numericPages.MaxValue = theDataManager.DataTotalRows;
                numericStartNo.IsEnabled = true;
                numericStartNo.MaxValue = theDataManager.DataTotalRows;
                numericStartNo.MinValue = 1;
                numericStartNo.Value = theDataManager.CurrentRow + 1;
                // The label's DataContext holds the format string, and the total row count is
                // inserted into it.
                lblTotalRows.Content = string.Format(lblTotalRows.DataContext as string, theDataManager.DataTotalRows);
            }
            // 否则只有预览【中】逐页打印时可以设置页数；预览【中】非逐页打印以及不使用预览的直接打印（打印序列号）不能设置页数
            else if (hasSequenceData)
            {
                gridExternalData.Visibility = System.Windows.Visibility.Hidden;
                lblHasSequenceData.Visibility = System.Windows.Visibility.Visible;
                lblNoSequenceData.Visibility = System.Windows.Visibility.Hidden;
                numericPages.Value = JobSetting.JobPages;
            }
            else
            {
                gridExternalData.Visibility = System.Windows.Visibility.Hidden;
                lblHasSequenceData.Visibility = System.Windows.Visibility.Hidden;
                lblNoSequenceData.Visibility = System.Windows.Visibility.Visible;
                // With neither external nor sequence data, the page count is locked at whatever
                // value the control already has.
                lblPages.IsEnabled = false;
                numericPages.IsEnabled = false;
            }
            numericCopies.Value = JobSetting.JobCopies;
            chkAutoSeperatePage.IsChecked = JobSetting.AutoSeperatePage;
            chkUpdateLabelData.IsChecked = JobSetting.SaveInfoAfterPrint;

            // Loading is finished, so the handlers are run once by hand to apply the clamping and
            // enable rules to the loaded values.
            internalChange = false;
            numericStartNo_OnValueChanged(this, null);
            numericPages_OnValueChanged(this, null);
            chkAutoSeperatePage_Checked(this, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cboPrinters.SelectedIndex < 0)
            {
                cboPrinters.Focus();
                MyMessageBox.Show(this, (string)Application.Current.Resources["NeedPrinter"], MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // A PrinterSetting built from the chosen name with an empty PrinterName is treated
                // as a failure. The dialog then stays open with focus on the printer list.
                PrinterSetting ps = new PrinterSetting(cboPrinters.SelectedPrinter);
                if (string.IsNullOrEmpty(ps.PrinterName))
                {
                    cboPrinters.Focus();
                    MyMessageBox.Show(this, (string)Application.Current.Resources["CreatePrinterFailed"], MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    JobSetting.PrinterSetting.PrinterName = ps.PrinterName;

                    // Reverses the mapping used in Window_Loaded: index 0 becomes SameAsPrinter
                    // and index 3 becomes 2.
                    JobSetting.PrinterSetting.PrintQuality = cboPrintQuality.SelectedIndex == 0 ? PrinterSetting.SameAsPrinter : cboPrintQuality.SelectedIndex - 1;
                    JobSetting.PrinterSetting.PrintDarkness = cboPrintDarkness.SelectedIndex == 0 ? PrinterSetting.SameAsPrinter : cboPrintDarkness.SelectedIndex - 1;
                    JobSetting.PrinterSetting.PrintSpeed = cboPrintSpeed.SelectedIndex == 0 ? PrinterSetting.SameAsPrinter : cboPrintSpeed.SelectedIndex - 1;

                    JobSetting.JobPages = numericPages.Value;
                    JobSetting.JobCopies = numericCopies.Value;
                    // Disabled controls are skipped, so StartRecNo and AutoSeperatePage keep their
                    // cloned values unless the user could edit them.
                    if (numericStartNo.IsEnabled) JobSetting.StartRecNo = numericStartNo.Value;
                    if (chkAutoSeperatePage.IsEnabled) JobSetting.AutoSeperatePage = chkAutoSeperatePage.IsChecked.Value;
                    JobSetting.SaveInfoAfterPrint = chkUpdateLabelData.IsChecked.Value;

                    this.EndDialog(true);
                }
            }
        }

        private void chkAutoSeperatePage_Checked(object sender, RoutedEventArgs e)
        {
            if (internalChange) return;

            // Exactly one of the two images is visible, matching the checkbox state.
            imgAutoSeperatePageYes.Visibility = chkAutoSeperatePage.IsChecked.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            imgAutoSeperatePageNo.Visibility = chkAutoSeperatePage.IsChecked.Value ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // 按下ctrl键，调用驱动自己的“属性”界面（驱动内置设置）
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) MyPrinterSetting.PrinterProperties(this, cboPrinters.SelectedPrinter); 
            // 否则调用Windows标准的页面设置界面（打印机打印与页面属性）
            else MyPrinterSetting.DocumentProperties(this, cboPrinters.SelectedPrinter);
        }

        /// <summary>
        /// Keeps start + pages ≤ total + 1, so the last printed row is never past the data. With
        /// 100 rows, start 95 and 10 pages, 105 &gt; 101, so pages becomes 6, covering rows 95 to
        /// 100.
        /// </summary>
        private void numericStartNo_OnValueChanged(object sender, NumericUpDown.ValueChangedArgs e)
        {
            if (!internalChange && theDataManager.CacheCount > 0)
            {
                if (numericStartNo.Value + numericPages.Value > theDataManager.DataTotalRows + 1) numericPages.Value = theDataManager.DataTotalRows + 1 - numericStartNo.Value;
            }
        }

        /// <summary>
        /// Holds the same limit as the start-number handler but moves the start instead. With 100
        /// rows and pages raised to 10 at start 95, the start becomes 91.
        /// </summary>
        private void numericPages_OnValueChanged(object sender, NumericUpDown.ValueChangedArgs e)
        {
            if (internalChange) return;

            if (theDataManager.CacheCount > 0)
            {
                if (numericStartNo.Value + numericPages.Value > theDataManager.DataTotalRows + 1) numericStartNo.Value = theDataManager.DataTotalRows + 1 - numericPages.Value;
            }

            // A change in page count can change whether auto page separation applies, so that rule
            // is re-evaluated here.
            numericCopies_OnValueChanged(sender, e);
        }

        private void numericCopies_OnValueChanged(object sender, NumericUpDown.ValueChangedArgs e)
        {
            if (internalChange) return;

            // Separation is only offered when the job has more than one page and more than one
            // copy.
            chkAutoSeperatePage.IsEnabled = numericPages.Value > 1 && numericCopies.Value > 1;
        }
    }
}
