// Part of the QBFC13 stand-in: the company file, an XML document of <BillPaymentCheckRet> and
// <CheckRet> records under a <CompanyFile> root. Each record keeps its values as attributes
// (TxnID, EditSequence, TxnNumber, TxnDate, RefNumber, IsToBePrinted, Amount, Memo) and its
// references and address as child elements (PayeeEntityRef, BankAccountRef or AccountRef,
// Address, AppliedToTxnRet with LinkedTxn children).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace QBFC13Lib
{
    internal class CompanyFile
    {
        private readonly XDocument _document;
        private bool _changed;

        public CompanyFile(string path)
        {
            Path = path;
            _document = XDocument.Load(path);
        }

        public string Path { get; }

        public IEnumerable<XElement> Records(string retName) => _document.Root.Elements(retName);

        public void MarkChanged() => _changed = true;

        public void SaveIfChanged()
        {
            if (_changed)
                _document.Save(Path);
            _changed = false;
        }

        public static DateTime ParseDate(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);

        public static string FormatDate(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads the values of one record. Where an include list is given, elements outside it are
    /// left out, as they are from a QuickBooks answer.
    /// </summary>
    internal class RetReader
    {
        private readonly XElement _element;
        private readonly IList<string> _include;

        public RetReader(XElement element, IList<string> include = null)
        {
            _element = element;
            _include = include;
        }

        private bool Wants(string name) => _include == null || _include.Count == 0 || _include.Contains(name);

        public XElement Child(string name) => Wants(name) ? _element.Element(name) : null;

        private QBValue<T> Value<T>(string name, Func<string, T> parse)
        {
            var attribute = Wants(name) ? _element.Attribute(name) : null;
            return attribute == null ? null : new QBValue<T>(parse(attribute.Value));
        }

        public QBValue<string> String(string name) => Value(name, s => s);
        public QBValue<double> Amount(string name) => Value(name, s => double.Parse(s, CultureInfo.InvariantCulture));
        public QBValue<int> Int(string name) => Value(name, s => int.Parse(s, CultureInfo.InvariantCulture));
        public QBValue<bool> Bool(string name) => Value(name, bool.Parse);
        public QBValue<DateTime> Date(string name) => Value(name, CompanyFile.ParseDate);
        public QBValue<ENTxnType> TxnType(string name) => Value(name, s => Enum.Parse<ENTxnType>("tt" + s));

        public QBList<T> List<T>(string name, Func<RetReader, T> read)
        {
            var elements = Wants(name) ? _element.Elements(name).ToList() : new List<XElement>();
            return elements.Count == 0 ? null : new QBList<T>(elements.Select(e => read(new RetReader(e))));
        }

        public QBRef Ref(string name)
        {
            var element = Child(name);
            if (element == null) return null;
            var reader = new RetReader(element);
            return new QBRef { ListID = reader.String("ListID"), FullName = reader.String("FullName") };
        }
    }
}
