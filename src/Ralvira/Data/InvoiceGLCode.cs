/*
 * Holds a GL code reference and an amount; it does not derive from DataObject, so it lacks the
 * serialization methods the other data classes inherit.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRootAttribute(Namespace = "RalviraAPI")]
    [Serializable]
    public class InvoiceGLCode
    {
        public int? GLCodeID { get; set; }

        //GOING AWAY: Class, FullGLCode, FriendlyName
        public string FullGLCode { get; set; }
        public string FriendlyName { get; set; }

        public decimal? GLAmount { get; set; }

        //GOING AWAY
        public string Class { get; set; }
    }
}
