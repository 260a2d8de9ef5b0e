using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRootAttribute(Namespace = "RalviraAPI")]
    [Serializable]
    public class GLClass : DataObject
    {
        public int ID { get; set; }
        public string Name { get; set; }

        // THIS PROPERTY IS OBSOLETE...USED FOR DE-SERIALIZATION ONLY
        [XmlIgnoreAttribute]//THIS PROPERTY IS OBSOLETE, WILL NOT BE SERIALIZED
        public string FullGLClass
        {
            // Both names share one value, so input with either element fills Name.
            get { return Name; }
            set { Name = value; }
        }
    }
}
