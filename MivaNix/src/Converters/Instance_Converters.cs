/*
 * WPF binding converters that turn bound values into display values: a shortened name, a grid row
 * height, a font size, a text brush, a 1-based list position, and readable byte sizes and transfer
 * speeds. Each converter keeps no state between calls. Each result depends only on the value it is
 * given, or on the list it sits in for the position converter.
 */
using System;
using System.Windows.Data;
using ExtensionMethods;

namespace MivaNix.Converters
{
    public class MarketingNameSegment1Converter : IValueConverter
    {
        public object Convert(object value, Type TargetType, object parameter, 
                              System.Globalization.CultureInfo culture) 
        { 
            string current_name = (string)value;
            // Only names the WordCount extension counts as longer than two words are cut down.
            // Shorter names pass through unchanged.
            if (current_name.WordCount() > 2)
            { 
                // Splits on single spaces and keeps the first segment, so "Alpha Beta Gamma"
                // becomes "Alpha".
                var split_name_Array = current_name.Split(' ');
                return split_name_Array[0];
            }
            return current_name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, 
                                  System.Globalization.CultureInfo culture) 
        { 
            throw new NotImplementedException(); 
        }
    }

    public class TwoBooleanToGridHeightConverter : IMultiValueConverter
    { 
        #region "Row Height Variables"
        /// <summary>
        /// These heights are returned as boxed doubles, so the binding target must accept a double.
        /// </summary>
        private const double Row_1_Height = 55;
        private const double Row_2_Height = 65;
        private const double Row_3_Height = 80;
        #endregion "Row Height Variables"

        public object Convert(object[] values, Type TargetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            // 1 = Is Has Recommend , 2 = Is System Version Null ?
            bool Is_Has_Recommend = (bool)values[0];
            bool Is_Check_System_Version_Null = (bool)values[1];

            // The recommend flag is checked first and wins over the version flag. So (true, true)
            // gives 80, (false, true) gives 65, and (false, false) gives 55.
            if (Is_Has_Recommend)
            {
                return Row_3_Height;
            }

            if (Is_Check_System_Version_Null)
            {
                return Row_2_Height;
            }

            return Row_1_Height;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, 
                                    System.Globalization.CultureInfo culture)
        { 
            throw new NotImplementedException();
        }
    }

    public class TextContentToFontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType, object parameter,
                              System.Globalization.CultureInfo culture) 
        {
            string display_text = (string)value;

            // Either test is enough for the smaller size. A single 21-character word gives 11, and
            // so do three short words. The size is returned as a boxed int.
            if (display_text.Length > 20 || display_text.WordCount() > 2)
            {
                return 11;
            }

            return 14;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { 
            throw new NotImplementedException(); 
        }
    }

    public class BoolToFontColorConverter : IValueConverter
    { 
        public object Convert(object value, Type TargetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            bool _is_white_text = (bool)value;

            // A new BrushConverter parses the hex string on every call. The first brush is used
            // for true and the second for false.
            return _is_white_text ? (System.Windows.Media.SolidColorBrush)
                (new System.Windows.Media.BrushConverter().ConvertFrom("#FFFFFF")) :
                (System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#999999"));
        }
        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        { 
            throw new NotImplementedException();
        }
    }
    
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            // The bound value must be the ListViewItem container itself, because the cast and the
            // owner lookup both depend on it.
            var item = (System.Windows.Controls.ListViewItem)value;
            var listView = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(item) as System.Windows.Controls.ListView;
            // IndexFromContainer is zero-based, so adding one gives a 1-based position. A
            // container it does not recognise returns -1, which displays as "0".
            var index = (listView.ItemContainerGenerator.IndexFromContainer(item) + 1);

            return index.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, 
                                  System.Globalization.CultureInfo culture) 
        {
            throw new NotImplementedException(); 
        }
    }

    // <Summary>
    // 檔案大小的自動轉換
    // B -> KB -> MB -> GB
    // </Summary>
    public class SizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            double current_size;

            // Null input and text that fails to parse both fall back to 0, which shows as "0 B".
            if (value == null)
            {
                current_size = 0;
            }
            else
            {
                // The parse goes through ToString and the current thread culture, not the culture
                // parameter.
                if (!double.TryParse(value.ToString(), out current_size))
                    current_size = 0;
            }

            // The comparisons are strict, so exactly 1024 stays "1024 B" and exactly 1048576 shows
            // as "1024 KB".
            if (current_size > 1073741824)
            {
                current_size = current_size / 1073741824;
                // The "0" format drops the decimals by rounding. For example, 1536 bytes gives
                // 1.5, which displays as "2 KB".
                return string.Format("{0} GB", current_size.ToString("0"));
            }
            else if (current_size > 1048576)
            {
                current_size = current_size / 1048576;
                return string.Format("{0} MB", current_size.ToString("0"));
            }
            else if (current_size > 1024)
            {
                current_size = current_size / 1024;
                return string.Format("{0} KB", current_size.ToString("0"));
            }
            else
            {
                return string.Format("{0} B", current_size.ToString("0"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    // <summary>
    // 速度大小自動轉換
    // B/s -> KB/s -> MB/s
    // </summary>
    public class SpeedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double current_size;
            if (value == null)
            {
                current_size = 0;
            }
            else
            {
                // This uses the same null and parse fallback as SizeConverter, so bad input shows
                // as "0.00 B/s".
                if (!double.TryParse(value.ToString(), out current_size))
                    current_size = 0;
            }
            // There is no GB tier, so 2147483648 bytes per second shows as "2048.00 MB/s".
            if (current_size > 1048576)
            {
                current_size = current_size / 1048576;
                return string.Format("{0} MB/s", current_size.ToString("0.00"));
            }
            else if (current_size > 1024)
            {
                current_size = current_size / 1024;
                // Two decimals are kept here, so 1536 gives "1.50 KB/s".
                return string.Format("{0} KB/s", current_size.ToString("0.00"));
            }
            else
            {
                return string.Format("{0} B/s", current_size.ToString("0.00"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
