/*
 * Exposes the password box's SecurePassword through IHavePassword, so the login view model can
 * read it without a binding.
 */
using System.Security;
using System.Windows.Controls;

namespace VeltaLix.Views
{
    public partial class LoginView : UserControl, IHavePassword
    {
        public SecureString Password => UserPassword.SecurePassword;

        public LoginView()
        {
            InitializeComponent();
        }

    }
}
