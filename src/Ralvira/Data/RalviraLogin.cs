using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class RalviraLogin : DataObject
    {
        /// <summary>
        /// The company account's id, as SwitchAccount takes it.
        /// </summary>
        public int UserID { get; set; }
        public string CompanyName { get; set; }
    }
}
