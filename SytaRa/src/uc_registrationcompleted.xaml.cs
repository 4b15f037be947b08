/*
 * Drives the screen shown after registration finishes, which fills the product name from settings
 * on its first visibility change. The close and decline-questionnaire buttons run the same
 * sequence. They write reminder-off values and the current date to the registry key chosen by
 * process bitness, then read unReminderUI. If that reads "True" they delete the MSISCMTsk
 * scheduled task, and then they close the host window. Three other buttons open web pages, two of
 * them carrying values from settings, and show the exception text if launching fails.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json;
using System.Windows.Controls;
using Microsoft.Win32.TaskScheduler;
namespace SytaRa
{
    /// <summary>
    /// uc_registrationcompleted.xaml 的互動邏輯
    /// </summary>
    public partial class UC_RegistrationCompleted : UserControl
    {
        public UC_RegistrationCompleted()
        {
            InitializeComponent();
            this.IsVisibleChanged += UC_RegistrationCompleted_IsVisibleChanged;
        }

        /// <summary>
        /// Detaching on the first change means the product name is read from settings only once,
        /// the first time the control is shown or hidden.
        /// </summary>
        private void UC_RegistrationCompleted_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.IsVisibleChanged -= UC_RegistrationCompleted_IsVisibleChanged;
            txt_product_name.Text = Properties.Settings.Default.marketing_name;
        }

        private void btn_register_completed_close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string unReminderUI = "";
            // The en-US culture pins a Gregorian year-month-day string, the form stored in
            // LastLaunchDate.
            string lastLaunchDate = DateTime.Now.ToString("yyyy-MM-dd", new CultureInfo("en-US"));

            // Bitness is tested inline here: an 8-byte pointer means a 64-bit process, which uses
            // the Wow6432Node path.
            if (IntPtr.Size == 8) // 64-bit
            {
                //set values in registry
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "Remind7DaysLater", "False", RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "FirstLaunch", "False", RegistryValueKind.String);
                // A missing value gives the default "", and a missing key gives null; either fails
                // the "True" check.
                unReminderUI = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "unReminderUI", "");
            }
            else
            {
                //set values in registry
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "Remind7DaysLater", "False", RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "FirstLaunch", "False", RegistryValueKind.String);
                unReminderUI = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "unReminderUI", "");
            }

            // The comparison is ordinal and case-sensitive, so only the exact string "True"
            // triggers the cleanup and "true" does not.
            if (unReminderUI == "True")
            {
                using (TaskService ts = new TaskService())
                {
                    // Searched with subfolders included, and deleted from the root folder only
                    // when found.
                    Microsoft.Win32.TaskScheduler.Task task = ts.FindTask("MSISCMTsk", true);

                    if (task != null)
                    {
                        ts.RootFolder.DeleteTask("MSISCMTsk");
                    }
                }
            }

            // Closes the whole host window, not just this control.
            System.Windows.Window.GetWindow(this).Close();
        }

        private void btn_register_completed_mini_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
            // Minimizes the host window without writing any registry values.
            System.Windows.Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Performs the same registry writes, task cleanup and window close as the close button, so
        /// a change to that behavior has to be made in both handlers.
        /// </summary>
        private void btn_register_complete_not_fill_questionnaire_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string unReminderUI = "";
            string lastLaunchDate = DateTime.Now.ToString("yyyy-MM-dd", new CultureInfo("en-US"));

            if (IntPtr.Size == 8) // 64-bit
            {
                //set values in registry
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "Remind7DaysLater", "False", RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "FirstLaunch", "False", RegistryValueKind.String);
                unReminderUI = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "unReminderUI", "");
            }
            else
            {
                //set values in registry
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "Remind7DaysLater", "False", RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "FirstLaunch", "False", RegistryValueKind.String);
                unReminderUI = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "unReminderUI", "");
            }
            if (unReminderUI == "True")
            {
                using (TaskService ts = new TaskService())
                {
                    Microsoft.Win32.TaskScheduler.Task task = ts.FindTask("MSISCMTsk", true);

                    if (task != null)
                    {
                        ts.RootFolder.DeleteTask("MSISCMTsk");
                    }
                }
            }

            System.Windows.Window.GetWindow(this).Close();
        }

        private void btn_register_completed_upload_receipt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process myProcess = new Process();
            // Email and serial are percent-escaped and null becomes empty. For example, an email
            // of "a b@x" is sent as "a%20b%40x".
            myProcess.StartInfo.FileName = "https://register.vendor.example/page/invoice?email=" + Uri.EscapeDataString(Properties.Settings.Default.email ?? "") + "&product_sn=" + Uri.EscapeDataString(Properties.Settings.Default.product_sn ?? "");

            try
            {
                // Any failure to launch the address lands in the catch below.
                myProcess.Start();
            }
            catch (Exception ex)
            {
                
                // Shows the full exception, including its stack trace, as the message text.
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        private void btn_register_complete_warranty_extension_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process myProcess = new Process();
            // A fixed address that uses no values from settings.
            myProcess.StartInfo.FileName = "https://register.vendor.example/page/survey_get_free_3_month_warranty";

            try
            {
                myProcess.Start();
            }
            catch (Exception ex)
            {
                
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        private void btn_register_complete_fill_questionnaire_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process myProcess = new Process();
            // The barcode setting is appended as is, without the escaping applied to email and
            // serial.
            myProcess.StartInfo.FileName = "https://register.vendor.example/?ref=page/survey_2016/nb/" + Properties.Settings.Default.barcode;

            try
            {
                myProcess.Start();
            }
            catch (Exception ex)
            {
                
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
    }
}
