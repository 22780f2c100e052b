/*
 * Stores string keys with values of any type and writes itself to XML as one item element per
 * entry, each holding a key element and a value element. Both directions use XmlSerializer
 * instances built for string and object, so a value must be of a type that the object serializer
 * can handle.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace BrilaNia.PromocionesPlugin.PromocionesUtils
{
    /// <summary>
    /// Diccionario serializable que acepta como valor cualquier objeto.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary : Dictionary<string, object>, IXmlSerializable
    {
        #region Constructors

        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<string, object> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// A custom comparer applies only to this instance. XmlSerializer builds the dictionary
        /// through the parameterless constructor, so a deserialized copy uses the default ordinal
        /// comparer.
        /// </summary>
        public SerializableDictionary(IEqualityComparer<string> comparer)
            : base(comparer)
        {
        }

        public SerializableDictionary(int capacity)
            : base(capacity)
        {
        }

        public SerializableDictionary(IDictionary<string, object> dictionary, IEqualityComparer<string> comparer)
            : base(dictionary, comparer)
        {
        }

        public SerializableDictionary(int capacity, IEqualityComparer<string> comparer)
            : base(capacity, comparer)
        {
        }

        #endregion
        #region IXmlSerializable Members

        /// <summary>
        /// Returning null is the expected answer for IXmlSerializable.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(string));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(object));

            // An empty root such as <dictionary/> is consumed, and nothing is added.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Loops until the root's end tag. Each pass reads one item, and MoveToContent skips
            // whitespace before the next check.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                string key = (string)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                object value = valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Entries are added to whatever the dictionary already holds, and Add throws if
                // the XML repeats a key.
                this.Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the items; the surrounding root element is written by the caller's
        /// serializer.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(string));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(object));

            foreach (string key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                var value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        #endregion

    }
}
