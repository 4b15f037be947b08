using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Notice
{
    /// <summary>
    /// One news item: its picture and its title, which links to the news page.
    /// </summary>
    public partial class UC_NewsItem : UserControl
    {
        private string _img;
        private bool _isChinese;

        public UC_NewsItem()
        {
            InitializeComponent();
        }

        /// <summary>The picture's URL.</summary>
        public string img
        {
            get { return _img; }
            set
            {
                _img = value;
                img_News.Source = string.IsNullOrEmpty(value) ? null : new BitmapImage(new Uri(value));
            }
        }

        public string title
        {
            get { return txt_News_title.Text; }
            set { txt_News_title.Text = value; }
        }

        public string uri { get; set; }

        public int index { get; set; }

        /// <summary>Chinese titles get the light font the FAQ text gets.</summary>
        public bool isChinese
        {
            get { return _isChinese; }
            set
            {
                _isChinese = value;
                if (value)
                    txt_News_title.FontFamily = new FontFamily("Microsoft JhengHei UI Light");
            }
        }
    }
}
