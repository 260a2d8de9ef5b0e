using System;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [XmlRoot(Namespace = "RalviraAPI")]
    [Serializable]
    public class Attachment : DataObject
    {
        /// <summary>
        /// Where the file is, as a local path.
        /// </summary>
        public string URL { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The file's content, base64-encoded, as made by makeByteString.
        /// </summary>
        public string ByteString { get; set; }

        public void makeByteString(byte[] content)
        {
            ByteString = Convert.ToBase64String(content);
        }
    }
}
