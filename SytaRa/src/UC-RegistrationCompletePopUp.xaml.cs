/*
 * Shows a short-lived popup that hides itself after it becomes visible, either on a left click or
 * after three seconds. It then reveals the window element named uc_mainwindow_register_completed.
 * Each visibility change creates a System.Threading.Timer, kept in a field that both paths share,
 * and the timer's callback moves to the UI thread through the Dispatcher. Both paths unsubscribe
 * the visibility handler before collapsing, so the hand-off happens once.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
namespace SytaRa
{
    /// <summary>
    /// UC_RegisterationCompletePopUp.xaml 的互動邏輯
    /// </summary>
    public partial class UC_RegisterationCompletePopUp : UserControl
    {
        private System.Threading.Timer WorkTimer;
        public UC_RegisterationCompletePopUp()
        {
            InitializeComponent();

            this.IsVisibleChanged += UC_RegisterationCompletePopUp_IsVisibleChanged;
            this.MouseLeftButtonDown += UC_RegisterationCompletePopUp_MouseLeftButtonDown;
        }

        private void UC_RegisterationCompletePopUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (System.Windows.Visibility.Visible == this.Visibility)
            {

                // Unsubscribing first matters because collapsing raises IsVisibleChanged, which
                // would otherwise start a new timer.
                this.IsVisibleChanged -= UC_RegisterationCompletePopUp_IsVisibleChanged;
                this.Visibility = System.Windows.Visibility.Collapsed;
                WorkTimer?.Dispose();
                ((System.Windows.Controls.UserControl)System.Windows.Window.GetWindow(this).FindName("uc_mainwindow_register_completed")).Visibility = System.Windows.Visibility.Visible;

            }
        }

        /// <summary>
        /// Fires on both showing and hiding, and each call disposes any earlier timer before
        /// starting a fresh one.
        /// </summary>
        private void UC_RegisterationCompletePopUp_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            System.Threading.TimerCallback timercb = state =>
            {
                // Timer callbacks run on a thread-pool thread, so all access to the control goes
                // through Invoke.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (System.Windows.Visibility.Visible == this.Visibility)
                    {
                        this.IsVisibleChanged -= UC_RegisterationCompletePopUp_IsVisibleChanged;

                        this.Visibility = System.Windows.Visibility.Collapsed;
                        System.Windows.Controls.UserControl ucCompleted = ((System.Windows.Controls.UserControl)System.Windows.Window.GetWindow(this).FindName("uc_mainwindow_register_completed"));
                        // The completed view is revealed only when it is Hidden; if it is
                        // Collapsed or already Visible, it is left alone.
                        if (ucCompleted.Visibility == Visibility.Hidden)
                        {
                            ucCompleted.Visibility = System.Windows.Visibility.Visible;
                        }
                        // Stops the 3000 ms repeat without disposing the timer, so no further
                        // ticks fire.
                        WorkTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }));
            };
            // 3 Second to execute
            // Next Execute time:
            long Start_Exe_time = 3 * 1000;
            // frequency 
            // next execute repeat_exe_time (milisecond)
            long repeat_exe_time = 3 * 1000;
            // Create timer , if there have next execute repeat_exe_time(milisecond) new an other callback
            WorkTimer?.Dispose();
            WorkTimer = new System.Threading.Timer(timercb, null, TimeSpan.FromMilliseconds(Start_Exe_time), TimeSpan.FromMilliseconds(repeat_exe_time));

        }
    }
}
