/*
 * Shows an update prompt whose texts come from an XML language table, and on confirmation
 * downloads the upgrade archive, unpacks it and runs its installer silently, then offers a
 * restart. Download runs on its own thread and writes only bool_DownloadFileFailed, while
 * timer_download polls fileDownload's progress on the UI thread every 100 ms. Disposing the timer
 * at 100 % starts the next stage: its Disposed handler unzips the archive into the temp folder
 * and, if setup.exe came out of it, hands the install to a BackgroundWorker. The caller reads
 * return_value after the dialog closes; it is true only when the restart button was pressed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using TelteVan.Class;

using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Xml;
using System.Management;
using Microsoft.Win32;

namespace TelteVan
{
    public partial class MainDialog : Window {
        /// <summary>
        /// Looks up a top-level window by its exact title; used below to find a window that should
        /// be asked to close before the update starts.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern Int32 SendMessage(int hWnd, int hMsg, int wParam, int lParam);

        /// <summary>
        /// Returns the same message number for the same string in every process, so a sender and a
        /// receiver can agree on a message without sharing a constant.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Shared by the download thread, which writes the file through it, and the timer tick,
        /// which reads its progress.
        /// </summary>
        HttpDownloadFile fileDownload = new HttpDownloadFile();

        System.Windows.Forms.Timer timer_download = new System.Windows.Forms.Timer();

        /// <summary>
        /// Finished-title text taken from the language XML in loadCurrentXMLFile and shown only
        /// after the installer completes.
        /// </summary>
        string str_updateFinish = "";
        /// <summary>
        /// Set by the download thread when DownloadToFile returns false; the next timer tick reacts
        /// to it by closing the dialog.
        /// </summary>
        bool bool_DownloadFileFailed = false;

        /// <summary>
        /// Folder key passed to AllFilePath.TempFolderPath; the opener overwrites it before calling
        /// ShowDialog, so the download and unzip paths follow the opener's value.
        /// </summary>
        public string str_ApName = "Help Desk";
        public bool return_value = false;


        /// <summary>
        /// Sizes the window, fills every label and button from the XML held in the Language
        /// resource, then shows only the prompt text and its two buttons.
        /// </summary>
        public MainDialog() {
            InitializeComponent();
            SizeChange();
            loadCurrentXMLFile(Properties.Resources.Language);

            this.txt_content_update.Visibility = this.btn_Updatenow.Visibility = this.btn_later.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// All buttons share this handler and are told apart by their XAML Name, so renaming a
        /// button in XAML disables its branch without any error.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e) {
            string name = ((System.Windows.Controls.Button)sender).Name;
            if (name == "btn_Updatenow") {
                this.txt_content_update.Visibility = this.btn_Updatenow.Visibility = this.btn_later.Visibility = System.Windows.Visibility.Collapsed;
                this.txt_content_load.Visibility = this.txt_content_load_progress.Visibility = this.rect_progress_background.Visibility = this.rect_progress.Visibility = System.Windows.Visibility.Visible;

                // The message is registered by name, so the receiving window has to register the
                // same "CloseWindow" string to recognise it; when no window has that title,
                // nothing is sent.
                int WM_USER_FEEDBACK = 1;

                IntPtr helpDeskWindow = FindWindow(null, "PELRAVEL Help Desk");
                if (helpDeskWindow != IntPtr.Zero) {
                    var helpDeskHandle = helpDeskWindow.ToInt32();
                    Int32 closeWindowMessage = RegisterWindowMessage("CloseWindow");

                    SendMessage(helpDeskHandle, closeWindowMessage, WM_USER_FEEDBACK, IntPtr.Zero.ToInt32());
                }

                // The download blocks until done, so it runs on a separate thread while the Forms
                // timer below polls progress on the UI thread.
                Thread thread = new Thread(new ThreadStart(Download));
                thread.Start();

                this.timer_download.Tick += new EventHandler(timer_download_Tick);
                this.timer_download.Disposed += new EventHandler(timer_download_Disposed);
                this.timer_download.Interval = 100;//0.1秒執行一次
                this.timer_download.Start();
            }
            else if (name == "btn_Resternow") {
                this.return_value = true;
                this.Close();
            }
            else if (name == "btn_later") {
                this.return_value = false;
                this.Close();
            }

        }

        /// <summary>
        /// Example: GetProgress 0.456 gives 45.6, rounded to 46, shown as "46%" with the bar at 46
        /// % of the background width. A NaN progress leaves the display unchanged and, since NaN
        /// never equals 100, keeps the timer running.
        /// </summary>
        void timer_download_Tick(object sender, EventArgs e) {
            double percentageComplete = fileDownload.GetProgress() * 100f;
            if (!double.IsNaN(percentageComplete)) {
                percentageComplete = Math.Round(percentageComplete);
                txt_content_load_progress.Text = percentageComplete.ToString() + "%";
                rect_progress.Width = (percentageComplete / 100) * rect_progress_background.Width;
            }
            
            // Disposing raises Disposed, which runs timer_download_Disposed and moves on to
            // unpacking; merely stopping the timer would leave the update stuck here.
            if (percentageComplete == 100) {
                this.timer_download.Stop();
                this.timer_download.Dispose();
            }
            // A failed download closes the dialog with return_value still false, so the caller
            // does not restart.
            if (bool_DownloadFileFailed == true) {
                this.timer_download.Stop();
                this.Close();
            }
        }

        /// <summary>
        /// Runs on the UI thread, so both one-second sleeps hold the dialog still while the archive
        /// file is released.
        /// </summary>
        void timer_download_Disposed(object sender, EventArgs e) {
            //等待1秒,避免檔案還被占用而無法完成接下來動作
            Thread.Sleep(1000);

            //檢查檔案存在,進行unzip及檢查
            if (System.IO.File.Exists(AllFilePath.TempFolderPath(str_ApName) + "\\" + UPGRADE_FILE.Name) == true) {
                // The archive unpacks into the same temp folder it was saved in, where setup.exe
                // is then looked for; a missing archive or missing installer just closes the
                // dialog.
                FileProcess.Unzip(AllFilePath.TempFolderPath(str_ApName) + "\\" + UPGRADE_FILE.Name, AllFilePath.TempFolderPath(str_ApName));
                //等待1秒,避免檔案還被占用而無法完成接下來動作
                Thread.Sleep(1000);
                //檢查更新檔
                if (System.IO.File.Exists(AllFilePath.TempFolderPath(str_ApName) + "\\setup.exe") == true) {
                    // The installer runs on a worker thread; RunWorkerCompleted comes back on the
                    // UI thread, where the controls can be changed.
                    BackgroundWorker bw_Silent = new BackgroundWorker();
                    bw_Silent.DoWork += new DoWorkEventHandler(bw_Silent_DoWork);
                    bw_Silent.ProgressChanged += new ProgressChangedEventHandler(bw_Silent_ProgressChanged);
                    bw_Silent.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_Silent_RunWorkerCompleted);
                    bw_Silent.RunWorkerAsync();
                }
                else
                    this.Close();
            }
            else
                this.Close();

        }

        //Silent Background DoWork
        void bw_Silent_DoWork(object sender, DoWorkEventArgs e) {
            try {
                // "/s" is passed as the installer's argument; any exception from launching it sets
                // Cancel, which RunWorkerCompleted sees as Cancelled and answers by closing.
                cfunction.ExecuteShellCommand(AllFilePath.TempFolderPath(str_ApName) + "\\setup.exe", "/s");
            }
            catch {
                e.Cancel = true;
            }
        }
        //Silent Background ProgressChanged
        void bw_Silent_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            txt_content_load_progress.Text = e.ProgressPercentage.ToString() + "%";
        }
        //Silent Background RunWorkerCompleted
        void bw_Silent_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Cancelled) {
                this.Close();
                return;
            }
            // On success the progress view gives way to the finished title, the update image and
            // the restart prompt, whose button sets return_value to true.
            this.txt_content_load.Visibility = this.txt_content_load_progress.Visibility = this.rect_progress_background.Visibility = this.rect_progress.Visibility = System.Windows.Visibility.Collapsed;
            this.txt_title.Text = str_updateFinish;
            this.img_update.Source = (ImageSource)cfunction.GetImageSource("TelteVan", "images/export", "cmdcnt_pop_ic_update.png");
            this.txt_content_restart.Visibility = this.btn_Resternow.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Runs on the download thread; the URL is AllFilePath.Http plus the archive name, so the
        /// host switch made in loadCurrentXMLFile for Simplified Chinese applies here.
        /// </summary>
        void Download() {
            bool_DownloadFileFailed = !fileDownload.DownloadToFile(AllFilePath.Http + UPGRADE_FILE.Name, AllFilePath.TempFolderPath(str_ApName) + "\\" + UPGRADE_FILE.Name);
        }

		/// <summary>
		/// Picks a languageItem by the lowercase UI culture name, falling back in order to its
		/// first two letters, those letters doubled, and finally "neutral". Example: "fr-CA" tries
		/// "fr-ca", then "fr", then "fr-fr", then "neutral".
		/// </summary>
		private void loadCurrentXMLFile(string currentXml) {
			string userLanguage = CultureInfo.CurrentUICulture.Name.ToLower();
            // Any Chinese culture centres the two content texts; Simplified variants, matched by
            // substring, also point AllFilePath.Http at another download host.
            if (userLanguage.Contains("zh")) {
                this.txt_content_update.TextAlignment = this.txt_content_restart.TextAlignment = System.Windows.TextAlignment.Center;
                if (userLanguage.Contains("hans") || userLanguage.Contains("cn") || userLanguage.Contains("chs") || userLanguage.Contains("sg"))
                    AllFilePath.Http = "https://download-cn.example/uti_exe/";
            }

            XmlDocument xdoc = new XmlDocument();
            xdoc.InnerXml = currentXml;

            var strKey = userLanguage;
            XmlNode xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']");
			if (xnl == null) {
                strKey = userLanguage.Substring(0, 2);
                xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']");
                if (xnl == null) {
					strKey = strKey + "-" + strKey;
					xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']");
					if (xnl == null) {
						strKey = "neutral";
						xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']");
					}
				}
            }
            // Each element below must exist under the chosen item, since InnerText is read without
            // a null check; the last one is looked up under the name str_updateFinfsh exactly.
            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//txt_title");
            this.txt_title.Text = xnl.InnerText;

            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//txt_content_update");
            this.txt_content_update.Text = xnl.InnerText;

            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//txt_content_restart");
            this.txt_content_restart.Text = xnl.InnerText;

            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//txt_content_load");
            this.txt_content_load.Text = xnl.InnerText;


            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//btn_Updatenow");
            this.btn_Updatenow.Content = xnl.InnerText;
            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//btn_Resternow");
            this.btn_Resternow.Content = xnl.InnerText;
            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//btn_later");
            this.btn_later.Content = xnl.InnerText;

            xnl = xdoc.SelectSingleNode("//root//languageList//languageItem[@id='" + strKey + "']//str_updateFinfsh");
            str_updateFinish = xnl.InnerText;
        }

        /// <summary>
        /// The two screen readings cancel out, so the width becomes Width × PrimaryScreenWidth ÷
        /// 1920 and the height Height × PrimaryScreenHeight ÷ 1080, keeping the window the same
        /// share of the screen as on a 1920×1080 layout. Example: a 2560-unit-wide screen scales a
        /// 600-wide window to 800.
        /// </summary>
        private void SizeChange() 
        {
            //抓取目前螢幕解析度
            double screenWidth_now = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double screenHeight_now = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            double screenWidth_org = System.Windows.SystemParameters.PrimaryScreenWidth;
            double screenHeight_org = System.Windows.SystemParameters.PrimaryScreenHeight;

            //找出和xaml的螢幕解析度的差別
            double change_width = screenWidth_now / screenWidth_org ;
            double change_Height = screenHeight_now / screenHeight_org;
            //改變視窗大小
            this.Width = this.Width * (screenWidth_now / 1920)/change_width ;
            this.Height = this.Height * (screenHeight_now / 1080)/change_Height;
            //視窗置中顯示
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }
        /// <summary>
		/// 滑鼠按下事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
			// DragMove throws when the left button is not held down, so its exception is swallowed
			// to keep such clicks harmless.
			OnMouseLeftButtonDown(e);
			try {
				DragMove();
			} catch {
			}
		}
    }
}
