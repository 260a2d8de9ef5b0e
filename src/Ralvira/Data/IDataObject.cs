namespace Ralvira.Data
{
    /// <summary>
    /// A RALVIRA API data object that can be written to and read from XML and JSON.
    /// </summary>
    public interface IDataObject
    {
        /// <summary>
        /// The object's key in the service.
        /// </summary>
        object Key { get; set; }

        /// <summary>
        /// Brings the object's values into the form the service expects before sending.
        /// </summary>
        void Normalize();

        /// <summary>
        /// Writes the object as XML.
        /// </summary>
        string SerializeToXml(bool indentOutput);

        /// <summary>
        /// Reads an object of this object's type from XML.
        /// </summary>
        IDataObject DeserializeFromXml(string rawData);

        /// <summary>
        /// Writes the object as JSON.
        /// </summary>
        string SerializeToJson();

        /// <summary>
        /// Reads an object of this object's type from JSON.
        /// </summary>
        IDataObject DeserializeFromJson(string rawData);
    }
}
