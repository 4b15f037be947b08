/*
 * Shows a reminder panel that slides in from the right edge of the primary screen and offers to
 * launch a recovery executable, unless the process decides at start-up that it should stay hidden.
 * The constructor swaps in a language dictionary and a model-based theme dictionary, then closes
 * early if another instance holds the named mutex, if the recovery executable is absent, or if the
 * registry flag `unReminderUI` is "True". Otherwise it localizes and highlights the text, sizes
 * the window to the screen, and starts a timer that shows and animates the panel once the
 * notification process has exited. A tray icon can bring the hidden panel back. The button
 * handlers launch external programs, may write the hide flag, dispose the tray icon and close. The
 * registry helpers share the `subkey` field, and both crash handlers start `ReminderRecovery.exe`
 * before ending the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using WinForms = System.Windows.Forms;
using jReminder.Properties;
using Microsoft.Win32.TaskScheduler;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace jReminder
{
    /// <summary>
    /// Interaction logic for PELRAVELReminder.xaml
    /// </summary>
    public partial class PELRAVELReminder : Window
    {
        /// <summary>
        /// Static so the mutex handle made in IsAlreadyRunning stays open for the life of the
        /// process, which lets a later instance see that the name already exists.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// Created at the end of the constructor. Until then it is null, which is why the crash
        /// handlers and SizeChange test it for null before disposing it.
        /// </summary>
        private WinForms.NotifyIcon reminder_NotifyIcon = null;
        /// <summary>
        /// Rebuilt on every SizeChange call. Only its taskbar lookup result is used here, to decide
        /// whether the process must exit.
        /// </summary>
        private AppBarInfo reminder_AppBarInfo = null;

        /// <summary>
        /// Scratch registry path shared by the registry helpers. Each helper overwrites it before
        /// use, except createReg, which opens whatever path the last helper left here.
        /// </summary>
        private string subkey = "";
        /// <summary>
        /// Used by WndProc. A WM_CLOSE with the special wParam/lParam pair there starts the
        /// uninstall path.
        /// </summary>
        private const int WM_CLOSE = 0x0010;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMPOWERSTATUSCHANGE = 10;
        /// <summary>
        /// The WM_POWERBROADCAST message is sent to applications to notify them of a power-management event.
        /// PBT_APMRESUMESUSPEND
        /// Operation is resuming from a low-power state.This message is sent after the PBT_APMRESUMEAUTOMATIC if the resume is triggered by user input, such as pressing a key.
        /// </summary>
        private const int PBT_APMSUSPEND = 0x0004;
        private const int PBT_APMRESUMESUSPEND = 0x0007;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;//32787
        /// <summary>
        /// PBT_APMRESUMEAUTOMATIC
        /// Operation is resuming automatically from a low-power state.
        /// This message is sent every time the system resumes.
        /// The WM_POWERBROADCAST message is broadcast to each suspended window.
        /// Do not use the DispatchMessage or SendMessage function to send this message. 
        /// The handling time for this message should be kept to a minimum.
        /// DefWindowProc returns TRUE.
        /// </summary>
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;

        /// <summary>
        /// Polling timer created in SizeChange that waits for the notification process to exit. It
        /// is also stopped by the tray click, so a manual show is not followed by a second
        /// automatic show.
        /// </summary>
        private System.Threading.Timer WorkTimer;

        /// <summary>
        /// Hidden one-pixel owner window made by HideWindows. Every close path also closes it, so
        /// no invisible window is left open.
        /// </summary>
        private Window main_window = null;
        /// <summary>
        /// One-shot timer in SetUIbyLCID that colours the keywords of the description text on the
        /// UI thread.
        /// </summary>
        private System.Threading.Timer WorkTimer_RTB;
        /// <summary>
        /// True for the general theme and false once CheckModelToApplyUI sees a model name starting
        /// with "g" or "v". It picks blue or red keyword colouring.
        /// </summary>
        private bool applyDefaultUI = true;

        /// <summary>
        /// Working directory at start-up, which is not necessarily the folder of the executable.
        /// </summary>
        public string path_cd = "";
        /// <summary>
        /// Stays empty until the constructor passes all of its early exits, so a crash before that
        /// point does not try to start the recovery program.
        /// </summary>
        public string path_reminderrecovery = "";

        /// <summary>
        /// Language tag chosen in SetUIbyLCID, after the Chinese tags are folded into zh-TW or
        /// zh-CN. It is used for XmlLanguage and the font rules.
        /// </summary>
        string currentLanguage = "";
        /// <summary>
        /// BIOS product name read in the constructor. Its first letter chooses the theme
        /// dictionary.
        /// </summary>
        string system_product_name = "";

        /// <summary>
        /// Initializes a new instance of the PELRAVELReminder class.
        /// </summary>
        public PELRAVELReminder()
        {
            //set language
            if (App.Current.Resources.MergedDictionaries.Count > 0)
            {
                // Language selection only runs when the application already has merged
                // dictionaries, because slot 0 is replaced below. Any failure, such as a missing
                // XAML file, is swallowed and leaves the existing dictionaries in place.
                ResourceDictionary languageResourceDictionary = new ResourceDictionary();
                try
                {
                    string culture = "";
                    // Lower-cased so that the case labels below match. For example, "zh-TW"
                    // becomes "zh-tw" and hits the Traditional Chinese branch.
                    culture = CultureInfo.CurrentUICulture.Name.ToLower();
                    // The full culture name is matched first, only for the Chinese variants,
                    // because their script or region decides between the two Chinese files. All
                    // other cultures fall to the default branch and are matched by language prefix
                    // alone.
                    switch (culture)
                    {
                        case "zh-hant":
                        case "zh-tw":
                        case "zh-hk":
                        case "zh-mo":
                        case "zh-cht":
                            {// Traditional Chinese -> zh-TW
                                languageResourceDictionary.Source = new Uri("Languages/Resource_zh-TW.xaml", UriKind.Relative);
                                break;
                            }
                        case "zh-hans":
                        case "zh-cn":
                        case "zh-chs":
                        case "zh-sg":
                            {// Simplified Chinese -> zh-CN
                                languageResourceDictionary.Source = new Uri("Languages/Resource_zh-CN.xaml", UriKind.Relative);
                                break;
                            }
                        default:
                            {
                                // The prefix before the first hyphen decides the file. For
                                // example, "fr-ca" splits to ["fr","ca"] and loads the fr-FR
                                // dictionary, and "de-at" loads de-DE.
                                string[] lang = culture.Split('-');
                                // A bare language name with no hyphen still works, since Split
                                // returns the whole string as lang[0].
                                switch (lang[0])
                                {
                                    case "ar":  //Arabic/ar-SA
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_ar-SA.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "bg":  //Multilingual App Toolkit Editor	Bulgarian/bg-BG
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_bg-BG.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "cs":  //Multilingual App Toolkit Editor	Czech/cs-CZ
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_cs-CZ.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "da":  //Multilingual App Toolkit Editor	Danish/da-DK
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_da-DK.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "de":  //German/de-DE
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_de-DE.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "el":  //Multilingual App Toolkit Editor	Greek/el-GR
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_el-GR.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "en":  //English/en-US
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_en-US.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "es":  //Spanish/es-ES
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_es-ES.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "et":  //Multilingual App Toolkit Editor	Estonian/et-EE
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_et-EE.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "fi":  //Multilingual App Toolkit Editor	Finnish/fi-FI
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_fi-FI.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "fr":  //French/fr-FR
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_fr-FR.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "he":  //Multilingual App Toolkit Editor	Hebrew/he-IL
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_he-IL.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "hr":  //Multilingual App Toolkit Editor	Croatian/hr-HR
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_hr-HR.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "hu":  //Multilingual App Toolkit Editor	Hungarian/hu-HU
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_hu-HU.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "it":  //Multilingual App Toolkit Editor	Italian/it-IT
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_it-IT.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "ja":  //Multilingual App Toolkit Editor	Japanese/ja-JP
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_ja-JP.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "ko":  //Multilingual App Toolkit Editor	Korean/ko-KR
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_ko-KR.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "lt":  //Multilingual App Toolkit Editor	Lithuanian/lt-LT
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_lt-LT.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "lv":
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_lv-LV.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "nb":  //Multilingual App Toolkit Editor	Norwegian/nb-NO
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_nb-NO.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "nl":  //Multilingual App Toolkit Editor	Dutch/nl-NL
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_nl-NL.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "pl":  //Multilingual App Toolkit Editor	Polish/pl-PL
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_pl-PL.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "pt":
                                        {
                                            // A bare "pt" culture has no second part and takes pt-PT.
                                            if (lang.Length > 1 && lang[1] == "br")
                                            {//Multilingual App Toolkit Editor	Portuguese/pt-BR
                                                languageResourceDictionary.Source = new Uri("Languages/Resource_pt-BR.xaml", UriKind.Relative);
                                            }
                                            else //Multilingual App Toolkit Editor	Portuguese/pt-PT
                                                languageResourceDictionary.Source = new Uri("Languages/Resource_pt-PT.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "ro":  //Multilingual App Toolkit Editor	Romanian/ro-RO
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_ro-RO.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "ru":  //Multilingual App Toolkit Editor	Russian/ru-RU
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_ru-RU.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "sk":  //Multilingual App Toolkit Editor	Slovak/sk-SK
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_sk-SK.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "sl":  //Multilingual App Toolkit Editor	Slovenian/sl-SI
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_sl-SI.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "sr":  //Serbian/sr-Latn-CS
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_sr-Latn-CS.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "sv":  //Multilingual App Toolkit Editor	Swedish/sv-SE
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_sv-SE.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "th":  //Multilingual App Toolkit Editor	Thai/th-TH
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_th-TH.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "tr":  //Multilingual App Toolkit Editor	Turkish/tr-TR
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_tr-TR.xaml", UriKind.Relative);
                                            break;
                                        }
                                    case "uk":  //Multilingual App Toolkit Editor	Ukrainian/uk-UA
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_uk-UA.xaml", UriKind.Relative);
                                            break;
                                        }

                                    // Any language prefix not listed, for example "vi", falls back
                                    // to the English dictionary.
                                    default:
                                        {
                                            languageResourceDictionary.Source = new Uri("Languages/Resource_en-US.xaml", UriKind.Relative);
                                            break;
                                        }
                                }
                                break;

                            }
                    }
                    // The old slot-0 dictionary is emptied rather than removed. The insert then
                    // puts the new dictionary at index 0 and pushes every existing entry up by one
                    // index.
                    App.Current.Resources.MergedDictionaries[0].Clear();
                    // Resources such as reminder_describe_txt are looked up later through these
                    // merged dictionaries, so this must happen before SetUIbyLCID reads them.
                    App.Current.Resources.MergedDictionaries.Insert(0, languageResourceDictionary);
                }
                catch (Exception)
                {
                }
            }

            // The BIOS key is opened with write access even though it is only read. GetValue is
            // called twice, once to test for null and once to read.
            subkey = @"HARDWARE\DESCRIPTION\System\BIOS";
            RegistryKey biosKey = Microsoft.Win32.Registry.LocalMachine;
            biosKey = biosKey.OpenSubKey(subkey, true);
            if (biosKey.GetValue("SystemProductName") != null)
            {
                // Theme selection also needs merged dictionaries. Any exception, including an
                // empty product name or too few dictionaries, is swallowed by the catch below and
                // leaves the theme as it was.
                system_product_name = biosKey.GetValue("SystemProductName").ToString();
                if (App.Current.Resources.MergedDictionaries.Count > 0)
                {
                    ResourceDictionary themeResourceDictionary = new ResourceDictionary();
                    try
                    {
                        // Remove(1) keeps only the first character of the lower-cased name. For
                        // example, a name starting with "G" becomes "g" and takes the gaming
                        // theme.
                        switch (system_product_name.ToLower().Remove(1))
                        {
                            case "g":
                                {// gaming
                                    themeResourceDictionary.Source = new Uri("Resources/Resource_gaming.xaml", UriKind.Relative);
                                    break;
                                }
                            case "v":
                                {
                                    // For names starting with "v", the second space-separated word
                                    // decides. If that word starts with "w", the general theme is
                                    // used; otherwise the gaming theme is used.
                                    string[] split_system_product_name = system_product_name.ToLower().Split(' ');
                                    // The length test stops a one-word name from indexing past the
                                    // array. An empty second word, caused by two spaces in a row,
                                    // makes Remove(1) throw, and the catch then leaves the theme
                                    // unchanged.
                                    if ((split_system_product_name.Length >= 2)
                                        && (split_system_product_name[1].Remove(1) == "w"))
                                    {//virtual workstation
                                        //“workstation”
                                        themeResourceDictionary.Source = new Uri("Resources/Resource_general.xaml", UriKind.Relative);
                                        break;
                                    }
                                    else
                                    {//virtual gaming
                                        //“hybrid”
                                        //“general notebook”
                                        themeResourceDictionary.Source = new Uri("Resources/Resource_gaming.xaml", UriKind.Relative);
                                        break;
                                    }
                                }
                            // Every product name that does not start with "g" or "v" gets the
                            // general theme.
                            default:
                                {
                                    themeResourceDictionary.Source = new Uri("Resources/Resource_general.xaml", UriKind.Relative);
                                    break;
                                }
                        }
                        // Index 2 is counted after the language insert above, which has already
                        // shifted the earlier entries. Clear-then-insert follows the same pattern
                        // as slot 0.
                        App.Current.Resources.MergedDictionaries[2].Clear();
                        App.Current.Resources.MergedDictionaries.Insert(2, themeResourceDictionary);
                    }
                    catch
                    {
                    }
                }
            }

            // Builds the XAML controls. Everything below that touches named elements (MainViewbox,
            // RTB, the buttons) depends on this having run.
            InitializeComponent();
            //Hidden App icon
            try
            {
                // HideWindows must run after InitializeComponent and before the window is shown,
                // because it sets this window's Owner.
                HideWindows();
            }
            catch (Exception )
            {
            }
            //Unhandled Exception
            WinForms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // The early exits are checked in a fixed order: another running instance, a missing
            // recovery executable, then the hide flag. Each one closes both this window and the
            // hidden owner and returns, so no timers or tray icon are created.
            if (IsAlreadyRunning)
            {
                Close();
                if (main_window != null)
                    main_window.Close();
                return;
            }

            // When the recovery executable is missing, the hide flag is also written, so later
            // launches can stop at readHiddenReg.
            if (!isBurnRecoveryExist())//if BurnRecovery is not exist
            {
                // setHiddenReg only changes the flag if the value already exists in the registry.
                setHiddenReg();
                //quit it
                Close();
                if (main_window != null)
                    main_window.Close();
                return;
            }

            // Only the exact string "True" in `unReminderUI` hides the reminder. See
            // readHiddenReg.
            if (readHiddenReg())//if the unReminderUI set to true
            {
                Close();
                if (main_window != null)
                    main_window.Close();
                return;
            }

            // The window stays hidden until the timer in SizeChange finds the PELRAVEL Notification
            // process gone.
            this.Visibility = Visibility.Hidden;

            ////Register UserPreferenceChanged event handler
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            // window_Loaded is empty, so this subscription has no effect beyond registration.
            this.Loaded += new RoutedEventHandler(window_Loaded);

            // The recovery path is set only after all the early exits, so the crash handlers start
            // it only for an instance that got this far.
            path_cd = Environment.CurrentDirectory;
            path_reminderrecovery = path_cd + "\\ReminderRecovery.exe";
            // CheckModelToApplyUI must run before SetUIbyLCID, because the keyword colour chosen
            // there reads applyDefaultUI.
            CheckModelToApplyUI();
            SetUIbyLCID();
            // SizeChange sets the panel size and creates WorkTimer. InitializeNotifyIcon runs
            // after it because the tray click handler stops WorkTimer.
            SizeChange();
            // The tray icon is created last, so the crash handlers find it null if anything
            // earlier throws.
            InitializeNotifyIcon();
        }

        /// <summary>
        /// Chooses the language tag, text direction, fonts and sizes, then fills the description
        /// box and starts the keyword highlighter. For right-to-left languages it swaps in the
        /// alternative "1" controls.
        /// </summary>
        private void SetUIbyLCID()
        {
            System.Globalization.CultureInfo cInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
            int LCID = cInfo.LCID;
            // These two LCIDs are forced to the tag sr-Latn-CS, which matches the Serbian
            // dictionary the constructor picks. All other cultures use the IETF tag as reported.
            if (LCID == 0x81a || LCID == 0x241a)
            {
                currentLanguage = "sr-Latn-CS";
            }
            else
            {
                currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag;
            }


            // The first comparison uses the tag before folding. The second lower-casing below
            // picks up the folded zh-TW or zh-CN value.
            string lowercaseLang = currentLanguage.ToLower();
            if ((lowercaseLang == "zh-hant") || (lowercaseLang == "zh-tw") || (lowercaseLang == "zh-hk") || (lowercaseLang == "zh-mo") ||
                (lowercaseLang == "zh-cht"))
            {//Traditional Chinese
                currentLanguage = "zh-TW";
            }

            if ((lowercaseLang == "zh-hans") || (lowercaseLang == "zh-cn") || (lowercaseLang == "zh-chs") || (lowercaseLang == "zh-sg"))
            {//Simplified Chinese
                currentLanguage = "zh-CN";
            }


            lowercaseLang = currentLanguage.ToLower();
            // Only Arabic and Hebrew prefixes switch to right-to-left. Every other language,
            // including zh, takes the left-to-right branch.
            if ((lowercaseLang.StartsWith("ar")) || (lowercaseLang.StartsWith("he")))
            {//Right to left
                rmHaveRecoveryButton.Visibility = Visibility.Hidden;
                rmHaveRecoveryDescribe.Visibility = Visibility.Hidden;
                rmRecoveryButton.Visibility = Visibility.Hidden;
                // In right-to-left mode the "1" checkbox, description and button are shown and the
                // plain ones are hidden. The plain and "1" controls are mutually exclusive
                // everywhere the checkbox handlers look.
                rmHaveRecoveryButton1.Visibility = Visibility.Visible;

                rmDescribeTextBlock.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmDescribeTextBlock.FlowDirection = FlowDirection.RightToLeft;
                rmDescribeTextBlock_shadow.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmDescribeTextBlock_shadow.FlowDirection = FlowDirection.RightToLeft;
                RTB.FlowDirection = FlowDirection.RightToLeft;
                rmRecoveryButton1.Visibility = Visibility.Visible;

                rmRecoveryButton1.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmRecoveryButton1.FlowDirection = FlowDirection.RightToLeft;

                rmHaveRecoveryDescribe1.Visibility = Visibility.Visible;
                rmHaveRecoveryDescribe1.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmHaveRecoveryDescribe1.FlowDirection = FlowDirection.RightToLeft;

            }
            else
            {
                // The left-to-right branch mirrors the one above, showing the plain controls and
                // hiding the "1" controls.
                rmHaveRecoveryButton1.Visibility = Visibility.Hidden;
                rmHaveRecoveryDescribe1.Visibility = Visibility.Hidden;
                rmRecoveryButton1.Visibility = Visibility.Hidden;
                rmHaveRecoveryButton.Visibility = Visibility.Visible;

                rmDescribeTextBlock.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmDescribeTextBlock.FlowDirection = FlowDirection.LeftToRight;
                rmDescribeTextBlock_shadow.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmDescribeTextBlock_shadow.FlowDirection = FlowDirection.LeftToRight;
                RTB.FlowDirection = FlowDirection.LeftToRight;
                rmRecoveryButton.Visibility = Visibility.Visible;

                rmRecoveryButton.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmRecoveryButton.FlowDirection = FlowDirection.LeftToRight;
                rmHaveRecoveryDescribe.Visibility = Visibility.Visible;

                rmHaveRecoveryDescribe.Language = XmlLanguage.GetLanguage(currentLanguage);
                rmHaveRecoveryDescribe.FlowDirection = FlowDirection.LeftToRight;
                // Chinese text gets a dedicated font and a fixed 14-unit line height on the
                // description.
                if (lowercaseLang.StartsWith("zh"))
                {
                    RTB.FontFamily = new FontFamily("Microsoft JhengHei");
                    rmRecoveryButton.FontFamily = new FontFamily("Microsoft JhengHei");

                    rmHaveRecoveryDescribe.FontFamily = new FontFamily("Microsoft JhengHei");
                    rmHaveRecoveryDescribe.LineHeight = 14;

                }
            }
            //et	ro	lt	  el	  es 	pl	pt	ru	uk  change font Size to 12
            switch (lowercaseLang.Substring(0, 2))
            {
                case "et":
                case "ro":
                case "lt":
                case "el":
                case "es":
                case "pl":
                case "pt":
                case "ru":
                case "uk":
                    // These language prefixes get smaller text: 12 for the description box and
                    // description, 11 for the button. Other languages keep the XAML sizes.
                    RTB.FontSize = 12;
                    rmHaveRecoveryDescribe.FontSize = 12;
                    rmRecoveryButton.FontSize = 11;
                    break;
                default:
                    break;
            }
            // The Serbian LCIDs get the same size reduction, because their tag starts with "sr",
            // which is not in the list above.
            if ((LCID == 0x81a) || (LCID == 0x241a))
            {
                RTB.FontSize = 12;
                rmHaveRecoveryDescribe.FontSize = 12;
                rmRecoveryButton.FontSize = 11;
            }
            // Japanese shrinks the description and button but leaves the description box (RTB) at
            // its XAML size.
            if (lowercaseLang.StartsWith("ja"))
            {
                //maintain ja string
                rmHaveRecoveryDescribe.FontSize = 12;
                rmRecoveryButton.FontSize = 11;
            }


            // The description text comes from whichever language dictionary the constructor
            // loaded.
            string describe = App.Current.Resources["reminder_describe_txt"] as string;
            RTB.AppendText(describe);
            #region Modify color of keyword
            // Highlight the keywords of the description
            TextRange documentRange = new TextRange(RTB.Document.ContentStart, RTB.Document.ContentEnd);

            // The match is case-insensitive, so the keywords are coloured whatever their case in
            // the translated text.
            Regex reg = new Regex(@"(BurnRecovery|της)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Go through the range, applying our regex
            TextPointer pos = RTB.Document.ContentStart;
            // A due time of 0 fires the callback at once on a pool thread. The callback stops the
            // timer itself, so the 50-second period never comes into play and the highlighting
            // runs once.
            WorkTimer_RTB = new System.Threading.Timer(state =>
            {
                try
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // Walks the document one context position at a time. pos is captured from
                        // the enclosing method and advanced by the loop.
                        while (pos != null && pos.CompareTo(RTB.Document.ContentEnd) < 0)
                        {
                            // Only text runs are searched. Element start and end positions are
                            // skipped by GetNextContextPosition.
                            if (pos.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                            {
                                // Match finds at most the first keyword in the text run ahead of
                                // pos. When nothing matches, Index and Length are both 0, so
                                // matchRange below is empty at pos.
                                Match m = reg.Match(pos.GetTextInRun(LogicalDirection.Forward));
                                // The start pointer leans forward and the end pointer leans
                                // backward, so the range covers exactly the matched characters.
                                TextRange matchRange = new TextRange(pos.GetPositionAtOffset(m.Index, LogicalDirection.Forward), pos.GetPositionAtOffset(m.Index + m.Length, LogicalDirection.Backward));
                                // Blue for the default UI and red for the "g" or "v" models,
                                // following CheckModelToApplyUI.
                                if (applyDefaultUI)
                                {
                                    matchRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 164, 255)));//Blue （0,164,255）
                                }
                                else
                                {
                                    matchRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromRgb(226, 0, 18)));//Red
                                }

                                // Resuming from the end of the match lets the text after a keyword
                                // be searched on a later pass.
                                pos = matchRange.End;
                            }
                            pos = pos.GetNextContextPosition(LogicalDirection.Forward);
                        }

                    }));
                }
                catch (Exception)
                {
                    // An exception stops the timer. Whatever was already coloured stays coloured.
                    WorkTimer_RTB.Change(Timeout.Infinite, Timeout.Infinite);
                }
                // Reached on both paths, so the timer is disabled after its first run whether or
                // not it failed.
                WorkTimer_RTB.Change(Timeout.Infinite, Timeout.Infinite);
            }, null, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(50000));
            #endregion
        }

        /// <summary>
        /// Returns true only when the remind-manager key holds `unReminderUI` equal to the exact
        /// string "True". A missing value or any other text, such as "true", gives false.
        /// </summary>
        private bool readHiddenReg()
        {
            // Is64Bit reports the process bitness, so a 64-bit process reads the Wow6432Node copy
            // of the key.
            if (Is64Bit())
            {
                subkey = @"SOFTWARE\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = @"SOFTWARE\PELRAVEL Remind Manager";
            }
            RegistryKey remindManagerKey = Microsoft.Win32.Registry.LocalMachine;
            remindManagerKey = remindManagerKey.OpenSubKey(subkey, true);

            // The key is opened with write access although this method only reads it.
            if (remindManagerKey.GetValue("unReminderUI") != null)
            {
                if (("True" == remindManagerKey.GetValue("unReminderUI").ToString()))
                {
                    remindManagerKey.Close();
                    return true;
                }
                else
                {
                    remindManagerKey.Close();
                    return false;
                }
            }
            else
            {
                // When the value is absent, the method returns without closing the key.
                return false;
            }
        }

        /// <summary>
        /// Creates a one-pixel tool window at -100,-100 and makes it this window's owner.
        /// </summary>
        private void HideWindows()
        {
            main_window = new Window();
            main_window.Top = -100;
            main_window.Left = -100;
            main_window.Width = 1;
            main_window.Height = 1;
            main_window.WindowStyle = WindowStyle.ToolWindow;
            // WPF throws if Owner is set to a window that has never been shown, so the helper is
            // shown before the assignment and hidden after it.
            main_window.Show();
            Owner = main_window;
            // The owner stays alive but invisible, which is why every close path also closes
            // main_window.
            main_window.Hide();
        }

        // * Description: Determine which model to apply appropriate UI.
        // * Input: none
        // * Output: none
        // *****************************************************************************
        private void CheckModelToApplyUI()
        {
            // Repeats the BIOS read from the constructor. This time it only sets the keyword
            // colour flag and checks the key for null.
            RegistryKey biosKey = Microsoft.Win32.Registry.LocalMachine;
            subkey = @"HARDWARE\DESCRIPTION\SYSTEM\BIOS";

            biosKey = biosKey.OpenSubKey(subkey, true);
            if (biosKey != null)
            {
                if (biosKey.GetValue("SystemProductName") != null)
                {
                    try
                    {
                        // Only the first character of the lower-cased product name matters. An
                        // empty name makes Remove throw, and the empty catch then leaves
                        // applyDefaultUI true.
                        string model = biosKey.GetValue("SystemProductName").ToString().ToLower().Remove(1);
                        if ((model == "g") ||
                            (model == "v"))
                        {
                            // The flag is only ever cleared here. Every other model keeps the
                            // default blue highlighting.
                            applyDefaultUI = false;
                        }

                        biosKey.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the recovery executable exists in the chosen Program Files folder. A
        /// 64-bit process checks the "(x86)" folder, and a 32-bit process checks the plain one.
        /// </summary>
        private bool isBurnRecoveryExist()
        {
            string path_x86 = @"C:\Program Files (x86)\BurnRecovery";
            string path_AMD64 = @"C:\Program Files\BurnRecovery";
            // IntPtr.Size reflects the process, not the operating system, so a 32-bit build on
            // 64-bit Windows takes the plain folder.
            if (Is64Bit())
            {//64 bit
                path_AMD64 = path_x86;
            }
            // Only the file's existence is tested, not whether it can run.
            if (System.IO.File.Exists((path_AMD64 + @"\BurnRecovery.exe")))
            {//exist
                return true;
            }
            else
            {//not exist
                return false;
            }
        }

        //OEM_First_Launch

        //Check regedit
        //True: isn't firstlauch
        //False: is firstlauch
        private bool checkReg()
        {
            // Returns true only when the remind-manager key exists and has no `BootTime` value. A
            // key holding `BootTime`, or a missing key, gives false. It also leaves `subkey` set
            // for createReg.
            RegistryKey remindManagerKey = Microsoft.Win32.Registry.LocalMachine;
            if (Is64Bit())
            {
                subkey = @"SOFTWARE\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = @"SOFTWARE\PELRAVEL Remind Manager";
            }
            remindManagerKey = remindManagerKey.OpenSubKey(subkey, true);
            if (remindManagerKey != null)
            {
                if (remindManagerKey.GetValue("BootTime") == null)
                {
                    remindManagerKey.Close();
                    return true;
                }
                else
                {
                    remindManagerKey.Close();
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Create registry of boot time
        /// </summary>
        private void createReg()
        {
            // Records the current day as `BootTime` once Windows setup reports
            // IMAGE_STATE_COMPLETE. It creates the remind-manager key if it is missing.
            RegistryKey remindManagerKey = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey newBaseKey = Microsoft.Win32.Registry.LocalMachine;
            string bootTime;
            // The en-US culture makes the value eight ASCII digits in year, month, day order,
            // whatever the user's culture or calendar.
            bootTime = System.DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US"));

            // Uses the `subkey` left by the previous registry helper. Calling this without one of
            // them first would open the BIOS path or an empty path instead.
            remindManagerKey = remindManagerKey.OpenSubKey(subkey, true);
            if (remindManagerKey != null)
            {
                if (remindManagerKey.GetValue("BootTime") == null)
                {
                    // The value is written only when it is still missing and image setup is
                    // complete. An existing `BootTime` is never overwritten.
                    if (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", "").ToString() == "IMAGE_STATE_COMPLETE")
                    {
                        remindManagerKey.SetValue("BootTime", bootTime);

                    }
                }
                remindManagerKey.Close();
            }
            else
            {
                // The parent key follows the same bitness rule as the other helpers, so the
                // created key lands where readHiddenReg and setHiddenReg look.
                if (Is64Bit())
                {
                    newBaseKey = newBaseKey.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                }
                else
                {
                    newBaseKey = newBaseKey.OpenSubKey(@"SOFTWARE", true);

                }
                // CreateSubKey opens the key if it already exists, so this branch also works when
                // another process created it in the meantime.
                RegistryKey newKey = newBaseKey.CreateSubKey("PELRAVEL Remind Manager");
                if (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", "").ToString() == "IMAGE_STATE_COMPLETE")
                {
                    newKey.SetValue("BootTime", bootTime);
                }
                newKey.Close();
                newBaseKey.Close();
            }
        }

        /// <summary>
        /// Catch SystemEvents_PowerModeChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
       
        }

        /// <summary>
        /// Catch Application_ThreadException event.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Any crash on the WinForms thread starts ReminderRecovery.exe and then ends this
            // process at once, skipping normal WPF shutdown.
            // A crash before the constructor sets the recovery path, or before InitializeNotifyIcon,
            // skips what is not there yet and still exits.
            if (path_reminderrecovery != "")
                Process.Start(path_reminderrecovery);
            // The Icon test guards the dispose, as in every other place the tray icon is disposed.
            if (reminder_NotifyIcon != null && reminder_NotifyIcon.Icon != null)
            {
                reminder_NotifyIcon.Dispose();
            }
            // WinForms Exit only ends message loops. Environment.Exit then ends the whole process
            // with the current exit code, which is 0 unless something has set it.
            System.Windows.Forms.Application.Exit();
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Catch CurrentDomain_UnhandledException event.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Thread aborts are ignored. Any other unhandled exception, from any thread, restarts
            // through the recovery program and terminates, like the WinForms handler above.
            if (!(e.ExceptionObject is ThreadAbortException))
            {
                if (path_reminderrecovery != "")
                    Process.Start(path_reminderrecovery);
                if (reminder_NotifyIcon != null && reminder_NotifyIcon.Icon != null)
                {
                    reminder_NotifyIcon.Dispose();
                }
                System.Windows.Forms.Application.Exit();
                Environment.Exit(Environment.ExitCode);
            }
        }

        /// <summary>
        /// hide window when reverse animation is completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReminderReverseStoryboard_Completed(object sender, EventArgs e)
        {
            // Hides the element named `window` when the reverse animation ends. The tray click can
            // show it again.
            window.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Debug test for animation completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReminderStoryboard_Completed(object sender, EventArgs e)
        {
            Console.WriteLine("Animation completed!!");
        }


        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The native handle exists only once SourceInitialized fires, which is why the hook is
            // added in this handler rather than in the constructor.
            System.IntPtr handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            // Every Win32 message sent to this window now passes through WndProc first.
            System.Windows.Interop.HwndSource.FromHwnd(handle).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }

        //Reference: http://msdn.microsoft.com/en-us/library/windows/desktop/ms725497(v=vs.85).aspx
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_CLOSE is examined. Power broadcasts and all other messages pass through
            // untouched.
            if (msg == WM_CLOSE)
            {
                int wParamValue = wParam.ToInt32();
                int lParamValue = lParam.ToInt32();
                // Only this exact pair, wParam 30 and lParam 31, triggers the uninstall. An
                // ordinary close with zero parameters falls through.
                if ((30 == wParamValue) && (31 == lParamValue))
                {
                    if (reminder_NotifyIcon.Icon != null)
                    {
                        reminder_NotifyIcon.Dispose();
                    }
                    // The silent uninstaller is started before the scheduled task is removed.
                    // Neither call waits for the other to finish.
                    UninstallProcedure();
                    DeleteTaskSchedule();
                }
            }
            // handled is never set, so WPF still runs its normal processing for every message,
            // including this WM_CLOSE.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Removes the scheduled task "MSISCMTsk" if it exists. Shared by the uninstall path and
        /// setHiddenReg.
        /// </summary>
        private void DeleteTaskSchedule()
        {
            using (TaskService ts = new TaskService())
            {
                // The true argument searches all task folders. The delete below targets the root
                // folder by name.
                Task task = ts.FindTask("MSISCMTsk", true);
                if (task != null)
                {
                    ts.RootFolder.DeleteTask("MSISCMTsk");
                }
            }
        }

        /// <summary>
        /// Starts setup.exe with a silent flag and the uninstall response file from the product
        /// folder. It does not wait for the process to exit.
        /// </summary>
        private void UninstallProcedure()
        {
            string path_x86 = @"C:\Program Files (x86)\PELRAVEL\PELRAVEL Remind Manager";
            string path_AMD64 = @"C:\Program Files\PELRAVEL\PELRAVEL Remind Manager";
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "setup.exe";
            // Same bitness rule as isBurnRecoveryExist: a 64-bit process uses the "(x86)" folder.
            if (Is64Bit())
            {//64 bit
                // The response-file path is wrapped in quotes because the folder names contain
                // spaces.
                psi.Arguments = " /s /f1\"" + path_x86 + "\\suninstall.iss\"";
            }
            else
            {//32 bit
                psi.Arguments = " /s /f1\"" + path_AMD64 + "\\suninstall.iss\"";
            }
            psi.CreateNoWindow = false;
            // With UseShellExecute false, the bare file name "setup.exe" is resolved by the
            // process-creation search rules rather than by the shell.
            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process proc = new Process();
            proc.StartInfo = psi;
            proc.Start();
        }

        /// <summary>
        /// Catch SystemEvents_UserPreferenceChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only the Icon preference category triggers a resize. The check runs on every change
            // notification.
            if (e.Category == UserPreferenceCategory.Icon)
                SizeChange();
        }
        /// <summary>
        /// Adjust the size of the window by the current resolution.
        /// </summary>
        private void SizeChange()
        {
            // WinForms bounds are in device pixels, while SystemParameters gives WPF units. Their
            // ratio is the display scale used below.
            double screenWidth_forms = WinForms.Screen.PrimaryScreen.Bounds.Width;//real width
            double screenheight_forms = WinForms.Screen.PrimaryScreen.Bounds.Height;//real height
            double screenWidth_window = SystemParameters.PrimaryScreenWidth;//4k real width*2
            double screenheight_window = SystemParameters.PrimaryScreenHeight;//4k real height*2
            double window_workarea_height = SystemParameters.WorkArea.Height;

            // When the work area is shorter than the screen, a taskbar sits at the top or bottom.
            // The bottom margin lifts the panel above it, and the -330 right margin starts the
            // panel off-screen for the slide-in.
            if (window_workarea_height != screenheight_window)
            {//notice
                // For example, a 1080-unit screen with a 1040-unit work area gives a 40-unit
                // bottom margin.
                MainViewbox.Margin = new Thickness(0, 0, -330, screenheight_window - window_workarea_height);//notice 4k
            }
            // ratio_width compares device pixels with WPF units. At 3840 wide and 200% scaling, it is
            // 3840/1920 = 2 and width = 330*(3840/1920)/2 = 330, so the panel keeps the same
            // physical share of the screen as it has at 1920x1080.
            double ratio_width = screenWidth_forms / screenWidth_window;
            // For example, at 2160 pixels high and 200% scaling, ratio_height is 2160/1080 = 2, so
            // height = 260*2/2 = 260 units.
            double ratio_height = screenheight_forms / screenheight_window;
            double width = 330 * (screenWidth_forms / 1920) / ratio_width;
            // At 1920x1080 and 100% scaling, both ratios are 1 and the panel is exactly 330 by 260
            // units.
            double height = 260 * (screenheight_forms / 1080) / ratio_height;
            double begin_margin = 435 * (screenheight_forms / 1080) / ratio_height;
            reminder_AppBarInfo = new AppBarInfo();
            // If the taskbar position cannot be found, the process exits at once. The throw after
            // Environment.Exit is not reached.
            if (!reminder_AppBarInfo.GetSystemTaskBarPosition())
            {
                WinForms.Application.Exit();
                if (reminder_NotifyIcon != null && reminder_NotifyIcon.Icon != null)
                {
                    reminder_NotifyIcon.Dispose();
                }
                Environment.Exit(Environment.ExitCode);
                throw new Exception("Failed to find an AppBar that matched the given criteria");
            }
            // The window itself covers the whole primary screen in WPF units. The Viewbox inside
            // it is the visible panel.
            MainViewbox.Width = width;
            MainViewbox.Height = height;
            this.Width = screenWidth_window;
            this.Height = screenheight_window;
            // The timer polls every 15 seconds until the PELRAVEL Notification process is gone,
            // then shows the panel once and stops. This keeps the two popups from overlapping.
            WorkTimer = new System.Threading.Timer(state =>
            {
                try
                {
                    // The panel waits while any process named "PELRAVEL Notification" is running.
                    // The first tick fires immediately, so with no such process the panel appears
                    // at once.
                    if (Process.GetProcessesByName("PELRAVEL Notification").Length == 0)
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            this.Visibility = Visibility.Visible;
                        }));
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            StartStoryboard();
                        }));
                        // Stopping the timer after the first show keeps later ticks from
                        // restarting the animation.
                        WorkTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
                catch (Exception)
                {
                    // Any error stops polling for good. After that, the panel can only be shown
                    // from the tray icon.
                    WorkTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }, null, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(15000));
        }
        /// <summary>
        /// Animation Storyboard
        /// </summary>
        private void StartStoryboard()
        {
            // Slides the panel in by animating its margin over 2 seconds.
            ThicknessAnimation marginAnimation = new ThicknessAnimation();
            marginAnimation.From = MainViewbox.Margin;
            // Only the right margin moves. From the starting -330 it travels to 40, a 370-unit
            // slide, while the bottom margin keeps the taskbar offset.
            marginAnimation.To = new Thickness(0, 0, 40, MainViewbox.Margin.Bottom);
            marginAnimation.Duration = TimeSpan.FromSeconds(2);
            MainViewbox.BeginAnimation(Viewbox.MarginProperty, marginAnimation);
        }

        private bool Is64Bit()
        {
            // Pointer size is 8 only in a 64-bit process. A 32-bit process returns false even on
            // 64-bit Windows.
            if (IntPtr.Size == 8)
            {
                return true;
            }
            return false;

        }

        //Initialize NotifyIcon
        private void InitializeNotifyIcon()
        {
            // Uses the icon from the project resources. The crash and close paths test this Icon
            // before disposing.
            reminder_NotifyIcon = new WinForms.NotifyIcon();
            reminder_NotifyIcon.Icon = jReminder.Properties.Resources.remind;
            // The context menu is empty, so right-clicking shows no commands.
            reminder_NotifyIcon.ContextMenu = new WinForms.ContextMenu();
            // A click re-shows the panel only when it is hidden. See the handler below.
            reminder_NotifyIcon.Click += reminder_NotifyIcon_Click;
            reminder_NotifyIcon.Visible = true;
        }

        //Show the window when the NotifyIcon is clicked.
        private void reminder_NotifyIcon_Click(object sender, EventArgs e)
        {
            // A visible panel ignores the click, so repeated clicks do not restart the animation.
            if (System.Windows.Visibility.Hidden == window.Visibility)
            {
                window.Visibility = System.Windows.Visibility.Visible;

                StartStoryboard();
                // Stops the polling timer so it cannot show and animate the panel a second time
                // after this manual show.
                WorkTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void timer_Tick(object sender, System.EventArgs e)
        {
           
        }
        private void timerForClose_Tick(object sender, System.EventArgs e)
        {
            // Closes only this window. The hidden owner window stays open.
            this.Close();
        }
        private static bool IsAlreadyRunning
        {
            get
            {
                // The mutex name is "Global\\" plus the executable's file name, so instances are
                // counted across all sessions, and a renamed copy counts as a different program.
                string strLoc = Assembly.GetExecutingAssembly().Location;
                FileInfo fileInfo = new FileInfo(strLoc);
                string fileName = fileInfo.Name;
                bool createdNew;

                // Asks for initial ownership. createdNew is false when any process already holds a
                // handle to a mutex with this name.
                mutex = new System.Threading.Mutex(true, "Global\\" + fileName, out createdNew);
                // Ownership is released at once. The handle stays open through the static field,
                // so a later instance still sees createdNew false.
                if (createdNew)
                {
                    mutex.ReleaseMutex();
                }
                // True means another instance was found first. The first instance gets false and
                // continues starting up.
                return !createdNew;
            }
        }

        #region Button Click Event
        private void rmRegisterButton_Click(object sender, RoutedEventArgs e)
        {
            // Looks for the register program next to this assembly, not in the working directory
            // saved in path_cd.
            string procApplicationDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Process p = new Process();
            p.StartInfo.FileName = procApplicationDir + @"\PELRAVELOnlineRegister.exe";
            try
            {
                p.Start();
            }
            catch (System.Exception ex)
            {

                // A launch failure shows the full exception text, and the handler still goes on to
                // hide the panel.
                MessageBox.Show(Convert.ToString(ex));

            }

            // Hides the panel and disposes the tray icon without closing either window, unlike the
            // home and close buttons.
            window.Visibility = System.Windows.Visibility.Hidden;

            if (reminder_NotifyIcon.Icon != null)
            {
                reminder_NotifyIcon.Dispose();
            }
        }

        private void rmHomeButton_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();
            p.StartInfo.FileName = "http://www.vendor.example/language/";
            try
            {
                p.Start();
            }
            catch (System.Exception ex)
            {

                MessageBox.Show(Convert.ToString(ex));

            }

            // After the browser launch the panel is hidden. The windows are closed only inside the
            // Icon check below.
            window.Visibility = System.Windows.Visibility.Hidden;

            if (reminder_NotifyIcon.Icon != null)
            {
                reminder_NotifyIcon.Dispose();


                // The close happens only when the icon still holds an image. Otherwise the panel
                // is just hidden.
                Close();
                if (main_window != null)
                    main_window.Close();
            }
        }

        private void rmCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Also called by rmRecoveryButton_Click with null arguments. This is allowed because
            // neither argument is used.
            window.Visibility = System.Windows.Visibility.Hidden;

            if (reminder_NotifyIcon.Icon != null)
            {
                reminder_NotifyIcon.Dispose();

                // As in the home button, closing both windows depends on the tray icon still
                // having its Icon.
                Close();
                if (main_window != null)
                    main_window.Close();
            }
        }
        #endregion Button Click Event

        #region HaveBurnRecovery
        /// <summary>
        /// Serves both the left-to-right checkbox and its right-to-left counterpart. Whichever one
        /// is visible decides whether the recovery button text becomes the close caption.
        /// </summary>
        private void rmHaveRecoveryButton_Checked(object sender, RoutedEventArgs e)
        {
            if (rmHaveRecoveryButton.Visibility == Visibility.Visible)
            {
                if (true == rmHaveRecoveryButton.IsChecked)
                    rmRecoveryButton.Content = (App.Current.Resources["reminder_close_txt"] as string);
            }
            // In both branches only the Content of rmRecoveryButton is changed.
            if (rmHaveRecoveryButton1.Visibility == Visibility.Visible)
            {
                if (true == rmHaveRecoveryButton1.IsChecked)
                    rmRecoveryButton.Content = (App.Current.Resources["reminder_close_txt"] as string);
            }
        }

        /// <summary>
        /// Mirrors the Checked handler and puts the recovery caption back when the visible checkbox
        /// is cleared.
        /// </summary>
        private void rmHaveRecoveryButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (rmHaveRecoveryButton.Visibility == Visibility.Visible)
            {
                if (false == rmHaveRecoveryButton.IsChecked)
                    rmRecoveryButton.Content = (App.Current.Resources["reminder_recovery_click_txt"] as string);
            }
            if (rmHaveRecoveryButton1.Visibility == Visibility.Visible)
            {
                if (false == rmHaveRecoveryButton1.IsChecked)
                    rmRecoveryButton.Content = (App.Current.Resources["reminder_recovery_click_txt"] as string);
            }
        }

        /// <summary>
        /// If the visible checkbox is ticked, writes the hide flag, then launches the recovery
        /// executable if present, then closes the reminder.
        /// </summary>
        private void rmRecoveryButton_Click(object sender, RoutedEventArgs e)
        {
            string path_x86 = @"C:\Program Files (x86)\BurnRecovery";
            string path_AMD64 = @"C:\Program Files\BurnRecovery";
            // Same folder rule as isBurnRecoveryExist, so the check here and the one at start-up
            // look in the same place.
            if (Is64Bit())
            {//64 bit
                path_AMD64 = path_x86;
            }
            string filePath = path_AMD64 + "\\BurnRecovery.exe";
            // Only the checkbox that SetUIbyLCID made visible is consulted, so at most one of the
            // two setHiddenReg calls runs.
            if (rmHaveRecoveryButton.Visibility == Visibility.Visible)
            {
                if (true == rmHaveRecoveryButton.IsChecked)
                {
                    setHiddenReg();
                }
            }
            if (rmHaveRecoveryButton1.Visibility == Visibility.Visible)
            {
                if (true == rmHaveRecoveryButton1.IsChecked)
                {
                    setHiddenReg();
                }
            }

            // If the file has disappeared since start-up, the launch is skipped without a message
            // and the panel still closes.
            if (System.IO.File.Exists(filePath))
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                // The bare file name resolves against WorkingDirectory because ProcessStartInfo
                // uses the shell by default here.
                psi.FileName = "BurnRecovery.exe";
                psi.WorkingDirectory = path_AMD64;
                Process proc = new Process();
                proc.StartInfo = psi;
                proc.Start();
            }
            // Reuses the close handler for hiding, disposing the icon and closing both windows.
            rmCloseButton_Click(null, null);
        }

        //OEM_First_Launch
        private void setHiddenReg()
        {
            // Sets `unReminderUI` to "True" and, when registration is recorded as complete,
            // removes the scheduled task. Nothing is written if the key or that value is missing.
            RegistryKey remindManagerKey = Microsoft.Win32.Registry.LocalMachine;

            if (Is64Bit())
            {
                subkey = @"SOFTWARE\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = @"SOFTWARE\PELRAVEL Remind Manager";
            }
            // Unlike readHiddenReg, this checks for a missing key and silently does nothing.
            remindManagerKey = remindManagerKey.OpenSubKey(subkey, true);

            if (remindManagerKey != null)
            {
                // The flag is only overwritten, never created, so a fresh key without
                // `unReminderUI` stays unchanged.
                if (remindManagerKey.GetValue("unReminderUI") != null)
                {
                    // Written as the string "True", the exact text readHiddenReg compares against.
                    remindManagerKey.SetValue("unReminderUI", "True");
                    string firstLaunch = "";
                    string remindAgain = "";
                    string registerSuccess = "";
                    // Values that are absent stay "", which can never equal "False" or "True", so
                    // a missing value fails both task-deletion tests below.
                    if (remindManagerKey.GetValue("FirstLaunch") != null)
                    {
                        firstLaunch = remindManagerKey.GetValue("FirstLaunch").ToString();
                    }
                    if (remindManagerKey.GetValue("Remind7DaysLater") != null)
                    {
                        remindAgain = remindManagerKey.GetValue("Remind7DaysLater").ToString();
                    }
                    if (remindManagerKey.GetValue("registerSuccess") != null)
                    {
                        registerSuccess = remindManagerKey.GetValue("registerSuccess").ToString();
                    }
                    // For example, `FirstLaunch` "False", `Remind7DaysLater` "False" and
                    // `registerSuccess` "True" deletes the task. Changing any one of them skips
                    // this branch.
                    if (("False" == firstLaunch) && ("False" == remindAgain) && ("True" == registerSuccess))
                    {
                        DeleteTaskSchedule();
                        //Hidden registry
                        remindManagerKey.Close();
                        return;
                    }

                    // The second route to deleting the task needs both `unRegisterUI` and
                    // `registerSuccess` to be "True". FirstLaunch and the remind value are not
                    // checked here.
                    if ((remindManagerKey.GetValue("unRegisterUI") != null) && ("True" == remindManagerKey.GetValue("unRegisterUI").ToString()) && ("True" == registerSuccess))
                    {
                        DeleteTaskSchedule();
                        //Hidden registry
                        remindManagerKey.Close();
                        return;
                    }
                }
                // Reached when neither deletion condition holds or the hide value was missing. The
                // flag written above is kept.
                remindManagerKey.Close();
            }
        }
        #endregion HaveBurnRecovery

        /// <summary>
        /// Subscribed in the constructor but empty, so loading triggers nothing here.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
       

    }
}
