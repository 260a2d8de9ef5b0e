/*
 * A Type and Value string pair, serialized as a RalviraAPI data object.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Property : DataObject
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
