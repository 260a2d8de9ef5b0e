/*
 * Checks that setting paymentsOnly on one view model shows on another and is written to the
 * settings file.
 */
using System;
using System.IO;
using Ralvira.Data;
using VeltaLix.Models;
using Xunit;

namespace VeltaLix.Tests
{
    public class SavedSettingsTests
    {
        [Fact]
        public void PaymentsOnly_IsSharedByEveryViewModel_AndSaved()
        {
            var invoiceRow = new InvoiceModel(new Invoice());
            var paymentRow = new PaymentWithDetails();

            invoiceRow.paymentsOnly = true;

            // The payment row was never set, so this passes only if the flag is shared.
            Assert.True(paymentRow.paymentsOnly);
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VeltaLix", "settings.txt");
            Assert.Contains("paymentsOnly=True", File.ReadAllLines(saved));
        }
    }
}
