/*
 * One invoice line, a description with its decimal amount, as a RalviraAPI data object.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class InvoiceItem : DataObject
    {
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }
}
