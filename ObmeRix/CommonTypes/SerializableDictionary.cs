using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Dictionary that XmlSerializer can handle, written as a list of item elements each holding a
    /// key and a value element.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        public SerializableDictionary()
        { }

        public SerializableDictionary(int capacity)
            : base(capacity)
        { }

        public SerializableDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer)
        { }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        { }

        public SerializableDictionary(int capacity, IEqualityComparer<TKey> comparer)
            : base(capacity, comparer)
        { }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
            : base(dictionary, comparer)
        { }

        /// <summary>
        ///  Initializes a new instance of the Dictionary class that is serializable with the specified SerializationInfo and StreamingContext objects.
        /// </summary>
        protected SerializableDictionary(
                  System.Runtime.Serialization.SerializationInfo info,
                  System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Read XML.
        /// </summary>
        /// <param name="reader">The XML-reader.</param>
        public virtual void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty element like <Dict /> has no end tag, so it must be detected before Read
            // moves past it.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Each loop reads one whole item; a duplicate key makes Add throw.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace so the loop test sees the next item or the closing element.
                reader.MoveToContent();
            }

            // Consumes the dictionary's own end tag, leaving the reader on the next sibling as
            // XmlSerializer expects.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Write XML.
        /// </summary>
        /// <param name="writer">The XML-writer.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The enclosing element is written by the caller; only the items are written here.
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

        ///<summary>
        ///This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the XmlSchemaProviderAttribute to the class.
        ///</summary>
        ///<returns>
        ///An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        ///</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion
    }
}
