/*
 * Integration tests of RalviraSDKController against the in-process service that
 * RalviraServiceFixture starts. Each test signs in through RalviraConnect, switches to a seeded
 * account, and checks either the controller's answers or the records the service kept, read
 * straight from its ServiceState. The fixture is shared by the whole class and the controller is
 * one static instance, so service state and the signed-in account carry over from one test to the
 * next. xUnit runs the tests of one class one at a time, and each test switches account before it
 * does anything. Tests that expect exact contents therefore rely on no other test writing the same
 * records of the same account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvira;
using Ralvira.Data;
using RalviraApi;
using VeltaLix.Models;
using Xunit;

namespace VeltaLix.Tests
{
    /// <summary>
    /// Each Ralvira job through the program's shared controller, against the service stand-in
    /// and the sign-in pairs of its seed file.
    /// </summary>
    public class RalviraServiceTests : IClassFixture<RalviraServiceFixture>
    {
        /// <summary>
        /// This pair must sign in and own accounts 5101 and 5102; account 6201 belongs to another
        /// user.
        /// </summary>
        private const string NorthwindEmail = "ap@northwind.example", NorthwindPassword = "Northwind-AP-2026";
        private readonly RalviraServiceFixture _service;

        public RalviraServiceTests(RalviraServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Signs in before switching because the service hands out an account's key pair only to a
        /// signed-in user who owns that account; later calls act for that account.
        /// </summary>
        private static RalviraSDKController SignedInAs(int accountId, string email = NorthwindEmail, string password = NorthwindPassword)
        {
            RalviraConnect.EnsureConnectedToRalvira(email, password);
            RalviraConnect.RalviraController.SwitchAccount(accountId);
            return RalviraConnect.RalviraController;
        }

        /// <summary>
        /// Reads the account straight from the service's memory to see what a call stored; Single
        /// throws if no account has that id.
        /// </summary>
        private Account Account(int accountId) => _service.State.Users.SelectMany(u => u.Accounts).Single(a => a.UserID == accountId);

        [Fact]
        public async Task SignIn_ListsTheUsersAccounts_AndSwitchAccountActsForTheChosenOne()
        {
            Assert.True(RalviraConnect.EnsureConnectedToRalvira(NorthwindEmail, NorthwindPassword));
            var accounts = RalviraConnect.RalviraController.ListAccounts();
            // The accounts come back in seed order, and the second one is the one switched to
            // below.
            Assert.Equal(new[] { "Northwind Traders", "Northwind Imports" }, accounts.Select(a => a.CompanyName));

            RalviraConnect.RalviraController.SwitchAccount(accounts[1].UserID);
            Assert.Equal("Northwind Imports", await RalviraConnect.RalviraController.GetAccount());
        }

        [Fact]
        public void SignIn_WithAWrongPassword_IsRefused()
        {
            var refused = Assert.Throws<RalviraException>(() => RalviraConnect.EnsureConnectedToRalvira(NorthwindEmail, "wrong"));
            // The service answers only with 401, so the message checked here is the one the client
            // raises for that answer.
            Assert.Equal("Invalid email or password.", refused.Message);
        }

        [Fact]
        public void SwitchAccount_ToAnotherUsersAccount_Fails()
        {
            RalviraConnect.EnsureConnectedToRalvira(NorthwindEmail, NorthwindPassword);
            // The service answers 403 for another user's account, and the test expects it to
            // surface as an HttpRequestException of exactly that type.
            Assert.Throws<HttpRequestException>(() => RalviraConnect.RalviraController.SwitchAccount(6201));
        }

        [Fact]
        public void SendPayablesPayment_StoresThePayment_AndTheAttachmentsThatExist()
        {
            var controller = SignedInAs(5101);
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            // The file is small but not empty, since the service refuses an attachment with no
            // content; the second path passed below does not exist.
            File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70, 45 });
            var payment = new Payment
            {
                Amount = 320.50m, CheckNumber = "1007", Memo = "November", ProcessingDate = DateTime.Today,
                Remittance = new List<Remittance>
                {
                    new Remittance { InvoiceNumber = "INV-1042", ReferenceDate = DateTime.Today.AddDays(-20), Amount = 300m },
                    new Remittance { InvoiceNumber = "INV-1043", ReferenceDate = DateTime.Today.AddDays(-10), Amount = 20.50m }
                }
            };
            var vendor = new Vendor { CompanyName = "Acme Supply", VendorNumber = "V-100", AddressInfo = new Address { Address1 = "1 Main St", City = "Springfield" } };

            // Only the existing file is expected to arrive as an attachment, and the missing one
            // must not fail the payment. The payment must also pass the service's checks: a bank
            // account, a positive amount, a check number, a date, a vendor name and id, and
            // remittances with a docType of 1 or 2.
            int? id = controller.SendPayablesPaymentByVendorNumber(payment, vendor, new BankAccount { AccountName = "Checking" }, new[] { file, file + ".missing" });

            var stored = Account(5101).Payments.Get(id.ToString());
            Assert.Equal("1007", (string)stored["checkNumber"]);
            // The vendor's CompanyName is sent as the address name, and each remittance's
            // InvoiceNumber is sent as its documentId.
            Assert.Equal("Acme Supply", (string)stored["vendorAddress"]["name"]);
            Assert.Equal(new[] { "INV-1042", "INV-1043" }, stored["remittances"].AsArray().Select(r => (string)r["documentId"]));
            var attachment = Assert.Single(stored["Attachments"].AsArray());
            Assert.Equal(Path.GetFileName(file), (string)attachment["FileName"]);
            // A .pdf file is expected to go out as application/pdf, with the file's bytes in
            // base64.
            Assert.Equal("application/pdf", (string)attachment["MimeType"]);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(file)), (string)attachment["Content"]);
        }

        [Fact]
        public void SyncAPInvoices_MapsTheWaitingInvoices_AndClearedOnesLeaveTheList()
        {
            var controller = SignedInAs(5101);
            // The service lists the account's pending invoices in ID order.
            var invoices = controller.SyncAPInvoices();

            Assert.Equal(new[] { 9001, 9002, 9003 }, invoices.Select(i => i.InvoiceID));
            Assert.Equal(new[] { InvoiceType.Invoice, InvoiceType.CreditMemo, InvoiceType.FinanceCharge }, invoices.Select(i => i.InvoiceType));
            var first = invoices[0];
            Assert.Equal(("INV-1042", "V-100", "Acme Supply", 1250m, "Net 30", "Packing materials"),
                (first.InvoiceNumber, first.Vendor.VendorNumber, first.Vendor.PrintNameOnCheck, first.Amount, first.Term, first.Description));
            Assert.Equal("6100", Assert.Single(first.GLCodes).FullGLCode);
            Assert.Equal(2, first.LineItems.Count);
            // An invoice with no GL coding gives an empty list, not null.
            Assert.Empty(invoices[2].GLCodes);

            // Clearing removes these IDs from the service's pending list for the rest of the run,
            // so only 9002 is left for any later reader of 5101's invoices.
            controller.ClearSyncAPInvoices(new List<int> { 9001, 9003 });
            Assert.Equal(new[] { 9002 }, controller.SyncAPInvoices().Select(i => i.InvoiceID));
        }

        [Fact]
        public async Task GetAllGLCodes_ReadsPagesFromOne()
        {
            // Uses the other user's account 6201, which no Northwind test writes to; the pages
            // below assume that these three are its only active codes.
            var controller = SignedInAs(6201, "billing@contoso.example", "Contoso-Pay-7");
            foreach (var code in new[] { "5000", "5100", "5200" })
                await controller.AddGLCode(new GLCode { FullGLCode = code, FriendlyName = "Cost " + code, Type = GLType.Expense });

            // Pages count from 1: page 1 of size 2 skips none and takes 5000 and 5100, and page 2
            // skips two and leaves 5200.
            Assert.Equal(new[] { "5000", "5100" }, controller.GetAllGLCodes(1, 2).Select(g => g.FullGLCode));
            Assert.Equal(new[] { "5200" }, controller.GetAllGLCodes(2, 2).Select(g => g.FullGLCode));
        }

        [Fact]
        public async Task Terms_AreAddedListedAndDeleted()
        {
            var controller = SignedInAs(5102);
            // The service keys terms by Description, ignoring case, and answers with the
            // TermOptionID that the listed term must carry; Single assumes that 5102 had no terms
            // before.
            int id = await controller.AddTerm(new InvoiceTerm { Description = "Net 45", DueDateDays = 45 });

            var term = Assert.Single(controller.GetInvoiceTermOptions());
            Assert.Equal(("Net 45", 45, id), (term.Description, term.DueDateDays, term.TermOptionID));
            // Deleting reports whether the term was there, so the second delete gives false.
            Assert.True(await controller.DeleteTerm("Net 45"));
            Assert.False(await controller.DeleteTerm("Net 45"));
            Assert.Empty(controller.GetInvoiceTermOptions());
        }

        [Fact]
        public void AddGLClass_StoresTheClassAsALocation()
        {
            // A GL class is sent to the locations route and is keyed there by Name.
            SignedInAs(5102).AddGLClass(new GLClass { Name = "East Region" });
            Assert.Equal("East Region", (string)Assert.Single(Account(5102).Locations.All())["Name"]);
        }

        [Fact]
        public async Task SendErrorAndSendInfo_AreKept_AndCheckStatusCountsThem()
        {
            var controller = SignedInAs(5102);
            // The exception is thrown and caught so that it carries a stack trace, as one from
            // running code would.
            Exception error;
            try
            {
                throw new InvalidOperationException("Check 1007 was refused");
            }
            catch (InvalidOperationException caught)
            {
                error = caught;
            }

            Assert.True(await controller.SendError(error, new Dictionary<string, string> { ["check"] = "1007" }));
            Assert.True(await controller.SendInfo(new Dictionary<string, string> { ["sent"] = "3" }));

            var logged = Assert.Single(Account(5102).Errors.All());
            // The error's Activity is expected to be the name of the calling method, while
            // SendInfo logs under Info.
            Assert.Equal(nameof(SendErrorAndSendInfo_AreKept_AndCheckStatusCountsThem), (string)logged["Activity"]);
            Assert.Contains("1007", (string)logged["AdditionalInfo"]);
            Assert.Equal("Info", (string)Assert.Single(Account(5102).Infos.All())["Activity"]);
            var status = await controller.CheckStatus();
            // The counts come back as JSON numbers and are read as long; one of each holds only
            // while no other test logs for 5102.
            Assert.Equal(("Northwind Imports", 1L, 1L), ((string)status["CompanyName"], (long)status["ErrorCount"], (long)status["InfoCount"]));
        }

        [Fact]
        public async Task SyncSettings_AreReadAndUpdated_AndAnUnknownTypeIsRefused()
        {
            var controller = SignedInAs(5101);
            // Account 5101 starts with SyncVendors set to true.
            Assert.Equal("true", (await controller.GetSyncSettings()).Single(p => p.Type == "SyncVendors").Value);

            var updated = await controller.UpdateSyncSetting(new Property { Type = "SyncVendors", Value = "false" });
            Assert.Equal("false", updated.Single(p => p.Type == "SyncVendors").Value);
            Assert.Equal("false", (await controller.GetSyncSettings()).Single(p => p.Type == "SyncVendors").Value);
            // The service refuses an unknown type, and the client must then throw exactly
            // Exception, since ThrowsAsync does not accept derived types.
            await Assert.ThrowsAsync<Exception>(() => controller.UpdateSyncSetting(new Property { Type = "NoSuchSetting", Value = "1" }));
        }

        [Fact]
        public async Task Vendors_AreUpsertedByNumberAndDeleted_AndABlankNumberThrows()
        {
            var controller = SignedInAs(5102);
            int id = await controller.AddVendor(new Vendor { CompanyName = "Initech", VendorNumber = "V-9" });
            // Adding the same VendorNumber again replaces the stored record but keeps its id.
            Assert.Equal(id, await controller.AddVendor(new Vendor { CompanyName = "Initech LLC", VendorNumber = "V-9" }));
            Assert.Equal("Initech LLC", (string)Account(5102).Vendors.Get("V-9")["CompanyName"]);

            await controller.DeleteVendor("V-9");
            Assert.Null(Account(5102).Vendors.Get("V-9"));
            // A blank number must throw a plain Exception, since ThrowsAsync does not accept
            // derived types.
            await Assert.ThrowsAsync<Exception>(() => controller.DeleteVendor(" "));
        }

        [Fact]
        public async Task AddGLCode_LeavesOptionalRequirementsOut_AndDeleteGLCodeDeactivatesTheCode()
        {
            var controller = SignedInAs(5102);
            var code = new GLCode
            {
                FullGLCode = "6100", FriendlyName = "Supplies", Type = GLType.Expense,
                GLDimensionRequirements = new List<GLDimensionRequirements>
                {
                    new GLDimensionRequirements { DimensionMetaCode = "DEPT", ValuePosting = ValuePosting.Required },
                    new GLDimensionRequirements { DimensionMetaCode = "PROJ", ValuePosting = ValuePosting.Optional }
                }
            };
            Assert.True(await controller.AddGLCode(code) > 0);
            var sent = Account(5102).GLCodes.Get("6100")["GLDimensionRequirements"].AsArray();
            // The service stores the body as it arrived, so only the Required dimension
            // requirement is expected to have been sent.
            Assert.Equal("DEPT", (string)Assert.Single(sent)["DimensionMetaCode"]);
            Assert.Contains("6100", controller.GetAllGLCodes(1, 50).Select(g => g.FullGLCode));

            // Deleting deactivates the code rather than removing it, and the chart of accounts
            // lists only active codes.
            Assert.True(await controller.DeleteGLCode(code));
            Assert.DoesNotContain("6100", controller.GetAllGLCodes(1, 50).Select(g => g.FullGLCode));
        }

        [Fact]
        public async Task Dimensions_AndTheirMetadata_AreAddedAndDeactivated()
        {
            var controller = SignedInAs(5102);
            var meta = new DimensionMetadata { Name = "Department", Code = "DEPT", Order = 1 };
            var dimension = new Dimension { MetaCode = "DEPT", Name = "Sales", Code = "S" };
            Assert.True(await controller.AddDimensionMeta(meta) > 0);
            Assert.True(await controller.AddDimension(dimension) > 0);

            Assert.True(await controller.DeleteDimension(dimension));
            Assert.True(await controller.DeleteDimensionMeta(meta));
            // Deactivated records stay stored with Status 0; a dimension is keyed by its MetaCode
            // and Code joined with a slash.
            Assert.Equal(0, (int)Account(5102).Dimensions.Get("DEPT/S")["Status"]);
            Assert.Equal(0, (int)Account(5102).DimensionMetadata.Get("DEPT")["Status"]);
        }
    }
}
