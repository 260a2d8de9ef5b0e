using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Remittance : DataObject
    {
        public string InvoiceNumber { get; set; }
        public DateTime ReferenceDate { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// 1 = Bill, 2 = CR. Null is sent as a bill.
        /// </summary>
        public int? DocumentType { get; set; }
    }
}
