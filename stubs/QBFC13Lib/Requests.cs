// Part of the QBFC13 stand-in: the request set and the query and modify requests that the
// program appends to it. QBSessionManager.DoRequests runs them against the company file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QBFC13Lib
{
    public enum ENRqOnError { roeContinue }

    public class RequestAttributes
    {
        public ENRqOnError OnError { get; set; }
    }

    public class IMsgSetRequest
    {
        internal readonly List<QBRequest> Requests = new List<QBRequest>();

        public RequestAttributes Attributes { get; } = new RequestAttributes();

        public IBillPaymentCheckQuery AppendBillPaymentCheckQueryRq() => Append(new IBillPaymentCheckQuery());
        public ICheckQuery AppendCheckQueryRq() => Append(new ICheckQuery());
        public IBillPaymentCheckMod AppendBillPaymentCheckModRq() => Append(new IBillPaymentCheckMod());
        public ICheckMod AppendCheckModRq() => Append(new ICheckMod());

        private T Append<T>(T request) where T : QBRequest
        {
            Requests.Add(request);
            return request;
        }
    }

    public abstract class QBRequest
    {
        /// <summary>
        /// The record element the request works on, e.g. "CheckRet".
        /// </summary>
        internal abstract string RetName { get; }

        internal abstract IResponse Run(CompanyFile company);
    }

    /// <summary>
    /// The date filter of a query. Each step of the filter path leads to this same object.
    /// </summary>
    public class TxnQueryFilter
    {
        public TxnQueryFilter TxnFilter => this;
        public TxnQueryFilter ORDateRangeFilter => this;
        public TxnQueryFilter TxnDateRangeFilter => this;
        public TxnQueryFilter ORTxnDateRangeFilter => this;
        public TxnQueryFilter TxnDateFilter => this;
        public QBValue<DateTime> FromTxnDate { get; } = new QBValue<DateTime>();
    }

    /// <summary>
    /// Answers the records dated on or after FromTxnDate, with only the elements of
    /// IncludeRetElementList when it names any.
    /// </summary>
    public abstract class TxnQuery : QBRequest
    {
        public List<string> IncludeRetElementList { get; } = new List<string>();
        public TxnQueryFilter ORTxnQuery { get; } = new TxnQueryFilter();

        internal abstract object MakeList(IEnumerable<RetReader> records);

        internal override IResponse Run(CompanyFile company)
        {
            var from = ORTxnQuery.FromTxnDate;
            var records = company.Records(RetName)
                .Where(r => !from.IsSet || CompanyFile.ParseDate((string)r.Attribute("TxnDate")) >= from.GetValue().Date)
                .ToList();
            return new IResponse(RetName.Replace("Ret", "Query"), 0, "Status OK",
                MakeList(records.Select(r => new RetReader(r, IncludeRetElementList))), records);
        }
    }

    public class IBillPaymentCheckQuery : TxnQuery
    {
        internal override string RetName => "BillPaymentCheckRet";
        internal override object MakeList(IEnumerable<RetReader> records) =>
            new IBillPaymentCheckRetList(records.Select(r => new IBillPaymentCheckRet(r)));
    }

    public class ICheckQuery : TxnQuery
    {
        internal override string RetName => "CheckRet";
        internal override object MakeList(IEnumerable<RetReader> records) =>
            new ICheckRetList(records.Select(r => new ICheckRet(r)));
    }

    /// <summary>
    /// Changes the values it sets on the record with its TxnID, when its EditSequence is the
    /// record's current one, and gives the record a new EditSequence. Otherwise the answer
    /// carries an error status and the record stays as it is.
    /// </summary>
    public abstract class TxnMod : QBRequest
    {
        public QBValue<string> TxnID { get; } = new QBValue<string>();
        public QBValue<string> EditSequence { get; } = new QBValue<string>();
        public QBValue<string> RefNumber { get; } = new QBValue<string>();
        public QBValue<DateTime> TxnDate { get; } = new QBValue<DateTime>();
        public QBValue<bool> IsToBePrinted { get; } = new QBValue<bool>();

        internal abstract object MakeRet(RetReader record);

        internal override IResponse Run(CompanyFile company)
        {
            string name = RetName.Replace("Ret", "Mod");
            var record = company.Records(RetName).FirstOrDefault(r => (string)r.Attribute("TxnID") == TxnID.GetValue());
            if (record == null)
                return new IResponse(name, -1, $"There is no transaction with TxnID \"{TxnID.GetValue()}\".", null, new XElement[0]);
            if ((string)record.Attribute("EditSequence") != EditSequence.GetValue())
                return new IResponse(name, -1, "The edit sequence is out of date: the transaction was changed since it was read.", null, new XElement[0]);

            if (RefNumber.IsSet)
                record.SetAttributeValue("RefNumber", RefNumber.GetValue());
            if (TxnDate.IsSet)
                record.SetAttributeValue("TxnDate", CompanyFile.FormatDate(TxnDate.GetValue()));
            if (IsToBePrinted.IsSet)
                record.SetAttributeValue("IsToBePrinted", IsToBePrinted.GetValue());
            long.TryParse((string)record.Attribute("EditSequence"), out long sequence);
            record.SetAttributeValue("EditSequence", sequence + 1);
            company.MarkChanged();
            return new IResponse(name, 0, "Status OK", MakeRet(new RetReader(record)), new[] { record });
        }
    }

    public class IBillPaymentCheckMod : TxnMod
    {
        /// <summary>
        /// A bill payment check is either to be printed or has a number: giving it a RefNumber
        /// here takes it off the checks to be printed.
        /// </summary>
        public TxnMod ORCheckPrint => this;

        internal override string RetName => "BillPaymentCheckRet";
        internal override object MakeRet(RetReader record) => new IBillPaymentCheckRet(record);

        internal override IResponse Run(CompanyFile company)
        {
            if (RefNumber.IsSet && !IsToBePrinted.IsSet)
                IsToBePrinted.SetValue(false);
            return base.Run(company);
        }
    }

    public class ICheckMod : TxnMod
    {
        internal override string RetName => "CheckRet";
        internal override object MakeRet(RetReader record) => new ICheckRet(record);
    }
}
