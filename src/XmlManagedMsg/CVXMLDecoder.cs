using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    /// <summary>
    /// Decodes XML into the message class named by its root element (e.g. &lt;NameValueMaps&gt;).
    /// </summary>
    public class CVXMLDecoder
    {
        private static readonly ConcurrentDictionary<string, Type> s_types = new ConcurrentDictionary<string, Type>();
        private static readonly ConcurrentDictionary<(Type, string, string), XmlSerializer> s_serializers = new ConcurrentDictionary<(Type, string, string), XmlSerializer>();

        /// <summary>
        /// The decoded object; null for empty XML or when no class has the root element's name.
        /// A class in DM2ContentIndexingMsg wins over one of the same name elsewhere.
        /// </summary>
        public object UnserializeObject(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true }))
            {
                reader.MoveToContent();
                Type type = s_types.GetOrAdd(reader.LocalName, FindType);
                if (type == null)
                {
                    return null;
                }
                XmlSerializer serializer = s_serializers.GetOrAdd((type, reader.LocalName, reader.NamespaceURI),
                    k => new XmlSerializer(k.Item1, new XmlRootAttribute(k.Item2) { Namespace = k.Item3 }));
                return serializer.Deserialize(reader);
            }
        }

        private static Type FindType(string name)
        {
            return typeof(CVXMLDecoder).Assembly.GetTypes()
                .Where(t => t.Name == name && t.IsPublic && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Namespace == "DM2ContentIndexingMsg" ? 0 : 1)
                .ThenBy(t => t.FullName, StringComparer.Ordinal)
                .FirstOrDefault();
        }
    }
}
