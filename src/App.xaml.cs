/*
 * Sets up the WPF application. The static constructor fixes the registry path and the edit-file
 * extension, and empties the message-box title. On startup the thread cultures are taken from the
 * Language setting, and a matching Language\<culture>.xaml resource dictionary replaces one of the
 * merged dictionaries. Any exception that reaches the dispatcher is shown in an error box with its
 * stack trace.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;
using System.Windows.Resources;

namespace RenlaNor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {


        public static readonly string RegPath;
        public static readonly string EditFileExtension;

        static App()
        {
            RegPath = @"HKEY_CURRENT_USER\Software\BrimeVio\SolroVia_Label\";
            EditFileExtension = ".wdf";

            Beldator.Helpers.MyMessageBox.ApplicationTitle = "";
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            // The culture must be set before LoadLanguage, because LoadLanguage reads
            // CultureInfo.CurrentCulture to build the file name; for example "de-DE" gives
            // Language\de-DE.xaml.
            CultureInfo ci = new CultureInfo(RenlaNor.Properties.Settings.Default.Language);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            LoadLanguage();
        }

        private void LoadLanguage()
        {
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            ResourceDictionary dictionary = null;
            // A missing or unparsable language file is swallowed, so dictionary stays null and the
            // existing resources are kept.
            try
            {
                string uriString = @"Language\" + cultureInfo.Name + ".xaml";
                dictionary = System.Windows.Application.LoadComponent(new Uri(uriString, UriKind.Relative)) as ResourceDictionary;
            }
            catch 
            {
                //ignored 
            }

            if (dictionary != null)
            {
                // Replaces the entry at index 6 of the merged dictionaries, so App.xaml must
                // declare at least seven of them or RemoveAt throws.
                this.Resources.MergedDictionaries.RemoveAt(6);
                this.Resources.MergedDictionaries.Add(dictionary);
            }
        }

        public App()
        {
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Beldator.Helpers.MyMessageBox.Show(null, e.Exception.Message + "\n\n" + e.Exception.StackTrace, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
