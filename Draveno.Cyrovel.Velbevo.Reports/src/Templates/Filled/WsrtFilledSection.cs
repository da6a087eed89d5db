using System;
using System.Xml;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Filled
{
    /// <summary>
    /// Класс описывает объект <see cref="WsrtSection"/> в состоянии,
    /// приемлимом для создания отчета пользователю
    /// </summary>
    [XmlRoot("section")]
    public class WsrtFilledSection
    {
        /// <summary>
        /// Колонки <see cref="WsrtSection.Columns"/>
        /// </summary>
        [XmlArray("columns")]
        [XmlArrayItem("column")]
        public WsrtSectionColumnList Columns { get; set; }

        /// <summary>
        /// Строки, заполненные данными из отчета
        /// </summary>
        [XmlArray("rows")]
        [XmlArrayItem("row")]
        public WsrtFilledSectionRow[] Rows { get; set; }

        /// <summary>
        /// Код из <see cref="WsrtSection.Code"/>
        /// </summary>
        [XmlAttribute("code")]
        public int Code { get; set; }

        /// <summary>
        /// Наименование из <see cref="WsrtSection.Name"/>
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Создает пустой объект
        /// </summary>
        public WsrtFilledSection()
        {
        }

        /// <summary>
        /// Инициализирует объект
        /// </summary>
        /// <param name="section">Шаблонный раздел, по которому строится заполнение</param>
        /// <param name="reportSection">Раздел, из которго будут взяты значения</param>
        public WsrtFilledSection(WsrtSection section, WsrSection reportSection)
        {
            Name = section.Name;
            Code = section.Code;
            Columns = section.Columns;
            // Filled rows keep the same count and order as the template rows, one per template
            // row.
            Rows = new WsrtFilledSectionRow[section.Rows.Count];

            for(int i=0; i<section.Rows.Count; i++)
            {
                // A template row without a code, or a missing report section, gets no report rows.
                // It ends up with an empty row set.
                if (reportSection != null && section.Rows[i].Code.HasValue)
                    Rows[i] = new WsrtFilledSectionRow(
                        section.Rows[i],
                        reportSection.Rows.GetByCode(section.Rows[i].Code.Value));
                else
                    Rows[i] = new WsrtFilledSectionRow(section.Rows[i], null);
            }
        }
    }

    /// <summary>
    /// Класс описывает строку из объекта <see cref="WsrtFilledSection"/>.
    /// Состоит из заголовочной строки, описанной в шаблоне, и набора
    /// <see cref="WsrSectionRow"/>, заполненных по шаблону.
    /// Подробнее о возможных зазполнениях см. <see cref="WsrtSectionRowList.GetSectionRows()"/>
    /// </summary>
    public class WsrtFilledSectionRow: IXmlSerializable
    {
        /// <summary>
        /// Ячейки из <see cref="WsrtSectionRow"/>
        /// </summary>
        [XmlElement("cell")]
        public WsrtSectionCellList Cells { get; set; }

        /// <summary>
        /// Заполненные <see cref="WsrSectionRow"/> по правилам
        /// <see cref="WsrtSectionRowList.GetSectionRows()"/>
        /// </summary>
        public WsrSectionRow[] Rows { get; set; }

        /// <summary>
        /// Код из <see cref="WsrtSectionRow"/>
        /// </summary>
        [XmlAttribute("code")]
        public string Code { get; set; }

        /// <summary>
        /// Тип из <see cref="WsrtSectionRow"/>
        /// </summary>
        [XmlAttribute("type")]
        public WsrtSectionRowType RowType { get; set; }

        /// <summary>
        /// Имя из <see cref="WsrtSectionRow"/>
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// The cell serializer is built for each row object and reused for every cell that row
        /// writes.
        /// </summary>
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(WsrtSectionCell));
        private readonly XmlSerializerNamespaces _nmsp = new XmlSerializerNamespaces();

        /// <summary>
        /// Инициализирует пустой объект
        /// </summary>
        public WsrtFilledSectionRow()
        {
            // Mapping the empty prefix to the empty namespace stops each serialized cell from
            // carrying its own xmlns declarations.
            _nmsp.Add(String.Empty, String.Empty);
        }

        /// <summary>
        /// Инициализирует объект
        /// </summary>
        /// <param name="row">Шаблонная строка, по которой строится заполнение</param>
        /// <param name="reportRows">Строки отчета, из которых будут взяты значения</param>
        public WsrtFilledSectionRow(WsrtSectionRow row, WsrSectionRow[] reportRows) : this()
        {
            Cells = row.Cells;
            Code = row.CodeSurrogate;
            RowType = row.RowType;
            Name = row.Name;
            // A null set of report rows becomes an empty array, so the check below and WriteXml
            // can loop over Rows and read its Length without a null test.
            Rows = reportRows ?? new WsrSectionRow[0];

            // The flag becomes true as soon as one report row holds data. If no row does, the
            // whole set is dropped below.
            bool hasData = false;
            foreach (WsrSectionRow r in Rows)
                if (!r.IsEmpty)
                {
                    hasData = true;
                    break;
                }

            // For example, three report rows that are all empty become zero rows. WriteXml then
            // writes the single placeholder row instead.
            if (!hasData && Rows.Length > 0)
                Rows = new WsrSectionRow[0];
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// This type is only written as XML. Reading it back always throws.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException("Десериализация не поддерживается");
        }

        /// <summary>
        /// Returns the XmlEnum name when the enum member declares one, and otherwise the member
        /// name. This keeps the "type" attribute consistent with how XmlSerializer writes the enum.
        /// </summary>
        public static string ConvertToString(Enum e)
        {
            System.Reflection.FieldInfo fi = e.GetType().GetField(e.ToString("G"));
            if (!fi.IsDefined(typeof(XmlEnumAttribute), false))
                return e.ToString("G");
            else
                return ((XmlEnumAttribute)fi.GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]).Name;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("code", Code);
            writer.WriteAttributeString("type", ConvertToString(RowType));

            // The name attribute is left out entirely when Name is null or empty.
            if (!String.IsNullOrEmpty(Name))
                writer.WriteAttributeString("name", Name);

            // Cells are written as child elements ahead of the report rows.
            if (Cells != null)
                foreach (WsrtSectionCell cell in Cells)
                    _serializer.Serialize(writer, cell, _nmsp);

            foreach (WsrSectionRow row in Rows)
                row.SaveToXml(writer, true);

            // A row with no report data still gets one empty row element, so every template row
            // has at least one row element in the output.
            if (Rows.Length == 0)
            {
                writer.WriteStartElement("row");
                writer.WriteEndElement();
            }
        }
    }
}
