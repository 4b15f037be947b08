using System.Windows;

namespace SytaRa
{
    /// <summary>
    /// Hosts the register form and the screens it shows by name.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
