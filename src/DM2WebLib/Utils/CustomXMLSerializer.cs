using System.IO;

namespace DM2WebLib.Utils
{
    /// <summary>
    /// Reads a new T from XML text, with the same rules as XMLDecoder.ReadXml.
    /// </summary>
    public class CustomXMLSerializer
    {
        public T Deserialize<T>(TextReader reader)
        {
            return XmlManagedMsg.XMLDecoder.ReadXml(reader.ReadToEnd(), default(T));
        }
    }
}
