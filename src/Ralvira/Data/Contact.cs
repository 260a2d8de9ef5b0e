/*
 * Pairs a company name with its Address in the RalviraAPI namespace; Vendor builds on it.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Contact : DataObject
    {
        public virtual string CompanyName { get; set; }
        public virtual Address AddressInfo { get; set; }
    }
}
