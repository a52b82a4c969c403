using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    /// <summary>
    /// Decodes XML with XmlSerializer into the target's type (or T when the target is null), whatever
    /// the name of the root element. A non-null reference target is filled in place and returned; a
    /// null target gives the new object; null or blank XML returns the target unchanged.
    /// </summary>
    public class XMLDecoder
    {
        private static readonly ConcurrentDictionary<(Type, string, string), XmlSerializer> s_serializers = new ConcurrentDictionary<(Type, string, string), XmlSerializer>();

        public static T ReadXml<T>(string xml, T target)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return target;
            }
            Type type = target != null ? target.GetType() : typeof(T);
            object decoded;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true }))
            {
                reader.MoveToContent();
                XmlSerializer serializer = GetSerializer(type, reader.LocalName, reader.NamespaceURI);
                decoded = serializer.Deserialize(reader);
            }
            if (target == null || type.IsValueType || type == typeof(string) || decoded == null)
            {
                return decoded == null ? target : (T)decoded;
            }
            CopyInto(decoded, target);
            return target;
        }

        public static object Unserialize(string xml, object target)
        {
            return ReadXml(xml, target);
        }

        /// <summary>
        /// One serializer per (type, root name, root namespace); a null root name keeps the type's own root.
        /// </summary>
        internal static XmlSerializer GetSerializer(Type type, string rootName, string rootNamespace)
        {
            return s_serializers.GetOrAdd((type, rootName, rootNamespace), k => k.Item2 == null
                ? new XmlSerializer(k.Item1)
                : new XmlSerializer(k.Item1, new XmlRootAttribute(k.Item2) { Namespace = k.Item3 }));
        }

        private static void CopyInto(object source, object target)
        {
            Type type = target.GetType();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                    && property.GetGetMethod() != null && property.GetSetMethod() != null)
                {
                    property.SetValue(target, property.GetValue(source));
                }
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.IsInitOnly)
                {
                    field.SetValue(target, field.GetValue(source));
                }
            }
        }
    }
}
