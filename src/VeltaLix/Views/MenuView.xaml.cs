/*
 * Hosts the menu window centered on screen. Once loaded, it ties its tab control to the tab index
 * requested by the view model.
 */
using VeltaLix.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace VeltaLix.Views
{
    public partial class MenuView : Window
    {
        public MenuView()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            if (this.DataContext is MenuViewModel vm)
            {
                vm.TabIndexRequested += (s, index) => MainTabControl.SelectedIndex = index;
                // Sets the initial tab here, because TabIndexRequested fires only on later
                // changes.
                MainTabControl.SelectedIndex = vm.paymentsOnly ?1 : 0;
            }
        }
    }
}
