/*
 * Holds a postal address as plain strings in the RalviraAPI XML namespace; Contact carries it as
 * AddressInfo, so a vendor's address goes out with it.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Address : DataObject
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
    }
}
