/*
 * A modal-style message window that shows a title, a text and either one OK button or an
 * OK-and-Later pair chosen by MessageType. Pressing a button stores a MessageReturnType and closes
 * the window, and the caller then reads messageReturnType. The window follows display preference
 * changes with the same size formula as MainWindow.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using General;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GalleLix
{
    /// <summary>
    /// MessageBoxWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MessageBoxWindow
    {
        /// <summary>
        /// Defaults to Ok, the first enum member, so closing the window without a button also reads
        /// as Ok.
        /// </summary>
        private MainWindow.MessageReturnType m_messageReturnType;
        public MainWindow.MessageReturnType messageReturnType { get { return m_messageReturnType; } set { m_messageReturnType = value; } }

        public MessageBoxWindow()
        {
            InitializeComponent();
            this.btnOnly_OK.Click += btnOnly_OK_Click;
            this.btn_Later.Click += btn_Later_Click;
            // The OK of the pair and the single OK share one handler, so both return Ok.
            this.btn_OK.Click += btnOnly_OK_Click;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            // SystemEvents is static and would keep a closed window referenced, so the handler is
            // removed on Closed.
            this.Closed += (sender, e) => Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            this.uxMainGrid.MouseLeftButtonDown += uxMainGrid_MouseLeftButtonDown;
        }

        private void uxMainGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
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

        void btn_Later_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            m_messageReturnType = MainWindow.MessageReturnType.Later;
            this.Close();
        }

        void btnOnly_OK_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            m_messageReturnType = MainWindow.MessageReturnType.Ok;
            this.Close();
        }

        public void ShowMessageBox(String Title_msg, String msg, MainWindow.MessageType mt,Boolean isShowRebootIcon)
        {
            // false keeps the icons as the XAML set them; there is no way to switch back.
            if (isShowRebootIcon)
            {
                RebootIcon.Visibility = Visibility.Visible;
                NormalIcon.Visibility = Visibility.Collapsed;
            }
            this.uxMessageText_TB.Text = Title_msg;
            this.uxContentText_TB.Text = msg;

            switch(mt)
            {
                case MainWindow.MessageType.Ok:
                    this.btnOnly_OK.Visibility = System.Windows.Visibility.Visible;
                    this.uxOkAndLaterGrid.Visibility = Visibility.Hidden;
                    break;
                case MainWindow.MessageType.OkAndLater:
                    this.btnOnly_OK.Visibility = System.Windows.Visibility.Hidden;
                    this.uxOkAndLaterGrid.Visibility = System.Windows.Visibility.Visible;
                    break;
                // Scanning matches no case, so the button visibility stays as it was.
                default:
                    break;
            }
        }

        //set messagebox size for different screen size and scale
        private void SizeChange()
        {
            double ScreensWidth_raw = Screen.PrimaryScreen.Bounds.Width;
            double ScreensHeight_raw = Screen.PrimaryScreen.Bounds.Height;

            double ScreensWidth_app = SystemParameters.PrimaryScreenWidth;
            double ScreensHeight_app = SystemParameters.PrimaryScreenHeight;

            double scale_w = ScreensWidth_raw / ScreensWidth_app;
            double scale_h = ScreensHeight_raw / ScreensHeight_app;

            // Reduces to 658 × (WPF screen width / 1920); at 1920×1080 and 100% this gives 658 by
            // 353.
            this.Width = 658 * (ScreensWidth_raw / 1920) / scale_w;
            this.Height = 353 * (ScreensHeight_raw / 1080) / scale_h;
        }
    }
}
