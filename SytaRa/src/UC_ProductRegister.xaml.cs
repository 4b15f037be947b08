/*
 * Collects a product registration in a WPF user control: purchase date, place of purchase and
 * store name, with the machine's product name and serial number read through WMI and shown as
 * read-only text. On creation a one-shot timer moves to the UI thread, requests the country list
 * from the registration endpoint and builds the month, day and year lists. The first visibility
 * change reads the machine identifiers, copies them into application settings, reads a MAC address
 * and requests the store list for the country held in settings at that moment. Send checks the
 * three inputs, posts the form, and its completion handler shows a completion popup, shows the
 * server's error, or, for one specific error message, updates registry values, may delete a
 * scheduled task and closes the window. Each request has its own WebClient field, created just
 * before the call and disposed in that request's completion handler.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;



namespace SytaRa
{
    public partial class UC_ProductRegister : UserControl
    {
        /// <summary>
        /// Holds the store names from the latest store-list reply; its Name array is bound directly
        /// as the store combo box's items.
        /// </summary>
        ReturnData returnStores = new ReturnData();
        /// <summary>
        /// Each request uses a separate client field so that its completion handler disposes the
        /// same instance that started it.
        /// </summary>
        WebClient client_Send;
        WebClient client_Load_Store;
        WebClient client_LoadCountries;
        string barcode = "";
        string str_MarketingName = "";
        string mac_address = "";
        string current_culture = "";
        /// <summary>
        /// Lower-cased UI culture name split on '-', so "zh-TW" becomes ["zh", "tw"]; only the
        /// second segment is compared with country codes.
        /// </summary>
        string[] Culture;
        /// <summary>
        /// Day numbers 1 to N for the chosen month, rebuilt each time the month or year list
        /// changes so that the day list never offers a date the month lacks.
        /// </summary>
        int[] days;
        /// <summary>
        /// Fires once right away to load countries and the date lists, then disables itself in its
        /// own callback.
        /// </summary>
        System.Threading.Timer WorkTimer_Load;
        /// <summary>
        /// Handlers are attached in code before the timer starts, so list clicks and selection
        /// changes are handled from the first load on.
        /// </summary>
        public UC_ProductRegister()
        {
            this.InitializeComponent();

            // Lower-cased so the region segment compares directly with the lower-cased codes in
            // the country reply.
            current_culture = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
            Culture = current_culture.Split('-');

            //*******************************Event handlers**************************************************
            this.IsVisibleChanged += UC_ProductRegister_IsVisibleChanged;

            // All three radio buttons do the same thing when checked: clear the purchase-place
            // warning and enable send again.
            radio_btn_online_retailer.Checked += radio_btn_online_retailer_Checked;
            radio_btn_reseller.Checked += radio_btn_reseller_Checked;
            radio_btn_retail_store.Checked += radio_btn_retail_store_Checked;

            // The month, day and year lists share one wheel handler, so each wheel notch scrolls
            // any of them by exactly one line.
            uc_product_register_month.PreviewMouseWheel += uc_product_register_month_PreviewMouseWheel;
            uc_product_register_day.PreviewMouseWheel += uc_product_register_month_PreviewMouseWheel;
            uc_product_register_year.PreviewMouseWheel += uc_product_register_month_PreviewMouseWheel;

            // The three lists share one click handler, which tells month and year apart from day
            // by the sender's Name.
            uc_product_register_month.PreviewMouseLeftButtonUp += uc_product_register_month_PreviewMouseLeftButtonUp;
            uc_product_register_day.PreviewMouseLeftButtonUp += uc_product_register_month_PreviewMouseLeftButtonUp;
            uc_product_register_year.PreviewMouseLeftButtonUp += uc_product_register_month_PreviewMouseLeftButtonUp;

            combobox_store_name.SelectionChanged += combobox_store_name_SelectionChanged;

            txt_popup_store_name.TextChanged += txt_popup_store_name_TextChanged;

            btn_popup_send.Click += btn_popup_send_Click;
            btn_popup_close.Click += btn_popup_close_Click;

            time_picker1.Click += time_picker1_Click;
            //**********************************************************************************************
            WorkTimer_Load = new System.Threading.Timer((state) =>
            {
                // The timer callback runs on a thread-pool thread, so the UI work is marshalled to
                // the dispatcher; Invoke blocks until both loads have been started.
                this.Dispatcher.Invoke(() =>
                {
                    LoadCountriesList();
                    LoadDateTimerList();
                });
                // Setting both times to Infinite after the first run turns the 15000 ms period
                // into a one-time load.
                WorkTimer_Load.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }, null, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(15000));
        }

        //*************************************選取Store Name彈窗功能*************************************************************
        private void txt_popup_store_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a truly empty string disables the popup's send button; a name made only of
            // spaces still enables it.
            if (txt_popup_store_name.Text == "")
            {
                btn_popup_send.IsEnabled = false;
            }
            else
            {
                if (!btn_popup_send.IsEnabled)
                {
                    btn_popup_send.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Resetting SelectedIndex to -1 raises SelectionChanged with a null item, which that
        /// handler ignores, so "other" is not left selected and the popup can open again on the
        /// next pick.
        /// </summary>
        private void btn_popup_close_Click(object sender, RoutedEventArgs e)
        {
            if (grid_popup_bg.Visibility == Visibility.Visible)
            {
                grid_popup_bg.Visibility = Visibility.Hidden;
                combobox_store_name.SelectedIndex = -1;
                txt_popup_store_name.Text = "";
            }
        }
        /// <summary>
        /// Copies the current items into strings, appends the typed name and rebinds the list; e.g.
        /// items ["A","Other"] and typed "B" give ["A","Other","B"], and index 2 is selected.
        /// IndexOf returns the first match, so a name already in the list selects that existing
        /// entry.
        /// </summary>
        private void btn_popup_send_Click(object sender, RoutedEventArgs e)
        {
            List<string> oldItems = combobox_store_name.Items.Cast<object>().Select(item => item.ToString()).ToList();
            oldItems.Add(txt_popup_store_name.Text);
            combobox_store_name.ItemsSource = oldItems;
            combobox_store_name.Items.Refresh();

            int i = combobox_store_name.Items.IndexOf(txt_popup_store_name.Text);
            // Selecting happens while the popup is still visible, so if the typed name is "other"
            // the selection handler's hidden-popup check keeps it from reopening the popup.
            combobox_store_name.SelectedItem = combobox_store_name.Items[i];

            grid_popup_bg.Visibility = Visibility.Hidden;
            txt_popup_store_name.Text = "";
        }
        /// <summary>
        /// Enables the popup's send button as soon as any character is typed, before the
        /// TextChanged check runs on the updated text.
        /// </summary>
        private void txt_popup_store_name_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!btn_popup_send.IsEnabled)
            {
                btn_popup_send.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hides the open date list without the date check and send re-enabling that the picker
        /// button's close path performs.
        /// </summary>
        private void product_register_img_bg_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (time_picker1_listbox.Visibility == Visibility.Visible)
                time_picker1_listbox.Visibility = Visibility.Hidden;
        }

        private void combobox_store_name_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection occurs when the popup's close button resets the index, and it must
            // not hide the warning or open the popup.
            if (combobox_store_name.SelectedItem == null)
                return;
            // Any real choice clears the store-name warning and enables send again, including a
            // choice of "other".
            if (txt_require_message_store_name.Visibility == Visibility.Visible)
            {
                txt_require_message_store_name.Visibility = Visibility.Hidden;
                btn_product_register_send.IsEnabled = true;
            }

            // Choosing "other" in any letter case opens the popup for typing a store name, with
            // the popup's send button disabled until text is entered.
            if ((combobox_store_name.SelectedItem.ToString()).ToLower() == "other" && grid_popup_bg.Visibility == Visibility.Hidden)
            {
                grid_popup_bg.Visibility = Visibility.Visible;
                if (btn_popup_send.IsEnabled)
                {
                    btn_popup_send.IsEnabled = false;
                }
            }
        }
        //*******************購買時間的listbox selection變動時出現的動作*******************************
        private void uc_product_register_month_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a month or year click rebuilds the day list; a day click skips straight to the
            // date text below.
            ListBox lb_sender = sender as ListBox;
            if (lb_sender.Name == "uc_product_register_month" || lb_sender.Name == "uc_product_register_year")
            {
                // Month names are parsed with the en-US culture because the list holds en-US
                // names, e.g. "February" gives month 2.
                string month = uc_product_register_month.Items[uc_product_register_month.SelectedIndex].ToString();
                month = DateTime.ParseExact(month, "MMMM", new CultureInfo("en-US")).Month.ToString();
                // The day is read before the day list is rebound, because replacing ItemsSource
                // drops the current selection.
                string day = uc_product_register_day.Items[uc_product_register_day.SelectedIndex].ToString();
                string year = uc_product_register_year.Items[uc_product_register_year.SelectedIndex].ToString();
                // Only the year and month of this first-of-month date are used, to get the month's
                // length.
                DateTime date = Convert.ToDateTime(year + "-" + month + "-1", new CultureInfo("en-US"));

                //********依據年月判斷該月天數*********
                days = Enumerable.Range(1, DateTime.DaysInMonth(date.Year, date.Month)).ToArray();
                uc_product_register_day.ItemsSource = days;
                // Keeps the previous day when the new month has it, and otherwise clamps to the
                // last day; e.g. day 31 with February of a non-leap year gives days 1 to 28,
                // IndexOf returns -1, and index 27 selects day 28.
                int i = uc_product_register_day.Items.IndexOf(Convert.ToInt32(day));
                if (i < 0)
                    i = uc_product_register_day.Items.Count - 1;
                uc_product_register_day.SelectedItem = uc_product_register_day.Items[i];
                uc_product_register_day.ScrollIntoView(uc_product_register_day.Items[uc_product_register_day.SelectedIndex]);
            }
            if (uc_product_register_month.SelectedIndex >= 0 && uc_product_register_day.SelectedIndex >= 0 && uc_product_register_year.SelectedIndex >= 0)
            {
                string month = uc_product_register_month.Items[uc_product_register_month.SelectedIndex].ToString();
                month = DateTime.ParseExact(month, "MMMM", new CultureInfo("en-US")).Month.ToString();
                string day = uc_product_register_day.Items[uc_product_register_day.SelectedIndex].ToString();
                string year = uc_product_register_year.Items[uc_product_register_year.SelectedIndex].ToString();
                // The text has no zero padding, e.g. "2023-2-5", and is later both parsed back to
                // a date and sent as the purchase date.
                string purchaseDate = year + "-" + month + "-" + day;
                time_picker1.Content = purchaseDate;
            }
        }
        //*************產生時間選單的期、月、年******************
        private void LoadDateTimerList()
        {
            try     //刪空字串
            {
                // The en-US month list has 13 entries with an empty last one, so the filter leaves
                // the 12 month names.
                string[] MonthNames = new CultureInfo("en-US").DateTimeFormat.MonthNames;
                MonthNames = (from x in MonthNames where !string.IsNullOrEmpty(x) select x).ToArray();
                uc_product_register_month.ItemsSource = MonthNames;

                days = Enumerable.Range(1, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)).ToArray();
                uc_product_register_day.ItemsSource = days;
                // Offers ten years, from nine years before the current year through the current
                // year.
                var years = Enumerable.Range(DateTime.Now.Year - 9, 10);

                uc_product_register_year.ItemsSource = years.ToArray();
                // Looks up today's month by its en-US name because the list holds en-US names,
                // whatever the system culture.
                int monthIndex = uc_product_register_month.Items.IndexOf(new CultureInfo("en-US").DateTimeFormat.GetMonthName(DateTime.Now.Month));
                int dayIndex = uc_product_register_day.Items.IndexOf(DateTime.Now.Day);
                int yearIndex = uc_product_register_year.Items.IndexOf(DateTime.Now.Year);


                // Preselects today in all three lists; the picker's text is not set here and only
                // changes on a list click or when the list is closed.
                uc_product_register_month.SelectedItem = uc_product_register_month.Items[monthIndex];
                uc_product_register_day.SelectedItem = uc_product_register_day.Items[dayIndex];
                uc_product_register_year.SelectedItem = uc_product_register_year.Items[yearIndex];

                uc_product_register_month.ScrollIntoView(uc_product_register_month.Items[monthIndex]);
                uc_product_register_day.ScrollIntoView(uc_product_register_day.Items[dayIndex]);
                uc_product_register_year.ScrollIntoView(uc_product_register_year.Items[yearIndex]);
            }
            catch
            {
                // On any failure above, the month list falls back to all 13 en-US names, including
                // the empty one, and the other lists keep whatever they had.
                uc_product_register_month.ItemsSource = new CultureInfo("en-US").DateTimeFormat.MonthNames;
            }


        }

        private void UC_ProductRegister_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //******************時間選單開啟及關閉*******************************
        private void time_picker1_Click(object sender, RoutedEventArgs e)
        {
            if ((time_picker1_listbox.Visibility == Visibility.Visible))
            {
                time_picker1_listbox.Visibility = Visibility.Hidden;
                // The content text, from a list click or from today's yyyy-MM-dd form, parses back
                // to a date at midnight, so it compares exactly with DateTime.Today.
                DateTime dt = Convert.ToDateTime(time_picker1.Content, new CultureInfo("en-US"));
                DateTime dateValue = DateTime.Today;
                int iResult = DateTime.Compare(dt, dateValue);

                // Convert.ToDateTime of null content gives DateTime.MinValue, which lands in this
                // branch, so a picker with no text is filled with today.
                if (iResult < 0)//日期小于当前日期
                {
                    if (time_picker1.Content == null)
                        time_picker1.Content = DateTime.Now.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
                }
                else if (iResult != 0)      //選取日期大於當日時需重整至今天
                {
                    //*********产生时间选单之月，日，年****************
                    string[] MonthNames = new CultureInfo("en-US").DateTimeFormat.MonthNames;
                    MonthNames = (from x in MonthNames where !string.IsNullOrEmpty(x) select x).ToArray();
                    uc_product_register_month.ItemsSource = MonthNames;
                    days = Enumerable.Range(1, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)).ToArray();
                    uc_product_register_day.ItemsSource = days;
                    var years = Enumerable.Range(DateTime.Now.Year - 9, 10);
                    uc_product_register_year.ItemsSource = years.ToArray();
                    int monthIndex = uc_product_register_month.Items.IndexOf(new CultureInfo("en-US").DateTimeFormat.GetMonthName(DateTime.Now.Month));    //由于CultureInfo在问当前系统位置别时会有中文及英文两种问法，故用new CultureInfo("en-US")方式指定为："en-US"
                    int dayIndex = uc_product_register_day.Items.IndexOf(DateTime.Now.Day);
                    int yearIndex = uc_product_register_year.Items.IndexOf(DateTime.Now.Year);

                    uc_product_register_month.SelectedItem = uc_product_register_month.Items[monthIndex];
                    uc_product_register_day.SelectedItem = uc_product_register_day.Items[dayIndex];
                    uc_product_register_year.SelectedItem = uc_product_register_year.Items[yearIndex];

                    uc_product_register_month.ScrollIntoView(uc_product_register_month.Items[monthIndex]);
                    uc_product_register_day.ScrollIntoView(uc_product_register_day.Items[dayIndex]);
                    uc_product_register_year.ScrollIntoView(uc_product_register_year.Items[yearIndex]);

                    time_picker1.Content = DateTime.Now.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
                }
                // Closing the list clears the purchase-date warning and enables send whenever send
                // is disabled.
                if (!btn_product_register_send.IsEnabled)
                {
                    txt_require_message_purchase_date.Visibility = Visibility.Hidden;
                    btn_product_register_send.IsEnabled = true;

                }
            }
            //*******************开启时间Listbox***********************
            else if (time_picker1_listbox.Visibility == Visibility.Hidden)
            {
                time_picker1_listbox.Visibility = Visibility.Visible;
                // Scrolling is skipped when any list has no selection, because indexing Items with
                // -1 would throw.
                if (uc_product_register_month.SelectedIndex >= 0 && uc_product_register_day.SelectedIndex >= 0 && uc_product_register_year.SelectedIndex >= 0)
                {
                    uc_product_register_month.ScrollIntoView(uc_product_register_month.Items[uc_product_register_month.SelectedIndex]);
                    uc_product_register_day.ScrollIntoView(uc_product_register_day.Items[uc_product_register_day.SelectedIndex]);
                    uc_product_register_year.ScrollIntoView(uc_product_register_year.Items[uc_product_register_year.SelectedIndex]);
                }
            }
        }
        /// <summary>
        /// The sign of Delta picks the command; it is executed on the element under the pointer and
        /// routes up to the list's scroll viewer, so each notch moves exactly one line.
        /// </summary>
        private void uc_product_register_month_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                ScrollBar.LineDownCommand.Execute(null, e.OriginalSource as IInputElement);
            }
            if (e.Delta < 0)
            {
                ScrollBar.LineUpCommand.Execute(null, e.OriginalSource as IInputElement);
            }
            // Marking the event handled stops the list's own wheel scrolling from running as well.
            e.Handled = true;
        }

        /// <summary>
        /// Clears the purchase-place warning shown by send validation and enables send again; the
        /// other two radio handlers behave the same.
        /// </summary>
        private void radio_btn_retail_store_Checked(object sender, RoutedEventArgs e)
        {
            if (txt_require_message_where_purchase.Visibility == Visibility.Visible)
            {
                txt_require_message_where_purchase.Visibility = Visibility.Hidden;
                if (!btn_product_register_send.IsEnabled)
                {
                    btn_product_register_send.IsEnabled = true;
                }
            }
        }
        private void radio_btn_reseller_Checked(object sender, RoutedEventArgs e)
        {
            if (txt_require_message_where_purchase.Visibility == Visibility.Visible)
            {
                txt_require_message_where_purchase.Visibility = Visibility.Hidden;
                if (!btn_product_register_send.IsEnabled)
                {
                    btn_product_register_send.IsEnabled = true;
                }
            }
        }
        private void radio_btn_online_retailer_Checked(object sender, RoutedEventArgs e)
        {
            if (txt_require_message_where_purchase.Visibility == Visibility.Visible)
            {
                txt_require_message_where_purchase.Visibility = Visibility.Hidden;
                if (!btn_product_register_send.IsEnabled)
                {
                    btn_product_register_send.IsEnabled = true;
                }
            }
        }
        //***********第一次顯示畫面時填入產品名稱及序號，並載入商店列表*****************
        private void UC_ProductRegister_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first makes the identifier load and the store request run only once,
            // on the first visibility change in either direction.
            this.IsVisibleChanged -= UC_ProductRegister_IsVisibleChanged;

            // If WMI fails, the fields keep their empty values, and empty strings are copied into
            // settings and shown.
            GetBarcode();
            GetMarketingName();
            // These settings are only held in memory here; they reach disk when a later Save call
            // in this control saves all settings together.
            Properties.Settings.Default.barcode = barcode;
            Properties.Settings.Default.marketing_name = str_MarketingName;
            txt_product_register_product_name.Text = Properties.Settings.Default.marketing_name;
            txt_product_register_auto_fill_product_name.Text = Properties.Settings.Default.marketing_name;
            txt_product_register_serial_number.Text = Properties.Settings.Default.barcode;

            // The MAC address is captured once here and sent with the registration.
            mac_address = GetMACAddress();
            LoadStoresList();
        }
        //***********載入商店列表*****************
        private void LoadStoresList()
        {
            // Posts a form asking for the store list of the country in settings; the reply arrives
            // in the completion handler, raised on this UI thread.
            client_Load_Store = new WebClient();
            NetworkCredential myNetworkCredential = new NetworkCredential("YOUR_USERNAME", "YOUR_PASSWORD");
            client_Load_Store.Credentials = myNetworkCredential;
            client_Load_Store.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            client_Load_Store.Encoding = Encoding.UTF8;
            client_Load_Store.UploadValuesCompleted += client_Load_Store_UploadValuesCompleted;
            NameValueCollection MyNamedValues = new NameValueCollection();
            MyNamedValues.Add("msiakey", "YOUR_API_KEY");
            MyNamedValues.Add("action", "list");
            MyNamedValues.Add("list", "store");
            MyNamedValues.Add("country", Properties.Settings.Default.country);
            // Only exceptions thrown while starting the upload are caught here, and both leave the
            // store list empty; request failures are reported to the completion handler through
            // e.Error.
            try
            {
                client_Load_Store.UploadValuesAsync(new System.Uri("https://" + myNetworkCredential.UserName + ":" + myNetworkCredential.Password + "@register.vendor.example/rest/endpoint"), MyNamedValues);
            }
            catch (WebException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// A cancelled or failed request disposes the client and leaves the store list unchanged.
        /// </summary>
        private void client_Load_Store_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                client_Load_Store.Dispose();
                return;
            }
            if (e.Error != null)
            {
                client_Load_Store.Dispose();
                return;
            }
            if (e.Result != null)
            {
                string responseFromServer = Encoding.UTF8.GetString(e.Result);
                var jsonResponse = JsonConvert.DeserializeObject<JObject>(responseFromServer);
                // The reply must be a JSON object whose "data" is an array; anything else is
                // ignored.
                if (!(jsonResponse["data"] is JArray))
                {
                    client_Load_Store.Dispose();
                    return;
                }
                // The array is sized from the parsed count and filled in order, so data
                // [{"name":"A"},{"name":"B"}] yields ["A","B"].
                int storeCount = JToken.Parse(responseFromServer).Value<JArray>("data").Count;
                returnStores.Name = new string[(storeCount)];
                int i = 0;
                foreach (JToken result in jsonResponse["data"])
                {
                    returnStores.Name[i] = result.Value<string>("name");
                    i = i + 1;
                }
                // The combo box is reached through the hosting window's named product-register
                // control and receives the new name array.
                UserControl uc_productregister = Window.GetWindow(this).FindName("uc_mainwindow_product_register") as UserControl;
                ComboBox cb_productregister = uc_productregister.FindName("combobox_store_name") as ComboBox;
                cb_productregister.ItemsSource = returnStores.Name;
                client_Load_Store.Dispose();
            }
        }
        //********依照客戶端系統語系選擇相對應國家選項**********
        private void LoadCountriesList()
        {
            // Posts a form asking for the country list; the completion handler picks the country
            // that matches the UI culture's region segment.
            client_LoadCountries = new WebClient();
            NetworkCredential myNetworkCredential = new NetworkCredential("YOUR_USERNAME", "YOUR_PASSWORD");
            client_LoadCountries.Credentials = myNetworkCredential;
            client_LoadCountries.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            client_LoadCountries.Encoding = Encoding.UTF8;
            client_LoadCountries.UploadValuesCompleted += client_LoadCountries_UploadValuesCompleted;
            NameValueCollection MyNamedValues = new NameValueCollection();
            MyNamedValues.Add("msiakey", "YOUR_API_KEY");
            MyNamedValues.Add("action", "list");
            MyNamedValues.Add("list", "countries");
            String URIString = "https://" + myNetworkCredential.UserName + ":" + myNetworkCredential.Password + "@register.vendor.example/rest/endpoint";
            // Only exceptions thrown while starting the upload are caught here; on them no country
            // is chosen and the saved country stays as it was.
            try
            {
                client_LoadCountries.UploadValuesAsync(new Uri(URIString), MyNamedValues);
            }
            catch (WebException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        private void client_LoadCountries_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                client_LoadCountries.Dispose();
                return;
            }
            if (e.Error != null)
            {
                client_LoadCountries.Dispose();
                return;
            }
            if (e.Result != null)
            {
                string responseFromServer = Encoding.UTF8.GetString(e.Result);
                var jsonResponse = JsonConvert.DeserializeObject<JObject>(responseFromServer);
                if (!(jsonResponse["data"] is JArray))
                {
                    client_LoadCountries.Dispose();
                    return;
                }
                    foreach (JToken result in jsonResponse["data"])
                    {
                        // Compares the region segment with each lower-cased code, so "zh-TW"
                        // matches code "TW"; a neutral culture such as "en" has one segment and
                        // never matches.
                        if (Culture.Length > 1 && Culture[1] == result.Value<string>("code").ToLower())
                        {
                            // The first match saves the country name, and Save also writes the
                            // barcode and product name settings held in memory.
                            Properties.Settings.Default.country = result.Value<string>("name");
                            Properties.Settings.Default.Save();
                            break;
                        }
                    }
                    client_LoadCountries.Dispose();
            }
        }
        //****************取得条码********************
        private void GetBarcode()
        {
            try
            {
                // Reads the product's identifying number from Win32_ComputerSystemProduct; with
                // several instances, the last one read wins.
                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject mgmt in searcher.Get())
                {
                    barcode = mgmt["IdentifyingNumber"].ToString();
                }
                searcher.Dispose();
            }
            catch (ManagementException)
            {
                return;
            }
        }
        //****************获取产品名称********************
        private void GetMarketingName()
        {
            try
            {
                // Takes the Name of the first product instance only; Convert.ToString turns a null
                // property into an empty string.
                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject mgmt in searcher.Get())
                {
                    str_MarketingName = Convert.ToString(mgmt["Name"]);
                    break;
                }

            }
            catch
            {
                return;
            }
        }
        //***************取得MAC位置********************
        private String GetMACAddress()
        {
            // Returns the address of the first interface of Ethernet type in the order the system
            // lists them, e.g. "001A2B3C4D5E" with no separators, or an empty string if none
            // exists.
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            List<String> liAllMAC = new List<string>();

            foreach (NetworkInterface adapter in interfaces)
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    liAllMAC.Add(adapter.GetPhysicalAddress().ToString());
                    if (liAllMAC.Count > 0)
                    {

                        return liAllMAC[0].ToString();
                    }
                }
            }
            return "";
        }
        //***********產品登錄畫面最小化及關閉按鈕功能**********
        private void btn_product_register_mini_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the whole hosting window, not just this control.
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        private void btn_product_register_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing only shows the stop-register warning overlay found by name in the hosting
            // window; the window itself stays open.
            UserControl stop_register_warning_ck = Window.GetWindow(this).FindName("uc_mainwindow_stop_register_warning") as UserControl;
            stop_register_warning_ck.Visibility = Visibility.Visible;
        }

        //***********驗證是否填入資料*************
        private void btn_product_register_send_Click(object sender, RoutedEventArgs e)
        {

            // Checks run in this order: date, purchase place, store; the first failure shows its
            // warning, disables send and stops, and the matching input's handler enables send
            // again.
            if (time_picker1.Content == null)
            {
                txt_require_message_purchase_date.Visibility = Visibility.Visible;
                btn_product_register_send.IsEnabled = false;
                return;
            }
            if (radio_btn_online_retailer.IsChecked == false && radio_btn_reseller.IsChecked == false && radio_btn_retail_store.IsChecked == false)
            {
                txt_require_message_where_purchase.Visibility = Visibility.Visible;
                btn_product_register_send.IsEnabled = false;
                return;
            }
            // The whitespace check also covers the empty-string case.
            if (combobox_store_name.SelectedItem == null || (String.IsNullOrEmpty(combobox_store_name.SelectedItem.ToString())) || ((String.IsNullOrWhiteSpace(combobox_store_name.SelectedItem.ToString()))))
            {
                txt_require_message_store_name.Visibility = Visibility.Visible;
                btn_product_register_send.IsEnabled = false;
                return;
            }
            SendProductRegister();
        }
        //***********傳送產品登錄的基本資料****************
        private void SendProductRegister()
        {
            // Posts the registration form; the account email and password come from settings, and
            // the serial number comes from the barcode setting filled on first display.
            client_Send = new WebClient();
            NetworkCredential myNetworkCredential = new NetworkCredential("YOUR_USERNAME", "YOUR_PASSWORD");
            client_Send.Credentials = myNetworkCredential;
            client_Send.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            client_Send.Encoding = Encoding.UTF8;
            client_Send.UploadValuesCompleted += client_Send_UploadValuesCompleted;
            NameValueCollection MyNamedValues = new NameValueCollection();
            MyNamedValues.Add("msiakey", "YOUR_API_KEY");
            MyNamedValues.Add("action", "product_registration");
            MyNamedValues.Add("email", Properties.Settings.Default.email);
            MyNamedValues.Add("password", Properties.Settings.Default.password);
            MyNamedValues.Add("product_sn", Properties.Settings.Default.barcode);
            // Sends the picker's text as it is, so the date may be "2023-2-5" from a list click or
            // "2023-02-05" from today's default.
            MyNamedValues.Add("purchase_date", time_picker1.Content.ToString());
            if (radio_btn_online_retailer.IsChecked == true)
            {
                MyNamedValues.Add("where_to_buy", "Online retailer");
            }
            else if (radio_btn_reseller.IsChecked == true)
            {
                MyNamedValues.Add("where_to_buy", "Reseller");
            }
            else if (radio_btn_retail_store.IsChecked == true)
            {
                MyNamedValues.Add("where_to_buy", "Retail store");
            }
            else
            {
                txt_require_message_where_purchase.Visibility = Visibility.Visible;
                client_Send.Dispose();
                return;
            }
            MyNamedValues.Add("store_name", combobox_store_name.SelectedItem.ToString());
            MyNamedValues.Add("mac", mac_address);
            MyNamedValues.Add("country", Properties.Settings.Default.country);
            // The language is read again from the current UI culture here rather than taken from
            // the value stored at construction.
            MyNamedValues.Add("language", CultureInfo.CurrentUICulture.Name.ToLower());
            String URIString = "https://" + myNetworkCredential.UserName + ":" + myNetworkCredential.Password + "@register.vendor.example/rest/endpoint";

            // Only exceptions thrown while starting the upload are caught here; request failures
            // arrive in the completion handler.
            try
            {
                client_Send.UploadValuesAsync(new Uri(URIString), MyNamedValues);
            }
            catch (WebException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// A cancelled request is dropped silently, and a transport error is shown to the user in a
        /// message box.
        /// </summary>
        private void client_Send_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                client_Send.Dispose();
                return;
            }
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show(e.Error.Message);
                client_Send.Dispose();
                return;
            }
            if (e.Result != null)
            {
                string responseFromServer = Encoding.UTF8.GetString(e.Result);
                var jsonResponse = JsonConvert.DeserializeObject<JObject>(responseFromServer);

                // The reply must carry a "status" field; an "error" status is handled by its
                // message text, and any other status counts as success.
                if (jsonResponse.Value<string>("status").ToLower() == "error")
                {
                    string fail_message = jsonResponse.Value<string>("message");

                    // Only this exact message takes the path that updates the registry, may delete
                    // the task and closes the window instead of showing the message.
                    if (fail_message == "product registerion error (3)")   // The product has registered.
                    {
                        string lastLaunchDate = DateTime.Now.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
                        string unReminderUIValue = "";

                        // An 8-byte pointer means a 64-bit process, which writes under
                        // Wow6432Node; Registry.SetValue creates the key if it is missing.
                        if (IntPtr.Size == 8)
                        {
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "Remind7DaysLater", "False", RegistryValueKind.String);
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                            // GetValue returns the "" default when the value is missing and null
                            // when the key is missing, and neither matches "True" below.
                            unReminderUIValue = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "unReminderUI", "");
                        }
                        else
                        {
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "Remind7DaysLater", "False", RegistryValueKind.String);
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                            unReminderUIValue = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "unReminderUI", "");
                        }

                        if (unReminderUIValue == "True")
                        {
                            // The task is looked up by name including subfolders, but deletion is
                            // attempted only in the root folder, and only when the lookup found
                            // it.
                            using (TaskService ts = new TaskService())
                            {
                                Microsoft.Win32.TaskScheduler.Task task = ts.FindTask("MSISCMTsk", true);
                                if (task != null)
                                    ts.RootFolder.DeleteTask("MSISCMTsk");
                            }
                        }

                        client_Send.Dispose();
                        // Closing the hosting window ends the registration flow; no completion
                        // popup is shown on this path.
                        Window.GetWindow(this).Close();
                        return;
                    }

                    System.Windows.MessageBox.Show(fail_message);
                    client_Send.Dispose();
                    return;
                }

                var responseToken = JToken.Parse(responseFromServer);
                // The returned serial number is saved only when "data" is an object; Save also
                // persists every other setting changed earlier.
                if (responseToken.Value<JObject>("data") != null)
                {
                    Properties.Settings.Default.product_sn = jsonResponse["data"].Value<string>("product_sn");
                    Properties.Settings.Default.Save();
                }
                // Success shows the completion popup found by name in the hosting window; the
                // window stays open.
                UserControl uc_mainwindow_register_complete_popup = Window.GetWindow(this).FindName("uc_mainwindow_register_complete_popup") as UserControl;
                uc_mainwindow_register_complete_popup.Visibility = Visibility.Visible;
                client_Send.Dispose();
            }
        }


        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere in the control while the date list is open runs the picker's full
            // close path, so the date check and send re-enabling also run.
            if (this.time_picker1_listbox.Visibility == Visibility.Visible)
            {
                // Null arguments are passed because the click handler reads neither its sender nor
                // its event args.
                this.time_picker1_Click(null, null);
            }
        }
    }
}
