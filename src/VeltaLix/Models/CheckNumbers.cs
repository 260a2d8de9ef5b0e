/*
 * Keeps, per bank account, the highest check number found in QBFC check query results and works
 * out the next number to print. The outer instance holds a list of inner instances, one per
 * account full name. Each inner instance stores the account's highest number and a cached next
 * number. CalculateLastCheckNumber fills the list, GetNextCheckNumber reads it, and
 * UpdateCheckNumbers or ChangeStartingNumber reset it. Numbers are compared by the value of their
 * trailing digits, and any text prefix is kept as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using net.Extensions;
using QBFC13Lib;

namespace VeltaLix.Models
{
    public class CheckNumbers
    {
        private const int DATE_INTERVAL = -7;
        private string _accountName;
        private string MaxCheckNumber;
        private List<CheckNumbers> AccountsList = new List<CheckNumbers>();
        private string NextCheckNumber;

        public CheckNumbers()
        {
        }

        public CheckNumbers(string accountName, string checkNumber)
        {
            _accountName = accountName;
            MaxCheckNumber = checkNumber;
        }

        /// <summary>
        ///     Iterate all the returned checks to determine next check number
        /// </summary>
        public void CalculateLastCheckNumber(IBillPaymentCheckRetList retList)
        {
            for (var i = 0; i < retList.Count; i++)
            {
                var check = retList.GetAt(i);
                if (AccountsList.Exists(item => item._accountName == check.BankAccountRef.FullName?.GetValue()))
                {
                    var account = AccountsList.Find(item => item._accountName == check.BankAccountRef.FullName.GetValue());

                    // Only the rank decides, so 'A10' replaces 'B9'. A reference with no trailing
                    // digits has rank 0 and never replaces a stored number.
                    if (check.RefNumber != null
                        && getRank(account.MaxCheckNumber) < getRank(check.RefNumber.GetValue()))
                    {
                        account.MaxCheckNumber = check.RefNumber.GetValue();
                    }
                }
                else
                {
                    if (check.BankAccountRef.FullName != null)
                    {
                        var cn = new CheckNumbers
                        (check.BankAccountRef.FullName.GetValue(),
                            check.RefNumber != null ? check.RefNumber.GetValue() : "0");
                        AccountsList.Add(cn);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same merge as the bill payment overload but reads the account from AccountRef.
        /// Both overloads add to the same list, so calling both keeps the highest number across
        /// both kinds of check.
        /// </summary>
        public void CalculateLastCheckNumber(ICheckRetList retList)
        {
            for (var i = 0; i < retList.Count; i++)
            {
                var check = retList.GetAt(i);
                if (AccountsList.Exists(item =>
                    item._accountName == check.AccountRef.FullName?.GetValue()))
                {
                    var account = AccountsList.Find(item => item._accountName == check.AccountRef.FullName.GetValue());

                    if (check.RefNumber != null
                        && getRank(account.MaxCheckNumber) < getRank(check.RefNumber.GetValue()))
                    {
                        account.MaxCheckNumber = check.RefNumber.GetValue();
                    }
                }
                else
                {
                    if (check.AccountRef.FullName != null)
                    {
                        var cn = new CheckNumbers
                        (check.AccountRef.FullName.GetValue(),
                            check.RefNumber != null ? check.RefNumber.GetValue() : "0");
                        AccountsList.Add(cn);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the numeric value of the trailing digits of a check number
        /// </summary>
        public int getRank(string checkNumber)
        {
            return getRank(checkNumber, out _);
        }

        public int getRank(string checkNumber, out string prefix)
        {
            prefix = checkNumber;

            // Empty input, or input whose last character is not a digit, gets rank 0 and keeps the
            // whole input as the prefix.
            if (checkNumber.MakeStr() == "" || !char.IsDigit(checkNumber.Last())) return 0;

            // The index of the first non-digit, counted from the end, is the length of the
            // trailing digit run. For 'CHK0042' it is 4. It is -1 when every character is a digit,
            // and never 0, because the last character is already known to be a digit.
            var digitIndex = Array.FindIndex(checkNumber.Reverse().ToArray(), c => !char.IsDigit(c));

            if (digitIndex > 0)
            {
                prefix = checkNumber.Substring(0, checkNumber.Length - digitIndex);
                return checkNumber.Substring(checkNumber.Length - digitIndex).MakeInt();
            }

            prefix = "";
            // The rank is the digits' value only; GetNextCheckNumber keeps their width.
            return checkNumber.MakeInt();
        }

        public string GetNextCheckNumber(string accountName)
        {
            var account = AccountsList.Find(account => accountName == account._accountName);
            // The derived value is cached, so repeated calls return the same number until
            // UpdateCheckNumbers or ChangeStartingNumber clears or replaces it.
            if (account.NextCheckNumber.IsNullOrWhiteSpace())
            {
                var lastCheckNumber = account.MaxCheckNumber;
                if (char.IsDigit(lastCheckNumber.Last()))
                {
                    // Padding never cuts digits, so '99' gives '100'.
                    var rightmostDigits = getRank(lastCheckNumber, out string prefix);
                    // Padded to the width of the last number's digits, so "CHK0042" gives "CHK0043".
                    account.NextCheckNumber = prefix + (rightmostDigits + 1).ToString().PadLeft(lastCheckNumber.Length - prefix.Length, '0');
                }
                else
                {
                    // With no trailing digits, '1' is appended, so 'VOID' gives 'VOID1'.
                    account.NextCheckNumber = lastCheckNumber + "1";
                }
            }
            return account.NextCheckNumber;
        }

        /// <summary>
        /// Stores the given number as the account's highest without comparing ranks, and clears the
        /// cache so the next number is derived from it.
        /// </summary>
        public void UpdateCheckNumbers(string accountname, string LastCheckNumber)
        {
            var account = AccountsList.Find(account => accountname == account._accountName);
            account.NextCheckNumber = null;
            account.MaxCheckNumber = LastCheckNumber;
        }

        /// <summary>
        /// Puts the same starting number on every tracked account. GetNextCheckNumber returns it
        /// unchanged until UpdateCheckNumbers records a used number.
        /// </summary>
        public void ChangeStartingNumber(string nextCheckNumber)
        {
            foreach (var account in AccountsList)
            {
                account.MaxCheckNumber = null;
                account.NextCheckNumber = nextCheckNumber;
            }
        }
    }
}
