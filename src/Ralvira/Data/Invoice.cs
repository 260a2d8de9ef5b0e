/*
 * Holds one vendor invoice in the RalviraAPI namespace: its number and InvoiceType, the Vendor,
 * invoice and due dates, amount, PO number and term, with GL-code and line-item lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Invoice : DataObject
    {
        public int InvoiceID { get; set; }
        public string InvoiceNumber { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public Vendor Vendor { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }
        public string PONumber { get; set; }
        public string Term { get; set; }
        /// <summary>
        /// Neither list has an initializer, so both stay null until assigned.
        /// </summary>
        public List<InvoiceGLCode> GLCodes { get; set; }
        public List<InvoiceItem> LineItems { get; set; }
    }
}
