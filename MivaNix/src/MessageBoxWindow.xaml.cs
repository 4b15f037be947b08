using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using General;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using MivaNix;
using Ionic.Zip;
using Newtonsoft.Json;
using System.Windows.Forms;
using MivaNix.Converters;

namespace MivaNix
{
    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// Holds the user's choice. It is set only by the OK or Later handlers, so it keeps its
        /// default if the window closes any other way.
        /// </summary>
        private MainWindow.MessageReturnType m_messageReturnType;
        private double windows_Left;
        
        public double Windows_Left
        {
            get { return windows_Left; }
            set { windows_Left = value;}
        }

        public MainWindow.MessageReturnType messageReturnType
        {
            get { return m_messageReturnType;}
            set { m_messageReturnType = value;}
        }

        public MessageBoxWindow()
        {
            InitializeComponent();

            // Both OK buttons share one handler, so either one reports Ok.
            btnOnly_OK.Click += new RoutedEventHandler(btnOnly_OK_Click);
            btn_Later.Click += new RoutedEventHandler(btn_Later_Click);
            btn_OK.Click += new RoutedEventHandler(btnOnly_OK_Click);
        }

        void uxDownloadPageTB_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //開啟瀏覽器
            System.Diagnostics.Process.Start(((DataSet)this.DataContext).DownloadURL);
        }
        void btn_Later_Click(object sender, RoutedEventArgs e)
        {
            // Set the result before Close so the caller can read messageReturnType once the window has
            // closed.
            this.m_messageReturnType = MainWindow.MessageReturnType.Later;
            this.Close();
        }    

        void btnOnly_OK_Click(object sender, RoutedEventArgs e)
        {
            this.m_messageReturnType = MainWindow.MessageReturnType.Ok;
            this.Close();
        }

        //SystemEvents 提供解析度改變時觸發的Event。
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Resize again when system settings such as resolution or scaling change, keeping the
            // window in proportion to the new screen.
            SizeChange();
        }

        public void WindowClose()
        {
            this.Close();
        }

        /// <summary>
        /// 顯示Message Box對話框的訊息。
        /// </summary>
        /// <param name="msg"></param>
        public void ShowMessageBox(string msg, MainWindow.MessageType mt)
        {
            // The text is set for every message type, including Scanning.
            this.uxMessageText_TB.Text = msg;

            // Ok and OnlyOK show the same single button. OkAndLater swaps it for the two-button
            // grid.
            switch (mt)
            { 
                case MainWindow.MessageType.Ok:
                case MainWindow.MessageType.OnlyOK:
                    this.uxMessageBoxCanvas.Visibility = System.Windows.Visibility.Visible;
                    this.btnOnly_OK.Visibility = System.Windows.Visibility.Visible;
                    this.uxOkAndLaterGrid.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case MainWindow.MessageType.OkAndLater:
                    this.uxMessageBoxCanvas.Visibility = System.Windows.Visibility.Visible;
                    this.btnOnly_OK.Visibility = System.Windows.Visibility.Collapsed;
                    this.uxOkAndLaterGrid.Visibility = System.Windows.Visibility.Visible;
                    break;
                // Scanning leaves every visibility as it already is, so whatever the last call
                // showed stays shown.
                case MainWindow.MessageType.Scanning:
                    break;
            }
        }

        /// <summary>
        /// Form的大小轉換。
        /// </summary>
        private void SizeChange()
        {
            //取得設定用螢幕解析度，並且做修正
            double currentWidth = Screen.PrimaryScreen.Bounds.Width;
            double currentHeight = Screen.PrimaryScreen.Bounds.Height;

            double currentWindow_Width = SystemParameters.PrimaryScreenWidth;
            double currentWindow_Height = SystemParameters.PrimaryScreenHeight;

            // Physical pixels divided by device-independent units gives the display scale factor,
            // e.g. 1920 / 1280 = 1.5 at 150%.
            double Ratio_W = currentWidth / currentWindow_Width;
            double Ratio_H = currentHeight / currentWindow_Height;
            // The design size is 1260x820 on 1920x1080. Scaling by the screen width and then
            // dividing by the scale factor gives units WPF can use. For example, 1920 px at 1.5
            // gives 1260 / 1.5 = 840 units, which is still 1260 physical pixels.
            this.Width = (1260d * (currentWidth / 1920d)) / Ratio_W;
            this.Height = (820d * (currentHeight / 1080d)) / Ratio_H;
        }
    }
}
