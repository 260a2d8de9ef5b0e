// Stand-in for Prism.Interactivity.InteractionRequest.Confirmation (Prism.Wpf is not served
// here): the base of the program's selection notification, which uses none of its members.
namespace Prism.Interactivity.InteractionRequest
{
    public class Confirmation
    {
    }
}
