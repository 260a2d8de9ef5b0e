/*
 * Carries a failure as a RalviraAPI data object: the service and activity, its stack trace and
 * further information.
 */
using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class SyncException : DataObject
    {
        public string ServiceName { get; set; }
        public string Activity { get; set; }
        public string StackTrace { get; set; }
        public string AdditionalInfo { get; set; }
    }
}
