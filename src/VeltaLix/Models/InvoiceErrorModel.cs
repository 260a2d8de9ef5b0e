/*
 * View model row that pairs a vendor and invoice number with an error message.
 */
using VeltaLix.ViewModels;
namespace VeltaLix.Models
{
    public class InvoiceErrorModel : ViewModelBase
    {
        public string VendorName { get; set; }
        public string InvoiceNumber { get; set; }
        public string ErrorMessage { get; set; }
    }

}
