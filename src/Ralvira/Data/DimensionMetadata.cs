using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRootAttribute(Namespace = "RalviraAPI")]
    [Serializable]
    public class DimensionMetadata : DataObject
    {
        public int ID { get; set; }
        [XmlIgnoreAttribute]//THIS PROPERTY IS OBSOLETE, WILL NOT BE SERIALIZED
        public int ClientUserID { get; set; }
        [XmlIgnoreAttribute]//THIS PROPERTY IS OBSOLETE, WILL NOT BE SERIALIZED
        public int ChangedByID { get; set; }

        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Null means no order was given, which is different from an order of 0.
        /// </summary>
        public int? Order { get; set; }
        public RalviraStatus? Status { get; set; }
    }
}
