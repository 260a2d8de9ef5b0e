/*
 * Dimension rule attached to a GL code; AddGLCode drops each entry whose ValuePosting is Optional
 * before sending the list.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRootAttribute(Namespace = "RalviraAPI")]
    [Serializable]
    public class GLDimensionRequirements : DataObject
    {
        public string DimensionMetaCode { get; set; }
        public string DefaultDimensionCode { get; set; }
        public ValuePosting ValuePosting { get; set; }

        public string AllowedValuesFilter { get; set; }
    }
}
