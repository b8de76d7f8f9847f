/*
 * Extends Dictionary so XmlSerializer can write and read it as a run of item elements, each
 * wrapping a key element and a value element. WriteXml emits only the items and leaves the
 * surrounding element to the caller. ReadXml consumes that surrounding element itself, including
 * its end tag, and adds each pair through Add. The constructors only forward to Dictionary, and
 * the protected one keeps binary runtime serialization working.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace BelraVex.ObmeRix.CommonTypes
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary() : base()
        {
        }

        public SerializableDictionary(int capacity) : base(capacity)
        {
        }

        public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public SerializableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #region Implementation of IXmlSerializable
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // IXmlSerializable expects null here when no schema is supplied.
            return null;
        }
        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Read moves past the start tag, so emptiness must be captured first; an empty element
            // such as <Map/> has no end tag to consume, hence the early return.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // The loop stops at the container's end tag, and the MoveToContent at the bottom of
            // each pass skips the whitespace between items.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a repeated key, so XML with duplicate keys fails partway through,
                // with the earlier items already added.
                this.Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();

            }
            // Consuming the container's end tag leaves the reader just after this dictionary,
            // ready for the next sibling.
            reader.ReadEndElement();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Items come out in the dictionary's enumeration order, and each key and value is
            // written by its own XmlSerializer.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
