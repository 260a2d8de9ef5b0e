/*
 * Holds one payment in the RalviraAPI namespace: check and payee details, amount, memo, processing
 * date and deposit option, with its remittances and attached files.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Payment : DataObject
    {
        public string PaymentNumber { get; set; }
        public string CheckNumber { get; set; }
        public string PayeeName { get; set; }
        public decimal Amount { get; set; }
        public string Memo { get; set; }
        public DateTime ProcessingDate { get; set; }
        public DepositOption DepositOption { get; set; }
        /// <summary>
        /// Remittance and Attachments have no initializer and stay null until assigned.
        /// </summary>
        public List<Remittance> Remittance { get; set; }
        public List<Attachment> Attachments { get; set; }
    }
}
