// Part of the QBFC13 stand-in: the value, reference, address and list types of requests and
// answers. A value that a record lacks is answered as null, as QuickBooks leaves it out.
using System;
using System.Collections.Generic;

namespace QBFC13Lib
{
    public enum ENTxnType { ttBill, ttBillPaymentCheck, ttCheck, ttVendorCredit }

    public class QBValue<T>
    {
        private T _value;

        public QBValue() { }

        internal QBValue(T value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Whether a value was given, so that a modify request changes only what it sets.
        /// </summary>
        internal bool IsSet { get; private set; }

        public T GetValue() => _value;

        public void SetValue(T value)
        {
            _value = value;
            IsSet = true;
        }
    }

    public class QBList<T>
    {
        internal readonly List<T> Items;

        internal QBList() : this(new List<T>()) { }

        internal QBList(IEnumerable<T> items)
        {
            Items = new List<T>(items);
        }

        public int Count => Items.Count;

        public T GetAt(int index) => Items[index];
    }

    public class QBRef
    {
        public QBValue<string> ListID { get; internal set; }
        public QBValue<string> FullName { get; internal set; }
    }

    public class QBAddress
    {
        internal QBAddress(RetReader reader)
        {
            Addr1 = reader.String("Addr1");
            Addr2 = reader.String("Addr2");
            Addr3 = reader.String("Addr3");
            City = reader.String("City");
            State = reader.String("State");
            PostalCode = reader.String("PostalCode");
            Country = reader.String("Country");
        }

        public QBValue<string> Addr1 { get; }
        public QBValue<string> Addr2 { get; }
        public QBValue<string> Addr3 { get; }
        public QBValue<string> City { get; }
        public QBValue<string> State { get; }
        public QBValue<string> PostalCode { get; }
        public QBValue<string> Country { get; }
    }
}
