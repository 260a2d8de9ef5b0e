/*
 * Tests for CheckNumbers, which picks each bank account's next check number from the reference
 * numbers of recent bill payments and checks. Each test writes a throwaway company file of XML
 * records and points the QBFC session at it through an environment variable. It then runs the two
 * queries, hands each result list to CalculateLastCheckNumber and asks GetNextCheckNumber for each
 * account. The expectations pin down how a trailing number is found, incremented and padded, and
 * how used and starting numbers move it on.
 */
using System;
using System.IO;
using System.Linq;
using QBFC13Lib;
using VeltaLix.Models;
using Xunit;

namespace VeltaLix.Tests
{
    /// <summary>
    /// Check numbering fed from a company file through the QBFC13 stand-in, the way
    /// PaymentsViewModel feeds it: bill payments first, then checks, on one request set.
    /// </summary>
    public class CheckNumbersTests
    {
        private static string Record(string kind, string account, string refNumber, int daysAgo = 3)
        {
            // A null refNumber leaves the RefNumber attribute out entirely, so the record has no
            // number at all rather than an empty one.
            string number = refNumber == null ? "" : $" RefNumber=\"{refNumber}\"";
            // Checks name their bank account in AccountRef and bill payments in BankAccountRef,
            // the same fields the two queries in LoadCheckNumbers ask for.
            string accountRef = kind == "CheckRet" ? "AccountRef" : "BankAccountRef";
            // TxnDate is daysAgo days before today: the default of 3 falls inside the one-month
            // date filter, while 60 falls before it. A null account gives a ref element with no
            // FullName.
            return $"<{kind} TxnID=\"{Guid.NewGuid()}\" EditSequence=\"1\" TxnDate=\"{DateTime.Today.AddDays(-daysAgo):yyyy-MM-dd}\"{number} IsToBePrinted=\"false\">" +
                $"<{accountRef}{(account == null ? "" : $" FullName=\"{account}\"")} /></{kind}>";
        }

        private static CheckNumbers LoadCheckNumbers(params string[] records)
        {
            var companyFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(companyFile, "<CompanyFile>" + string.Concat(records) + "</CompanyFile>");
            // The variable is process-wide and is set again on every call, so each call points the
            // session at the file it has just written.
            Environment.SetEnvironmentVariable(QBSessionManager.CompanyFileVariable, companyFile);

            var session = new QBSessionManager();
            session.OpenConnection2("", "Fidesync", ENConnectionType.ctLocalQBD);
            session.BeginSession(string.Empty, ENOpenMode.omDontCare);
            var requestMsgSet = session.CreateMsgSetRequest("US", 9, 0);
            // With roeContinue, the later requests in the set still run when an earlier one
            // reports an error.
            requestMsgSet.Attributes.OnError = ENRqOnError.roeContinue;
            var numbers = new CheckNumbers();

            // Bill payments are queried first, so their response is the set's first entry, read
            // with GetAt(0).
            var paymentRequest = requestMsgSet.AppendBillPaymentCheckQueryRq();
            paymentRequest.IncludeRetElementList.Add("BankAccountRef");
            paymentRequest.IncludeRetElementList.Add("RefNumber");
            paymentRequest.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(DateTime.Today.AddMonths(-1));
            numbers.CalculateLastCheckNumber((IBillPaymentCheckRetList)session.DoRequests(requestMsgSet).ResponseList.GetAt(0).Detail);

            // The check query is appended to the same set, and DoRequests sends the whole set
            // again, so the bill payment query runs twice and the check response is the second
            // entry, GetAt(1).
            var checkRequest = requestMsgSet.AppendCheckQueryRq();
            checkRequest.IncludeRetElementList.Add("AccountRef");
            checkRequest.IncludeRetElementList.Add("RefNumber");
            checkRequest.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(DateTime.Today.AddMonths(-1));
            numbers.CalculateLastCheckNumber((ICheckRetList)session.DoRequests(requestMsgSet).ResponseList.GetAt(1).Detail);

            session.EndSession();
            session.CloseConnection();
            return numbers;
        }

        /// <summary>
        /// Checking's numbers are 1001, 1003, 1005 and 998, compared as numbers so that 998 does
        /// not win, which gives 1006; its 2000 is 60 days old and outside the filter. Payroll's
        /// PR-77 beats PR-9 on the trailing number and gives PR-78. Petty Cash has no number and
        /// starts at 1, and Savings' VOID has no digits and gets 1 appended. The records with no
        /// account move none of these.
        /// </summary>
        [Fact]
        public void NextNumber_FollowsTheHighestNumberOfEachAccount_AcrossBillPaymentsAndChecks()
        {
            var numbers = LoadCheckNumbers(
                Record("BillPaymentCheckRet", "Checking", "1001"),
                Record("BillPaymentCheckRet", "Checking", "1003"),
                Record("CheckRet", "Checking", "1005"),
                Record("CheckRet", "Checking", "998"),
                Record("CheckRet", "Payroll", "PR-77"),
                Record("BillPaymentCheckRet", "Payroll", "PR-9"),
                Record("CheckRet", "Petty Cash", null),
                Record("CheckRet", "Savings", "VOID"),
                Record("CheckRet", "Checking", "2000", daysAgo: 60),
                Record("BillPaymentCheckRet", null, "3000"),
                Record("CheckRet", null, "3001"));

            Assert.Equal("1006", numbers.GetNextCheckNumber("Checking"));
            Assert.Equal("PR-78", numbers.GetNextCheckNumber("Payroll"));
            Assert.Equal("1", numbers.GetNextCheckNumber("Petty Cash"));
            Assert.Equal("VOID1", numbers.GetNextCheckNumber("Savings"));
        }

        /// <summary>
        /// Reading the next number does not use it up: the second call gives 1006 again until
        /// UpdateCheckNumbers records 1006. After ChangeStartingNumber("5000"), Checking, whose
        /// next number was 1007, and Payroll both start at 5000, and recording 5000 for Payroll
        /// moves Payroll on to 5001.
        /// </summary>
        [Fact]
        public void NextNumber_MovesOnFromAUsedNumber_AndFromANewStartingNumber()
        {
            var numbers = LoadCheckNumbers(Record("CheckRet", "Checking", "1005"), Record("CheckRet", "Payroll", "PR-77"));
            Assert.Equal("1006", numbers.GetNextCheckNumber("Checking"));
            Assert.Equal("1006", numbers.GetNextCheckNumber("Checking"));

            numbers.UpdateCheckNumbers("Checking", "1006");
            Assert.Equal("1007", numbers.GetNextCheckNumber("Checking"));

            numbers.ChangeStartingNumber("5000");
            Assert.Equal("5000", numbers.GetNextCheckNumber("Checking"));
            Assert.Equal("5000", numbers.GetNextCheckNumber("Payroll"));
            numbers.UpdateCheckNumbers("Payroll", "5000");
            Assert.Equal("5001", numbers.GetNextCheckNumber("Payroll"));
        }

        /// <summary>
        /// The incremented digits keep their width with leading zeros, so CHK0042 gives CHK0043 and
        /// 000123 gives 000124, but they grow on overflow, so CHK9 gives CHK10.
        /// </summary>
        [Fact]
        public void NextNumber_KeepsTheWidthOfTheTrailingDigits()
        {
            var numbers = LoadCheckNumbers(Record("CheckRet", "Checking", "CHK0042"), Record("CheckRet", "Payroll", "000123"), Record("CheckRet", "Savings", "CHK9"));
            Assert.Equal(new[] { "CHK0043", "000124", "CHK10" }, new[] { "Checking", "Payroll", "Savings" }.Select(numbers.GetNextCheckNumber));
        }
    }
}
