/*
 * Builds the payments view from its XAML and binds each instance to its own new PaymentsViewModel.
 */
using System.Windows.Controls;
using VeltaLix.ViewModels;

namespace VeltaLix.Views
{
    public partial class PaymentsView : UserControl
    {
        public PaymentsView()
        {
            InitializeComponent();
            DataContext = new PaymentsViewModel();
        }
    }
}
