/*
 * Obtains its serializers from XMLDecoder's shared cache with no root override, so output keeps
 * each type's own root element and the decoder and encoder reuse the same serializer objects.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    /// <summary>
    /// XML text of an object through XmlSerializer, with no XML declaration and no xsi/xsd namespaces.
    /// The static encode gives one line; an instance indents unless SetNoIndent was called.
    /// </summary>
    public class XMLEncoder
    {
        private static readonly XmlSerializerNamespaces s_noNamespaces = CreateNoNamespaces();
        /// <summary>
        /// Instances indent by default; the static encode never does.
        /// </summary>
        private bool m_indent = true;

        public static string encode(object obj)
        {
            return Encode(obj, false);
        }

        public void SetNoIndent()
        {
            m_indent = false;
        }

        public string encodeObject(object obj)
        {
            return Encode(obj, m_indent);
        }

        private static string Encode(object obj, bool indent)
        {
            if (obj == null)
            {
                // Null gives an empty string, not null.
                return string.Empty;
            }
            XmlSerializer serializer = XMLDecoder.GetSerializer(obj.GetType(), null, null);
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = indent };
            using (StringWriter text = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    serializer.Serialize(writer, obj, s_noNamespaces);
                }
                return text.ToString();
            }
        }

        private static XmlSerializerNamespaces CreateNoNamespaces()
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace is what stops XmlSerializer from
            // writing the xsi and xsd declarations.
            ns.Add(string.Empty, string.Empty);
            return ns;
        }
    }
}
