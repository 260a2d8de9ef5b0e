/*
 * Chart-of-accounts entry that the controller sends by PUT to its ChartOfAccounts endpoint,
 * serialized through the DataObject base.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRootAttribute(Namespace = "RalviraAPI")]
    [Serializable]
    public class GLCode : DataObject
    {
        public int GLCodeID { get; set; }
        public string FullGLCode { get; set; }
        public string FriendlyName { get; set; }
        public string ExternalID { get; set; }
        public GLType Type { get; set; }
        public bool Active { get; set; } = true;
        /// <summary>
        /// Read-only and derived: Active true gives 1, false gives 0.
        /// </summary>
        public int StatusID { get { return Active ? 1 : 0; } }

        public List<GLDimensionRequirements> GLDimensionRequirements { get; set; }
    }
}
