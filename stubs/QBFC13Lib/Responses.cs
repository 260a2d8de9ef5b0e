// Part of the QBFC13 stand-in: the answers to a request set, and the bill payment check and
// check records that the queries return.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QBFC13Lib
{
    public class IMsgSetResponse
    {
        public QBList<IResponse> ResponseList { get; } = new QBList<IResponse>();

        public string ToXMLString()
        {
            return new XElement("QBXMLMsgsRs", ResponseList.Items.Select(r => r.Xml)).ToString();
        }
    }

    public class IResponse
    {
        internal IResponse(string name, int statusCode, string statusMessage, object detail, IEnumerable<XElement> records)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
            Detail = detail;
            Xml = new XElement(name + "Rs", new XAttribute("statusCode", statusCode),
                new XAttribute("statusMessage", statusMessage), records.Select(r => new XElement(r)));
        }

        /// <summary>
        /// 0 when the request was carried out; negative when it was refused.
        /// </summary>
        public int StatusCode { get; }
        public string StatusMessage { get; }
        /// <summary>
        /// The records answered: an IBillPaymentCheckRetList or ICheckRetList for a query, the
        /// changed record for a modify request, null for a refused one.
        /// </summary>
        public object Detail { get; }
        internal XElement Xml { get; }
    }

    public class IBillPaymentCheckRetList : QBList<IBillPaymentCheckRet>
    {
        internal IBillPaymentCheckRetList(IEnumerable<IBillPaymentCheckRet> items) : base(items) { }
    }

    public class ICheckRetList : QBList<ICheckRet>
    {
        internal ICheckRetList(IEnumerable<ICheckRet> items) : base(items) { }
    }

    /// <summary>
    /// The values both kinds of check share.
    /// </summary>
    public abstract class CheckRetBase
    {
        internal CheckRetBase(RetReader reader)
        {
            TxnID = reader.String("TxnID");
            EditSequence = reader.String("EditSequence");
            TxnNumber = reader.Int("TxnNumber");
            TxnDate = reader.Date("TxnDate");
            RefNumber = reader.String("RefNumber");
            IsToBePrinted = reader.Bool("IsToBePrinted");
            Amount = reader.Amount("Amount");
            Memo = reader.String("Memo");
            PayeeEntityRef = reader.Ref("PayeeEntityRef");
            var address = reader.Child("Address");
            Address = address == null ? null : new QBAddress(new RetReader(address));
        }

        public QBValue<string> TxnID { get; }
        public QBValue<string> EditSequence { get; }
        public QBValue<int> TxnNumber { get; }
        public QBValue<DateTime> TxnDate { get; }
        public QBValue<string> RefNumber { get; }
        public QBValue<bool> IsToBePrinted { get; }
        public QBValue<double> Amount { get; }
        public QBValue<string> Memo { get; }
        public QBRef PayeeEntityRef { get; }
        public QBAddress Address { get; }
    }

    public class IBillPaymentCheckRet : CheckRetBase
    {
        internal IBillPaymentCheckRet(RetReader reader) : base(reader)
        {
            BankAccountRef = reader.Ref("BankAccountRef");
            AppliedToTxnRetList = reader.List("AppliedToTxnRet", r => new AppliedToTxnRet(r));
        }

        public QBRef BankAccountRef { get; }
        /// <summary>
        /// The bills and credits the payment pays; null when there are none.
        /// </summary>
        public QBList<AppliedToTxnRet> AppliedToTxnRetList { get; }
    }

    public class ICheckRet : CheckRetBase
    {
        internal ICheckRet(RetReader reader) : base(reader)
        {
            AccountRef = reader.Ref("AccountRef");
        }

        public QBRef AccountRef { get; }
    }

    public class LinkedTxn
    {
        internal LinkedTxn(RetReader reader)
        {
            TxnID = reader.String("TxnID");
            TxnType = reader.TxnType("TxnType");
            TxnDate = reader.Date("TxnDate");
            Amount = reader.Amount("Amount");
        }

        public QBValue<string> TxnID { get; }
        public QBValue<ENTxnType> TxnType { get; }
        public QBValue<DateTime> TxnDate { get; }
        public QBValue<double> Amount { get; }
    }

    public class AppliedToTxnRet : LinkedTxn
    {
        internal AppliedToTxnRet(RetReader reader) : base(reader)
        {
            RefNumber = reader.String("RefNumber");
            LinkedTxnList = reader.List("LinkedTxn", r => new LinkedTxn(r));
        }

        public QBValue<string> RefNumber { get; }
        /// <summary>
        /// Null when nothing is linked.
        /// </summary>
        public QBList<LinkedTxn> LinkedTxnList { get; }
    }
}
