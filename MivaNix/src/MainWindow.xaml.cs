/*
 * Runs a single-instance update window that asks a remote service for the driver and utility lists
 * of this machine's model, merges them with a list saved by the dataset, and lets the user
 * download, unpack and install one item at a time. A check starts with a driver query whose
 * completion handler sends the utility query, and the saved download state is merged and the list
 * saved once that second answer arrives. Download, CRC check, unzip, install and the final history
 * entry run as a chain of callbacks that all act on the shared m_drvSelectedItem and a one-item
 * m_DrvLst_Updating, saving progress through the dataset at each status change. Background work
 * (unzipping, launching setup, waiting for installer exit) hands control back to the UI thread
 * through the Dispatcher, and a window message hook lets another program ask this one to shut
 * down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Ionic.Zip;
using Newtonsoft.Json;
using General;
using MivaNix.Properties;
using System.Collections.ObjectModel;
using System.Net;
using System.ComponentModel;
using ExtensionMethods;

namespace MivaNix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region MSG of BIOS&Driver App Center

        /// <summary>
        /// One client field serves both the server query and file downloads: InitWebClient builds a
        /// query client when the field is null, btn_download_Click replaces it with a fresh
        /// download client, and client_DownloadFileCompleted disposes and nulls it so the next
        /// query builds a new one.
        /// </summary>
        private WebClient m_webClient = null;

        /// <summary>
        /// Taken from the window's DataContext in the constructor; it holds the update, history and
        /// progress lists and does all loading and saving of them.
        /// </summary>
        private DataSet m_dataset;
        /// <summary>
        /// Set true just before the asynchronous query is sent, and false when the request fails to
        /// start or its completion handler runs.
        /// </summary>
        public bool IsCheckingUpdate;
        /// <summary>
        /// Looked up in Window_Loaded; ShowMessageBox starts it together with the scanning overlay
        /// and stops it when the overlay is hidden.
        /// </summary>
        private Storyboard ScanningStoryBoard;
        /// <summary>
        /// Reset to 0 when the last item of a batch finishes downloading and incremented for each
        /// finished install; it is compared with the batch size only to choose a log line.
        /// </summary>
        private int m_iInstallCompleteCounter;
        /// <summary>
        /// Tells client_UploadValuesCompleted which of the two chained queries just answered: false
        /// for the driver query, true for the utility query that follows it.
        /// </summary>
        private bool _isQueryingUtility;
        /// <summary>
        /// Item the user last clicked; the download, unzip and install callbacks read this field
        /// instead of receiving the item, so the whole chain has to finish for one item before
        /// another is started.
        /// </summary>
        private Driver m_drvSelectedItem;
        /// <summary>
        /// Left margin of the long-name grid for names of up to nine characters;
        /// AdjustSysteminfoGrid subtracts 20 for ten characters and 35 for eleven or more.
        /// </summary>
        private const double Grid_Sys_Info_Margin_Left = 945;
        /// <summary>
        /// Model-name font size for short names; names longer than eleven characters get two points
        /// less.
        /// </summary>
        private const double ModelName_FontSize = 24;
        /// <summary>
        /// Tooltip shown on a download button while another download is running; it is closed by
        /// the timer or when the mouse leaves.
        /// </summary>
        private System.Windows.Controls.ToolTip m_toolTip;
        /// <summary>
        /// One-shot timer that closes m_toolTip 2500 ms after it opens.
        /// </summary>
        private Timer m_toolTipClosingTimer;
        /// <summary>
        /// Folder picked in the download dialog; each item gets a subfolder named after the item
        /// inside it, and the downloaded archive goes into that subfolder.
        /// </summary>
        private string m_sFullPathOfTempFolder_Root = "";

        private long _singleItemDownloadBytes = 0;
        /// <summary>
        /// Besides its own name, the setter raises a change notification for AllItemDownloadBytes,
        /// so bindings on that name re-read whenever the single-item byte count changes.
        /// </summary>
        public long SingleItemDownloadBytes
        {
            get
            {
                return _singleItemDownloadBytes;
            }
            set
            {
                _singleItemDownloadBytes = value;
                OnPropertyChanged("SingleItemDownloadBytes");
                OnPropertyChanged("AllItemDownloadBytes");
            }
        }

        private long _singleItemTotalBytes = 0;
        public long SingleItemTotalBytes
        {
            get
            {
                return _singleItemTotalBytes;
            }
            set
            {
                _singleItemTotalBytes = value;
                OnPropertyChanged("SingleItemTotalBytes");
            }
        }


        /// <summary>
        /// Starts at 32 until the first download resets it to 0 through SetSingleItemDownloadingUI
        /// and StartDownload.
        /// </summary>
        private int _singleItemProgressPercentage = 32;
        public int SingleItemProgressPercentage
        {
            get
            {
                return _singleItemProgressPercentage;
            }
            set
            {
                _singleItemProgressPercentage = value;
                OnPropertyChanged("SingleItemProgressPercentage");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe on another
        /// thread between the check and the call cannot turn the call into a null dereference.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler h = this.PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _isDownloading = false;
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            set
            {
                _isDownloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }

        private bool _isInstalling = false;
        public bool IsInstalling
        {
            get
            {
                return _isInstalling;
            }
            set
            {
                _isInstalling = value;
                OnPropertyChanged("IsInstalling");
            }
        }

        /// <summary>
        /// Mutual-Exclusion to prevent running this instance while another instance is running
        /// </summary>
        public bool IsBusy { set; get; }

        /// <summary>
        /// The installer process
        /// </summary>
        private Process m_InstallProcess { set; get; }
        private IntPtr m_InstallProcessHandle { set; get; }

        /// <summary>
        /// Child processes spawned by the installer
        /// </summary>
        public List<Process> m_ChildProcList { set; get; }

        #endregion

        #region Language Strings

        /// <summary>
        /// Change language strings defined in Language\*.xaml
        /// </summary>
        /// <param name="LanguageResourceName"></param>
        private void ChangeToSelectedLanguage(string LanguageResourceName)
        {
            // Setting Source loads the XAML and throws if the resource is missing; the catch then
            // only logs, leaving the current language in place. On success the old first
            // dictionary is emptied and the new one inserted at index 0, the slot every
            // MergedDictionaries[0][key] lookup in this window reads; the emptied dictionary stays
            // behind it in the collection.
            ResourceDictionary dict = new ResourceDictionary();
            try
            {
                dict.Source = new Uri("Language/" + LanguageResourceName + ".xaml", UriKind.Relative);
                Application.Current.Resources.MergedDictionaries[0].Clear();
                Application.Current.Resources.MergedDictionaries.Insert(0, dict);
            }
            catch (Exception ex)
            {
                Helpers.Log($"Change language failed. {ex.Message}");
            }
        }

        #endregion

        #region Mutual Exclusion

        /// <summary>
        /// Held in a static field so the Mutex object, and with it the named mutex, stays open for
        /// as long as this process runs; later instances then find the name already taken.
        /// </summary>
        private static Mutex mutex;
        private static object syncObject = new object();

        /// <summary>
        /// Check if another instance of process which executable name is the same with this process is already running.
        /// This mechanism can prevent multiple instances of same process.
        /// </summary>
        private static bool IsAlreadyRunning
        {
            get
            {
                bool createdNew;
                // Named after the executable's file name, so copies of the program started from
                // any folder share one mutex; the Global\ prefix puts the name in the machine-wide
                // namespace, so instances in other user sessions are seen too.
                string path = new FileInfo(Assembly.GetExecutingAssembly().Location).Name;
                mutex = new Mutex(true, @"Global\" + path, out createdNew);
                // Ownership is released at once because only the existence of the name matters;
                // createdNew is false whenever another process already holds the mutex open.
                if (createdNew)
                    mutex.ReleaseMutex();

                return !createdNew;
            }
        }

        #endregion

        /// <summary>
        /// The index in this table is the power of the base unit, so MB at index 2 means base
        /// squared bytes in ParseFileSize.
        /// </summary>
        private string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public MainWindow()
        {
            // The language dictionary is swapped in before InitializeComponent, so resources
            // looked up while the XAML loads come from the selected language.
            ChangeToSelectedLanguage(MultiLang.GetCurrentUILanguageResourceName());

            InitializeComponent();

            // The single-instance check runs after InitializeComponent; on a duplicate the window
            // is closed and the application shut down, and the return skips the rest of the setup.
            if (IsAlreadyRunning)
            {
                Helpers.Log("IsAlreadyRunning, terminate myself.");
                EndThisInstance();
                return;
            }

            // DataContext is set by the XAML, so this cast only works after InitializeComponent.
            m_dataset = (DataSet)this.DataContext;

            var commandlineargs = Environment.GetCommandLineArgs();
            m_dataset.IsDebugging = Settings.Default.IsDebugging;

            // The regular grid is shown when the second model-name segment is empty and the
            // long-name grid when it has text, so exactly one of the two is visible.
            if (string.IsNullOrEmpty(tblk_modelName_segment2.Text))
            {
                grid_sys_info.Visibility = System.Windows.Visibility.Visible;
                grid_sys_info_for_long_name.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                grid_sys_info.Visibility = System.Windows.Visibility.Hidden;
                grid_sys_info_for_long_name.Visibility = System.Windows.Visibility.Visible;
            }

            // Every user-preference change, whatever its category, re-runs SizeChange so the
            // window size follows the current screen settings.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Unless debugging, a processor generation below 7 shows the resource message and ends
            // the instance.
            if (m_dataset.IntelProcessorGeneration < 7 && !m_dataset.IsDebugging)
            {
                ShowMessageBox(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Only_Support_Kaby_Lake_CPU"].ToString(), MessageType.OnlyOK);
                EndThisInstance();
            }

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var versionString = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision.ToString("d4")}";
            versionString += " RELEASE build";

            Helpers.Log($"Driver & App Center, version:{versionString} Launched ===================================================================");

            // The utility tab stays disabled until the query chain ends; both the success and the
            // error path of client_UploadValuesCompleted enable it again.
            rbtn_utility.IsEnabled = false;
            ScanningStoryBoard = this.FindResource("Storyboard_Scanning") as Storyboard;
            // The first scan starts on load by calling the button handler directly; the handler
            // ignores its sender and arguments, so nulls are accepted.
            btn_CheckUpdate_Click(null, null);
        }

        private void AdjustSysteminfoGrid(string modelName)
        { 
            // Marshals to the UI thread when called from elsewhere, because the method changes
            // control margins and fonts.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action<string>(AdjustSysteminfoGrid), modelName);
                return;
            } 

            // Returns while the named elements are not yet assigned.
            if (grid_sys_info_for_long_name == null || tBox_modelName_for_long_name == null)
                return;

            // Four bands by length: up to nine characters keeps left 945 and font 24, ten moves
            // left to 925, eleven to 910, and longer names keep 910 with font 22. For ten or
            // eleven the font is untouched, so shrinking a name from twelve characters to ten
            // keeps the smaller 22 size.
            if (modelName.Length <= 9)
            {
                grid_sys_info_for_long_name.Margin = new Thickness
                {
                    Left = Grid_Sys_Info_Margin_Left,
                    Right = grid_sys_info_for_long_name.Margin.Right,
                    Top = grid_sys_info_for_long_name.Margin.Top,
                    Bottom = grid_sys_info_for_long_name.Margin.Bottom
                };

                // In debugging the editable text box carries the model name, otherwise the
                // read-only text block, so only that one is resized.
                if (m_dataset.IsDebugging)
                {
                    tBox_modelName_for_long_name.FontSize = ModelName_FontSize;
                }
                else
                {
                    tblk_modelName.FontSize = ModelName_FontSize;
                }

            }
            else if (modelName.Length == 9 + 1)
            {
                grid_sys_info_for_long_name.Margin = new Thickness
                {
                    Left = Grid_Sys_Info_Margin_Left - 20,
                    Right = grid_sys_info_for_long_name.Margin.Right,
                    Top = grid_sys_info_for_long_name.Margin.Top,
                    Bottom = grid_sys_info_for_long_name.Margin.Bottom
                };

            }
            else if (modelName.Length == 9 + 2)
            {
                grid_sys_info_for_long_name.Margin = new Thickness
                {
                    Left = Grid_Sys_Info_Margin_Left - 35,
                    Right = grid_sys_info_for_long_name.Margin.Right,
                    Top = grid_sys_info_for_long_name.Margin.Top,
                    Bottom = grid_sys_info_for_long_name.Margin.Bottom
                };
            }
            else if (modelName.Length > 9 + 2)
            {
                grid_sys_info_for_long_name.Margin = new Thickness
                {
                    Left = Grid_Sys_Info_Margin_Left - 35,
                    Right = grid_sys_info_for_long_name.Margin.Right,
                    Top = grid_sys_info_for_long_name.Margin.Top,
                    Bottom = grid_sys_info_for_long_name.Margin.Bottom
                };

                if (m_dataset.IsDebugging)
                {
                    tBox_modelName_for_long_name.FontSize = ModelName_FontSize - 2; 
                }
                else
                {
                    tblk_modelName.FontSize = ModelName_FontSize - 2;
                }
            }
        }

        private void tBox_modelName_TextChanged(object sender, TextChangedEventArgs e)
        { 
            // m_dataset is assigned only after InitializeComponent, so a TextChanged raised while
            // the XAML loads sees null and is ignored; outside debugging typing does not move the
            // layout.
            if (m_dataset == null || !m_dataset.IsDebugging)
                return;
            AdjustSysteminfoGrid(((TextBox)sender).Text);
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SizeChange();
        }

        private void layout_root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer pressed;
            // the catch keeps that from ending the app.
            base.OnMouseLeftButtonDown(e);
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);                             
            }
        }

        private void EndThisInstance()
        {
            // The message hook is removed before Close so WndProc gets no more messages while the
            // window tears down; Shutdown then ends the application along with any other open
            // windows. Failures are logged and shown only as debug output.
            try
            {
                Helpers.Log("Terminated ..................................................................................");
                RemoveHook();
                Close();
                Application.Current.Shutdown();                              
            }
            catch (Exception ex)
            {
                Helpers.Log(@"[ERROR]: Terminating this instance failed. " + ex.Message);
                Helpers.ShowDebug(ex.Message);
            }
        }

        #region Windows Message Control

        protected override void OnSourceInitialized(EventArgs e)
        {
            // OnSourceInitialized is the first point at which the window's HwndSource exists, so
            // the message hook can be attached here and not earlier.
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        // Remove the window procedure hook.
        private void RemoveHook()
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // Without an HwndSource there is no hook to remove.
            if (source == null)
                return;

            source.RemoveHook(WndProc);
        }

        // Process all messages sent to the window.
        private IntPtr WndProc(
            IntPtr hwnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            // Reacts only to the custom control message carrying the shutdown-request code in
            // wParam; every other message passes through. While IsBusy is set, a busy reply is
            // posted to the window found by its title instead of closing, and nothing is sent if
            // that window is not found. handled is never set and zero is returned, so WPF
            // processes every message as usual.
            if ((uint)msg == Constants.__WM_PELRAVEL_CONTROL_MESSAGE__)
            {
                if (Constants.__WM_HELPDESK_REQUEST_TO_SHUTDOWN__ == wParam.ToInt32())
                {
                    if (IsBusy)
                    {
                        IntPtr intPtrTarget = NativeMethods.FindWindow(null, Constants.__WINDOW_TITLE_OF_LIVE_UPDATE_AGENT__);
                        if (intPtrTarget != IntPtr.Zero)
                        {
                            NativeMethods.PostMessage(intPtrTarget, Constants.__WM_PELRAVEL_CONTROL_MESSAGE__, (IntPtr)Constants.__WM_HELPDESK_BUSY__, (IntPtr)Constants.__WM_HELPDESK_ACK__);
                            Helpers.ShowDebug($"PostMessage({intPtrTarget.ToString()}, {Constants.__WM_PELRAVEL_CONTROL_MESSAGE__}, {((IntPtr)Constants.__WM_HELPDESK_NEWUPDATE__).ToString()}, {IntPtr.Zero.ToString()});"
                                                , Settings.Default.IsDebugging);
                        }
                    }
                    else
                    {
                        EndThisInstance();
                    }
                }
            }

            return IntPtr.Zero;
        }

        #endregion

        private void MaximizeMainWindow()
        {
            // Only a minimized window is brought back to Normal; any other state is left
            // unchanged.
            Helpers.Log($"Maximize main window.");
            if (this.WindowState == WindowState.Minimized)
                this.WindowState = WindowState.Normal;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // While a download runs the user must confirm; on Ok the client is disposed and the
            // instance ends, and any other answer keeps the window open.
            if (IsDownloading)
            {
                if (MessageReturnType.Ok == ShowMessageBox(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Downloading_Are_You_Sure_To_Close"].ToString(), MessageType.OkAndLater, true))
                {                  
                    m_webClient.Dispose();
                    EndThisInstance();
                }
            }
            else
            {                
                EndThisInstance();
            }
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void ShowListByCategory(Driver.DriverCategory drvCategory)
        {
            // Filtering flips IsVisible on each item rather than removing items; the category
            // string is compared case-insensitively with the enum name, so
            // Driver.DriverCategory.Utility matches "utility".
            for (int i = 0; i < lv_toBeUpdated.Items.Count; i++)
            {
                if (((Driver)lv_toBeUpdated.Items[i]).Category.IgnoreCaseEquals(drvCategory.ToString()))
                {
                    ((Driver)lv_toBeUpdated.Items[i]).IsVisible = true;
                }
                else
                {
                    ((Driver)lv_toBeUpdated.Items[i]).IsVisible = false;
                }
            }
        }

        private void rbtn_driver_Checked(object sender, RoutedEventArgs e)
        {
            Helpers.Log("Radio button 'Driver' checked.");
            ShowListByCategory(Driver.DriverCategory.Driver);
        }

        private void rbtn_utility_Checked(object sender, RoutedEventArgs e)
        {
            Helpers.Log("Radio button 'Utility' checked.");
            ShowListByCategory(Driver.DriverCategory.Utility);
        }

        private void btn_CheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            Helpers.Log("Button 'Check Update' clicked.");
            // A running download owns m_webClient, so a new query is refused until it ends.
            // Otherwise the scanning overlay is shown and the chain starts with the driver query.
            if (IsDownloading) return;
            ShowMessageBox("Scanning", MessageType.Scanning, true);
            QueryingDriverAndAppList(false);
        }

        #region Querying AppCenter Driver List

        /// <summary>
        /// Init http requst object for query driver & app
        /// </summary>
        private void InitWebClient()
        {
            m_webClient = new WebClient();

            // With IsUsingProxy the system proxy is used with the logged-on user's credentials;
            // otherwise a null proxy sends requests directly.
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

            if (Settings.Default.IsUsingProxy)
                m_webClient.Proxy = proxy;
            else
                m_webClient.Proxy = null;

            // The form-urlencoded content type matches UploadValues, which posts the name/value
            // pairs as a form body.
            m_webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            m_webClient.Encoding = System.Text.Encoding.UTF8;

            // A new client gets this handler once, so each query answer reaches
            // client_UploadValuesCompleted a single time.
            m_webClient.UploadValuesCompleted += new UploadValuesCompletedEventHandler(client_UploadValuesCompleted);
            m_webClient.Headers.Add("X-API-KEY", "YOUR_API_KEY");
        }
        /// <summary>
        /// Check for available updates
        /// </summary>
        /// <param name="isQueryingUtility"></param>
        private void QueryingDriverAndAppList(bool isQueryingUtility)
        {
            // Kept in a field because the completion handler needs to know which query answered.
            _isQueryingUtility = isQueryingUtility;

            if (m_webClient == null) { InitWebClient(); }
            // The form carries three fields: type (driver or utility), product_name and lang.
            System.Collections.Specialized.NameValueCollection data = new System.Collections.Specialized.NameValueCollection();
            if (_isQueryingUtility)
            {
                data.Add("type", "utility");
            }
            else
            {
                data.Add("type", "driver");
            }               
            // A visible, non-blank model box overrides the dataset's marketing name; the text is
            // trimmed, so " AB12 " is sent as "AB12".
            if (tBox_modelName_for_long_name.IsVisible && tBox_modelName_for_long_name.Text.Trim().Length > 0)
            {
                data.Add("product_name", tBox_modelName_for_long_name.Text.Trim());
            }
            else
            {
                data.Add("product_name", m_dataset.MarketingName);
            }
            // Debugging asks for the global language set rather than the UI language.
            if (m_dataset.IsDebugging)
            {
                data.Add("lang", "global");
            }
            else
            {
                data.Add("lang", m_dataset.UiLanguage);
            }
            try
            {
                IsCheckingUpdate = true;
                Helpers.Log($"vvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvv");
                Helpers.Log($"Checking for updates of \"{data.Get("product_name")}\"'s {(isQueryingUtility ? "utility" : "driver")}");

                // UploadValuesAsync returns at once and the answer arrives in
                // client_UploadValuesCompleted; only a WebException thrown while starting the
                // request is handled below, and other exception types pass to the caller.
                m_webClient.UploadValuesAsync(new Uri("https://updates.example/api/service/download"), data);
            }
            catch (WebException ex)
            {
                IsCheckingUpdate = false;
                Helpers.Log(@"[ERROR]: Failed to check for update. " + ex.Message);
                Helpers.ShowDebug(ex.Message, Settings.Default.IsDebugging);
                ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Failed_To_Check_Update_Try_Later"].ToString());

                // In debugging the current list is cleared first, so LoadStoredList replaces it
                // wholesale with the saved items; otherwise the saved download state is merged
                // into the items already listed.
                if (m_dataset.IsDebugging)
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                }
                LoadStoredList();
                SetToRetryUI();
            }
        }

        /// <summary>
        /// callback for download query successes or fails
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // IsCheckingUpdate is cleared first for every outcome; cancellation and errors fall
            // back to the saved list and the retry panel.
            IsCheckingUpdate = false;
            if (e.Cancelled)
            {
                Helpers.Log("User canceled checking for updates.");

                if (m_dataset.IsDebugging)
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                }
                LoadStoredList();
                SetToRetryUI();

                m_webClient.Dispose();
                return;
            }

            if (e.Error != null)
            {
                // The inner exception's message is preferred when present; a message containing
                // "(404)", as in a WebException for Not Found, selects the cannot-find text, and
                // any other error the try-later text.
                string errorMessage = e.Error.InnerException != null ? e.Error.InnerException.Message : e.Error.Message;
                if (errorMessage.Contains("(404)"))
                    ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Cannot_Find_Update_In_Server"].ToString());
                else
                    ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Failed_To_Check_Update_Try_Later"].ToString());

                // The server host name is masked before the message is logged or shown.
                Helpers.Log(@"Failed to check for update. " + errorMessage.Replace("updates.example", "update server"));
                Helpers.ShowDebug(errorMessage.Replace("updates.example", "update server"), Settings.Default.IsDebugging);

                if (m_dataset.IsDebugging)
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                }
                LoadStoredList();
                SetToRetryUI();

                // If the driver tab is already checked, setting IsChecked again would not raise
                // Checked, so its handler is called directly; otherwise checking it raises the
                // event that applies the filter.
                if (rbtn_driver.IsChecked == true)
                {
                    rbtn_driver_Checked(null, null);
                }
                else
                {
                    rbtn_driver.IsChecked = true;
                }
                rbtn_utility.IsEnabled = true;

                m_webClient.Dispose();
                return;
            }

            if (e.Result != null)
            {
                string jsStr = Encoding.UTF8.GetString(e.Result);
                
                // An empty body only hides the scanning overlay; the list is neither reloaded nor
                // changed.
                if (string.IsNullOrEmpty(jsStr))
                {    
                    m_webClient.Dispose();                  
                    ShowMessageBox("Scanning", MessageType.Scanning);
                    return;
                }
                // In debugging the raw answer is re-serialized with indentation and written to the
                // user's Documents folder, named from the model box text, the query type and a
                // timestamp joined by underscores, with a .json extension; a write failure only
                // goes to the console.
                if (m_dataset.IsDebugging)
                {
                    // save json file
                    var serialJRes = JsonConvert.DeserializeObject(jsStr);
                    string jsonFormatted = JsonConvert.SerializeObject(serialJRes, Formatting.Indented);
                    try
                    {
                        StreamWriter jsonFile = File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                            + @"\"
                            + tBox_modelName_for_long_name.Text
                            + "_"
                            + (_isQueryingUtility ? "utility" : "driver")
                            + "_"
                            + DateTime.Now.ToString("yyyyMMddhhmmss")  
                            + ".json");
                        jsonFile.WriteLine(jsonFormatted);
                        jsonFile.Flush();
                        jsonFile.Close();
                        jsonFile.Dispose();
                    }
                    catch (Exception ex)
                    { 
                        Console.WriteLine(ex.Message); 
                    }
                }

                // Any non-empty answer hides the retry panel and shows the check button again.
                btn_CheckUpdate.Visibility = System.Windows.Visibility.Visible;
                grid_retry.Visibility = System.Windows.Visibility.Hidden;

                // An answer containing "empty result", in any letter case, means no updates: the
                // message is shown and the current list is kept as it is.
                if (string.IsNullOrEmpty(jsStr) || jsStr.ToLower().Contains("empty result"))
                {
                    Helpers.Log(@"There is no new updates.");
                    m_webClient.Dispose();
                    ShowMessageBox(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_MSG_Query_Fail"].ToString(), MessageType.Ok);
                    return;                     
                }
                else
                {

                    // The driver answer is parsed into the dataset and the utility query is sent
                    // from inside this handler, so the two requests run one after the other on the
                    // same client and the scanning overlay stays up until the second one answers.
                    if (!_isQueryingUtility)
                    {
                        m_dataset.CheckForDriverAndAppUpdates(jsStr, Driver.DriverCategory.Driver);

                        Helpers.Log($"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");

                        QueryingDriverAndAppList(true);
                    }
                    else
                    {
                        // After the utility answer the flag is reset for the next check, the saved
                        // download state is merged in, the driver tab is selected and the utility
                        // tab enabled before the overlay is hidden.
                        m_dataset.CheckForDriverAndAppUpdates(jsStr, Driver.DriverCategory.Utility);
                        _isQueryingUtility = false;
                        Helpers.Log($"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");

                        LoadStoredList();
                        if (rbtn_driver.IsChecked == true)
                        {
                            rbtn_driver_Checked(null, null);
                        }
                        else
                        {
                            rbtn_driver.IsChecked = true;
                        }
                        rbtn_utility.IsEnabled = true;
                        ShowMessageBox("Scanning", MessageType.Scanning);

                        // With nothing to update, the message is shown and the empty list is not
                        // saved.
                        if (m_dataset.DrvLst_NeedToBeUpdated.Count == 0)
                        {
                            Helpers.Log(@"There is no new updates.");
                            ShowMessageBox(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_MSG_Query_Fail"].ToString(), MessageType.Ok);                           
                            return;
                        }

                        // Entries matching the agent's window title and this program's own
                        // assembly name are dropped before saving, so neither is offered in the
                        // list; only the first match of each is removed.
                        RemoveSpecificItem(Constants.__WINDOW_TITLE_OF_LIVE_UPDATE__);
                        RemoveSpecificItem(Assembly.GetEntryAssembly().GetName().Name);

                        Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} new updates.");
                        // This saved list is what LoadStoredList reads back when a later check is
                        // cancelled or fails.
                        m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
                        
                        m_webClient.Dispose();

                        // Forces a layout pass so the list view reflects the changed items at
                        // once.
                        lv_toBeUpdated.UpdateLayout();
                    }
                }
            }
            else
            {
                m_webClient.Dispose();
                ShowMessageBox("Scanning", MessageType.Scanning);
            }
        }

        private void RemoveSpecificItem(string specificName)
        {
            // An item matches when its name equals specificName ignoring case, or when
            // IgnoreCaseContains accepts it for the space-separated words of specificName; only
            // the first match is taken.
            var CurrDrv = m_dataset.DrvLst_NeedToBeUpdated.FirstOrDefault(x => x.Name.IgnoreCaseEquals(specificName) || x.Name.IgnoreCaseContains(specificName.SplitRemoveEmptyEntries(' ')));

            if (CurrDrv != null)
            {
                Helpers.Log($"Ignore \"{specificName}\" update.");
                try
                {

                    // When the removed item heads a group, the flag moves to the item after it so
                    // the group keeps a header: removing A from [A (first), B, C] at index 0 makes
                    // B the first item, since Count 3 > 0 + 1.
                    if (CurrDrv.IsFirstItemInGroup)
                    {
                        int idx = m_dataset.DrvLst_NeedToBeUpdated.IndexOf(CurrDrv);
                        if (m_dataset.DrvLst_NeedToBeUpdated.Count > idx + 1)
                        {
                            m_dataset.DrvLst_NeedToBeUpdated[idx + 1].IsFirstItemInGroup = true;
                        }
                    }
                    m_dataset.DrvLst_NeedToBeUpdated.Remove(CurrDrv);
                }
                catch (Exception ex)
                {
                    Helpers.ShowDebug(ex.Message);
                }
            }
        }

        #endregion

        #region Querying Driver List By User

        private void LoadStoredList()
        {
            // Marshals to the UI thread because it replaces a bound collection and touches the
            // list view.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action(LoadStoredList));
                return;
            }

            Helpers.Log("Load Stored List");
            // When nothing was saved, the current list stays as it is and only a layout pass runs.
            var custDrvLst = m_dataset.LoadStoredUpdatesFromFile();
            if (custDrvLst.Count > 0)
            {
                // With an empty current list the saved items become the whole list; items saved
                // mid-download are reset to show the download button, and their
                // ServerHasNewerVersion is set from that flag, which makes it true.
                if (m_dataset.DrvLst_NeedToBeUpdated.Count <= 0)
                {
                    foreach (var item in custDrvLst)
                    {
                        if (item.IsDownloading)
                        {
                            item.IsDownloading = false;
                            item.IsShowingDownloadButton = true;
                            item.IsShowingProgressBar = false;
                            item.ServerHasNewerVersion = item.IsShowingDownloadButton;
                        }
                    }
                    m_dataset.DrvLst_NeedToBeUpdated = new ObservableCollection<Driver>(custDrvLst);
                }
                else
                {
                    // The user profile folder is the default download root, the same folder the
                    // download dialog starts in.
                    string defaultDownloadPath = KnownFolderPaths.KnownFolders.GetPath(KnownFolderPaths.KnownFolder.Profile);
                    foreach (var storedDrv in custDrvLst)
                    {
                        // Interrupted downloads in the saved list are reset the same way before
                        // matching.
                        if (storedDrv.IsDownloading)
                        {
                            storedDrv.IsDownloading = false;
                            storedDrv.IsShowingDownloadButton = true;
                            storedDrv.IsShowingProgressBar = false;
                            storedDrv.ServerHasNewerVersion = storedDrv.IsShowingDownloadButton;
                        }

                        foreach (var listedDrv in m_dataset.DrvLst_NeedToBeUpdated)
                        {
                            // Saved and listed items pair up when both Guid and Name match
                            // ignoring case, so a saved abc/Foo pairs with a listed ABC/foo.
                            if (listedDrv.Guid.IgnoreCaseEquals(storedDrv.Guid) && listedDrv.Name.IgnoreCaseEquals(storedDrv.Name))
                            {
                                string fullPathOfTempFolder = string.Empty;
                                string pathOfDownloadedFile = string.Empty;
                                // Without a saved path, the expected location is rebuilt as
                                // profile, then item name, then file name, from the listed item's
                                // fields.
                                if (storedDrv.PathToDownloadedFile == null)
                                {
                                    fullPathOfTempFolder = FileProcess.CombinePath(defaultDownloadPath, listedDrv.Name);
                                    pathOfDownloadedFile = FileProcess.CombinePath(fullPathOfTempFolder, listedDrv.File);
                                    if (!IsPathInsideFolder(fullPathOfTempFolder, defaultDownloadPath) || !IsPathInsideFolder(pathOfDownloadedFile, fullPathOfTempFolder))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    fullPathOfTempFolder = storedDrv.TempFolderPath;
                                    pathOfDownloadedFile = storedDrv.PathToDownloadedFile;
                                }

                                // A file on disk with the listed CRC is ready to install, so the
                                // item switches to the install button and takes over the paths; a
                                // mismatch deletes the whole folder so the next download starts
                                // clean. A missing file leaves the item unchanged.
                                if (File.Exists(pathOfDownloadedFile))
                                {
                                    if (FileProcess.IsCrc32Match(pathOfDownloadedFile, listedDrv.Crc))
                                    {
                                        SetUpdateItemUI(listedDrv, UpdateItemUIStatus.ShowInstall);
                                        listedDrv.TempFolderPath = fullPathOfTempFolder;
                                        listedDrv.PathToDownloadedFile = pathOfDownloadedFile;
                                    }
                                    else
                                    {
                                        Helpers.Log("CRC is not matched. Delete folder and retry download again.");
                                        FileProcess.DeleteFolder(fullPathOfTempFolder);
                                    }
                                }
                            }
                        }                        
                    }
                }
            }

            lv_toBeUpdated.UpdateLayout();
        }


        #endregion

        #region Common Methods

        private void SetToRetryUI()
        {
            // Marshals to the UI thread; the overlay is then hidden, the retry panel shown and the
            // utility tab disabled until a later check succeeds.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action(SetToRetryUI));
                return;
            }

            Helpers.Log("Set To Retry UI");
            ShowMessageBox("Scanning", MessageType.Scanning);
            grid_retry.Visibility = System.Windows.Visibility.Visible;
            rbtn_utility.IsEnabled = false;
        }

        /// <summary>
        /// Button states for one list item; SetUpdateItemUI maps each of them to the item's four
        /// display flags.
        /// </summary>
        private enum UpdateItemUIStatus
        {
            ShowDownload,
            ShowProgressBar,
            ShowInstall,
            HideAll
        }

        private void SetUpdateItemUI(Driver CurrDrv, UpdateItemUIStatus uiStatus)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action<Driver, UpdateItemUIStatus>(SetUpdateItemUI), CurrDrv, uiStatus);
                return;
            }

            // Each case sets all four flags, so exactly one state applies afterwards. ShowDownload
            // shows the download button only when ServerHasNewerVersion is true; otherwise no
            // button shows while IsHiddingAllButton stays false, which is the state left after a
            // successful install.
            switch (uiStatus)
            {
                case UpdateItemUIStatus.ShowDownload:
                    CurrDrv.IsShowingDownloadButton = CurrDrv.ServerHasNewerVersion;
                    CurrDrv.IsShowingInstallButton = false;
                    CurrDrv.IsShowingProgressBar = false;
                    CurrDrv.IsHiddingAllButton = false;
                    break;
                case UpdateItemUIStatus.ShowProgressBar:
                    CurrDrv.IsShowingDownloadButton = false;
                    CurrDrv.IsShowingInstallButton = false;
                    CurrDrv.IsShowingProgressBar = true;
                    CurrDrv.IsHiddingAllButton = false;
                    break;
                case UpdateItemUIStatus.ShowInstall:
                    CurrDrv.IsShowingDownloadButton = false;
                    CurrDrv.IsShowingInstallButton = true;
                    CurrDrv.IsShowingProgressBar = false;
                    CurrDrv.IsHiddingAllButton = false;
                    break;
                case UpdateItemUIStatus.HideAll:
                    CurrDrv.IsShowingDownloadButton = false;
                    CurrDrv.IsShowingInstallButton = false;
                    CurrDrv.IsShowingProgressBar = false;
                    CurrDrv.IsHiddingAllButton = true;
                    break;
                default:
                    break;
            }
        }

        private void RestoreUI()
        {
            Helpers.Log("Restore UI");

            // Acts only once an item has been selected: a progress bar left on that item goes back
            // to the download button, and the global download flag is cleared.
            if (m_drvSelectedItem != null)
            {
                if (m_drvSelectedItem.IsShowingProgressBar == true)
                    SetUpdateItemUI(m_drvSelectedItem, UpdateItemUIStatus.ShowDownload);
                if (IsDownloading == true)
                    IsDownloading = false;
            }
        }

        private void ShowWarningMsgAndRestoreUI(string errorMsg)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action<string>(ShowWarningMsgAndRestoreUI), errorMsg);
                return;
            }

            // The server host name is masked, a line break appended, and after the modal box
            // closes RestoreUI resets the selected item.
            errorMsg = errorMsg.Replace("updates.example", "update server");

            ShowMessageBox(errorMsg + Environment.NewLine, MessageType.OnlyOK);
            RestoreUI();
        }
        #endregion

        #region Update methods
        /// <summary>
        /// Position within m_DrvLst_Updating; reset when a download starts and incremented when an
        /// item finishes, so with the one-item batches built here the first completion reaches the
        /// end.
        /// </summary>
        private int m_iProcessingItemIndex = 0;

        private void SetInstallStatusWhenError(Driver driver, Driver.ProcessStatus currentStatus)
        {
            // Sets the failed text, then records the status and saves both lists.
            driver.InstallStatus = Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_InstallStatus_failed"].ToString();
            SetCurrentStatusAndSaveUpdateProgress(driver, currentStatus);
        }

        private void SetCurrentStatusAndSaveUpdateProgress(Driver CurrDrv, Driver.ProcessStatus currStatus)
        {
            // Each status change writes both the batch progress and the whole update list, so a
            // later start reloads the latest step.
            CurrDrv.CurrentStatus = currStatus;
            m_dataset.SaveUpdateProgressToFile(m_DrvLst_Updating);
            m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
        }

        private static bool IsPathInsideFolder(string path, string baseFolder)
        {
            try
            {
                // Both paths are made absolute, trailing separators trimmed and one separator
                // added back, so the prefix test compares whole folder names: C:\Data\f is inside
                // C:\Data, C:\DataX\f is not, and a path equal to the base counts as inside. The
                // comparison ignores case; any exception, for invalid characters or null input,
                // returns false.
                char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void SetSingleItemDownloadingUI(long TotalBytes, long DownloadBytes, int ProgressPercentage)
        {
            // Sets the three bound progress properties together.
            SingleItemTotalBytes = TotalBytes;
            SingleItemDownloadBytes = DownloadBytes;
            SingleItemProgressPercentage = ProgressPercentage;
        }


        #endregion

        /// <summary>
        /// Batch of items being processed; the download and install clicks both set it to a
        /// one-item list, and ProcessByStatus saves it before each step.
        /// </summary>
        private System.Collections.Generic.List<Driver> m_DrvLst_Updating;

        /// <summary>
        /// Called both by the timer and by MouseLeave; in the second case it is already on the UI
        /// thread, where Invoke runs the delegate straight away.
        /// </summary>
        private void ToolTipClosingCallBack(object state)
        {
            // This code is used to access the UI element so we need to use the
            // Dispatcher to allow us to be on the correct thread
            this.Dispatcher.Invoke(
                new Action(
                    delegate
                    {
                        m_toolTip.IsOpen = false;
                    }
                )
            );
        }

        private void btn_download_MouseEnter(object sender, MouseEventArgs e)
        {
            // A button gets the one-download-at-a-time tooltip only while a download runs;
            // otherwise any earlier tooltip is removed so it no longer shows.
            if (IsDownloading)
            {
                // A button that already has the tooltip keeps it without restarting the timer, so
                // later hovers during the same download show it through normal tooltip behaviour.
                if (((System.Windows.Controls.Button)sender).ToolTip == null)
                {
                    if (((Driver)((System.Windows.Controls.Button)sender).DataContext).IsDownloading == true) // 正在下載的項目
                    {
                        ((System.Windows.Controls.Button)sender).ToolTip = null;
                        return;
                    }
                    // Created with both times infinite, the timer does not fire until Change below
                    // sets a single 2500 ms due time with no repeat.
                    m_toolTipClosingTimer = new Timer(new TimerCallback(ToolTipClosingCallBack), null, Timeout.Infinite, Timeout.Infinite);
                    m_toolTip = new System.Windows.Controls.ToolTip
                    {
                        Content = Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_One_Download_At_A_Time"].ToString()
                    };
                    ((System.Windows.Controls.Button)sender).ToolTip = m_toolTip;
                    m_toolTip.IsOpen = true;
                    m_toolTipClosingTimer.Change(2500, Timeout.Infinite);
                }
            }
            else
            {
                ((System.Windows.Controls.Button)sender).ToolTip = null;
            }
        }

        private void btn_download_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the button closes the last tooltip at once instead of waiting for the timer.
            if (m_toolTip != null)
                ToolTipClosingCallBack(null);
        }


        /// <summary>
        /// 按下下載按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            // Clicks during a download are ignored; otherwise the clicked item becomes the
            // selected item and a one-item batch.
            if (IsDownloading) return;
            m_drvSelectedItem = (Driver)((Button)sender).DataContext;

            m_DrvLst_Updating = new System.Collections.Generic.List<Driver>() { m_drvSelectedItem };

            System.Windows.Forms.FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog()
            {
                RootFolder = Environment.SpecialFolder.MyComputer,
                SelectedPath = KnownFolderPaths.KnownFolders.GetPath(KnownFolderPaths.KnownFolder.Profile),
                Description = "Choose a folder to save downloaded file"
            };

            // Cancelling the folder dialog returns before any download state is touched, though
            // the selected item and batch have already changed.
            if (folderBrowserDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_sFullPathOfTempFolder_Root = folderBrowserDlg.SelectedPath;
            }
            else
                return;

            // Progress and batch index are reset before the new transfer.
            SetSingleItemDownloadingUI(0, 0, 0);
            m_iProcessingItemIndex = 0;

            // Each download gets a fresh client with progress and completion handlers, so handlers
            // never pile up on a reused client; this client has none of the query headers or the
            // query handler.
            m_webClient = new WebClient();
            m_webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);  // Event callback
            m_webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);

            // Same proxy rule as InitWebClient: the system proxy with the user's credentials when
            // IsUsingProxy is set, a direct connection otherwise.
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

            if (Settings.Default.IsUsingProxy)
                m_webClient.Proxy = proxy;
            else
                m_webClient.Proxy = null;

            // Enters the status chain; the transfer itself starts in StartDownload.
            ProcessByStatus(Driver.ProcessStatus.Downloading);
        }

        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            // Installing needs InstalledVersion to equal the literal "Not installed", compared
            // case-sensitively; any other value asks the user to uninstall first and stops.
            m_drvSelectedItem = (Driver)((Button)sender).DataContext;
            m_DrvLst_Updating = new System.Collections.Generic.List<Driver>() { m_drvSelectedItem };

            if (!m_drvSelectedItem.InstalledVersion.Equals("Not installed"))
            {
                ShowMessageBox(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Please_uninstall_first"].ToString() + Environment.NewLine, MessageType.OnlyOK);
                return;
            }
            // Installation starts at the unzip step; the folder and archive paths come from the
            // earlier download or from LoadStoredList.
            ProcessByStatus(Driver.ProcessStatus.Unzipping);
        }

        private void btn_openFolder_Click(object sender, RoutedEventArgs e)
        {
            m_drvSelectedItem = (Driver)((Button)sender).DataContext;

            // Opens the item's folder through the shell; with no folder recorded nothing happens.
            if (!String.IsNullOrEmpty(m_drvSelectedItem.TempFolderPath))
            {
                Process.Start(m_drvSelectedItem.TempFolderPath);
            }
        }

        /// <summary>
        /// 依下載工作的不同狀態做出對應的處理
        /// 每完成一個工作時進入此function處理後則呼叫下一個工作
        /// </summary>
        private void ProcessByStatus(Driver.ProcessStatus status)
        {
            // Progress is saved before every step. Only Downloading, DownloadComplete and
            // Unzipping are dispatched here; the later steps are chained directly by the unzip and
            // install callbacks, so the other statuses do nothing.
            m_dataset.SaveUpdateProgressToFile(m_DrvLst_Updating);
            switch (status)
            {
                case Driver.ProcessStatus.Downloading:

                    m_drvSelectedItem.IsDownloading = true;
                    StartDownload(m_drvSelectedItem);

                    break;
                case Driver.ProcessStatus.DownloadComplete:

                    m_drvSelectedItem.IsDownloading = false;
                    ProcessAfterAnItemDownloadComplete(m_drvSelectedItem);

                    break;
                case Driver.ProcessStatus.Unzipping:
                    {
                        Unzip(m_drvSelectedItem);
                        break;
                    }
                case Driver.ProcessStatus.UnzipComplete:
                case Driver.ProcessStatus.Installing:
                case Driver.ProcessStatus.InstallComplete:
                case Driver.ProcessStatus.Complete:
                case Driver.ProcessStatus.SetupError:
                case Driver.ProcessStatus.UnzipError:
                case Driver.ProcessStatus.DownloadError:
                default:
                    break;
            }
        }

        private void StartDownload(Driver CurrDrv)
        {
            // Hides the buttons behind the progress bar and resets the percentage before anything
            // else.
            SetUpdateItemUI(CurrDrv, UpdateItemUIStatus.ShowProgressBar);

            SingleItemProgressPercentage = 0;

            Helpers.Log($"Start to download \"{CurrDrv.Name}\"");

            // Paths are root, then item name, then file: root D:\Dl, name Audio and file a.zip
            // give D:\Dl\Audio\a.zip.
            CurrDrv.TempFolderPath = FileProcess.CombinePath(m_sFullPathOfTempFolder_Root, CurrDrv.Name);
            CurrDrv.PathToDownloadedFile = FileProcess.CombinePath(CurrDrv.TempFolderPath, CurrDrv.File);

            // If the name or file name resolves outside its parent folder, the download is
            // refused, marked DownloadError and the download button restored.
            if (!IsPathInsideFolder(CurrDrv.TempFolderPath, m_sFullPathOfTempFolder_Root) || !IsPathInsideFolder(CurrDrv.PathToDownloadedFile, CurrDrv.TempFolderPath))
            {
                Helpers.Log(@"[ERROR]: Failed to download. Invalid file location for " + CurrDrv.File);
                SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.DownloadError);
                ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Cannot_Download_File"].ToString());
                SetUpdateItemUI(CurrDrv, UpdateItemUIStatus.ShowDownload);
                return;
            }

            // A non-empty file already at the target skips the transfer and goes straight to
            // DownloadComplete, where the CRC decides whether it is kept.
            if (Directory.Exists(CurrDrv.TempFolderPath) && File.Exists(CurrDrv.PathToDownloadedFile) && new FileInfo(CurrDrv.PathToDownloadedFile).Length > 0)
            {
                Helpers.Log("Already exists the zip file: " + CurrDrv.File);
                ProcessByStatus(Driver.ProcessStatus.DownloadComplete);
            }
            else
            {
                // The expected total is SizeInt megabytes in bytes until the first progress event
                // reports the real size: SizeInt 5 gives 5 × 1024 × 1024 = 5,242,880.
                SetSingleItemDownloadingUI(CurrDrv.SizeInt * 1024 * 1024, 0, 0);
                // CreateTempFolder's result replaces the folder path; an empty result is reported
                // to the user as lack of disk space.
                CurrDrv.TempFolderPath = FileProcess.CreateTempFolder(CurrDrv, m_sFullPathOfTempFolder_Root);
                if (!string.IsNullOrEmpty(CurrDrv.TempFolderPath))
                {
                    try
                    {
                        // Status is saved and IsDownloading set before the transfer starts,
                        // because DownloadFileAsync returns at once and the result comes in
                        // client_DownloadFileCompleted.
                        SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Downloading);
                        IsDownloading = true;
                        Helpers.Log("Downloading " + CurrDrv.Name);
                        m_webClient.DownloadFileAsync(new Uri(CurrDrv.Link), FileProcess.CombinePath(CurrDrv.TempFolderPath, CurrDrv.File));
                    }
                    catch (WebException ex)
                    {
                        // Only a WebException thrown while starting the transfer lands here;
                        // transfer errors arrive in the completion handler instead.
                        Helpers.Log(@"[ERROR]: Failed to download. " + ex.Message);
                        Helpers.ShowDebug(ex.Message, Settings.Default.IsDebugging);
                        SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.DownloadError);
                        ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Cannot_Download_File"].ToString());
                        SetUpdateItemUI(CurrDrv, UpdateItemUIStatus.ShowDownload);
                    }
                }
                else
                {
                    Helpers.Log("Hard drive does not have enough space.");

                    MessageBox.Show(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_MSG_Warning_HdSize"].ToString(), Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Messagebox_Title"].ToString());
                    RestoreUI();
                }
            }
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Forwards each progress event to the bound properties; the server's total replaces
            // the size estimate.
            SetSingleItemDownloadingUI(e.TotalBytesToReceive, e.BytesReceived, e.ProgressPercentage);
        }

        private void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {

            // The client is disposed and cleared for every outcome, so the next query or download
            // builds its own.
            m_webClient.Dispose();
            m_webClient = null;

            // A cancelled transfer resets the item to NotStarted and shows the download button
            // again.
            if (e.Cancelled)
            {
                Helpers.Log("User canceled download.");
                SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.NotStarted);
                SetUpdateItemUI(m_drvSelectedItem, UpdateItemUIStatus.ShowDownload);
                return;
            }

            if (e.Error != null)
            {
                // Errors are logged with the host masked, recorded as DownloadError and shown, and
                // the item returns to the download button.
                Helpers.Log(@"Download failed. " + e.Error.Message.Replace("updates.example", "update server"));
                Helpers.ShowDebug(e.Error.Message, Settings.Default.IsDebugging);
                SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.DownloadError);
                ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Cannot_Download_File"].ToString());
                SetUpdateItemUI(m_drvSelectedItem, UpdateItemUIStatus.ShowDownload);
            }
            else
            {
                Helpers.Log("Download complete.");
                ProcessByStatus(Driver.ProcessStatus.DownloadComplete);
            }
        }

        private void ProcessAfterAnItemDownloadComplete(Driver CurrDrv)
        {
            Helpers.Log("Process after an item download completed.");
            SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.DownloadComplete);

            // The CRC is checked only when the item has one; a mismatch deletes the folder, sets
            // the failed text and DownloadError, and the warning's RestoreUI switches the progress
            // bar back to the download button.
            if (!string.IsNullOrEmpty(CurrDrv.Crc) && !FileProcess.IsCrc32Match(CurrDrv.PathToDownloadedFile, CurrDrv.Crc))
            {
                Helpers.Log("CRC is not matched. Delete folder and retry download again.");
                FileProcess.DeleteFolder(CurrDrv, m_sFullPathOfTempFolder_Root, CurrDrv.TempFolderPath);
                SetInstallStatusWhenError(CurrDrv, Driver.ProcessStatus.DownloadError);
                ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_The_Downloaded_File_Is_Damaged"].ToString());
                return;
            }

            // On success the index moves on; with a one-item batch 1 >= 1, so progress shows 100,
            // the install counter resets and the item waits on its install button for the user.
            IsDownloading = false;
            m_iProcessingItemIndex++;

            if (m_iProcessingItemIndex >= m_DrvLst_Updating.Count)
            {
                SingleItemProgressPercentage = 100;

                m_iInstallCompleteCounter = 0;

                SetUpdateItemUI(CurrDrv, UpdateItemUIStatus.ShowInstall);
            }
            else
            {
                Helpers.Log("Download next item.");
            }
        }


        private void Unzip(Driver CurrDrv)
        {
            Helpers.Log($"Unzipping '{CurrDrv.Name}'");
            // All buttons are hidden while the archive is unpacked and installed.
            SetUpdateItemUI(CurrDrv, UpdateItemUIStatus.HideAll);

            try
            {
                SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Unzipping);

                if (Directory.Exists(CurrDrv.TempFolderPath))
                {
                    if (File.Exists(CurrDrv.PathToDownloadedFile))
                    {
                        // Extracts into the same folder that holds the archive.
                        string unpackDirectory = CurrDrv.TempFolderPath;
                        // Extraction runs on a separate thread so the window stays responsive; its
                        // exceptions go to UnzipError, which moves back to the UI thread itself.
                        // Success continues in zip_ExtractProgress, not after this call.
                        new Thread(delegate ()
                        {
                            try
                            {
                                using (ZipFile zip = ZipFile.Read(CurrDrv.PathToDownloadedFile))
                                {
                                    zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(zip_ExtractProgress);
                                    // OverwriteSilently replaces files left by an earlier
                                    // extraction into the same folder.
                                    zip.ExtractAll(unpackDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                }
                            }
                            catch (ZipException zipExp)
                            {
                                Helpers.ShowDebug(zipExp.Message, Settings.Default.IsDebugging);
                                UnzipError();
                            }
                            catch (Exception ex)
                            {
                                Helpers.ShowDebug(ex.Message, Settings.Default.IsDebugging);
                                UnzipError();
                            }
                        }).Start();
                    }
                    else
                        UnzipError();
                }
                else
                {
                    UnzipError();
                }

            }
            catch (Exception expGeneral)
            {
                Helpers.ShowDebug(expGeneral.Message, Settings.Default.IsDebugging);
                UnzipError();
            }
        }
        private void UnzipError()
        {
            // Marshals to the UI thread, since it can be called from the extraction thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action(UnzipError));
                return;
            }
            Helpers.Log($"[ERROR]: Unzip '{m_drvSelectedItem.Name}' failed.");
            // The UnzipError status is recorded before ProcessAfterInstallCompleted, which keeps
            // it instead of writing SetupError; the folder with the archive is deleted, so a new
            // download is needed.
            SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.UnzipError);
            FileProcess.DeleteFolder(m_drvSelectedItem.TempFolderPath);
            // The words "driver name" in the resource text are replaced by the quoted item name.
            ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Unzip_Failed"].ToString().Replace("driver name", $"'{m_drvSelectedItem.Name}'"));
            SetUpdateItemUI(m_drvSelectedItem, UpdateItemUIStatus.ShowDownload);
            ProcessAfterInstallCompleted(false);
        }

        private void zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Raised on the extraction thread; each call is queued to the UI thread with its
            // original arguments.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new EventHandler<ExtractProgressEventArgs>(zip_ExtractProgress), sender, e);
                return;
            }
            // Only the event after the last entry is extracted continues the chain: status
            // UnzipComplete, then Install.
            if (e.EventType == ZipProgressEventType.Extracting_AfterExtractAll)
            {
                Helpers.Log($"Unzip '{m_drvSelectedItem.Name}' succeeded.");
                SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.UnzipComplete);
                Install(m_drvSelectedItem);
            }
        }

        private void Install(Driver CurrDrv)
        {
            Helpers.Log($"Installing '{CurrDrv.Name}'");

            // Install goes ahead only in the UnzipComplete state that zip_ExtractProgress has just
            // set; in any other state nothing happens.
            if (CurrDrv.CurrentStatus == Driver.ProcessStatus.UnzipComplete)
            {
                string execWorkingDirectory = CurrDrv.TempFolderPath;
                // setup.exe is the default program; Siparam can name a different one followed by
                // its arguments.
                string execFilename = "setup.exe";
                string Siparam = string.IsNullOrEmpty(CurrDrv.Siparam) ? "" : CurrDrv.Siparam;
                if (!string.IsNullOrEmpty(Siparam))
                {
                    // The program part runs up to and including the first .exe, else .bat, else
                    // .pelravel, found ignoring case, and the rest stays as arguments:
                    // "Drivers\inst.exe /s" gives program "Drivers\inst.exe" and arguments " /s".
                    if (Siparam.ToLower().Contains(".exe"))
                    {
                        execFilename = Siparam.Substring(0, Siparam.IgnoreCaseIndexOf(".exe") + 4);
                        Siparam = Siparam.Substring(Siparam.IgnoreCaseIndexOf(".exe") + 4);
                    }
                    else if (Siparam.ToLower().Contains(".bat"))
                    {
                        execFilename = Siparam.Substring(0, Siparam.IgnoreCaseIndexOf(".bat") + 4);
                        Siparam = Siparam.Substring(Siparam.IgnoreCaseIndexOf(".bat") + 4);
                    }
                    else if (Siparam.ToLower().Contains(".pelravel"))
                    {
                        execFilename = Siparam.Substring(0, Siparam.IgnoreCaseIndexOf(".pelravel") + ".pelravel".Length);
                        Siparam = Siparam.Substring(Siparam.IgnoreCaseIndexOf(".pelravel") + ".pelravel".Length);
                    }
                }

                // A folder part in the program name moves the working directory into that
                // subfolder, so Drivers\inst.exe runs inst.exe from the item folder's Drivers
                // subfolder.
                if (execFilename.Contains(Path.DirectorySeparatorChar))
                {
                    execWorkingDirectory = Path.Combine(CurrDrv.TempFolderPath, execFilename.Substring(0, execFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1));
                    execFilename = execFilename.Substring(execFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                }

                bool isFileExists = false;
                try
                {
                    // The program is looked for in the working directory, then in each direct
                    // subfolder; when several subfolders hold it, the last one in GetDirectories
                    // order becomes the working directory.
                    if(Directory.Exists(execWorkingDirectory))
                    {
                        string[] setupFiles = Directory.GetFiles(execWorkingDirectory, execFilename, SearchOption.TopDirectoryOnly);
                        if (setupFiles != null && setupFiles.Length > 0)
                        {
                            isFileExists = true;
                        }
                        if (!isFileExists)
                        {
                            string[] subDirs = Directory.GetDirectories(execWorkingDirectory);
                            for (int i = 0; i < subDirs.Length; i++)
                            {
                                string[] setupFilesInSubDirs = Directory.GetFiles(subDirs[i], execFilename, SearchOption.TopDirectoryOnly);
                                if (setupFilesInSubDirs != null && setupFilesInSubDirs.Length > 0)
                                {
                                    execWorkingDirectory = subDirs[i];
                                    isFileExists = true;
                                }
                            }
                        }
                    }                    
                }
                catch (Exception e)
                {
                    // Errors while searching mark SetupError, show the missing-file message and
                    // close the item as failed.
                    Helpers.Log($"[ERROR]: Failed to locate setup file. {e.Message}");
                    Helpers.ShowDebug(e.Message, Settings.Default.IsDebugging);

                    SetInstallStatusWhenError(CurrDrv, Driver.ProcessStatus.SetupError);
                    ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Missing_Setup_File"].ToString());
                    ProcessAfterInstallCompleted(false);
                    return;
                }

                // The program must be found and resolve inside the item's folder; a name such as
                // ..\..\x.exe fails the check and is treated as a missing setup file.
                if (isFileExists && IsPathInsideFolder(Path.Combine(execWorkingDirectory, execFilename), CurrDrv.TempFolderPath))
                {
                    StartInstallThread(CurrDrv, execWorkingDirectory, execFilename, Siparam);
                }
                else
                {
                    Helpers.Log("Missing setup file to start installation.");
                    ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Missing_Setup_File"].ToString());
                    ProcessAfterInstallCompleted(false);
                }
            }
        }

        private void StartInstallThread(Driver CurrDrv, string execWorkingDirectory, string execFilename, string execArgu)
        {
            // The launch runs on a background thread; setup's exit is reported later through
            // InstallProcess_Exited.
            new Thread(delegate ()
            {
                try
                {
                    Helpers.Log($"Start installation thread to install '{CurrDrv.Name}'");                   
                    // Installing is recorded and saved from this background thread before anything
                    // is launched.
                    SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Installing);

                    try
                    {
                        // Items whose name contains SCM, ignoring case, first run the uninstall
                        // helper elevated through the runas verb and get up to 30 seconds; a
                        // helper still running is asked to close its main window if it responds,
                        // and is killed otherwise. A failure here is only logged and installation
                        // continues.
                        if (CurrDrv.Name.IgnoreCaseContains("SCM"))
                        {
                            Process p = new Process();
                            p.StartInfo.FileName = Constants.__FN_EXE_PELRAVEL_UNINSTALLSCM__ + ".exe";
                            p.StartInfo.UseShellExecute = true;
                            p.StartInfo.Verb = "runas";
                            p.StartInfo.RedirectStandardOutput = false;
                            p.Start();
                            p.WaitForExit(30000);
                            if (false == p.HasExited)
                            {
                                if (p.Responding)
                                {
                                    p.CloseMainWindow();
                                }
                                else
                                {
                                    p.Kill();
                                }
                            }
                            if (p != null)
                            {
                                p.Close();
                                p.Dispose();
                                p = null;
                            }
                        }
                    }
                    catch (Exception ex_SCM)
                    {
                        Helpers.Log($"[ERROR]: Failed to launch UninstallSCM.exe! {ex_SCM.Message}");
                        Helpers.ShowDebug($"Failed to launch UninstallSCM.exe! {ex_SCM.Message}", Settings.Default.IsDebugging);
                    }

                    // The shell starts the program with the item's arguments; EnableRaisingEvents
                    // makes Exited fire when it ends.
                    m_InstallProcess = new Process();

                    m_InstallProcess.StartInfo.WorkingDirectory = execWorkingDirectory;
                    m_InstallProcess.StartInfo.FileName = Path.Combine(execWorkingDirectory, execFilename);
                    m_InstallProcess.StartInfo.UseShellExecute = true;
                    m_InstallProcess.StartInfo.RedirectStandardOutput = false;
                    m_InstallProcess.StartInfo.Arguments = execArgu;
                    m_InstallProcess.EnableRaisingEvents = true;
                    m_InstallProcess.Exited += new EventHandler(InstallProcess_Exited);
                    m_InstallProcess.Start();

                    // A first list of child processes is taken right after start;
                    // InstallProcess_Exited takes a new one if this list is empty.
                    m_ChildProcList = m_InstallProcess.GetChildProcesses();
                }
                catch (Exception ex)
                {
                    Helpers.Log($"[ERROR]: Failed to launch setup file. {ex.Message}");
                    Helpers.ShowDebug($"Failed to launch setup.exe! {ex.Message}", Settings.Default.IsDebugging);

                    // A launch failure marks SetupError, keeps the install button for a retry and
                    // then runs the exit handler on this background thread, so the item still
                    // finishes through the usual result check.
                    SetInstallStatusWhenError(CurrDrv, Driver.ProcessStatus.SetupError);
                    ShowWarningMsgAndRestoreUI(Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_Failed_To_Launch_Setup_File"].ToString());
                    SetUpdateItemUI(CurrDrv, UpdateItemUIStatus.ShowInstall);
                    InstallProcess_Exited(null, null);
                }

            }).Start();
            // Logged right after the thread starts, before setup has necessarily launched.
            Helpers.ShowDebug("Installing : " + CurrDrv.Name, Settings.Default.IsDebugging);
        }

        private void InstallProcess_Exited(object sender, EventArgs e)
        {
            // Works in two phases: on a background thread (the thread-pool Exited event or the
            // launch thread) it waits for child processes, then queues itself to the UI thread,
            // where it checks the result.
            if (!Dispatcher.CheckAccess())
            {
                if (m_InstallProcess != null)
                {
                    // Child processes are looked up again if none were recorded at launch.
                    if (m_ChildProcList == null || (m_ChildProcList != null && m_ChildProcList.Count == 0))
                        m_ChildProcList = m_InstallProcess.GetChildProcesses();
                }

                if (m_ChildProcList != null && m_ChildProcList.Count > 0)
                {
                    int MinWaitTimeInMilliseconds = 60000;
                    TimeSpan firstScanTime = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan currentScanTime = new TimeSpan(DateTime.Now.Ticks);
                    try
                    {
                        // Polls once a second until every child has exited. After more than 60
                        // seconds it also stops when none of the children still running has setup
                        // in its name: a lone helper process at 61 s ends the wait, a running
                        // setup64 keeps it going.
                        while (!m_ChildProcList.All(x => x.HasExited))
                        {
                            bool allSetupHasExited = true;
                            string procName = "";
                            m_ChildProcList.ForEach(p =>
                            {
                                if (!p.HasExited)
                                {
                                    procName += "\"" + p.ProcessName + "\" ";
                                    allSetupHasExited &= !p.ProcessName.ToLower().Contains("setup");
                                }
                            });
                            Helpers.Log($"Wait for child process {procName} to exit.");

                            currentScanTime = new TimeSpan(DateTime.Now.Ticks);
                            if (((currentScanTime.Subtract(firstScanTime)).Duration()).TotalMilliseconds > MinWaitTimeInMilliseconds && allSetupHasExited)
                                break;

                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error while polling ends the wait and is logged; the result check on
                        // the UI thread still runs.
                        Helpers.Log("Installation process exited with error: " + ex.Message);
                    }

                }
                Dispatcher.BeginInvoke(
                    new EventHandler(InstallProcess_Exited), sender, e);
                return;
            }

            Helpers.Log("Installation finished.");


            // Success is decided by the dataset's installation check; the item then shows its new
            // version as the installed one.
            if (m_dataset.IsSuccessfullyInstalled(m_drvSelectedItem))
            {
                m_drvSelectedItem.InstalledVersion = m_drvSelectedItem.DisplayVersion;
                lv_toBeUpdated.UpdateLayout();

                Helpers.Log("The latest version number appears in registry.");
                ProcessAfterInstallCompleted(true);
            }
            else
            {
                Helpers.Log("The latest version number DOES NOT appear in registry.");
                ProcessAfterInstallCompleted(false);
            }


        }

        private void ProcessAfterInstallCompleted(bool isInstallCompleted)
        {
            // Every end of an install, successful or not, lands here; the date is stored in
            // yyyy.MM.dd form.
            IsInstalling = false;
            Helpers.Log("Process after install complete.");
            m_drvSelectedItem.InstallDate = DateTime.Now.ToString("yyyy.MM.dd");

            // On success the folder with the archive and extracted files is deleted and the
            // newer-version flag cleared, so ShowDownload then shows no download button.
            if (isInstallCompleted)
            {
                m_drvSelectedItem.InstallStatus = Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_InstallStatus_succeed"].ToString();
                m_drvSelectedItem.CurrentStatus = Driver.ProcessStatus.InstallComplete;

                FileProcess.DeleteFolder(m_drvSelectedItem.TempFolderPath);

                if (m_drvSelectedItem.ServerHasNewerVersion == true)
                    m_drvSelectedItem.ServerHasNewerVersion = false;

                SetUpdateItemUI(m_drvSelectedItem, UpdateItemUIStatus.ShowDownload);
            }
            else
            {
                m_drvSelectedItem.InstallStatus = Application.Current.Resources.MergedDictionaries[0]["Tab_LiveUpdate_InstallStatus_failed"].ToString();
                // A failure keeps UnzipError when that was the cause, otherwise records
                // SetupError, and leaves the install button for a retry.
                if (m_drvSelectedItem.CurrentStatus != Driver.ProcessStatus.UnzipError)
                {
                    m_drvSelectedItem.CurrentStatus = Driver.ProcessStatus.SetupError;
                }
                SetUpdateItemUI(m_drvSelectedItem, UpdateItemUIStatus.ShowInstall);
            }


            // Every outcome is put at the top of the history and the history saved.
            m_dataset.DrvLst_InHistory.Insert(0, m_drvSelectedItem);
            m_dataset.SaveUpdateHistoryToFile(m_dataset.DrvLst_InHistory.ToList());

            m_iInstallCompleteCounter++;
            // The counter only chooses the log line; with one-item batches the first install
            // completes the batch.
            if (m_iInstallCompleteCounter >= m_DrvLst_Updating.Count)
            {
                Helpers.Log("All installation finished.");
            }
            else
            {
                Helpers.Log("unzip and install next item.");
            }
        }

        #region Size Change

        private void Grid_MouseEnter_1(object sender, MouseEventArgs e)
        {
        }

        private void SizeChange()
        {
            double screen_width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double screen_height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double screen_width_original = System.Windows.SystemParameters.PrimaryScreenWidth;
            double screen_height_original = System.Windows.SystemParameters.PrimaryScreenHeight;

            double ratio_x = screen_width / screen_width_original;
            double ratio_y = screen_height / screen_height_original;

            const double INITIAL_WIDTH = 1260;
            const double INITIAL_HEIGHT = 820;

            // The two APIs may report the screen in different units, but the ratios cancel: width
            // works out to 1260 × PrimaryScreenWidth / 1920, so a 1536-unit-wide screen gives
            // 1008, and height to 820 × PrimaryScreenHeight / 1080, so 864 gives 656.
            this.Width = INITIAL_WIDTH * (screen_width / 1920) / ratio_x;
            this.Height = INITIAL_HEIGHT * (screen_height / 1080) / ratio_y;
        }

        #endregion

        #region File Size Helpers


        private double ParseFileSize(string value, int kb_value)
        {
            // The number ends at the last non-letter: in "1.5 MB" the scan from the end stops at
            // the space, giving "1.5 " and suffix MB, so with kb_value 1024 the result is 1.5 ×
            // 1024² = 1,572,864. A string of letters only has no number and fails to parse.
            value = value.Trim();

            try
            {
                int pos = 0;

                for (int i = value.Length - 1; i >= 0; i--)
                {
                    if (char.IsLetter(value, i) == false)
                    {
                        pos = i + 1;
                        break;
                    }
                }

                double fileSize = double.Parse(value.Substring(0, pos));
                string fileSizeSuffix;
                if (pos < value.Length)
                {
                    fileSizeSuffix = value.Substring(pos).Trim().ToUpper();
                }
                else
                {
                    fileSizeSuffix = "bytes";
                }

                int index = -1;
                for (int i = 0; i < SizeSuffixes.Length; i++)
                {
                    if (SizeSuffixes[i] == fileSizeSuffix)
                    {
                        index = i;
                        break;
                    }
                }

                if (index < 0)
                {
                    throw new FormatException("Unknown file size extension " + fileSizeSuffix + ".");
                }
                else
                {
                    // kb_value is the base, 1000 or 1024 for example, raised to the suffix's table
                    // index, and the product is rounded to a whole number.
                    return Math.Round(fileSize * Math.Pow((double)kb_value, index));
                }
            }
            catch (Exception e)
            {
                // Every failure, the unknown-suffix one included, is rethrown as a FormatException
                // with the cause inside.
                throw new FormatException("Invalid file size format", e);
            }
        }


        public string ToFileSize(double value)
        {
            string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            // The scan starts at MB, so the result is never given in B or KB: 512,000 gives 0.49
            // MB, 5,000,000 gives 4.77 MB, and 3 × 1024³ gives 3.00 GB; anything above 1024⁹ falls
            // through to YB.
            for (int i = 2; i < suffixes.Length; i++)
            {
                if (value <= (Math.Pow(1024, i + 1)))
                {
                    return ThreeNonZeroDigits(value / Math.Pow(1024, i)) + " " + suffixes[i];
                }
            }

            return ThreeNonZeroDigits(value / Math.Pow(1024, suffixes.Length - 1)) + " " + suffixes[suffixes.Length - 1];
        }

        private static String ThreeNonZeroDigits(double value)
        {
            // Always two decimals: 4.768 becomes 4.77.
            return value.ToString("0.00");
        }
        #endregion

        public enum MessageReturnType { Ok, Later, Stop }
        public enum MessageType { Ok, OkAndLater, Scanning, OnlyOK }
        /// <summary>
        /// Scanning only toggles the overlay and its animation and returns Stop without waiting.
        /// Every other type hides the overlay if shown, opens a modal MessageBoxWindow at this
        /// window's top-left corner owned by this window, and blocks until it closes, returning the
        /// button the user chose.
        /// </summary>
        public MessageReturnType ShowMessageBox(string msg, MessageType mt, bool makeItVisible = false)
        {
            MessageReturnType mrt = MessageReturnType.Stop;
            if (MessageType.Scanning == mt)
            {
                if (makeItVisible)
                {
                    grid_entry.Visibility = Visibility.Visible;
                    ScanningStoryBoard.Begin();
                }
                else
                {
                    ScanningStoryBoard.Stop();
                    grid_entry.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (grid_entry.IsVisible)
                {
                    ScanningStoryBoard.Stop();
                    grid_entry.Visibility = Visibility.Hidden;
                }

                MessageBoxWindow msg_window = new MessageBoxWindow();
                msg_window.Top = this.Top + lv_toBeUpdated.Margin.Top + viewBox_root.Margin.Top;
                msg_window.Left = this.Left + lv_toBeUpdated.Margin.Left + viewBox_root.Margin.Left;

                msg_window.Top = this.Top;
                msg_window.Left = this.Left;

                msg_window.ShowMessageBox(msg, mt);
                if (MessageType.OnlyOK == mt)
                {
                    // OnlyOK boxes get their button text from the language dictionary.
                    msg_window.btnOnly_OK.Content = Application.Current.Resources.MergedDictionaries[0]["MessageBox_Btn_OnOK"].ToString();
                }

                msg_window.Owner = this;

                msg_window.ShowDialog();
                mrt = msg_window.messageReturnType;
            }
            return mrt;
        }
    }
}
