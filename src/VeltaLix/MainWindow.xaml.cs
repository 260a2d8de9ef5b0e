/*
 * Loads the main window's XAML and centers the window on screen when it opens.
 */
using System.Windows;
using System.Windows.Controls;

namespace VeltaLix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
