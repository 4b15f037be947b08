/*
 * Handles a warning panel about leaving registration. The constructor hides the Benefit4 element
 * for cultures whose IETF tag starts with "tr". It also caches the process bitness, which selects
 * the registry path: the Wow6432Node key for 64-bit processes and the plain Software key
 * otherwise. The close button records the reminder choice under HKEY_LOCAL_MACHINE, may remove the
 * scheduled task MSISCMTsk, and closes the host window. The two keep-login buttons only collapse
 * the panel.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.Globalization;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Management;
using Microsoft.Win32.TaskScheduler;


namespace SytaRa
{
    /// <summary>
    /// UC_StopRegisterWarning.xaml 的互動邏輯
    /// </summary>
    public partial class UC_StopRegisterWarning : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read on every close to pick the registry key path.
        /// </summary>
        private Boolean bIs64Bit; 
        public UC_StopRegisterWarning()
        {
            InitializeComponent();

            checkbox_stop_register_warning.Click += new RoutedEventHandler(checkbox_stop_register_warning_Click);

            // Any failure while reading the culture is swallowed, which leaves Benefit4 visible.
            try
            {
                // Lowercased so that both "tr" and "tr-TR" (which becomes "tr-tr") pass the prefix
                // test.
                String languageTag = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag.ToLower();

                if (languageTag.StartsWith("tr"))
                {
                    Benefit4.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
            catch
            {

            }


            bIs64Bit = Is64Bit();

        }

        private void checkbox_stop_register_warning_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Reports the bitness of the process, not of the OS: an 8-byte pointer means a 64-bit
        /// process. A 32-bit process on 64-bit Windows therefore returns false.
        /// </summary>
        private Boolean Is64Bit()
        {
            if (IntPtr.Size == 8) // 64-bit
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collapses the panel only; nothing is written to the registry.
        /// </summary>
        private void btn_uc_stop_register_warning_keep_login_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void btn_uc_stop_register_warning_close_Click(object sender, System.Windows.RoutedEventArgs e)
        {



            // Stays empty in the checked branch, where the task cleanup is skipped.
            string unReminderUI = "";
            // The fixed en-US culture produces a Gregorian year-month-day string regardless of the
            // user's calendar.
            string lastLaunchDate = DateTime.Now.ToString("yyyy-MM-dd", new CultureInfo("en-US"));

            // Only an explicit false takes this branch. A null (indeterminate) checkbox falls to
            // the else branch and sets Remind7DaysLater to True.
            if (checkbox_stop_register_warning.IsChecked == false)
            {

                if (bIs64Bit) // 64-bit
                {
                    //set values in registry
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "Remind7DaysLater", "False", RegistryValueKind.String);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "FirstLaunch", "False", RegistryValueKind.String);
                    // GetValue yields the default "" when the value is absent and null when the
                    // key itself is missing. Either result fails the "True" test below.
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
                        // The task is looked up with subfolders included in the search, and it is
                        // deleted from the root folder only when found.
                        Microsoft.Win32.TaskScheduler.Task task = ts.FindTask("MSISCMTsk", true);

                        if (task != null)
                        {
                            ts.RootFolder.DeleteTask("MSISCMTsk");
                        }
                    }
                }
            }
            else
            {
                if (bIs64Bit) // 64-bit
                {
                    //set values in registry
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "Remind7DaysLater", "True", RegistryValueKind.String);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\PELRAVEL Remind Manager", "FirstLaunch", "False", RegistryValueKind.String);
                }
                else
                {
                    //set values in registry
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "Remind7DaysLater", "True", RegistryValueKind.String);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "LastLaunchDate", lastLaunchDate, RegistryValueKind.String);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\PELRAVEL Remind Manager", "FirstLaunch", "False", RegistryValueKind.String);
                }
            }
            // Runs on both branches and closes the whole host window, not just this panel.
            System.Windows.Window.GetWindow(this).Close();
        }

        private void btn_uc_stop_register_warning_close_to_keep_login_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }




    }
}
