namespace Notice
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Input;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public partial class MainWindow : Window
    {
        DispatcherTimer _timer;
        /// <summary>
        /// News and FAQ use separate fade-out objects because each gets its own Completed handler.
        /// One shared object would fire both rotations. The fade-in has no handler, so it can be
        /// shared.
        /// </summary>
        DoubleAnimation Animation_in = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(1.5)));
        DoubleAnimation Animation_news_out = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1.5)));
        DoubleAnimation Animation_faq_out = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1.5)));
        Mutex AppMutex;

        /// <summary>
        /// Used only to parse the numeric yyyyMMdd strings.
        /// </summary>
        IFormatProvider culture = new CultureInfo("zh-TW", true);
        /// <summary>
        /// Starts true to match the gaming images set in XAML. Window_Loaded switches to the
        /// general theme.
        /// </summary>
        bool bool_IsGaming = true;
        bool bool_newsLeft = true;
        bool bool_faqsLeft = true;
        Window main_window;
        DateTime date_now;
        bool bool_newUpdate;
        bool bool_newNews;
        bool bool_newFAQ;
        bool bool_IsChinese;
        int int_News_children;
        int int_FAQ_children;
        int int_newMessage;
        string languageName = CultureInfo.CurrentUICulture.Name.ToLower();
        string reg_key_software = @"HKEY_CURRENT_USER\SOFTWARE";
        /// <summary>
        /// The default day for any registry date that is not set yet.
        /// </summary>
        string str_start_date = "19900101";
        string str_FAQ_list = "";
        JArray array_News;
        JArray array_FAQ;

        public MainWindow()
        {
            bool createNew;
            // Only one notice may run per logon session, since "Local\" scopes the name to the
            // session. A second instance exits before any window is built. Holding the Mutex in a
            // field keeps it alive for the whole run.
            AppMutex = new Mutex(true, "Local\\HelpDesk_Notice", out createNew);
            if (!createNew) 
            {
                if(main_window != null)
                    main_window.Close();
                Environment.Exit(0);
            }

            InitializeComponent();
            HideWindows();
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
        }

        private void HideWindows() 
        {
            main_window = new Window();
			main_window.Top = -100;
	        main_window.Left = -100;
			main_window.Width = 1;
			main_window.Height = 1;
			main_window.WindowStyle = WindowStyle.ToolWindow;
	        main_window.Show();
	        // WPF only accepts an Owner that has already been shown, so Show must come before this
	        // line and Hide after it. The 1x1 off-screen tool window then stays hidden as the
	        // owner for the rest of the run.
	        Owner = main_window;
	        main_window.Hide();
        }

        /// <summary>
        /// The window handle exists only from SourceInitialized on, so the hook is added here.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Returns zero and leaves handled false, so every other message goes on to WPF.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == General.Constants.__WM_PELRAVEL_CONTROL_MESSAGE__) 
            {
                if (General.Constants.__WM_HELPDESK_NEWUPDATE__ == wParam.ToInt32()) 
                {
                    bool_newUpdate = true;
                    // Passes false so the update row is shown again without fetching news or FAQs
                    // a second time.
                    Reload(false);
                }
                else if (General.Constants.__WM_HELPDESK_REQUEST_TO_SHUTDOWN__ == wParam.ToInt32()) 
                {
                    if(main_window != null)
                        main_window.Close();
                    Environment.Exit(0);
                }
            }
            return IntPtr.Zero;
        }

        #region Events
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no connection there is nothing to show, so the process exits.
            if (cfunction.IsConnectedToInternet())
            {
                //Connect to time server
                try
                {
                    date_now = General.Connect.GetNetworkTime(1000, false);
                    // MinValue means the time query failed, so UTC+8 is used instead.
                    if (date_now == DateTime.MinValue)
                        date_now = (DateTime.Now).ToUniversalTime().AddHours(8);
                    date_now = cfunction.ConvertDateTo_Tw(date_now);
                }
                catch
                {
                    date_now = (DateTime.Now).ToUniversalTime().AddHours(8);
                }

                Reload();
                Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
                // Reload has already started the timer, but its first tick is 11.5 s away. These
                // handlers are attached before any fade-out can finish.
                Animation_news_out.Completed += new EventHandler(Animation_news_out_Completed);
                Animation_faq_out.Completed += new EventHandler(Animation_faq_out_Completed);
            }
            else
            {
                if(main_window != null)
                    main_window.Close();
                Environment.Exit(0);
                return;
            }
            try
            {
                //Check the pruduct is gaming
                string marketingName = GetMarketingName();
                // A model counts as gaming when its name starts with "G" or contains "vortex" or
                // "vr one". An empty name from a failed WMI query gets the general theme.
                if ((marketingName.IndexOf("G") != 0) && (
                    !marketingName.ToLower().Contains("vortex") &&
                    !marketingName.ToLower().Contains("vr one")))
                {
                    bool_IsGaming = false;
                    this.img_header.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "header_bg_general.png");
                    this.img_FAQ.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "uploading_icon_general.png");
                    this.img_criticalupdate.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "criticalupdate_icon_general.png");
                    this.img_criticalupdate_Notice.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "criticalupdate_Notice_general.png");
                    this.txt_FAQ.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 164, 255));
                }
                string lang = CultureInfo.CurrentUICulture.Name;
                switch (lang.Split('-')[0]) 
                {
                    case "zh":
                        // zh-Hant-TW yields "Hant". A bare "zh" has no second part. The resulting
                        // exception is swallowed below, and the XAML English text stays.
                        lang = lang.Split('-')[1];
                        if (lang == "TW" || lang == "Hant" || lang == "HK" || lang == "MO" || lang == "CHT")
                        {
                            txt_criticalupdate_title.Text = "重大通知";
                            txt_criticalupdate_command.Text = "點擊看詳情";
                        }
                        else {
                            txt_criticalupdate_title.Text = "重要通知";
                            txt_criticalupdate_command.Text = "点击查看详情";
                        }
                        break;
                    case "de":
                        txt_criticalupdate_title.Text = "Wichtige Benachrichtigung";
                        txt_criticalupdate_command.Text = "Für Details hier klicken";
                        break;
                    case "es":
                        txt_criticalupdate_title.Text = "Notificación importante";
                        txt_criticalupdate_command.Text = "Haga clic aquí para más detalles";
                        break;
                    case "fr":
                        txt_criticalupdate_title.Text = "Notification importante";
                        txt_criticalupdate_command.Text = "Cliquez ici pour plus de détails";
                        break;
                    case "it":
                        txt_criticalupdate_title.Text = "Notifica importante";
                        txt_criticalupdate_command.Text = "Clicca qui per i dettagli";
                        break;
                    case "ja":
                        txt_criticalupdate_title.Text = "重要なお知らせ";
                        txt_criticalupdate_command.Text = "詳細はここをクリック";
                        break;
                    case "ko":
                        txt_criticalupdate_title.Text = "중요 공지";
                        txt_criticalupdate_command.Text = "자세한 내용은 여기를 클릭하세요";
                        break;
                    case "nl":
                        txt_criticalupdate_title.Text = "Belangrijke melding";
                        txt_criticalupdate_command.Text = "Klik hier voor details";
                        break;
                    case "pl":
                        txt_criticalupdate_title.Text = "Ważne powiadomienie";
                        // Only Polish overrides the XAML font size of 13.
                        txt_criticalupdate_command.FontSize = 12;
                        txt_criticalupdate_command.Text ="Kliknij tutaj, aby uzyskać więcej informacji";
                        break;
                    case "pt":
                        txt_criticalupdate_title.Text = "Notificação importante";
                        txt_criticalupdate_command.Text = "Clique aqui para detalhes.";
                        break;
                    case "ru":
                        txt_criticalupdate_title.Text = "Важные уведомления";
                        txt_criticalupdate_command.Text = "Подробнее см. здесь";
                        break;
                    default:
                        txt_criticalupdate_title.Text = "Important Notification";
                        txt_criticalupdate_command.Text = "Click here for details";
                        break;
                }
            }
            catch { }
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // False re-lays out the panel without replaying the slide-in.
            SizeChange(false);
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if(array_News != null)
                NextNews(false,false);
            if (array_FAQ != null)
                NextFAQ(false,false);
        }

        #endregion

        #region Functions
        private void Reload(bool firstStart = true)
        {
            // The window stays collapsed at the origin while sections change size. SizeChange
            // makes it visible again.
            this.Top = this.Left = 0;
            this.Visibility = Visibility.Collapsed;
            if (firstStart)
            {
                //message flow
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length > 1)
                {
                    if (args[1] == General.Constants.__ARGUMENT_NEW_UPDATE__)
                    {
                        General.Helpers.Log("Notice get new update!!");
						bool_newUpdate = true;
                    }
                }

                //set check period
                new General.ConfigSettings(); // a new profile gets the Notice key with its defaults
                int period = (int)General.ConfigSettings.CheckingPeriod.Never;

                if (Environment.Is64BitOperatingSystem)
                {
                    reg_key_software += @"\Wow6432Node";
                }

                // This appends to reg_key_software, so the first-start branch must run only once
                // per process. Running it again would append Wow6432Node and the subkeys a second
                // time.
                reg_key_software += @"\PELRAVEL\" + General.Constants.__WINDOW_TITLE_OF_HELP_DESK__ + @"\" + General.Constants.__REG_SUBKEY_NOTICE__;
                period = Convert.ToInt32((Registry.GetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_PERIOD__, (int)General.ConfigSettings.CheckingPeriod.Never) ?? (int)General.ConfigSettings.CheckingPeriod.Never).ToString());

                // Keeps only the region part, lowercased, for the lang field. For example, "zh-tw"
                // gives "tw", "en-us" gives "us" and "zh-hant-tw" gives "tw".
                if (languageName.Length > 2)
                {
                    if (languageName.Substring(0, 2).ToLower() == "zh")
                        bool_IsChinese = true;
                    languageName = languageName.Substring(languageName.LastIndexOf('-') + 1);
                }

                // 65535 is both the default and the "off" value. When the period key is missing,
                // neither news nor FAQ is fetched.
                if (period != (int)General.ConfigSettings.CheckingPeriod.Never)
                {
                    //check News
                    try
                    {
                        DateTime last_news = cfunction.ConvertDateTo_Tw(DateTime.ParseExact(Registry.GetValue(reg_key_software, "LastNews", str_start_date).ToString(), @"yyyyMMdd", culture));

						// Fetches only when the stored day is not today and more than period days
						// have passed. The registry keeps only the day, so a missing value falls
						// back to str_start_date and makes the first run due for any period of a
						// few days.
						if ((last_news != date_now) && (last_news.AddDays(period) < date_now))
                        {
	                        General.Helpers.Log("Notice get News");
                            GetData(true);

                            if (array_News != null)
                            {
								// With one item or none there is nothing to step through, so the
								// arrows are hidden.
								if (pan_flow.Children.Count <= 1)
								{
									this.img_News_Left.Visibility = Visibility.Hidden;
	                            	this.img_News_Right.Visibility = Visibility.Hidden;
								}
                                General.Helpers.Log("Notice News count:" + pan_flow.Children.Count);
								// LastNews is written only when a list came back. A failed request
								// or an "Empty result." reply is therefore retried on the next
								// run, while LastFAQ below is written after any fetch that does
								// not throw.
								Registry.SetValue(reg_key_software, "LastNews", date_now.ToString("yyyyMMdd"), RegistryValueKind.String);
                            }
                            else {
                                General.Helpers.Log("No any News");
                            }
                        }
                    }
					catch (Exception ex) 
                    {
                        General.Helpers.Log("Notice News Error: " + ex.Message);
                    }

                    //check FAQs
					try
					{
						DateTime last_FAQ = cfunction.ConvertDateTo_Tw(DateTime.ParseExact(Registry.GetValue(reg_key_software, "LastFAQ", str_start_date).ToString(), @"yyyyMMdd", culture));
						if ((last_FAQ != date_now) && (last_FAQ.AddDays(period) < date_now))
	                    {
	                        General.Helpers.Log("Notice get FAQs");
	                        GetData(false);
	                        Registry.SetValue(reg_key_software, "LastFAQ", date_now.ToString("yyyyMMdd"), RegistryValueKind.String);
	                        if (str_FAQ_list != "")
	                        {
	                            // The lighter Chinese font is applied only when the newest FAQ
	                            // carried a list URL.
	                            if (bool_IsChinese)
	                                this.txt_FAQ_command.FontFamily = new System.Windows.Media.FontFamily("Microsoft JhengHei UI Light");
	                        }
	                    }
				    }
                    catch (Exception ex)
                    {
                        General.Helpers.Log("Notice FAQ Error: " + ex.Message);
                    }
                }

                // The timer exists only when there is something to rotate. Otherwise _timer stays
                // null, which is why every use checks it.
                if ((pan_flow.Children.Count >= 1) || (array_FAQ != null))
                {
                    _timer = new DispatcherTimer();
                    // An 11.5 s tick leaves room for the 1.5 s fade-out and the 1.5 s fade-in.
                    _timer.Interval = TimeSpan.FromSeconds(11.5);
                    _timer.Tick += _timer_Tick;
                }

                //check message flow
				if (Registry.GetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_S_MESSAGE_NEVER_READ__, null) != null)
					int_newMessage = Convert.ToInt32((Registry.GetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_S_MESSAGE_NEVER_READ__, null).ToString()));

				int_newMessage += General.S_Message_function.DownloadNewMessage(GetMarketingName());
                // Counts from 100 up show as "99+" to fit the 30-wide badge.
                this.txt_noReadCount.Text = (int_newMessage < 100 ? int_newMessage.ToString() : "99+");

				Registry.SetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_S_MESSAGE_NEVER_READ__, int_newMessage, RegistryValueKind.String);

				// With nothing new to show, the process exits without ever showing the window.
				if (!bool_newNews && !bool_newUpdate && !bool_newFAQ && int_newMessage == 0)
                {
                    General.Helpers.Log("Notice no data, Close!!");
                    if(main_window != null)
                        main_window.Close();
                    Environment.Exit(0);
                    return;
                }
                
                
                if (!bool_newNews)
                {
                    this.News.Visibility = Visibility.Collapsed;
                    // Each hidden section gives its XAML height back, out of 545 = 45 + 80 + 220 +
                    // 80 + 120. With only the update row shown, the height is 545 - 220 - 120 - 80
                    // = 125.
                    Notification.Height -= News.Height;
                }
                if (!bool_newUpdate)
                {
                    this.Update_notic.Visibility = Visibility.Collapsed;
                    Notification.Height -= Update_notic.Height;
                }
                if (!bool_newFAQ)
                {
                    this.FAQ.Visibility = Visibility.Collapsed;
                    Notification.Height -= FAQ.Height;
                }
                if (int_newMessage == 0)
                {
                    this.criticalupdate.Visibility = Visibility.Collapsed;
                    Notification.Height -= criticalupdate.Height;
                }
            }
            else
            {
                // Stopped so no rotation runs while sections are resized. It is restarted at the
                // end.
                if (_timer != null) _timer.Stop();
                // On a reload, only the update row can come back, adding its 80 again. The other
                // sections keep whatever state the first start left them in.
                if (this.Update_notic.Visibility == System.Windows.Visibility.Collapsed && bool_newUpdate == true)
                {
                    this.Update_notic.Visibility = Visibility.Visible;
                    Notification.Height += Update_notic.Height;
                }
            }
            SizeChange(firstStart);
            if (_timer != null) _timer.Start();
        }

        private void SizeChange(bool firstStart)
        {
		    double screenWidthPix = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
		    double screenHeightPix = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
		    double screenWidthDPI = SystemParameters.PrimaryScreenWidth;
		    double screenHeightDPI = SystemParameters.PrimaryScreenHeight;
            double workAreaHeight = SystemParameters.WorkArea.Height;

            // The difference between the screen height and the work-area height is the taskbar.
            // Using it as the bottom margin lifts the panel above the taskbar. When they are
            // equal, the XAML margin stays.
            if (workAreaHeight != screenHeightDPI)
            {
                MainViewbox.Margin = new Thickness(0,0,-340,screenHeightDPI - workAreaHeight);
            }
		    double DPIwidthScaleNumber = screenWidthPix / screenWidthDPI;
		    double DPIheightScaleNumber = screenHeightPix / screenHeightDPI;
		    // Keeps the panel at the same share of the physical screen whatever the DPI. At 1920
		    // px and 150% scaling, PrimaryScreenWidth is 1280, so the scale is 1.5 and the width
		    // is 310 / 1.5 ≈ 206.7 DIP, which is 310 px. At 3840 px and 200%, it is 310 * 2 / 2 =
		    // 310 DIP, which is 620 px.
		    double widthNormalization = 310 * (screenWidthPix / 1920) / DPIwidthScaleNumber ;
		    double heightNormalization = 545 * (screenHeightPix / 1080) / DPIheightScaleNumber ;
            MainViewbox.Width = widthNormalization;
            MainViewbox.Height = heightNormalization;

            // The transparent window covers the whole primary screen, and the Viewbox is pinned
            // bottom-right inside it.
            this.Width = screenWidthDPI;
            this.Height = screenHeightDPI;
            this.Visibility = System.Windows.Visibility.Visible;
            if (firstStart) { StartStoryboard(); }
        }

        private void StartStoryboard()
        {
            ThicknessAnimation marginAnimation = new ThicknessAnimation();
            marginAnimation.From = MainViewbox.Margin;
            // Slides in from the off-screen right margin of -340 to 40 from the edge, keeping the
            // bottom margin set in SizeChange.
            marginAnimation.To = new Thickness(0, 0, 40, MainViewbox.Margin.Bottom);
            marginAnimation.Duration = TimeSpan.FromSeconds(2);
            MainViewbox.BeginAnimation(Viewbox.MarginProperty, marginAnimation);
        }

        /// <summary>
        /// True asks for news and false for FAQs. FAQ_common asks for the "common" list instead of
        /// this model's list. This blocks the calling thread until the reply is read, and a status
        /// outside 2xx throws to the caller.
        /// </summary>
        private string GetResult(bool type, bool FAQ_common = false)
        {
            Uri requestUri = new Uri("https://app.vendor.example/App/liveupdate");
            HttpClientHandler httpClientHandler = new HttpClientHandler();
            // The request goes straight to the server and skips any system proxy.
            httpClientHandler.UseProxy = false;
            HttpClient httpClient = new HttpClient(httpClientHandler);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));

            //Set param
            List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
            if (type)
            {
                //News
                paramList.Add(new KeyValuePair<string, string>("dType", "get_news_list"));
                paramList.Add(new KeyValuePair<string, string>("page", "none"));
            }
            else
            {
                //FAQ
                paramList.Add(new KeyValuePair<string, string>("dType", "get_faq_list"));
                if (FAQ_common)
                    paramList.Add(new KeyValuePair<string, string>("productName", "common"));
                else
                    paramList.Add(new KeyValuePair<string, string>("productName", GetMarketingName()));
                paramList.Add(new KeyValuePair<string, string>("page", "none"));
            }
            // The request code is the lowercase hex MD5 of date_now as yyyyMMdd plus a fixed
            // suffix. It therefore changes at the day boundary of date_now, which is network time
            // or UTC+8, not at local midnight.
            byte[] byteHash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(date_now.ToString("yyyyMMdd") +  "YOUR_API_SALT"));
            StringBuilder sbHash = new StringBuilder();
            for (int i = 0; i < byteHash.Length; i++)
            {
                sbHash.Append(byteHash[i].ToString("x2"));
            }
            paramList.Add(new KeyValuePair<string, string>("code", sbHash.ToString()));
            paramList.Add(new KeyValuePair<string, string>("lang", languageName));

            using (httpClient)
            using (HttpContent httpContent = new FormUrlEncodedContent(paramList))
            using (HttpResponseMessage responseMessage = httpClient.PostAsync(requestUri, httpContent).Result)
            {
                responseMessage.EnsureSuccessStatusCode();
                return responseMessage.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Turns full-width punctuation into ASCII, line-break tag variants into newlines, and
        /// drops sup tag variants. A null title throws here.
        /// </summary>
        private string ReplaceErrorString(string replace_string)
        {
            replace_string = replace_string.Replace("？", "?");
            replace_string = replace_string.Replace("，", ",");
            replace_string = replace_string.Replace("。", ".");
            replace_string = replace_string.Replace("＂", "\"");
            replace_string = replace_string.Replace("、", "'");
            replace_string = replace_string.Replace("＆", "&");
            replace_string = replace_string.Replace("（", "(");
            replace_string = replace_string.Replace("）", ")");
            replace_string = replace_string.Replace("<br>", "\n");
            replace_string = replace_string.Replace("<br\">", "\n");
            replace_string = replace_string.Replace("<br \">", "\n");
            replace_string = replace_string.Replace("<br/>", "\n");
            replace_string = replace_string.Replace("<br />", "\n");
            replace_string = replace_string.Replace("< br/>", "\n");
            replace_string = replace_string.Replace("< br />", "\n");
            replace_string = replace_string.Replace("<sup>", "");
            replace_string = replace_string.Replace("</sup>", "");
            replace_string = replace_string.Replace("< /sup>", "");
            replace_string = replace_string.Replace("</ sup>", "");
            replace_string = replace_string.Replace("<\"sup>", "");
            replace_string = replace_string.Replace("<\" sup>", "");
            replace_string = replace_string.Replace("< \"sup>", "");
            replace_string = replace_string.Replace("< sup />", "");
            return replace_string;
        }

        private void GetData(bool type) 
        {
            DateTime lastUpdate;
            if(type)
            {
                lastUpdate = cfunction.ConvertDateTo_Tw(DateTime.ParseExact(Registry.GetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_NEWS_LAST_UPDATE__, str_start_date).ToString(), @"yyyyMMdd", culture));
                string strJson = GetResult(true);
                // The service answers "Empty result." as plain text instead of JSON. In that case
                // array_News stays null. An empty JSON array throws at [0], which Reload's catch
                // logs.
                if (!strJson.Contains("Empty result."))
                {
		            array_News = JsonConvert.DeserializeObject<JArray>(strJson);
                }
                if (array_News != null)
                {
                    // The list is taken as newest-first. Only the first item decides whether
                    // anything is new, and the loop stops at the first item that is not newer or
                    // not from the current local year.
                    DateTime publishDate = Convert.ToDateTime(array_News[0].Value<string>("publishdate"));
                    if (publishDate > lastUpdate)
                    {
                        foreach (JObject jsonItem in array_News)
                        {
                            publishDate = Convert.ToDateTime(jsonItem.Value<string>("publishdate"));

                            if (publishDate <= lastUpdate) break;
                            if ((publishDate.Year != DateTime.Now.Year)) break;
                            UC_NewsItem newsItem = new UC_NewsItem();
                            newsItem.txt_News_title.MouseLeftButtonUp += txt_MouseLeftButtonUp;
                            newsItem.img = jsonItem.Value<string>("img");
                            newsItem.uri = jsonItem.Value<string>("url");
                            newsItem.title = ReplaceErrorString(jsonItem.Value<string>("title"));
                            newsItem.index = Convert.ToInt32(jsonItem.Value<string>("UniqueId"));
                            newsItem.isChinese = bool_IsChinese;
                            pan_flow.Children.Add(newsItem);

                            // Only the first panel starts visible, and the rotation reveals the
                            // rest.
                            if (pan_flow.Children.Count == 1)
                                pan_flow.Children[0].Visibility = Visibility.Visible;
                            else
                                pan_flow.Children[pan_flow.Children.Count - 1].Visibility = Visibility.Collapsed;
						}
                        bool_newNews = true;
						// Stores the publish day of the newest item, so the next run accepts only
						// strictly later items.
						Registry.SetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_NEWS_LAST_UPDATE__, Convert.ToDateTime(array_News[0].Value<string>("publishdate")).ToString(@"yyyyMMdd"), RegistryValueKind.String);
                    }
                    else { array_News.Clear(); }
                }
            }
            else
            {
                /* FAQ Logic 
                --------------------------------
                * fill the model FAQ list
                * fill the common FAQ list
                * check and sort order by every jobject's publish date
                * Combine
                --------------------------------
                */
                lastUpdate = cfunction.ConvertDateTo_Tw(DateTime.ParseExact(Registry.GetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_FAQ_LAST_UPDATE__, str_start_date).ToString(), @"yyyyMMdd", culture));
                int int_Remove_index = 0;
                // Two requests: one for this model and one for the common list.
                GetFAQ(GetResult(false),GetResult(false,true));
                if (array_FAQ.Count > 0)
                {
                    int int_count = array_FAQ.Count;
                    DateTime publishDate = Convert.ToDateTime(array_FAQ[0].Value<string>("publishdate"));
                    // The newest FAQ must be more than one day past the stored day. Trimming below
                    // then keeps every item after the stored day.
                    if (publishDate > lastUpdate.AddDays(1))
                    {
                        foreach (JToken curToken in array_FAQ)
                        {
                            JObject jsonItem = (JObject)curToken;
                            publishDate = Convert.ToDateTime(jsonItem.Value<string>("publishdate"));
                            if (publishDate <= lastUpdate)
                            {
                                for (int j = 0; j < int_count - int_Remove_index; j++)
                                {
                                    // Removes the older tail in place. With 5 items of which the
                                    // first 2 are newer, int_Remove_index is 2 and index 2 is
                                    // removed 5 - 2 = 3 times, leaving 2. The loop must break
                                    // right after, because the array being enumerated has just
                                    // changed.
                                    array_FAQ[int_Remove_index].Remove();
                                }
                                break;
                            }
                            else int_Remove_index++;
                        }
                        bool_newFAQ = true;
						Registry.SetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_FAQ_LAST_UPDATE__, Convert.ToDateTime(array_FAQ[0].Value<string>("publishdate")).ToString(@"yyyyMMdd"), RegistryValueKind.String);
                        // FAQ titles are HTML-decoded. News titles go through ReplaceErrorString
                        // instead.
                        txt_FAQ_command.Text = System.Web.HttpUtility.HtmlDecode(array_FAQ[0].Value<string>("title"));
                        txt_FAQ_command.Tag = array_FAQ[0].Value<string>("url");
                        // The newest FAQ's productFaqUrl becomes the link behind the "FAQ" header.
                        str_FAQ_list = array_FAQ[0].Value<string>("productFaqUrl");
                    }
                }
                General.Helpers.Log("Notice FAQ count:" + array_FAQ.Count);
            }
        }

        private void GetFAQ(string model_result, string common_result)
        {
            JArray model_array_FAQ = new JArray();
            JArray common_array_FAQ = new JArray();
            try
            {
                // A reply that is not a JSON array, such as "Empty result.", leaves the list
                // empty.
                model_array_FAQ = JsonConvert.DeserializeObject<JArray>(model_result);
            }
            catch { }
            try
            {
                common_array_FAQ = JsonConvert.DeserializeObject<JArray>(common_result);
            }
            catch { }



            if (array_FAQ == null)
            {
                array_FAQ = new JArray();
            }

            if (model_array_FAQ.Count > 0 && common_array_FAQ.Count == 0)
            {
                array_FAQ = model_array_FAQ;
            }
            else if (model_array_FAQ.Count == 0 && common_array_FAQ.Count > 0)
            {
                array_FAQ = common_array_FAQ;
            }
            else if (model_array_FAQ.Count > 0 && common_array_FAQ.Count > 0)
            {
                // Merges two newest-first lists into one newest-first list, taking the newer head
                // each time; ties go to the common list. The loop runs exactly once per item, so
                // both lists are drained. When one list is empty, its head date stays at
                // str_start_date, so the other list always wins.
                int array_count = model_array_FAQ.Count + common_array_FAQ.Count;
                for (int i = 0; i < array_count; i++)
                {
                    try
                    {
                        DateTime model_last = DateTime.ParseExact(str_start_date, @"yyyyMMdd", culture);
                        DateTime common_last = DateTime.ParseExact(str_start_date, @"yyyyMMdd", culture);
                        if (model_array_FAQ.Count != 0)
                            model_last = Convert.ToDateTime(model_array_FAQ[0].Value<string>("publishdate"));
                        if (common_array_FAQ.Count != 0)
                            common_last = Convert.ToDateTime(common_array_FAQ[0].Value<string>("publishdate"));
                        if (model_last > common_last)
                        {
                            array_FAQ.Add(model_array_FAQ[0]);
                            model_array_FAQ.RemoveAt(0);
                        }
                        else
                        {
                            array_FAQ.Add(common_array_FAQ[0]);
                            common_array_FAQ.RemoveAt(0);
                        }
                    }
                    catch { }
                }
            }
            model_array_FAQ = null;
            common_array_FAQ = null;
        }

        private void NextNews(bool Left,bool IsButtondown)
        {
            if (pan_flow.Children.Count >= 2)
            {
                bool_newsLeft = Left;
                // A button click skips the fade-out and switches at once. The timer fades.
                if (!IsButtondown)
                    pan_flow.Children[int_News_children].BeginAnimation(Border.OpacityProperty, Animation_news_out);
                else
                    Animation_news_out_Completed(null, null);
            }
        }

        private void Animation_news_out_Completed(object sender, EventArgs e)
        {
            pan_flow.Children[int_News_children].Visibility = Visibility.Collapsed;
            // Moves one step and wraps at both ends. Left from 0 goes to the last item.
            if (bool_newsLeft)
            {
                if (int_News_children == 0)
                    int_News_children = pan_flow.Children.Count - 1;
                else
                    int_News_children--;
            }
            else
            {
                if (int_News_children == pan_flow.Children.Count - 1)
                    int_News_children = 0;
                else
                    int_News_children++;
            }
            pan_flow.Children[int_News_children].Visibility = Visibility.Visible;
            // The fade-out holds its end value, leaving an item's opacity at 0. Every item that is
            // shown again therefore needs Animation_in, or it would stay invisible.
            pan_flow.Children[int_News_children].BeginAnimation(Border.OpacityProperty, Animation_in);
        }

        private void NextFAQ(bool Left,bool IsButtondown)
        {
            if (array_FAQ.Count >= 2)
            {
                bool_faqsLeft = Left;
                if (!IsButtondown)
                    this.txt_FAQ_command.BeginAnimation(TextBlock.OpacityProperty, Animation_faq_out);
                else
                    Animation_faq_out_Completed(null, null);
            }
        }

        private void Animation_faq_out_Completed(object sender, EventArgs e)
        {
            // The text is swapped while the block is hidden, then faded back in.
            this.txt_FAQ_command.Visibility = System.Windows.Visibility.Hidden;
            int count = array_FAQ.Count;
            if (bool_faqsLeft)
            {
                if (int_FAQ_children == 0)
                    int_FAQ_children = count - 1;
                else
                    int_FAQ_children--;
            }
            else
            {
                if (int_FAQ_children == count - 1)
                    int_FAQ_children = 0;
                else
                    int_FAQ_children++;
            }
            this.txt_FAQ_command.Text = System.Web.HttpUtility.HtmlDecode(array_FAQ[int_FAQ_children].Value<string>("title"));
            this.txt_FAQ_command.Tag = array_FAQ[int_FAQ_children].Value<string>("url");
            this.txt_FAQ_command.Visibility = System.Windows.Visibility.Visible;
            this.txt_FAQ_command.BeginAnimation(TextBlock.OpacityProperty, Animation_in);
        }

        private string GetMarketingName()
        {
            // Returns the Name of the first Win32_ComputerSystemProduct, or "" when WMI fails.
            // Each call runs a new query.
            string _product = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject obj in searcher.Get())
                {
                    _product = Convert.ToString(obj["Name"]);
                    break;
                }
            }
            catch { }
            return _product;
        }

        private bool GetManufacturer()
        {
            string _Manufacturer = "";
            string[] str_Manuf = new string[] { "pelravel", "micro-star", "micro-star international co., ltd" };
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
                foreach (ManagementObject obj in searcher.Get())
                {
                    _Manufacturer = Convert.ToString(obj["Manufacturer"]);
                    break;
                }
            }
            catch { }

            foreach (string s in str_Manuf)
            {
                if (_Manufacturer.ToLower().Contains(s))
                {
                    return true;
                }
            }
            return false;
        }

        private static void OpenWebLink(string url)
        {
            Uri uri;
            // Only absolute http or https links are opened. Anything else, such as an empty FAQ
            // list URL, is ignored.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }
        #endregion

        #region Button and mouse event

        /// <summary>
        /// Rotation pauses while the pointer is over the panel.
        /// </summary>
        private void Notification_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_timer != null)
                _timer.Stop();
        }

        private void Notification_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_timer != null)
                _timer.Start();
        }

        private void img_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the button is released over the image.
            if (e.LeftButton == MouseButtonState.Released)
            {
                switch (((Image)(sender)).Name)
                {
                    case "img_News_Left":
                        this.img_News_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "btn_left_hover.png" : "btn_left_hover_general.png");
                                NextNews(true,true);
                        break;
                    case "img_News_Right":
                        this.img_News_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "btn_right_hover.png" : "btn_right_hover_general.png");
                        NextNews(false,true);
                        break;
                    case "img_FAQ_Left":
                        this.img_FAQ_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "faq_btn_pre_hover.png" : "faq_btn_pre_hover_general.png");
                        NextFAQ(true,true);
                        break;
                    case "img_FAQ_Right":
                        this.img_FAQ_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "faq_btn_next_hover.png" : "faq_btn_next_hover_general.png");
                        NextFAQ(false,true);
                        break;
                    case "img_home":
                        this.img_home.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_home_hover.png");
                        Process.Start("http://www.vendor.example/");
                        break;
                    case "img_close":
                        // Closing marks all messages as read before the process exits.
                        Registry.SetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_S_MESSAGE_NEVER_READ__, 0, RegistryValueKind.String);
                        if(main_window != null)
                            main_window.Close(); 
                        Environment.Exit(0);
                        break;
                }
            }
        }

        private void img_MouseEnter(object sender, MouseEventArgs e)
        {
            switch (((Image)(sender)).Name)
            {
                case "img_News_Left":
                    this.img_News_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "btn_left_hover.png" : "btn_left_hover_general.png");
                    break;
                case "img_News_Right":
                    this.img_News_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "btn_right_hover.png" : "btn_right_hover_general.png");
                    break;
                case "img_home":
                    this.img_home.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_home_hover.png");
                    break;
                case "img_close":
                    this.img_close.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_close_hover.png");
                    break;
                case "img_FAQ_Left":
                    this.img_FAQ_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "faq_btn_pre_hover.png" : "faq_btn_pre_hover_general.png");
                    break;
                case "img_FAQ_Right":
                    this.img_FAQ_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", bool_IsGaming ? "faq_btn_next_hover.png" : "faq_btn_next_hover_general.png");
                    break;
            }
        }

        private void img_MouseLeave(object sender, MouseEventArgs e)
        {
            switch (((Image)(sender)).Name)
            {
                case "img_News_Left":
                    this.img_News_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_left_normal.png");
                    break;
                case "img_News_Right":
                    this.img_News_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image","btn_right_normal.png");
                    break;
                case "img_home":
                    this.img_home.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_home_normal.png");
                    break;
                case "img_close":
                    this.img_close.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_close_normal.png");
                    break;
                case "img_FAQ_Left":
                    this.img_FAQ_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "faq_btn_pre_normal.png");
                    break;
                case "img_FAQ_Right":
                    this.img_FAQ_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "faq_btn_next_normal.png");
                    break;
            }
        }

        private void img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (((Image)(sender)).Name)
            {
                case "img_News_Left":
                    this.img_News_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_left_press.png");
                    break;
                case "img_News_Right":
                    this.img_News_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_right_press.png");
                    break;
                case "img_home":
                    this.img_home.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_home_press.png");
                    break;
                case "img_close":
                    this.img_close.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "btn_close_press.png");
                    break;
                case "img_FAQ_Left":
                    this.img_FAQ_Left.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "faq_btn_pre_press.png");
                    break;
                case "img_FAQ_Right":
                    this.img_FAQ_Right.Source = cfunction.GetImageSource("PELRAVEL Notification", "Image", "faq_btn_next_press.png");
                    break;
            }
        }

        private void txt_MouseEnter(object sender, MouseEventArgs e)
        {
            switch (((TextBlock)(sender)).Name)
            {
                case "txt_FAQ_command":
                    this.txt_FAQ_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom(bool_IsGaming ? "#EE0011" : "#00A4FF");
                    break;
                case "txt_Update_command":
                    this.txt_Update_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom(bool_IsGaming ? "#EE0011" : "#00A4FF");
                    break;
            }
        }

        private void txt_MouseLeave(object sender, MouseEventArgs e)
        {
            switch (((TextBlock)(sender)).Name)
            {
                case "txt_FAQ_command":
                    this.txt_FAQ_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FFFFFF");
                    break;
                case "txt_Update_command":
                    this.txt_Update_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FFFFFF");
                    break;
            }
        }

        private void txt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (((TextBlock)(sender)).Name)
            {
                case "txt_FAQ_command":
                    this.txt_FAQ_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#EE0011");
                    break;
                case "txt_Update_command":
                    this.txt_Update_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#EE0011");
                    break;
            }
        }

        private void txt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (((TextBlock)(sender)).Name)
            {
                case "txt_FAQ":
                case "txt_linkmoreFAQ":
                    OpenWebLink(str_FAQ_list);
                    break;
                case "txt_FAQ_command":
                    OpenWebLink(txt_FAQ_command.Tag.ToString());
                    this.txt_FAQ_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#EE0011");
                    break;
                case "txt_Update_command":
                    // Opens the help desk with the new-update argument, the same one that shows
                    // this row when it is passed to the notice.
                    Process.Start(General.Constants.__FN_EXE_PELRAVEL_HELP_DESK__ + ".exe", General.Constants.__ARGUMENT_NEW_UPDATE__);
                    this.txt_Update_command.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#EE0011");
                    break;
                case "txt_News_title":
                    // int_News_children indexes both pan_flow and array_News. They line up because
                    // GetData adds panels in array order from index 0 and stops at the first item
                    // it skips.
                    OpenWebLink(array_News[int_News_children].Value<string>("url"));
                    break;
            }
        }

        private void criticalupdate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(General.Constants.__FN_EXE_PELRAVEL_HELP_DESK__ + ".exe", General.Constants.__ARGUMENT_OPEN_TO_NEW_MESSAGE_TAB__);
            // Resets the stored unread count to 0 once the help desk is opened on the message tab.
            Registry.SetValue(reg_key_software, General.Constants.__REG_KEYNAME_NOTICE_S_MESSAGE_NEVER_READ__, 0, RegistryValueKind.String);
        }

        #endregion
    }
}
