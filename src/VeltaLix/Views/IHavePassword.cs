using System.Security;

namespace VeltaLix.Views
{
    /// <summary>
    /// A view that hands its password box's content to the view model.
    /// </summary>
    public interface IHavePassword
    {
        SecureString Password { get; }
    }
}
