/*
 * A Contact that adds the name to print on checks and a vendor number, in the RalviraAPI
 * namespace.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Vendor : Contact
    {
        public virtual string PrintNameOnCheck { get; set; }
        public virtual string VendorNumber { get; set; }
    }
}
