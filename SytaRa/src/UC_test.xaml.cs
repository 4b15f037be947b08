/*
 * Defines a test user control whose list box wheel handler replaces default scrolling with
 * one-line scroll commands sent to the element under the pointer.
 */
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace SytaRa
{
    /// <summary>
    /// uc_test.xaml 的互動邏輯
    /// </summary>


    public partial class uc_test : UserControl
    {

        public uc_test()
        {
            InitializeComponent();
                
        }



        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta, meaning the wheel rolled away from the user, issues LineDown; a
            // negative delta issues LineUp. Marking the event handled stops the default scroll
            // from also running.
            if (e.Delta > 0)
            {
                ScrollBar.LineDownCommand.Execute(null, e.OriginalSource as IInputElement);
            }

            if (e.Delta < 0)
            {
                ScrollBar.LineUpCommand.Execute(null, e.OriginalSource as IInputElement);
            }

            e.Handled = true;
        }


    }
}
