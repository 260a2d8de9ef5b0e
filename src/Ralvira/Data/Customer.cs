using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    /// <summary>
    /// The namespace must match on both ends, or XML deserialization of a Customer fails.
    /// </summary>
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Customer : Contact
    {
        #region PROPERTIES

        /// <summary>
        /// Excluded from XML output only. JSON serialization still includes it.
        /// </summary>
        [XmlIgnore]//THIS PROPERTY IS OBSOLETE, WILL NOT BE SERIALIZED
        public virtual string CustomerNumber { get; set; }
        #endregion

        public Customer() { }
    }
}
