using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRootAttribute(Namespace = "RalviraAPI")]
    [Serializable]
    public class Dimension : DataObject
    {
        /// <summary>
        /// Hidden from XML only. JSON bodies sent by the controller still carry these ids.
        /// </summary>
        [XmlIgnoreAttribute]//THIS PROPERTY IS OBSOLETE, WILL NOT BE SERIALIZED
        public int ClientUserID { get; set; }
        [XmlIgnoreAttribute]//THIS PROPERTY IS OBSOLETE, WILL NOT BE SERIALIZED
        public int ChangedByID { get; set; }

        public int ID { get; set; }
        public int MetaID { get; set; }
        public string MetaName { get; set; }
        public string MetaCode { get; set; }
        public int MetaOrder { get; set; }

        public string Name { get; set; }
        public string Code { get; set; }

        public Address Address { get; set; }
        /// <summary>
        /// Nullable so that only an explicit value, as set by DeleteDimension, affects the stored
        /// status.
        /// </summary>
        public RalviraStatus? Status { get; set; }
    }
}
