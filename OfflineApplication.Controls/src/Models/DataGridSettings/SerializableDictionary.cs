/*
 * A Dictionary that reads and writes itself as XML through IXmlSerializable, for GridSettings to
 * store template settings. Inside one Dictionary root element, each entry is a Template element
 * holding a Key and a Value. The key and value are each serialized with an XmlSerializer for their
 * type.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models.DataGridSettings
{
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    public class SerializableDictionary<TKey, TValue> :Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Virtual Implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty wrapper element holds no entries, so reading stops after it is consumed.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
            {
                return;
            }

            // On a fresh reader the first Read lands on the XML declaration; MoveToContent then
            // moves on to the root element.
            if (reader.NodeType == XmlNodeType.XmlDeclaration)
            {
                reader.MoveToContent();
            }

            // ReSharper disable StringLiteralTypo
            if (reader.Name == "Dictionary" && reader.IsEmptyElement)
            // ReSharper restore StringLiteralTypo
            {
                return;
            }

            reader.ReadStartElement("Dictionary");

            // Each pass consumes one Template element; MoveToContent skips whitespace so the loop
            // ends at the closing Dictionary tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Template");

                reader.ReadStartElement("Key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws if the file holds the same key twice.
                Add(key, value);

                reader.ReadEndElement();

                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // ReSharper disable StringLiteralTypo
            writer.WriteStartElement("Dictionary");

            // Entries are written in the dictionary's enumeration order, each wrapped in the same
            // layout that ReadXml expects.
            foreach (var key in Keys)
            {
                writer.WriteStartElement("Template");

                writer.WriteStartElement("Key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("Value");
                var value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            // ReSharper restore StringLiteralTypo
        }

        #endregion
    }
}
