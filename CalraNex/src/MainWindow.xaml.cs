/*
 * Runs a hotfix update from start to finish with no user input. It reads the pending hotfix list,
 * downloads each item one after another into a per-item temp folder, checks its CRC, extracts it,
 * runs its setup program, records the outcome and then shuts the application down. The download
 * phase is a callback chain, StartDownload → client_DownloadFileCompleted →
 * ProcessAfterAnItemDownloadComplete → StartDownload for the next item, and it advances
 * m_iProcessingItemIndex. The install phase chains UnzipAndInstall → Unzip → Install →
 * StartInstallThread → InstallProcess_Exited → ProcessAfterInstallCompleted → UnzipAndInstall, and
 * it advances m_iInstallCompleteCounter. Both phases share the hotfix list, the temp folder paths
 * and one WebClient, and the install phase starts only after every download has been handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using GalleLix;
using General;
using Ionic.Zip;
using CalraNex;
using System.Globalization;
using System.IO;

namespace CalraNex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds HotfixLst_NeedToBeUpdated, the ordered list that both index counters point into;
        /// every step below reads the current item from it by index.
        /// </summary>
        private DataSet mDataSet;

        /// <summary>
        /// One client serves all downloads in sequence, and its DownloadFileCompleted handler
        /// drives the download chain, so only one download may be in flight at a time.
        /// </summary>
        private System.Net.WebClient m_webClient;
        private String m_sFullPathOfTempFolder_Root = "";                       // Windows temporary folder/PELRAVEL
        /// <summary>
        /// Reassigned by StartDownload for each item and later read by the CRC check and by the
        /// final DeleteFolder call, so it always refers to the most recently started item.
        /// </summary>
        private String m_sFullPathOftempFolder_CurrentDrv = "";                 // Windows temporary folder/PELRAVEL/Category
        /// <summary>
        /// Index of the item being downloaded; it moves past the end of the list when the download
        /// phase finishes.
        /// </summary>
        private int m_iProcessingItemIndex;
        /// <summary>
        /// Counts re-downloads of the current item after a CRC mismatch; it is reset to 0 before
        /// the next item starts.
        /// </summary>
        private int m_iRetryDownloadCounter;
        /// <summary>
        /// Index of the item being unzipped or installed, and also the value shown by the item
        /// progress bar.
        /// </summary>
        private int m_iInstallCompleteCounter;
        /// <summary>
        /// Set by the install thread to the setup process it creates, and read by
        /// InstallProcess_Exited to collect child processes.
        /// </summary>
        private Process InstallProcess
        {
            get;
            set;
        }

        private IntPtr InstallProcessHandle
        {
            get;
            set;
        }

        /// <summary>
        /// Sum of SizeInt over all pending items, passed to SysInfo.GetTempFolderPath so it can
        /// pick a temp location with enough room.
        /// </summary>
        private int m_iTotalSize;
        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { _isDownloading = value; }
        }
        private bool _isDownloading;
        /// <summary>
        /// Records per-version install results and error counts in the hotfix history.
        /// </summary>
        private Hotfix m_Hotfix;

        /// <summary>
        /// Processes spawned by the setup program. The exit handler waits for all of them before it
        /// treats an install as finished.
        /// </summary>
        public List<Process> ChildProc { get; set; }

        public MainWindow()
        {
            // Runs before InitializeComponent, so the selected language dictionary is already
            // merged when the window's markup loads.
            ChangeToSelectedLanguage(MultiLang.GetCurrentUILanguageResourceName());
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes the window to the primary screen before any work starts; the same sizing is
            // repeated whenever user preferences change.
            SizeChange();

            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            Helpers.Log("Hotfix Manager loaded.");
            m_Hotfix = new Hotfix();
            mDataSet = new DataSet();
            // Fills HotfixLst_NeedToBeUpdated; the list may come back null or empty, which the
            // check below handles.
            mDataSet.LoadNewHotfixFromFile();

            if (mDataSet.HotfixLst_NeedToBeUpdated != null && mDataSet.HotfixLst_NeedToBeUpdated.Count > 0)
            {
                Helpers.Log("Exists Hotfix in file.");
                m_iTotalSize = 0;
                // Totals the sizes, for example items of 10 and 25 give m_iTotalSize 35, so the
                // free-space check covers every download at once.
                foreach (Driver hotfix in mDataSet.HotfixLst_NeedToBeUpdated)
                {
                    m_iTotalSize += hotfix.SizeInt;
                }
                StartProgress();
                // Returns here so the EndThisInstance below runs only when there is nothing to
                // install.
                return;
            }
            else
            {
                Helpers.Log("No hotfix in file.");
            }

            EndThisInstance();
        }

        void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // Recomputes layout when display or taskbar settings change so the window keeps
            // covering the screen.
            SizeChange();
        }

        private void SetCurrentStatusAndSaveUpdateProgress(Driver CurrDrv, Driver.ProcessStatus currStatus)
        {
            // Changes only the in-memory status; nothing is written to disk here despite the
            // method name.
            CurrDrv.CurrentStatus = currStatus;
        }

        private void SetInstallStatusWhenError(Driver driver, Driver.ProcessStatus currentStatus)
        {
            // Marks the item as failed for display and also sets its process status; the history
            // record is updated separately by IncreaseErrorCountAndSetStatus.
            driver.InstallStatus = "Failed";
            SetCurrentStatusAndSaveUpdateProgress(driver, currentStatus);
        }

        public void StartProgress()
        {

            Helpers.Log("Start process updating hotfix");

            // Returns without doing anything on an empty or null list; Window_Loaded already
            // checks this before calling.
            if (mDataSet.HotfixLst_NeedToBeUpdated != null && mDataSet.HotfixLst_NeedToBeUpdated.Count > 0)
            {
                m_iInstallCompleteCounter = 0;

                // The bar counts items, not bytes, so with 4 hotfixes it reaches 4 when the last
                // install finishes.
                progressbar_item.Maximum = mDataSet.HotfixLst_NeedToBeUpdated.Count;
                progressbar_item.Value = m_iInstallCompleteCounter;

                m_sFullPathOfTempFolder_Root = SysInfo.GetTempFolderPath(m_iTotalSize);             // Windows temporary folder/PELRAVEL
                // An empty path means no drive had room for m_iTotalSize, so the run ends before
                // any download starts.
                if (String.IsNullOrEmpty(m_sFullPathOfTempFolder_Root))
                {
                    Helpers.Log("Hard-drive does not have enough space.");
                    EndThisInstance();
                    return;
                }

                m_iProcessingItemIndex = 0;
                m_webClient = new System.Net.WebClient();
                // Subscribed once; this handler runs after every download, including re-downloads
                // and later items.
                m_webClient.DownloadFileCompleted += client_DownloadFileCompleted;

                // Routes downloads through the system proxy with the current user's default
                // network credentials.
                System.Net.IWebProxy proxy = System.Net.WebRequest.GetSystemWebProxy();
                proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                m_webClient.Proxy = proxy;

                // Starts the chain with item 0; each later item is started from the completion
                // path.
                StartDownload(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex]);

            }
        }

        private void StartDownload(Driver CurrDrv)
        {
            Helpers.Log("Start to download hotfix \"" + CurrDrv.DisplayVersion + "\"");

            // Windows temporary folder/PELRAVEL/Category
            m_sFullPathOftempFolder_CurrentDrv = FileProcess.CombinePath(m_sFullPathOfTempFolder_Root, CurrDrv.Name);

            String sFullPathFile_ExistFile = FileProcess.CombinePath(m_sFullPathOftempFolder_CurrentDrv, CurrDrv.File);
            // A non-empty file already on disk is treated as downloaded, but it still goes through
            // the CRC check in ProcessAfterInstallCompleted's download counterpart, so a bad copy
            // is deleted and fetched again.
            if (System.IO.Directory.Exists(m_sFullPathOftempFolder_CurrentDrv) && System.IO.File.Exists(sFullPathFile_ExistFile) && (new System.IO.FileInfo(sFullPathFile_ExistFile).Length > 0))
            {
                Helpers.Log("Already exists hotfix file '" + CurrDrv.File + "' in temp folder.");
                ProcessAfterAnItemDownloadComplete();
                return;
            }

            // Creates the folder only when it is missing; CreateTempFolder returns an empty string
            // on failure, which ends the run below.
            if (!System.IO.Directory.Exists(m_sFullPathOftempFolder_CurrentDrv))
            {
                m_sFullPathOftempFolder_CurrentDrv = FileProcess.CreateTempFolder(CurrDrv, m_sFullPathOfTempFolder_Root);
            }

            if (!String.IsNullOrEmpty(m_sFullPathOftempFolder_CurrentDrv))         // Create folder success
            {
                try
                {
                    SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Downloading);
                    IsDownloading = true;
                    Helpers.Log("Downloading hotfix " + CurrDrv.DisplayVersion);
                    // The call returns at once and the result arrives in
                    // client_DownloadFileCompleted. Only errors thrown while starting the
                    // download, such as a malformed link, are caught here.
                    m_webClient.DownloadFileAsync(new Uri(CurrDrv.Link), FileProcess.CombinePath(m_sFullPathOftempFolder_CurrentDrv, CurrDrv.File));
                }
                catch (System.Net.WebException ex)
                {
                    Helpers.Log("[ERROR]: Failed to download hotfix. " + ex.Message);
                    Helpers.ShowDebug(ex.Message);
                    SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Downloadfailed);
                    IncreaseErrorCountAndSetStatus(CurrDrv);
                    // A failure to start any single download stops the whole run, so later items
                    // are not attempted.
                    EndThisInstance();
                }
                catch (Exception ex)
                {
                    Helpers.Log("[ERROR]: Failed to download hotfix. " + ex.Message);
                    Helpers.ShowDebug(ex.Message);
                    SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Downloadfailed);
                    IncreaseErrorCountAndSetStatus(CurrDrv);
                    EndThisInstance();
                }
            }
            else
            {
                EndThisInstance();
            }
        }

        private void IncreaseErrorCountAndSetStatus(Driver CurrDrv)
        {
            // Updates the hotfix history by DisplayVersion: one more error, and the status set to
            // Failed.
            m_Hotfix.IncreaseErrorCount(CurrDrv.DisplayVersion);
            m_Hotfix.SetInstallStatus(CurrDrv.DisplayVersion, (int)HotfixHistory.Status.Failed);
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) 
        {
            // A cancelled download resets the item status and disposes the client, but does not
            // end the application or move to the next item.
            if (e.Cancelled)
            {
                Helpers.Log("User canceled downloading.");
                SetCurrentStatusAndSaveUpdateProgress(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex], Driver.ProcessStatus.Undefined);
                m_webClient.Dispose();
                return;
            }

            if (e.Error != null)
            {
                // The server host name is replaced in the error text before it is logged or shown.
                Helpers.Log("Failed to download hotfix. " + e.Error.Message.Replace("updates.vendor.example", "update server"));
                Helpers.ShowDebug(e.Error.Message.Replace("updates.vendor.example", "update server"));
                SetCurrentStatusAndSaveUpdateProgress(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex], Driver.ProcessStatus.Downloadfailed);
                IncreaseErrorCountAndSetStatus(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex]);
                m_webClient.Dispose();
                // Any download error stops the whole run; items after the failed one are left
                // unprocessed.
                EndThisInstance();
                return;
            }
            Helpers.Log("Download complete.");
            ProcessAfterAnItemDownloadComplete();
        }

        private void ProcessAfterAnItemDownloadComplete()
        {
            Helpers.Log("Process after a hotfix download complete");
            // Marks the item Downloaded first. If the retries run out below, that status is
            // overwritten with Downloadfailed, and Unzip will then skip extraction for it.
            SetCurrentStatusAndSaveUpdateProgress(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex], Driver.ProcessStatus.Downloaded);

            // The CRC is checked only when the item supplies one; an empty Crc value accepts the
            // file as it is.
            if (!String.IsNullOrEmpty(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex].Crc) && !FileProcess.IsCrc32Match(FileProcess.CombinePath(m_sFullPathOftempFolder_CurrentDrv, mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex].File), mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex].Crc))
            {
                try
                {
                    Helpers.Log("CRC is not match, delete temp folder.");
                    // Deletes the bad file so that StartDownload's existing-file shortcut does not
                    // pick it up again on retry.
                    System.IO.File.Delete(FileProcess.CombinePath(m_sFullPathOftempFolder_CurrentDrv, mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex].File));
                }
                catch (Exception ex)
                {
                    Helpers.Log("[ERROR]: " + ex.Message);
                    IncreaseErrorCountAndSetStatus(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex]);
                }

                // Allows three re-downloads after the first attempt: the counter goes 0→1, 1→2,
                // 2→3, and at 3 the item is marked Downloadfailed.
                if (m_iRetryDownloadCounter < 3)
                {
                    Helpers.Log("Retry to download again.");
                    m_iRetryDownloadCounter++;
                    StartDownload(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex]);
                    // Returns so the index does not advance while the same item is being fetched
                    // again.
                    return;
                }
                else
                {
                    SetInstallStatusWhenError(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex], Driver.ProcessStatus.Downloadfailed);
                }
            }

            // Check if it`s still exist index o
            IsDownloading = false;
            m_iRetryDownloadCounter = 0;
            // Moves to the next item whether the current one succeeded or ran out of retries.
            m_iProcessingItemIndex++;
            if (m_iProcessingItemIndex >= mDataSet.HotfixLst_NeedToBeUpdated.Count)
            {
                Helpers.Log("No new hotfix waiting for download.");
                m_webClient.Dispose();

                // Must be 0 before UnzipAndInstall, which uses 0 both as the first index and as
                // the signal to reset the per-item UI flags.
                m_iInstallCompleteCounter = 0;              // reset this counter

                // Install starts only after every item has been downloaded or given up on.
                UnzipAndInstall();
            }
            else
            {
                Helpers.Log("Download next hotfix.");
                StartDownload(mDataSet.HotfixLst_NeedToBeUpdated[m_iProcessingItemIndex]);
            }
        }

        private void UnzipAndInstall()
        {
            if (mDataSet.HotfixLst_NeedToBeUpdated.Count > 0)
            {
                // Only on the first install step, so the flags are cleared once for the whole list
                // and not before every item.
                if (m_iInstallCompleteCounter == 0)
                {
                    foreach (Driver item in mDataSet.HotfixLst_NeedToBeUpdated)
                    {    // important for UI update
                        item.IsDownloadCompleted = false;
                        item.IsDownloading = false;
                        item.IsVisibleCheckBox = false;
                    }
                }

                Helpers.Log("Start to unzip and install.");
                // When Unzip fails it has already called ProcessAfterInstallCompleted(false),
                // which advances to the next item, so Install is skipped here.
                if (Unzip(mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter], m_sFullPathOfTempFolder_Root))
                {
                    Install(mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter], m_sFullPathOfTempFolder_Root);
                }
            }
        }

        private bool Unzip(Driver driver, String fullPathOfTempFolder_Root)
        {
            try
            {
                Helpers.Log("Unzipping " + driver.DisplayVersion);
                // Only items in Downloaded state are extracted. Any other state, such as
                // Downloadfailed after the retries, goes straight to the Unziperror path below.
                if (driver.CurrentStatus == Driver.ProcessStatus.Downloaded)
                {
                    SetCurrentStatusAndSaveUpdateProgress(driver, Driver.ProcessStatus.Unzipping);

                    String sFullPath_CurrDrvTempFolder = FileProcess.CombinePath(fullPathOfTempFolder_Root, driver.Name);        // Windows temporary folder/PELRAVEL/Category
                    if (Directory.Exists(sFullPath_CurrDrvTempFolder))
                    {
                        // Takes the archive name from the text after the last '/' of the link, so
                        // a link ending "x/y/file.zip" gives "file.zip".
                        string sFilename = driver.Link.Remove(0, driver.Link.LastIndexOf('/') + 1);
                        String sFullPathFile_ToBeUnzipped = FileProcess.CombinePath(sFullPath_CurrDrvTempFolder, sFilename);                 //Windows temporary folder/PELRAVEL/Category/XXXXX.exe, Windows temporary folder/PELRAVEL/Category/XXXXX
                        if (File.Exists(sFullPathFile_ToBeUnzipped))
                        {
                            String sUnzipPath = sFullPath_CurrDrvTempFolder;           // Windows temporary folder/PELRAVEL/Category
                            try
                            {
                                using (ZipFile zip = ZipFile.Read(sFullPathFile_ToBeUnzipped))
                                {
                                    // Extracts into the item's own folder next to the archive and
                                    // overwrites files left from an earlier run.
                                    zip.ExtractAll(sUnzipPath, ExtractExistingFileAction.OverwriteSilently);
                                }
                                SetCurrentStatusAndSaveUpdateProgress(driver, Driver.ProcessStatus.Unzipped);
                                Helpers.Log("Succeeded to unzip " + driver.DisplayVersion);
                                // This is the only success exit; every failure falls through to
                                // the cleanup below.
                                return true;
                            }
                            catch (ZipException ex)
                            {
                                Helpers.Log("[ERROR]: Failed to unzip. " + ex.Message);
                                Helpers.ShowDebug(ex.Message);
                            }
                            catch (Exception ex)
                            {
                                Helpers.Log("[ERROR]: Failed to unzip. " + ex.Message);
                                Helpers.ShowDebug(ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to unzip. " + ex.Message);
                Helpers.ShowDebug(ex.Message);
            }

            SetCurrentStatusAndSaveUpdateProgress(driver, Driver.ProcessStatus.Unziperror);

            // clear file
            try
            {
                Helpers.Log("Failed to unzip, delete temp folder.");
                // Deletes the downloaded file named by driver.File so a later run cannot reuse it;
                // a failed delete is only logged.
                System.IO.File.Delete(FileProcess.CombinePath(FileProcess.CombinePath(fullPathOfTempFolder_Root, driver.Name), driver.File));
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: " + ex.Message);
            }

            // Records this item as failed and moves the install chain on to the next item.
            ProcessAfterInstallCompleted(false);
            return false;
        }

        private void Install(Driver driver, String fullPathOfTempFolder_Root)
        {
            Helpers.Log("Start to install " + driver.DisplayVersion);
            // Unzip sets Unzipped just before this is called, so the branch is taken in the normal
            // flow.
            if (driver.CurrentStatus == Driver.ProcessStatus.Unzipped)
            {
                String sFullPath_CurrDrvTempFolder = FileProcess.CombinePath(fullPathOfTempFolder_Root, driver.Name);
                string sExecWorkingDirectory = sFullPath_CurrDrvTempFolder;

                // Used when Siparam is empty or names no .exe or .bat file.
                string sExecFilename = "setup.exe";
                string sExecArgument = String.IsNullOrEmpty(driver.Siparam) ? "" : driver.Siparam;

                // Siparam may hold a program path plus its arguments. For example,
                // "Driver\Install\ProSetup.exe -q" splits into the file
                // "Driver\Install\ProSetup.exe" and the arguments " -q", while "-s" keeps
                // setup.exe and uses "-s" as the arguments.
                if (!String.IsNullOrEmpty(sExecArgument))
                {
                    //Check SetupToRun contain "exe" or "bat"
                    if (sExecArgument.ToLower().Contains(".exe"))
                    {
                        //Change setup file
                        sExecFilename = sExecArgument.Substring(0, sExecArgument.ToLower().IndexOf(".exe") + 4);

                        //Add new Arg
                        sExecArgument = sExecArgument.Substring(sExecArgument.ToLower().IndexOf(".exe") + 4);
                    }
                    else if (sExecArgument.ToLower().Contains(".bat"))
                    {
                        // Same split as for .exe, using the first ".bat" found in the text.
                        sExecFilename = sExecArgument.Substring(0, sExecArgument.ToLower().IndexOf(".bat") + 4);
                        sExecArgument = sExecArgument.Substring(sExecArgument.ToLower().IndexOf(".bat") + 4);
                    }
                }

                // A relative folder in the program name moves the search folder and working
                // directory down into it. For example, "Driver\Install\ProSetup.exe" searches
                // "<item folder>\Driver\Install\" for "ProSetup.exe".
                if (sExecFilename.Contains(Path.DirectorySeparatorChar))
                {
                    // SetupToRun contain ex: Cougar_point_QHZ77\Install\ProSetupI.exe -q
                    sFullPath_CurrDrvTempFolder = Path.Combine(sFullPath_CurrDrvTempFolder, sExecFilename.Substring(0, sExecFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1));      // Windows temporary folder/PELRAVEL/Category/XXXX
                    sExecWorkingDirectory = sFullPath_CurrDrvTempFolder;
                    sExecFilename = sExecFilename.Substring(sExecFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                }

                bool isTargetExist = false;
                try
                {
                    if (Directory.Exists(sFullPath_CurrDrvTempFolder))
                    {
                        // Looks for the program first in the folder itself, without recursion.
                        string[] files = Directory.GetFiles(sFullPath_CurrDrvTempFolder, sExecFilename, SearchOption.TopDirectoryOnly);
                        if (files != null && files.Length > 0)
                        {
                            isTargetExist = true;
                        }
                        if (!isTargetExist)
                        {
                            string[] dirs = Directory.GetDirectories(sFullPath_CurrDrvTempFolder);
                            // Then checks each direct subfolder; the loop does not stop at a
                            // match, so when several subfolders contain the program, the last one
                            // listed becomes the working directory.
                            for (int i = 0; i < dirs.Length; i++)
                            {
                                string[] subDirFiles = Directory.GetFiles(dirs[i], sExecFilename, SearchOption.TopDirectoryOnly);
                                if (subDirFiles != null && subDirFiles.Length > 0)
                                {
                                    sExecWorkingDirectory = dirs[i];
                                    isTargetExist = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Log("[ERROR]: Failed to locate setup file. " + ex.Message);
                    Helpers.ShowDebug(ex.Message);
                    this.SetInstallStatusWhenError(driver, Driver.ProcessStatus.Launcherror);
                    ProcessAfterInstallCompleted(false);
                    return;
                }

                if (isTargetExist)
                {
                    // The program is launched on a separate thread, so this method returns before
                    // the install finishes; the chain continues from the exit handler.
                    StartInstallThread(driver, sExecWorkingDirectory, sExecFilename, sExecArgument);
                }
                else
                {
                    Helpers.Log("Failed to locate setup file.");
                    // A missing program is recorded as a failure, and the chain moves on to the
                    // next item.
                    ProcessAfterInstallCompleted(false);
                }
            }
        }

        private void StartInstallThread(Driver driver, string execWorkingDirectory, string execFilename, string execArgu)
        {
            Helpers.Log("Start installation thread.");
            Thread installThread = new Thread(() =>
            {
                try
                {
                    SetCurrentStatusAndSaveUpdateProgress(driver, Driver.ProcessStatus.Installing);
                    // Stores the process in InstallProcess so the exit handler can collect its
                    // child processes.
                    Process installProcess = InstallProcess = new Process();
                    installProcess.StartInfo.WorkingDirectory = execWorkingDirectory;
                    installProcess.StartInfo.FileName = Path.Combine(execWorkingDirectory, execFilename);
                    installProcess.StartInfo.UseShellExecute = false;
                    installProcess.StartInfo.RedirectStandardOutput = false;
                    installProcess.StartInfo.Arguments = execArgu;
                    // Needed for the Exited event to be raised when the setup program ends.
                    installProcess.EnableRaisingEvents = true;
                    installProcess.Exited += new EventHandler(InstallProcess_Exited);
                    installProcess.Start();
                    // Captures the processes the setup program has spawned at this moment, so the
                    // exit handler can wait for them as well.
                    ChildProc = installProcess.GetChildProcesses();
                }
                catch (Exception ex)
                {
                    Helpers.Log("[ERROR]: Failed to launch Hotfix '" + driver.DisplayVersion + "' , error message: " + ex.Message);
                    Helpers.ShowDebug("Failed to launch Hotfix! " + ex.Message);
                    this.SetInstallStatusWhenError(driver, Driver.ProcessStatus.Launcherror);
                    // Calls the exit handler directly so the install chain continues even when the
                    // program never started.
                    InstallProcess_Exited(null, null);
                }
            });

            installThread.Start();
            
            Helpers.ShowDebug("Installing : " + driver.DisplayVersion);
        }

        private void InstallProcess_Exited(object sender, EventArgs e)
        {
            if (InstallProcess != null)
            {
                // Collects child processes again if none were captured right after launch.
                if (ChildProc == null || (ChildProc != null && ChildProc.Count == 0))
                {
                    ChildProc = InstallProcess.GetChildProcesses();
                }
            }            

            if (ChildProc != null && ChildProc.Count > 0)
            {
                // Spins on the current thread until every captured child process reports
                // HasExited, so installers that hand off to a child process count as finished only
                // when that child ends.
                while (!ChildProc.All(x => x.HasExited) )
                {   
                }                
            }
            // The Exited event and the launch-failure path run off the UI thread, so the handler
            // re-posts itself to the dispatcher. On that second pass the children have already
            // exited and the result is processed on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new EventHandler(InstallProcess_Exited), sender, e);
            }
            else
            {
                ProcessAfterInstallCompleted(true);
            }

        }

        private void ProcessAfterInstallCompleted(bool isInstallCompleted)
        {
            Helpers.Log("Process after hotfix installation finished.");

            // Stamps the current UTC date as a four-digit year, two-digit month and two-digit day
            // joined by dots, formatted with the en-us culture so the separators do not depend on
            // the user's locale.
            mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].InstallDate = DateTime.UtcNow.ToString("yyyy.MM.dd", new CultureInfo("en-us"));

            if (isInstallCompleted)
            {
                mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].InstallStatus = "Succeeded";
                mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].CurrentStatus = Driver.ProcessStatus.InstallationSucceeded;

                m_Hotfix.SetInstallStatus(mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].DisplayVersion, (int)HotfixHistory.Status.Succeed);
            }
            else
            {
                mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].InstallStatus = "Failed";
                // Keeps Unziperror so extraction failures stay distinct; every other failure is
                // recorded as Launcherror.
                if (mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].CurrentStatus != Driver.ProcessStatus.Unziperror)
                {
                    mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].CurrentStatus = Driver.ProcessStatus.Launcherror;
                }

                IncreaseErrorCountAndSetStatus(mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter]);
            }

            // The reboot flag is compared as text, ignoring case.
            if (mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].reboot.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                if (GetWindow(this) == null)
                {
                    return;
                }

                mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter].IsDownloadCompleted = true;
                MessageBoxWindow msgbox = new MessageBoxWindow() { Top = this.Top, Left = this.Left };
                // Reads the prompt text from merged dictionary 0, where ChangeToSelectedLanguage
                // placed the selected language.
                msgbox.ShowMessageBox("", Application.Current.Resources.MergedDictionaries[0]["Hotfix_RestartComputer"].ToString(), GalleLix.MainWindow.MessageType.OkAndLater, true);
                msgbox.ShowDialog();

                if (msgbox.messageReturnType == GalleLix.MainWindow.MessageReturnType.Ok)
                {
                    Helpers.Log("Rebooting");
                    // Restarts immediately and forces running applications to close. The method
                    // returns before the counter advances, so the remaining items are not
                    // processed and the list is not cleared or saved on this path.
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = "shutdown.exe",
                        Arguments = "-r -f -t 0",
                        CreateNoWindow = true
                    });
                    return;
                }
            }

            // Choosing "later", or a hotfix that needs no reboot, continues with the next item.
            m_iInstallCompleteCounter++;
            progressbar_item.Value = m_iInstallCompleteCounter;

            if (m_iInstallCompleteCounter >= mDataSet.HotfixLst_NeedToBeUpdated.Count)            // No waiting for install files
            {
                // Passes the last processed item, the temp root and the current item folder to
                // FileProcess.DeleteFolder for cleanup.
                FileProcess.DeleteFolder(mDataSet.HotfixLst_NeedToBeUpdated[m_iInstallCompleteCounter - 1], m_sFullPathOfTempFolder_Root, m_sFullPathOftempFolder_CurrentDrv);

                mDataSet.HotfixLst_NeedToBeUpdated.Clear();

                // Writes the now empty list through SaveNewHotfixToFile once every item has been
                // handled, whatever each outcome was.
                mDataSet.SaveNewHotfixToFile(mDataSet.HotfixLst_NeedToBeUpdated.ToList());

                Helpers.Log("All hotfix installed.");

                EndThisInstance();
            }
            else
            {
                Helpers.Log("Unzip and install next hotfix.");
                // Re-enters the chain for the next index; m_iInstallCompleteCounter is non-zero
                // here, so the UI flags are not reset again.
                UnzipAndInstall();
            }

        }

        private void ChangeToSelectedLanguage(String LanguageResourceName)
        {
            ResourceDictionary selectedDictionary = new ResourceDictionary();

            try
            {
                // Builds a relative resource path such as "Language/<name>.xaml" from the resource
                // name.
                selectedDictionary.Source = new Uri("Language/" + LanguageResourceName + ".xaml", UriKind.Relative);
                // Replaces the dictionary at index 0, the slot the rest of the window reads
                // strings from. Any failure is ignored, and the existing strings stay in use.
                Application.Current.Resources.MergedDictionaries[0].Clear();
                Application.Current.Resources.MergedDictionaries.Insert(0, selectedDictionary);

            }
            catch
            {
               
            }
        }

        private void SizeChange()
        {
            Top = Left = 0;
            // Screen.Bounds gives physical pixels, while SystemParameters gives device-independent
            // units, so their ratio below is the display scale factor.
            double width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double screenwidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double screenheight = System.Windows.SystemParameters.PrimaryScreenHeight;
            double actualheight = System.Windows.SystemParameters.WorkArea.Height;

            if (actualheight != screenheight)// if taskbar visible
            {
                // Pads the bottom by the taskbar height. For example, a 1080 screen with a 1040
                // work area gives a 40 bottom margin, which keeps the content off the taskbar.
                MainViewbox.Margin = new Thickness(0, 0, 40, screenheight - actualheight);
            }

            double ScaleWidth = width / screenwidth;//award for auto fit systemparameter width(low resoulution)
            double ScaleHeight = height / screenheight;//award for auto fit systemparameter height(low resoulution)

            // Scales a 310×190 content area designed for 1920×1080 to the current screen and DPI.
            // At 1920 physical and 1280 logical width the scale is 1.5, so the width becomes 310 ×
            // 1 / 1.5 ≈ 207 units.
            double mainformwidth = 310 * (width / 1920) / ScaleWidth;
            double mainformheight = 190 * (height / 1080) / ScaleHeight;

            MainViewbox.Width = mainformwidth;
            MainViewbox.Height = mainformheight;
            // The window itself covers the whole primary screen from its top-left corner, and only
            // the viewbox holds visible content.
            this.Width = screenwidth;
            this.Height = screenheight;
            this.Visibility = Visibility.Visible;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
           
        }

        private void EndThisInstance()
        {

            try
            {
                // Closes the window and then shuts the application down, so any remaining work in
                // the chains stops here; errors while closing are only logged.
                Helpers.Log("Terminated.");
                this.Close();
                Application.Current.Shutdown();                         // for Install program, memory still > 15 mb when install program finish, so force shutdown.
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Terminating this instance failed. " + ex.Message);
                Helpers.ShowDebug(ex.Message);
            }
        }
    }
}
