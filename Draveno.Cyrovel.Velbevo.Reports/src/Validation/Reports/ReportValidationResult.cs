/*
 * Collects validation errors for a report and derives an overall status from them: a mandatory
 * error makes the report not valid, and any other error raises it at least to valid with warnings.
 * Results can be merged, and failed control numbers are kept in a separate list. The result is
 * written to XML through its own WriteXml, with a "status" attribute and one "control" element per
 * error; reading XML back is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation.Reports
{

    /// <summary>
    /// XmlRoot names the root element that SerializeToXml writes. Its content comes from WriteXml,
    /// not from the public properties.
    /// </summary>
    [Serializable]
    [XmlRoot("validation")]
    public class ReportValidationResult : IXmlSerializable
    {
        #region Закрытые поля 

        private List<ReportValidationError> _errors = new List<ReportValidationError>();

        private List<string> _failedControls = new List<string>();

        private readonly WsrtValidation _templateValidation;

        #endregion

        #region Открытые свойства 

        /// <summary>
        /// Список ошибок контроля
        /// </summary>
        public IEnumerable<ReportValidationError> Errors
        {
            // Returns the internal list itself, so the sequence also shows errors added later.
            get { return _errors; }
        }

        /// <summary>
        /// Список проваленных контролей
        /// </summary>
        public List<string> FailedControls
        {
            // The live list; callers adding to it change this result.
            get { return _failedControls; }
        }

        /// <summary>
        /// Все ли ошибки вызваны несоответствием форматов
        /// </summary>
        public bool OnlyFormat
        {
            get
            {
                // True when there are no errors at all, since All on an empty sequence is true.
                return Errors.All(error => error.FormatError);
            }
        }

        /// <summary>
        /// Версия шаблона отчета, прошедшего валидацию
        /// </summary>
        public string TemplateVersion { get; protected set; }

        /// <summary>
        /// Статус валидации
        /// </summary>
        public ReportValidationStatus Status { get; protected set; }

        /// <summary>
        /// критерии валидации из шаблона отчета
        /// </summary>
        public WsrtValidation TemplateValidation
        {
            get { return _templateValidation; }
        }

        #endregion

        #region Конструкторы 

        /// <summary>
        /// templateVersion must be non-empty, while validation is only stored. The status starts as
        /// Valid.
        /// </summary>
        public ReportValidationResult(WsrtValidation validation, string templateVersion )
        {
            if (String.IsNullOrEmpty(templateVersion))
            {
                throw new ArgumentNullException("templateVersion");
            }
            Status = ReportValidationStatus.Valid;
            TemplateVersion = templateVersion;
            _templateValidation = validation;
        }

        /// <summary>
        /// XmlSerializer requires a parameterless constructor. Here Status keeps the enum's default
        /// value and TemplateVersion stays null.
        /// </summary>
        public ReportValidationResult()
        {
            _templateValidation = WsrtValidation.Always;
        }
        #endregion

        #region Открытые методы 

        /// <summary>
        /// Добавление новой ошибки валидации
        /// </summary>
        public void AddValidationError(ReportValidationError error)
        {
            if (error == null)
            {
                throw new ArgumentNullException("error", "Не передана ошибка валидации контроля");
            }

            _errors.Add(error);

            // The code treats a larger status value as the more severe one. A mandatory error sets
            // NotValid outright, while a warning only raises a lower status and never lowers a
            // higher one.
            if (error.IsMandatory)
            {
                Status = ReportValidationStatus.NotValid;
            }
            else
            {
                if (Status < ReportValidationStatus.ValidWithWarnings)
                {
                    Status = ReportValidationStatus.ValidWithWarnings;
                }
            }
        }

        /// <summary>
        /// Добавление ошибок валидации
        /// </summary>
        public void AddRange(ReportValidationResult from)
        {
            // Only errors and status are merged, and the status becomes the larger of the two. The
            // failed controls of from are not copied.
            _errors.AddRange(from._errors);
            if (from.Status > Status)
            {
                Status = from.Status;
            }
        }

        public void AddFailedControl(string controlNumber)
        {
            _failedControls.Add(controlNumber);
        }

        /// <summary>
        /// Получить результаты валидации в виде XML
        /// </summary>
        public XmlDocument SerializeToXml()
        {
            var serializer = new XmlSerializer(GetType());
            var xmlDoc = new XmlDocument();
            using (var memStream = new MemoryStream())
            {

                // The writer is disposed before the stream is rewound, so all output is flushed
                // before XmlDocument reads it.
                using (var xmlWriter = XmlWriter.Create(memStream))
                {

                    serializer.Serialize(xmlWriter, this);
                }
                memStream.Seek(0, SeekOrigin.Begin);
                xmlDoc.Load(memStream);
            }
            
            return xmlDoc;
        }
        #endregion

        #region Реализация интерфейса 
        /// <summary>
        /// Returning null is what IXmlSerializable expects from GetSchema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("status", Status.ToString());
            foreach (var error in Errors)
            {
                writer.WriteStartElement("control");
                writer.WriteAttributeString("code", error.SourceName);
                // "−" here is a minus-sign character, not an ASCII hyphen.
                writer.WriteAttributeString("isMandatory", error.IsMandatory ? "+" : "−");
                writer.WriteAttributeString("name", error.ErrorMessage);
                writer.WriteAttributeString("ruleClause", error.RuleClause);
                writer.WriteAttributeString("conditionClause", error.ConditionClause);
                writer.WriteAttributeString("periodClause", error.PeriodClause);
                writer.WriteAttributeString("section", error.Section.ToString());
                // A null Row, Left, Right or Delta becomes an empty string through Nullable
                // ToString, and numbers are formatted with the current culture.
                writer.WriteAttributeString("row", error.Row.ToString());
                // Empty values become "-" and the parts are joined by "/", so values "A", "" and
                // "B" give "A/-/B". An error with no specifics gets an empty attribute.
                var values = (error.Specifics ?? new SpecificData[0]).Select(a => string.IsNullOrEmpty(a.Value) ? "-" : a.Value).ToArray();
                writer.WriteAttributeString("specifics", String.Join("/", values));
                writer.WriteAttributeString("column", error.Column);
                writer.WriteAttributeString("left", error.Left.ToString());
                writer.WriteAttributeString("right", error.Right.ToString());
                writer.WriteAttributeString("delta", error.Delta.ToString());
                writer.WriteEndElement();
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds an id and value pair for one part of an error's breakdown. WriteXml writes only Value.
    /// </summary>
    [Serializable]
    public class SpecificData
    {
        protected SpecificData()
        {

        }

        public SpecificData(int id, string value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; protected set; }

        public string Value { get; protected set; }
    }
}
