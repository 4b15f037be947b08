/*
 * Runs as an updater that accepts only one command-line argument string, allows a single instance
 * through a named mutex, waits for internet access, then finds the newest update package on the
 * server, reads its description file and, if that version beats the installed one, opens
 * MainDialog. The constructor only sets up the connectivity timer; Timer_CheckInternet_Tick builds
 * the window and calls Window_Loaded, which fills the static UPGRADE_FILE, MESSAGE, Hotfix and
 * HTTP holders before CheckUpgrade reads UPGRADE_FILE. Registry values NewVer, LoopRestart and
 * Version under one key carry state between runs. Every path through Window_Loaded ends by
 * deleting the temp folder and exiting the process.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Management;
using TelteVan.Class;

using System.Xml;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;

namespace TelteVan
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window {

        /// <summary>
        /// Polls connectivity; it starts at 100 ms and is stretched to five minutes after the first
        /// failed check.
        /// </summary>
        System.Windows.Forms.Timer Timer_CheckInternet;
        /// <summary>
        /// Counts failed checks after the first one; once it has reached 3, the next failure ends
        /// the process.
        /// </summary>
        int int_CheckInternet = 0;

        /// <summary>
        /// Used in the registry path, the mutex name, the temp folder name and the command-line
        /// match, so a change here affects all four at once.
        /// </summary>
        string str_ApName = "Help Desk";//Important! Can't Modify
        string str_CallTrueColor = "True Color";
        /// <summary>
        /// Server packages are named as this prefix, a four-digit number and ".zip"; Window_Loaded
        /// builds the numbers with i.ToString("0000").
        /// </summary>
        string filenamePrefixInServer = "PELRAVELHelpDesk_update_";
        /// <summary>
        /// Held in a field so the single-instance mutex stays owned for the whole lifetime of the
        /// process.
        /// </summary>
        Mutex m_AppActivityMutex;

        public MainWindow() {
            // Arguments after the executable path are joined with single spaces, so one quoted
            // argument and several unquoted words give the same string; with no arguments the
            // process exits at once.
            string[] strArgs = Environment.GetCommandLineArgs();

            if (strArgs.Length < 2) {
                System.Environment.Exit(0);
            } else {

                string strAppName = "";
                for (int i = 1; i < strArgs.Length; i++) {
                    
                    strAppName += strArgs[i] + " ";
                }

                // remove Last Char
                strAppName = strAppName.Remove(strAppName.Length - 1, 1);
                // The str_CallTrueColor call shows a toast and then, failing the next test, exits
                // like any other argument that is not str_ApName.
                if (strAppName == str_CallTrueColor)
                    CallTrueColorUpdateFinish_ByToast();
                //只接受「help desk」參數呼叫;PELRAVEL Help Desk Update 2.1 -> Args: Help Desk
                if (strAppName != str_ApName) 
                    System.Environment.Exit(0);
                
                
            }

            //防止重複啟動MSI Help Desk Updater.exe
            bool createdNew = false;
            // Owning the mutex at creation means a second copy gets createdNew false and exits;
            // the Local\ prefix limits the name to the current session.
            m_AppActivityMutex = new Mutex(true, @"Local\" + str_ApName + "_Updater", out createdNew);
            if (createdNew == false) {
                System.Environment.Exit(0);
            }



            //Internet Checking
            Timer_CheckInternet = new System.Windows.Forms.Timer();
            Timer_CheckInternet.Interval = 100;//0.1秒執行一次
            Timer_CheckInternet.Tick += new EventHandler(Timer_CheckInternet_Tick);
            Timer_CheckInternet.Enabled = true;


        }//End of Public MainWindow

        /// <summary>
        /// Offline trace: the first tick only stretches the interval to 300000 ms; later offline
        /// ticks raise the counter 0→1→2→3, and the fifth tick, with the counter at 3, exits, about
        /// twenty minutes after start.
        /// </summary>
        private void Timer_CheckInternet_Tick(object sender, EventArgs e) {
            if (cfunction.IsConnectedToInternet() == false) {
                if (int_CheckInternet <= 2) {
                    if (Timer_CheckInternet.Interval < 1000) {
                        Timer_CheckInternet.Interval = 300000;//300秒重新嘗試連線
                    } else {
                        int_CheckInternet++;
                    }
                } else {
                    Timer_CheckInternet.Enabled = false;
                    Timer_CheckInternet.Dispose();
                    System.Environment.Exit(0);
                }
            } else {
                // The timer is disposed on the first online tick, so everything below runs only
                // once per process.
                Timer_CheckInternet.Enabled = false;
                Timer_CheckInternet.Dispose();
                // If this probe file exists on the server, NewVer is reset to "0" so a later run
                // scans package numbers from 0, and this run exits.
                if (FileProcess.CheckToFile(AllFilePath.Http + "AlexTest.zip", false) == true) {
                    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_ApName, "NewVer", "0", RegistryValueKind.String);
                    System.Environment.Exit(0);
                }
                // Registered before InitializeComponent so assemblies embedded as resources can be
                // found when the window and later code load them.
                System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);   

                // A missing value counts as 0; the first three runs that get online only raise it
                // to 1, 2 and 3 and exit, and from the fourth run on the stored 3 lets the update
                // go ahead without further writes.
                int int_LoopRestart = 0;
                if (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_ApName, "LoopRestart", null) != null)
                    int_LoopRestart = Convert.ToInt32(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_ApName, "LoopRestart", "0").ToString());
                if (int_LoopRestart < 3) {
                    int_LoopRestart++;
                    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_ApName, "LoopRestart", int_LoopRestart, RegistryValueKind.String);
                    System.Environment.Exit(0);
                }
                // Window_Loaded is called directly here, not through the Loaded event, right after
                // the XAML is built.
                InitializeComponent();
                Window_Loaded();
            }
        }//End of Timer_CheckInternet_Tick

        /// <summary>
		/// 當視窗載入後
		/// </summary>
        private void Window_Loaded() {
            // Stays empty when the first probed package is missing; the download and file checks
            // below then work with the bare temp folder path plus a backslash.
            string strZipFileName = "";
            try {
                FileProcess.CreateFolder(AllFilePath.TempFolderPath(str_ApName));

                int int_NewUpdateVersion = 1;
                // GetValue returns null only when the key itself is missing and the "1" default
                // when only the value is missing, so scanning starts at 1 in either case.
                if (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_ApName, "NewVer", "1") != null)
                    int_NewUpdateVersion = Convert.ToInt32(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_ApName, "NewVer", "1").ToString());

                // Example: NewVer 5 with packages 0005 and 0006 on the server and 0007 missing
                // picks 0006; the 2-second wait follows the first miss.
                for (int i = int_NewUpdateVersion; i < 9999; i++) {//從最新下載機種開始抓,1-9999
                    string fileNameInServer = filenamePrefixInServer + i.ToString("0000") + ".zip";
                    if (FileProcess.CheckToFile(AllFilePath.Http + fileNameInServer, true) == false){
                        //等待2秒,有可能更新過於頻繁而檔案服務器同步處理的速度太慢,導致抓到的檔案不是最新
                        Thread.Sleep(2000);
                        break;
                    }
                    strZipFileName = fileNameInServer;
                }

                // Writes back the starting number, not the one found, and as a DWORD since an int
                // is passed; reading it back still works through ToString.
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_ApName, "NewVer", int_NewUpdateVersion);

                //不須重複下載
                if (File.Exists(AllFilePath.TempFolderPath(str_ApName) + "\\" + strZipFileName.Replace("zip", "xml")) == false) {
                    Thread.Sleep(2000);
                    HttpDownloadFile fileDownLoad = new HttpDownloadFile();
                    fileDownLoad.DownloadToFile(AllFilePath.Http + strZipFileName, AllFilePath.TempFolderPath(str_ApName) + "\\" + strZipFileName);
                    //檢查下載存不存在
                    if (File.Exists(AllFilePath.TempFolderPath(str_ApName) + "\\" + strZipFileName) == true) {
                        FileProcess.Unzip(AllFilePath.TempFolderPath(str_ApName) + "\\" + strZipFileName, AllFilePath.TempFolderPath(str_ApName));
                    } else {
                        FileProcess.DeleteFolder(AllFilePath.TempFolderPath(str_ApName));
                        System.Environment.Exit(0);
                    }                    
                }

                // Replace swaps every "zip" in the name, turning the package name into the name of
                // its .xml description file, which is expected to come out of the archive.
                strZipFileName = strZipFileName.Replace("zip", "xml");
                if (File.Exists(AllFilePath.TempFolderPath(str_ApName) + "\\" + strZipFileName) == true) {
                    // The description is read as INI-style text: a header line selects the
                    // section, and key=value lines go into the static holder for that section.
                    // Lines before any header count as [UPGRADE_FILE] because section starts at 0.
                    int section = 0;
                    StreamReader file = new StreamReader(AllFilePath.TempFolderPath(str_ApName) + "\\" + strZipFileName);
                    while (file.Peek() >= 0) {
                        string linestring = file.ReadLine();
                        string key = linestring.Split('=')[0].Trim();
                        // Headers are matched after splitting at '=' and trimming; continue moves
                        // to the next line, both here and inside the nested switches.
                        switch (key) {
                            case "[UPGRADE_FILE]":
                                section = 0;
                                continue;
                            case "[MESSAGE]":
                                section = 1;
                                continue;
                            case "[Hotfix]":
                                section = 2;
                                continue;
                            case "[HTTP]":
                                section = 3;
                                continue;
                            default:
                                if (section == 0) {
                                    key = linestring.Split('=')[0].Trim();
                                    switch (key) {
                                        case "Name":
                                            // Splitting into at most two parts keeps any '='
                                            // inside the value; a known key with no '=' makes the
                                            // index throw, which the outer catch turns into
                                            // cleanup and exit.
                                            UPGRADE_FILE.Name = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Version":
                                            UPGRADE_FILE.Version = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Level":
                                            UPGRADE_FILE.Level = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Model":
                                            UPGRADE_FILE.Model = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        default:
                                            continue;

                                    }
                                } else if (section == 1){
                                    key = linestring.Split('=')[0].Trim();
                                    switch (key) {
                                        case "Content":
                                                MESSAGE.Content = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Version":
                                            MESSAGE.Version = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
										case "Repeat":
												MESSAGE.Repeat = linestring.Split(new[] { '=' }, 2)[1].Trim();
											continue;
                                        case "Model":
                                            MESSAGE.Model = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        default:
                                            continue;

                                    }
                                } else if (section == 2) {
                                    key = linestring.Split('=')[0].Trim();
                                    switch (key) {
                                        case "Download":
                                            Hotfix.Download = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Version":
                                            Hotfix.Version = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Filename":
                                            Hotfix.Filename = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Model":
                                            Hotfix.Model = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        default:
                                            continue;

                                    }
                                } else if (section == 3) {
                                    key = linestring.Split('=')[0].Trim();
                                    switch (key) {
                                        case "Address":
                                            HTTP.Address = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Version":
                                            HTTP.Version = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        case "Model":
                                            HTTP.Model = linestring.Split(new[] { '=' }, 2)[1].Trim();
                                            continue;
                                        default:
                                            continue;

                                    }
                                }

                                break;
                        }

                    }
                    // CheckUpgrade runs only when the description file exists; it blocks while the
                    // modal dialog is open, so the dialog's own unzip into the temp folder happens
                    // before that folder is deleted below.
                    file.Close();
                    CheckUpgrade();
                }
            } catch {
            }
            // Reached after success, after any exception in download, parsing or version checking,
            // and when no description file exists; each case removes the temp folder and exits.
            FileProcess.DeleteFolder(AllFilePath.TempFolderPath(str_ApName));
            System.Environment.Exit(0);
        }//End of Window_Loaded

        /// <summary>
        /// Proceeds only for a matching model and a non-empty installed Version; a missing registry
        /// key makes ToString throw, which Window_Loaded's catch absorbs.
        /// </summary>
        private void CheckUpgrade() {
            if (cfunction.CheckModelName(UPGRADE_FILE.Model)) {
                string strCurrentVer = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\Help Desk", "Version", "").ToString();
                if (!"".Equals(strCurrentVer)) {
                    bool bNew = false;
                    string[] strCur = strCurrentVer.Split('.');
                    string[] strNew = UPGRADE_FILE.Version.Split('.');
                    if (strCur.Length == strNew.Length) {
                        for (int i = 0; i < strCur.Length; i++) {
                            // At index 2 this test gives the same outcome as the general one
                            // below: greater sets bNew, any other difference stops, equal goes on
                            // to the next part.
                            if (i == 2) {
                                if (Convert.ToInt32(strNew[i]) > Convert.ToInt32(strCur[i])) {
                                    bNew = true;
                                    break;
                                } else if (Convert.ToInt32(strNew[i]) != Convert.ToInt32(strCur[i])) {
                                    break;
                                }
                            }

                            if (Convert.ToInt32(strNew[i]) > Convert.ToInt32(strCur[i])) {
                                bNew = true;
                                break;
                            } else if (Convert.ToInt32(strNew[i]) < Convert.ToInt32(strCur[i])) {
                                break;
                            }
                        }

                        if (bNew == true) {
                            //顯示新功能訊息
                            MainDialog dialog = new MainDialog();
                            dialog.str_ApName = str_ApName;
                            dialog.ShowDialog();
                            // return_value is true only after the restart button; the command then
                            // restarts at once (-r restart, -f force applications closed, -t 0 no
                            // delay).
                            if (dialog.return_value)
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("shutdown.exe", "-r -f -t 0") { CreateNoWindow = true });

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Maps a requested assembly's simple name to an embedded resource named
        /// TelteVan.Dll.&lt;name&gt;.dll and loads it from memory; returning null when it is absent
        /// lets the normal resolution failure go ahead.
        /// </summary>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            string dllName = "TelteVan.Dll." + new AssemblyName(args.Name).Name + ".dll";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dllName)) {
                if (stream == null)
                    return null;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return Assembly.Load(buffer);
            }
        }

        /// <summary>
        /// Picks the notification text by the first part of the UI culture name, defaulting to
        /// English, and shows a one-line toast; any failure on the way is swallowed.
        /// </summary>
        private void CallTrueColorUpdateFinish_ByToast() {

            try {
                string userLanguage = CultureInfo.CurrentUICulture.Name;
                string userMessage = "PELRAVEL True Color optimizer finish!";
                switch (userLanguage.Split('-')[0]) {
                    case "zh":
                        // For Chinese the second part picks the script: TW, Hant, HK, MO or CHT,
                        // compared case-sensitively, choose Traditional text; anything else,
                        // including no second part, gives Simplified. Example: zh-Hant-TW yields
                        // Hant.
                        userLanguage = userLanguage.Contains("-") ? userLanguage.Split('-')[1] : "";
                        if (userLanguage == "TW" || userLanguage == "Hant" || userLanguage == "HK" || userLanguage == "MO" || userLanguage == "CHT") {
                            userMessage = "PELRAVEL True Color 已完成色彩優化";
                        } else {
                            userMessage = "PELRAVEL True Color 已完成色彩优化";
                        }
                        break;
                    case "de":
                        userMessage = "PELRAVEL True Color Profil wurde aktualisiert.";
                        break;
                    case "es":
                        userMessage = "El perfil de PELRAVEL True Color ha sido actualizado.";
                        break;
                    case "fr":
                        userMessage = "Le profil PELRAVEL True Color a été mis à jour.";
                        break;
                    case "it":
                        userMessage = "Il profilo PELRAVEL True Color è stato aggiornato.";
                        break;
                    case "ja":
                        userMessage = "PELRAVEL True Colorプロファイルが更新されました。";
                        break;
                    case "ko":
                        userMessage = "PELRAVEL True Color 프로필이 업데이트되었습니다.";
                        break;
                    case "nl":
                        userMessage = "PELRAVEL True Color profiel is geüpdatet.";
                        break;
                    case "pl":
                        userMessage = "Profil PELRAVEL True Color został zaktualizowany.";
                        break;
                    case "pt":
                        userMessage = "O perfil PELRAVEL True Color foi atualizado.";
                        break;
                    case "ru":
                        userMessage = "Профиль PELRAVEL True Color обновлен.";
                        break;
                    default:
                        userMessage = "PELRAVEL True Color profile has been updated.";
                        break;
                }

                // ToastText01 has a single text element, which receives the message; the notifier
                // is created with the given application id string.
                Windows.Data.Xml.Dom.XmlDocument toastXml = Windows.UI.Notifications.ToastNotificationManager.GetTemplateContent(Windows.UI.Notifications.ToastTemplateType.ToastText01);
                Windows.Data.Xml.Dom.XmlNodeList toastElements = toastXml.GetElementsByTagName("text");
                toastElements[0].AppendChild(toastXml.CreateTextNode(userMessage));

                Windows.UI.Notifications.ToastNotification toast = new Windows.UI.Notifications.ToastNotification(toastXml);

                Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier("PELRAVEL True Color").Show(toast);
            }
            catch { }
            
        }
    }
}
