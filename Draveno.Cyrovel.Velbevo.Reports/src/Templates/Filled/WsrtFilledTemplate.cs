/*
 * Writes a template, optionally filled with a report's values, as a metaForm XML document. A
 * caller constructs it with a template and a report, then calls GetXmlDocument or GetXmlBytes.
 * Both serialize through an XmlSerializer for this same type, which calls WriteXml to emit the
 * attributes, the title items with report values, and each section through WsrtFilledSection.
 * Reading the XML back always throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Filled
{
    /// <summary>
    /// Заполненный шаблон формы
    /// </summary>
    [XmlRoot("metaForm")]
    public class WsrtFilledTemplate : IXmlSerializable
    {
        #region Поля

        private readonly WsrtTemplate _template;
        private readonly WsrReport _report;
        /// <summary>
        /// A serializer for this type drives the IXmlSerializable hooks, so serializing calls
        /// WriteXml.
        /// </summary>
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(WsrtFilledTemplate));
        private readonly XmlSerializerNamespaces _nmsp = new XmlSerializerNamespaces();

        #endregion

        #region Конструкторы

        public WsrtFilledTemplate()
        {
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd namespace declarations.
            this._nmsp.Add(string.Empty, string.Empty);
        }
        public WsrtFilledTemplate(WsrtTemplate template, WsrReport report)
            : this()
        {
            if (template == null)
                throw new ArgumentNullException("template", "Необходимо задать шаблон");

            this._template = template;
            // The report may be null. In that case the title items are written without values, and
            // sections are built without report data.
            this._report = report;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Получить Xml-documnet
        /// </summary>
        public XmlDocument GetXmlDocument()
        {
            XmlDocument result = new XmlDocument();
            using (MemoryStream stream = new MemoryStream())
            {
                // MemoryStream.ToArray still works after the writer has closed the stream. Load
                // reads that copy from its start.
                result.Load(new MemoryStream(this.Serialize(stream).ToArray()));
            }
            return result;
        }
        public byte[] GetXmlBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                return this.Serialize(stream).ToArray();
            }
        }
        /// <summary>
        /// Writes this object with the template's default encoding. Disposing the writer flushes
        /// it, so the stream content is complete when it is returned.
        /// </summary>
        private MemoryStream Serialize(MemoryStream output)
        {
            using (XmlTextWriter writeXml = new XmlTextWriter(output, WsrtTemplate.DefaultEncoding))
            {
                this._serializer.Serialize(writeXml, this, this._nmsp);
            }
            return output;
        }

        /// <summary>
        /// XmlSerialization. Получить схему для Xml-файла
        /// </summary>
        /// <returns>За не надобностью возвращается всегда null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// XmlSerialization. Десериализовать в <see cref="WsrtFilledTemplate"/> Xml-документ
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Deserialization always throws, so this type can only be written.
            throw new NotImplementedException("Десериализация не поддерживается");
        }
        /// <summary>
        /// XmlSerialization. Сериализация <see cref="WsrtFilledTemplate"/>
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            StringBuilder sb = new StringBuilder();

            // The format pads a numeric Okud with zeros to seven digits; for example, 501 becomes
            // 0000501.
            sb.AppendFormat("{0:0000000}", _template.Okud);

            writer.WriteAttributeString("name", _template.Name);
            writer.WriteAttributeString("OKUD", sb.ToString());
            writer.WriteAttributeString("version", _template.Version);

            writer.WriteStartElement("title");
            foreach (WsrtTitleItem td in _template.TitleItems)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("field", td.FieldId);
                writer.WriteAttributeString("name", td.Name);
                if (_report != null)
                {
                    // The report value is looked up by the template item's FieldId. It is written
                    // as the element text only when both the report item and its value are
                    // non-null.
                    WsrTitleItem wsrTitleItem = _report.TitleItems.GetByName(td.FieldId);
                    if (wsrTitleItem != null && wsrTitleItem.Value != null)
                        writer.WriteValue(wsrTitleItem.Value);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("sections");
            XmlSerializer serializer = new XmlSerializer(typeof(WsrtFilledSection));
            // A WsrtFilledSection is built for every template section, paired with the report
            // section of the same code, or null when there is no report. It is serialized inside
            // the sections element without namespace declarations.
            foreach (WsrtSection item in _template.Sections)
            {
                WsrtFilledSection newItem = new WsrtFilledSection(item, this._report != null ? this._report.Sections.GetByCode(item.Code) : null);
                serializer.Serialize(writer, newItem, _nmsp);
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
