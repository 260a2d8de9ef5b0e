/*
 * Holds a bank account's name as a data object in the RalviraAPI namespace.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class BankAccount : DataObject
    {
        public string AccountName { get; set; }
    }
}
