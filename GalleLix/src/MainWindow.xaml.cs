/*
 * Runs as a hidden, short-lived update agent. The constructor loads the language dictionary, sizes
 * the window and shuts down at once if another instance is running. On Loaded the window hides
 * itself. When DataSet reports IsPelravelProduct, it launches the notice process and then either
 * shows the RMA window (for an "RMA" argument) or attempts a colour bin update whose outcome and
 * retry count are kept in registry values. A self-upgrade path downloads a package with WebClient,
 * checks its CRC, unzips it, copies the running application to a temp folder and launches the
 * updater from there. EndThisInstance unhooks the window and shuts the application down.
 */
using Microsoft.Win32;
using System; // String type

using System.IO;
using System.Linq;
using System.Net; // Webclient
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media; // DependencyObject
using System.Threading;
using System.Diagnostics; // Process
using System.ComponentModel; // AsyncCompletedEventArgs
using System.Windows.Shell;
using System.Windows.Forms;

using General;

namespace GalleLix
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region Private Variable

        /// <summary>
        /// Created in Loaded; its IsPelravelProduct flag gates the notice and colour update work,
        /// and its ProductSerialNumber is passed to the update window.
        /// </summary>
        private DataSet mDataSet;

        /// <summary>
        /// Describes the self-upgrade package: SizeInt picks the temp folder, Name and File locate
        /// the download, Link is the source, Crc is the optional checksum, and CurrentStatus is
        /// advanced by each step.
        /// </summary>
        private General.Driver m_pelravelLiveUpdate;

        /// <summary>
        /// Temp root chosen by StartProgress; an empty value stops the upgrade before any download.
        /// </summary>
        private string m_sFullPathOfTempFolder_Root = "";
        /// <summary>
        /// Package folder under the temp root; first combined from Name, then replaced by
        /// CreateTempFolder's result before downloading.
        /// </summary>
        private string m_sFullPathOftempFolder_CurrentDrv = "";

        private bool IsDownloading = false;
        /// <summary>
        /// While true, Loaded does not end the instance, so an asynchronous download can finish and
        /// call EndThisInstance itself; StartProgress sets it.
        /// </summary>
        private bool IsDoingSelfUpgrade = false;

        /// <summary>
        /// Full command line including the executable path; Loaded scans it case-insensitively for
        /// an "RMA" argument.
        /// </summary>
        string[] m_saArgus;

        //為了取得Notification.exe的HWND
        IntPtr m_NoticeHandle;

        #endregion

#region Public method

        /// <summary>
        /// Chooses which buttons MessageBoxWindow.ShowMessageBox makes visible.
        /// </summary>
        public enum MessageType
        {
            Ok,
            OkAndLater,
            Scanning
        }

        /// <summary>
        /// Records which button closed a MessageBoxWindow.
        /// </summary>
        public enum MessageReturnType
        {
            Ok,
            Later,
            Stop
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // WndProc is hooked only once the HWND exists, which is why this is done here rather
            // than in the constructor.
            source.AddHook(new HwndSourceHook(WndProc));
        }

        //處理一些語言相關
        public MainWindow()
        {
            // Runs before InitializeComponent so that the XAML resolves its resources from the
            // chosen language dictionary.
            ChangeToSelectedLanguage(MultiLang.GetCurrentUILanguageResourceName());

            this.InitializeComponent();

            SizeChange();

            m_saArgus = Environment.GetCommandLineArgs();

            // A duplicate instance ends during construction, before OnSourceInitialized, so
            // RemoveHook finds no HwndSource; its null-conditional call covers this case.
            if (Helpers.IsAlreadyRunning)
            {
                Helpers.Log("The Update Agent is already running.");
                EndThisInstance();
            }
            else
            {
                Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
                this.uxMainGrid.MouseLeftButtonDown += uxMainGrid_MouseLeftButtonDown;
                btn_min.Click += btn_min_Click;
            }
        }

        #endregion

        #region Private method

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void uxMainGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer pressed;
            // the empty catch ignores this.
            base.OnMouseLeftButtonDown(e);
            try
            {
                this.DragMove();
            }
            catch { }
        }

        void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            SizeChange();
        }

        private void RemoveHook()
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // A new delegate for the same instance method compares equal to the one added in
            // OnSourceInitialized, so this removes that hook.
            source?.RemoveHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The notice messages are only logged. handled stays false and zero is returned, so
            // every message continues to default processing.
            if (msg == Constants.__WM_PELRAVEL_CONTROL_MESSAGE__)
            {
                if (Constants.__WM_HELPDESK_ACK__ == wParam.ToInt32())
                {
                    Helpers.Log("Received windows message WM_HELPDESK_ACK.");
                }
                else if (Constants.__WM_HELPDESK_BUSY__ == wParam.ToInt32())
                {
                    Helpers.Log("Received windows message WM_HELPDESK_BUSY.");
                }
            }
            return IntPtr.Zero;
        }

        private void GalleLix_Loaded(object sender, RoutedEventArgs e)
        {
            Helpers.Log("Loaded Update Agent.");
            // The agent does its work without a visible window.
            this.Hide();

            mDataSet = new DataSet();

            if (mDataSet.IsPelravelProduct)
            {
                Helpers.Log("Execute Notification window.");
                // For finish Notification init and PELRAVEL Control Msg
                StartNewProcess(Constants.__FN_EXE_PELRAVEL_NOTICE__, "");
                try
                {
                    string trueColorBinPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Portrait Displays\TrueColor\";
                    string trueColorPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Portrait Displays\PELRAVEL True Color\PelravelTrueColor.exe";
                    //RMA功能
                    if (m_saArgus.Any(x => x.Equals("RMA", StringComparison.OrdinalIgnoreCase)))
                    {
                        Window_TrueColorRMA updatewindow = new Window_TrueColorRMA(true, "");
                        updatewindow.ShowDialog();
                    }
                    //TrueColor
                    else
                    {
                        string sSubKeyName = @"HKEY_CURRENT_USER\SOFTWARE";
                        // On a 64-bit OS the key path gets a Wow6432Node segment before the vendor
                        // subkey.
                        if (Environment.Is64BitOperatingSystem)
                        {
                            sSubKeyName += @"\Wow6432Node";
                        }
                        sSubKeyName += @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__ + @"\" + Constants.__REG_SUBKEY_LIVE_UPDATE__;
                        Boolean IsUpdateTrueColorOK = false;
                        // A missing value leaves the flag false. A stored string that is not
                        // "True" or "False" makes Convert.ToBoolean throw, and the outer catch
                        // logs it.
                        if (Microsoft.Win32.Registry.GetValue(sSubKeyName, Constants.__REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_FINISH__, null) != null)
                        {
                            IsUpdateTrueColorOK = Convert.ToBoolean(Microsoft.Win32.Registry.GetValue(sSubKeyName, Constants.__REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_FINISH__, false).ToString());
                        }

                        // The update is tried only when neither native.bin nor the finish flag is
                        // present, and only if the colour application is installed.
                        if (!File.Exists(trueColorBinPath + "native.bin") && !IsUpdateTrueColorOK)
                        {
                            if (File.Exists(trueColorPath))
                            {
                                //Updatewindow回傳True Color將會重啟。重啟前須先透過helpdesk在啟動True Color，更新到新的image
                                Window_TrueColorRMA updatewindow = new Window_TrueColorRMA(false, mDataSet.ProductSerialNumber);
                                // The window is constructed but not shown here; only its
                                // bool_NeedRestart result is read.
                                if (updatewindow.bool_NeedRestart == true)
                                {
                                    Helpers.Log("Update True Color bin file finish. Pop up message.");
                                    // A bool written with RegistryValueKind.String is stored as
                                    // the text "True", which the read above converts back.
                                    Microsoft.Win32.Registry.SetValue(sSubKeyName, Constants.__REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_FINISH__, true, RegistryValueKind.String);
                                    // The Help Desk executable is relaunched with a "True Color"
                                    // argument only when the registry ProductName contains "10".
                                    if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "").ToString().Contains("10")) //restart PELRAVEL HelpDesk Updater
                                    {
                                        StartNewProcess(Constants.__FN_EXE_TELTEVAN__, "True Color");
                                    }
                                }
                                else //計算次數，超過3次則不更新
                                {
                                    int ErrorCount = Convert.ToInt32(Microsoft.Win32.Registry.GetValue(sSubKeyName, Constants.__REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_ERRORCOUNT__, 0).ToString());
                                    ErrorCount += 1;
                                    Helpers.Log("Not find True Color bin file in local , error count is : " + ErrorCount.ToString());
                                    // The counter survives between runs. Starting from 0, runs
                                    // give 1, 2, then 3; at 3 the finish flag is set, so later
                                    // runs skip the update.
                                    if (ErrorCount > 2)
                                    {
                                        Helpers.Log("Not find True Color bin file in server.");
                                        Microsoft.Win32.Registry.SetValue(sSubKeyName, Constants.__REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_FINISH__, true, RegistryValueKind.String);
                                    }
                                    Microsoft.Win32.Registry.SetValue(sSubKeyName, Constants.__REG_KEYNAME_LIVE_UPDATE_TRUECOLOR_UPDATE_ERRORCOUNT__, ErrorCount, RegistryValueKind.String);
                                } 
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Log("TrueColor update: " + ex.Message.ToString());
                }
            }

            // When a self-upgrade is running, the download callback or post-download step ends the
            // instance instead.
            if (!IsDoingSelfUpgrade)
            {
                EndThisInstance();
            }
        }

        private void StartProgress()
        {
            IsDoingSelfUpgrade = true;
            // Start progress
            Helpers.Log("Start process self-upgrade.");

            // An empty result, taken to mean no usable folder for SizeInt, ends the instance
            // without downloading.
            m_sFullPathOfTempFolder_Root = General.SysInfo.GetTempFolderPath(m_pelravelLiveUpdate.SizeInt);
            if (!String.IsNullOrEmpty(m_sFullPathOfTempFolder_Root))
            {
                m_sFullPathOftempFolder_CurrentDrv = General.FileProcess.CombinePath(m_sFullPathOfTempFolder_Root, m_pelravelLiveUpdate.Name);
                String sFileName = General.FileProcess.CombinePath(m_sFullPathOftempFolder_CurrentDrv, m_pelravelLiveUpdate.File);

                // For duplicated update process
                if (Directory.Exists(m_sFullPathOftempFolder_CurrentDrv) && File.Exists(sFileName))
                {
                    General.Helpers.Log("The new version of PELRAVEL Help Desk file already exists.");
                    ProcessAfterDownloadCompleted();
                }
                else
                {
                    this.progressbar_item.Value = 20;
                    // Pumps the dispatcher so that the new progress value is drawn before this
                    // method continues.
                    uiElementExtension.Refresh(this);
                    using (System.Net.WebClient client = new System.Net.WebClient())
                    {
                        client.DownloadFileCompleted += client_DownloadFileCompleted;
                        #region [DOWNLOAD PROCESS]
                        System.Net.IWebProxy proxy = System.Net.WebRequest.GetSystemWebProxy();
                        // The system proxy is used with the logged-on user's credentials.
                        proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        client.Proxy = proxy;
                        IsDownloading = true;

                        // Create new temp folder.
                        m_sFullPathOftempFolder_CurrentDrv = General.FileProcess.CreateTempFolder(m_pelravelLiveUpdate, m_sFullPathOfTempFolder_Root);
                        if (!String.IsNullOrEmpty(m_sFullPathOftempFolder_CurrentDrv))
                        {
                            try
                            {
                                // Downloading
                                Helpers.Log("Downloading new version of PELRAVEL Help Desk.");
                                m_pelravelLiveUpdate.CurrentStatus = General.Driver.ProcessStatus.StatusDownloading;
                                // Returns at once; the result arrives in
                                // client_DownloadFileCompleted. Synchronous failures, such as a
                                // malformed Link rejected by Uri, land in the catches below.
                                client.DownloadFileAsync(new Uri(m_pelravelLiveUpdate.Link), General.FileProcess.CombinePath(m_sFullPathOftempFolder_CurrentDrv, m_pelravelLiveUpdate.File));
                            }
                            catch (System.Net.WebException we)
                            {
                                General.Helpers.Log("[ERROR]: Failed to download. " + we.Message);
                                General.Helpers.ShowDebug(we.Message);
                                IsDownloading = false;
                                EndThisInstance();
                            }
                            catch (Exception ex)
                            {
                                General.Helpers.Log("[ERROR]: Failed to download. " + ex.Message);
                                General.Helpers.ShowDebug(ex.Message);
                                IsDownloading = false;
                                EndThisInstance();
                            }
                        }
                        #endregion // [DOWNLOAD PROCESS]
                    }
                }
            }
            else
            {
                EndThisInstance();
            }
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            IsDownloading = false;
            // There are three outcomes: cancel and error each set a status and end the instance,
            // and success continues to post-processing.
            if (e.Cancelled)
            {
                General.Helpers.Log("User canceled downloading progress.");
                m_pelravelLiveUpdate.CurrentStatus = General.Driver.ProcessStatus.StatusReady;
                EndThisInstance();
            }
            else if (e.Error != null)
            {
                // The host substring is replaced with a generic phrase in both the log and the
                // debug text.
                General.Helpers.Log("Downloading file failed with error: " + e.Error.Message.Replace("updates.example", "update server"));
                General.Helpers.ShowDebug(e.Error.Message.Replace("updates.example", "update server"));

                m_pelravelLiveUpdate.CurrentStatus = General.Driver.ProcessStatus.StatusDownloadError;
                EndThisInstance();
            }
            else
            {
                General.Helpers.Log("Download completed.");
                m_pelravelLiveUpdate.CurrentStatus = General.Driver.ProcessStatus.StatusDownloadFinish;
                this.progressbar_item.Value = 60;
                uiElementExtension.Refresh(this);

                ProcessAfterDownloadCompleted();
            }
        }

        private void ProcessAfterDownloadCompleted()
        {
            // Also reached directly from StartProgress when the file already exists, so the
            // download state is set here as well.
            IsDownloading = false;
            m_pelravelLiveUpdate.CurrentStatus = General.Driver.ProcessStatus.StatusDownloadFinish;
            // Check Crc
            if (!String.IsNullOrEmpty(m_pelravelLiveUpdate.Crc) &&
                !General.FileProcess.IsCrc32Match(General.FileProcess.CombinePath(m_sFullPathOftempFolder_CurrentDrv, m_pelravelLiveUpdate.File), 
                                                    m_pelravelLiveUpdate.Crc))
            {
                General.Helpers.Log("Download file has wrong CRC, delete it.");
                General.FileProcess.DeleteFolder(m_pelravelLiveUpdate, m_sFullPathOfTempFolder_Root, m_sFullPathOftempFolder_CurrentDrv);
            }
            else
            {
                try
                {
                    General.FileProcess.Unzip(m_pelravelLiveUpdate, m_sFullPathOfTempFolder_Root);
                    this.progressbar_item.Value = 80;
                    uiElementExtension.Refresh(this);

                    // Copy current version of PELRAVEL HelpDesk to %TEMP%\tool name folder
                    if (m_pelravelLiveUpdate.CurrentStatus == General.Driver.ProcessStatus.StatusUnzipFinish)
                    {
                        General.Helpers.Log("Copy current version of PELRAVEL Help Desk to temp folder.");
                        // The running application's whole base directory is copied into the temp
                        // updater folder, and the updater is started from that copy.
                        General.FileProcess.DirectoryCopy(AppDomain.CurrentDomain.BaseDirectory,
                                                            General.FileProcess.CombinePath(m_sFullPathOfTempFolder_Root, Constants.__FOLDER_TEMP_UPDATER__), false);
                        try
                        {
                            General.Helpers.Log("Launch Updater from temp folder.");
                            // The extracted package folder is passed in quotes so that a path with
                            // spaces stays one argument.
                            Process.Start(General.FileProcess.CombinePath(General.FileProcess.CombinePath(m_sFullPathOfTempFolder_Root, Constants.__FOLDER_TEMP_UPDATER__),
                                                                            Constants.__FN_EXE_PELRAVEL_UPDATER__ + ".exe"),
                                            "\"" + General.FileProcess.CombinePath(m_sFullPathOfTempFolder_Root, m_pelravelLiveUpdate.Name) + "\"");
                        }
                        catch (Exception ex)
                        {
                            General.Helpers.Log("[ERROR]: Failed to launch Updater from temp folder.");
                            General.Helpers.ShowDebug(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    General.Helpers.Log("[ERROR]: " + ex.Message);
                    General.Helpers.ShowDebug(ex.Message);
                }
            }
            // Runs on every branch, including a CRC failure or a failed unzip.
            EndThisInstance();
        }

        private void StartNewProcess(string filename, string argu)
        {
            // Process creation runs on a separate new thread, so a slow or failing start does not
            // block the UI thread. Failures are only logged.
            new Thread(new ThreadStart(delegate
            {
                try
                {
                    Process myProcess = new Process();
                    // ".exe" is always appended, so callers pass bare names.
                    myProcess.StartInfo.FileName = filename + ".exe";
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.RedirectStandardOutput = false;
                    myProcess.StartInfo.Arguments = argu;
                    myProcess.EnableRaisingEvents = true;
                    myProcess.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    myProcess.Exited += new EventHandler(myProcess_Exited);
                    Helpers.Log("Launch " + filename + ".exe " + argu);
                    myProcess.Start();
                    if (filename.Equals(Constants.__FN_EXE_PELRAVEL_NOTICE__))
                    {
                        // Holds the Process.Handle of the notice process, not a window handle.
                        m_NoticeHandle = myProcess.Handle;
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Log("[ERROR]: Failed to launch " + filename + ".exe! " + ex.Message);
                    Helpers.ShowDebug("Failed to launch " + filename + ".exe! " + ex.Message);
                }
            })).Start();
            Helpers.ShowDebug("Launch " + filename + ".exe");
        }

        /// <summary>
        /// EnableRaisingEvents makes the exit event fire, but exiting processes need no handling.
        /// </summary>
        private void myProcess_Exited(object sender, EventArgs e)
        {
        }

        private void EndThisInstance()
        {
            try
            {
                Helpers.Log("Terminated.");
                RemoveHook();
                this.Close();
                // Close alone may not end the process, so the application is shut down explicitly.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Terminating this instance failed. " + ex.Message);
                Helpers.ShowDebug(ex.Message);
            }
        }

        // For multi-language
        private void ChangeToSelectedLanguage(string LanguageResourceName)
        {
            ResourceDictionary rd = new ResourceDictionary();
            try
            {
                rd.Source = new Uri("Language/" + LanguageResourceName + ".xaml", UriKind.Relative);
                // Slot 0 is cleared and the new dictionary is inserted ahead of it, which shifts
                // the cleared one to index 1. A missing language file throws before anything
                // changes, so the current resources remain.
                System.Windows.Application.Current.Resources.MergedDictionaries[0].Clear();
                System.Windows.Application.Current.Resources.MergedDictionaries.Insert(0, rd);
            }
            catch
            {
                // En_US when failed to found the language setting in multi lang class controller
            }
        }

        //set messagebox size for different screen size and scale
        private void SizeChange()
        {
            double ScreensWidth_raw = Screen.PrimaryScreen.Bounds.Width;
            double ScreensHeight_raw = Screen.PrimaryScreen.Bounds.Height;

            double ScreensWidth_app = SystemParameters.PrimaryScreenWidth;
            double ScreensHeight_app = SystemParameters.PrimaryScreenHeight;

            // Ratio of raw pixels to WPF units, which is 1.25 at 125% scaling.
            double scale_w = ScreensWidth_raw / ScreensWidth_app;
            double scale_h = ScreensHeight_raw / ScreensHeight_app;

            // Raw pixels cancel, leaving 658 × (WPF width / 1920). For example, 2560×1440 at 125%
            // gives 2048×1152 units, a width of about 701.9 and a height of about 376.5.
            this.Width = 658 * (ScreensWidth_raw / 1920) / scale_w;
            this.Height = 353 * (ScreensHeight_raw / 1080) / scale_h;
        }
#endregion
    }
}
