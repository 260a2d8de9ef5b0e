using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Ralvira.Data
{
    [Serializable]
    public abstract class DataObject : IDataObject
    {
        #region PROPERTIES

        /// <summary>
        /// Explicitly implemented, so the key is reachable only through the interface.
        /// </summary>
        [XmlIgnoreAttribute]//THIS PROPERTY IS OBSOLETE, WILL NOT BE SERIALIZED
        object IDataObject.Key { get; set; } = null;
        #endregion

        #region CONSTRUCTORS

        protected DataObject() { }

        #endregion



        /// <see cref="IDataObject.Normalize"/>
        public virtual void Normalize(){}


        #region XML Serialization
        /// <see cref="IDataObject.SerializeToXml"/>
        public virtual string SerializeToXml(bool indentOutput)
        {
            // CONFIGURE THE XML WRITER
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            // No declaration is written, so the output can be embedded in other XML.
            settings.OmitXmlDeclaration = true;
            settings.Encoding = new UTF8Encoding();
            if (indentOutput)
            {
                settings.Indent = true;
            }
            else
            {
                settings.Indent = false;
            }

            // WRITE THE XML
            StringBuilder sb = new StringBuilder();
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, settings))
            {
                // The serializer is for the runtime type, and the framework caches it per type.
                // Derived classes serialize their own fields and not just the base ones.
                XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                xmlSerializer.Serialize(writer, this);
            }

            return sb.ToString();
        }

        /// <see cref="IDataObject.DeserializeFromXml"/>
        public virtual IDataObject DeserializeFromXml(string rawData)
        {
            // DESERIALIZE THE CONFIGURATION
            XmlSerializer xmlSerializer = new XmlSerializer(GetType());
            // Returns the runtime type of this object, not necessarily the caller's declared type.
            return (IDataObject)xmlSerializer.Deserialize(new StringReader(rawData));
        }

        /// <see cref="IDataObject.DeserializeFromXml"/>
        public static T DeserializeFromXml<T>(string rawData) where T : DataObject
        {
            // DESERIALIZE THE CONFIGURATION
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(new StringReader(rawData));
        }

        #endregion

        #region Json Serialization
        public virtual string SerializeToJson()
        {
            var jsonSerializerSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
            return JsonConvert.SerializeObject(this, jsonSerializerSettings);
        }

        /// <see cref="IDataObject.DeserializeFromJson"/>
        public virtual IDataObject DeserializeFromJson(string rawData)
        {
            // Parsed as the runtime type of this object, as DeserializeFromXml does.
            return (IDataObject)JsonConvert.DeserializeObject(rawData, GetType());
        }

        /// <see cref="IDataObject.DeserializeFromJson"/>
        public static T DeserializeFromJson<T>(string rawData) where T : DataObject
        {
            return JsonConvert.DeserializeObject<T>(rawData);
        }
        #endregion
    }
}
