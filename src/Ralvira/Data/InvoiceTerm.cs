/*
 * Payment term that the controller's AddTerm serializes to JSON and posts to the Terms endpoint,
 * reading the reply as the new term ID, or zero if the reply is not an integer.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRootAttribute(Namespace = "RalviraAPI")]
    [Serializable]
    public class InvoiceTerm : DataObject
    {
        #region PROPERTIES

        public int TermOptionID { get; set; }
        public int MasterUserID { get; set; }
        public string Description { get; set; }

        public byte? DiscountTypeID { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
        public int DiscountDateDays { get; set; }

        public byte DueTypeID { get; set; }
        public int DueDateDays { get; set; }

        #endregion
    }
}
