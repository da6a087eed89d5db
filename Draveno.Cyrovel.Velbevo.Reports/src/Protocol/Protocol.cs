/*
 * Builds, checks, reads and writes the XML protocol that records the result of first-pass
 * processing of a received report, and turns it into readable text. Factory methods start from a
 * new Protocol, fill its title from the report through one shared helper, and then set the message
 * and the groups of failed controls or load failures. The status and message helpers all read and
 * change the same Status, Message and Groups state. Loading first validates the bytes against an
 * XSD, which the static constructor compiles once from an embedded resource, then deserializes
 * them with XmlSerializer; writing serializes the object back. Title converts its name/value items
 * into typed fields the first time one of them is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    /// <summary>
    /// Представление протокола, в котором содержится результат первичной обработки полученного отчёта 
    /// </summary>
    [Serializable]
    [XmlRoot("protocol",
        Namespace = NamespaceUri
        )]
    public class Protocol
    {
        /// <summary>
        /// Формат преобразования даты/времени в строку (представление, используемое в протоколах для фиксации даты)
        /// </summary>
        public const string DateFormat = "dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// Информационная строка в протоколе, которая сигнализирует о том, что контроли проводились в версии шаблона, 
        /// которая не используется в текущей обработке
        /// </summary>
        public const string TemplateVersionInfoMsg = "Контроль проводился с использованием версии шаблона {0} - {1}";

        /// <summary>
        /// Пространство имен протокола
        /// </summary>
        public const string NamespaceUri = "http://schemas.fsgs.ru/esso/controls/protocol-1-0";

        /// <summary>
        /// Путь к XSD схеме протокола
        /// </summary>
        private const string SchemaPath = @"Draveno.Cyrovel.Velbevo.Reports.Resources.Xsd.protocol.xsd";

        /// <summary>
        /// Страница кода по умолчанию
        /// </summary>
        public static readonly Encoding DefaultEncoding = Encoding.GetEncoding(1251);

        /// <summary>
        /// Статус протокола
        /// </summary>
        [XmlAttribute("status")]
        public ProtocolStatus Status { get; set; }

        /// <summary>
        /// Сообщение о статусе
        /// </summary>
        [XmlAttribute("msg")]
        public string Message { get; set; }

        /// <summary>
        /// Версия протокола
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>
        /// Заголовок протокола
        /// </summary>
        [XmlElement("title")]
        public Title Title { get; set; }

        /// <summary>
        /// Группы статусов
        /// </summary>
        [XmlElement("group")]
        public List<Group> Groups { get; set; }
        
        /// <summary>
        /// Схема в памяти 
        /// </summary>
        private static readonly XmlSchemaSet s_schemaSet;

        /// <summary>
        /// Кодировка для представления протокола в xml-документ
        /// </summary>
        [XmlIgnore]
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public Protocol()
        {
            // XmlSerializer also runs this public constructor when it deserializes, so a loaded
            // protocol starts with these defaults before the XML values are applied.
            Initialize();
        }

        /// <summary>
        /// Метод, задающий начальные значения (вызывается как из конструктора, так и во время десериализации)
        /// </summary>
        private void Initialize()
        {
            // This is only a default: when the XML carries a version attribute, deserialization
            // overwrites it.
            Version = "1.0";
            // Encoding is marked XmlIgnore, so it is never read from XML. Load sets it afterwards
            // from the XML declaration when one is present.
            Encoding = DefaultEncoding;
            // Groups starts non-null so SolveStatus, MakeMessageBody and the factory methods can
            // add to it or loop over it without a null check.
            Groups = new List<Group>();
        }

        /// <summary>
        /// OnDeserializing is honoured by formatter and data-contract style serializers, not by
        /// XmlSerializer. It re-runs the defaults because those serializers do not call the
        /// constructor.
        /// </summary>
        [OnDeserializing]
        void SetValuesOnDeserializing(StreamingContext context)
        {
            Initialize();
        }

        /// <summary>
        /// Запись протокола в поток
        /// </summary>
        /// <param name="output">Выходной поток</param>
        /// <param name="indent">Форматировать ли полученный документ</param>
        public void WriteToStream(Stream output, bool indent)
        {
            // This overload always closes the output stream once the XML has been written. Pass
            // closeStream false to the other overload to keep the stream open, for example to
            // rewind a MemoryStream and read it.
            WriteToStream(output, indent, true);
        }

        /// <summary>
        /// Запись протокола в поток
        /// </summary>
        /// <param name="output">Выходной поток</param>
        /// <param name="indent">Форматировать ли полученный документ</param>
        /// <param name="closeStream">False - если выходной поток не требуется закрывать</param>
        /// <param name="encoding">Кодировка, в которой будет построен выходной xml. Если null - используется кодировка из свойства Encoding </param>
        public void WriteToStream(Stream output, bool indent, bool closeStream, Encoding encoding = null)
        {
            //нет необходимости добавлять схему, т.к. в XmlSchemaInstance может использоваться только пространство имен по умолчанию
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the protocol namespace writes it as the default xmlns on
            // the root. Elements then appear without a prefix, in the form Validate expects.
            namespaces.Add(string.Empty, NamespaceUri);

            var serializer = new XmlSerializer(typeof(Protocol));

            // A non-null encoding argument wins over the Encoding property, which defaults to code
            // page 1251. CloseOutput decides whether disposing the writer also closes the caller's
            // stream.
            var writerSettings = new XmlWriterSettings
                                 {
                                     OmitXmlDeclaration = false,
                                     Encoding = encoding ?? Encoding,
                                     Indent = indent,
                                     CloseOutput = closeStream
                                 };

            using (XmlWriter writer = XmlWriter.Create(output, writerSettings))
            {
                // Serialization happens inside the using block, so the writer is flushed and
                // disposed before the method returns, and with it the stream when closeStream is
                // true.
                serializer.Serialize(writer, this, namespaces);
            }
        }

        /// <summary>
        /// Метод для установки общего статуса на основании групп (приоритет - незагруженный отчет,
        /// затем ошибки, предупреждения, затем OK)
        /// </summary>
        /// <returns>Общий статус</returns>
        public ProtocolStatus SolveStatus()
        {
            // notLoad counts load failures, while errs and cntrlErrs count controls in error and
            // warning groups. Groups of any other type are not counted.
            int notLoad = 0, errs = 0, cntrlErrs = 0;
            foreach (var group in Groups)
            {
                switch (group.Type)
                {
                    case ProtocolStatus.Errors:
                        errs += group.Controls.Count;
                        break;

                    case ProtocolStatus.Warnings:
                        cntrlErrs += group.Controls.Count;
                        break;

                    case ProtocolStatus.NotLoad:
                        // NotLoad groups are measured by their Loads entries and not by Controls,
                        // because their failures are recorded as Load items.
                        notLoad += group.Loads.Count;
                        break;
                }

            }

            // Priority is NotLoad, then Errors, then Warnings. For example, one error group with 2
            // controls plus one warnings group with 5 controls gives Errors. A NotLoad group with
            // an empty Loads list counts as 0 and does not force NotLoad.
            if (notLoad > 0)
                return ProtocolStatus.NotLoad;

            if (errs > 0) 
                return ProtocolStatus.Errors;

            if (cntrlErrs > 0)
                return ProtocolStatus.Warnings;

            // Ok is also the result when Groups is empty or every counted group holds no items.
            return ProtocolStatus.Ok;
        }

        /// <summary>
        /// Обновление статуса и сообщения, если новый статус отличается от текущего
        /// </summary>
        /// <param name="newStatus">Новый статус</param>
        public void UpdateStatus(ProtocolStatus newStatus)
        {
            // When the status does not change, Message is left as it is. A custom message set
            // earlier survives a call that repeats the same status.
            if (Status != newStatus)
            {
                Status = newStatus;
                // Warnings shares the Ok text because warnings do not block acceptance. Any status
                // outside these four cases keeps the old Message.
                if (Status == ProtocolStatus.Ok || Status == ProtocolStatus.Warnings)
                    Message = "Ошибок не обнаружено";
                else if (Status == ProtocolStatus.Errors)
                    Message = "В отчете обнаружены ошибки";
                else if (Status == ProtocolStatus.NotLoad)
                    Message = "Отчет не загружен";
            }
        }

        /// <summary>
        /// Устанавливает статус и сообщение
        /// </summary>
        public void SetStatus(ProtocolStatus status, string message)
        {
            Status = status;
            // An empty or null message falls back to the same default text UpdateStatus uses.
            // FillProtocolTitle relies on this by passing null.
            if (string.IsNullOrEmpty(message))
            {
                if (Status == ProtocolStatus.Ok || Status == ProtocolStatus.Warnings)
                    Message = "Ошибок не обнаружено";
                else if (Status == ProtocolStatus.Errors)
                    Message = "В отчете обнаружены ошибки";
                else if (Status == ProtocolStatus.NotLoad)
                    Message = "Отчет не загружен";
            }
            else
            {
                // A caller-supplied message is stored as is, and the status is not checked against
                // it.
                Message = message;
            }
        }

        /// <summary>
        /// Удаляет ошибки и предупреждения, не содержащиеся в интервалах
        /// </summary>
        /// <param name="codes">Допустимые интервалы</param>
        public void RemoveErrorsAndWarnings(IntRange[] codes)
        {
            // Both loops run backwards so RemoveAt only shifts items that have already been
            // visited. Going forward would skip the element that follows each removed one.
            for (int g = Groups.Count - 1; g >= 0; g--)
            {
                Group group = Groups[g];
                // Groups of load failures hold Loads and not coded controls, so they are never
                // filtered and never removed here.
                if (group.Type == ProtocolStatus.NotLoad)
                {
                    continue;
                }
                for (int c = group.Controls.Count - 1; c >= 0; c--)
                {
                    Control control = group.Controls[c];
                    bool found = false;
                    // A control is kept when at least one range's Contains accepts its Idc. For
                    // example, with a single range that covers 1 to 10, a control with Idc 15 is
                    // removed. An empty codes array removes every control.
                    foreach (IntRange range in codes)
                    {
                        if (range.Contains(control.Idc))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // удаляем контроль неподходящего типа
                        group.Controls.RemoveAt(c);
                    }
                }
                // A group that ends up with no controls is dropped, so filtering cannot leave
                // empty group headers in the output. This includes a group that had no controls to
                // begin with.
                if (group.Controls.Count == 0)
                {
                    // удаляем группу без контролей
                    Groups.RemoveAt(g);
                }
            }
        }

        /// <summary>
        /// Добавляет принятое сообщение для вывода в протокол, если его там еще нет
        /// </summary>
        public void AddAdditionalMessageInfo(string message)
        {
            // Null and empty text are both rejected, because Contains would match an empty string
            // and the method would return early without adding anything.
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            // Message must already be set here. If it already contains the text, the call returns
            // and groups are left as they are, so repeating the same call has no further effect.
            if (Message.Contains(message))
            {
                return;
            }

            // The text is added as a new sentence. For example, "Отчет не загружен" plus "X"
            // becomes "Отчет не загружен. X".
            if (!Message.EndsWith("."))
            {
                Message += ".";
            }

            Message += string.Format(" {0}", message);

            // аналогичная запись для правильного вывода Result в вебе     
            foreach (Group group in Groups.Where(a => a.Type == Status))
            {
                group.Msg += string.Format(" {0}", message);
            }
        }
        /// <summary>
        /// Текстовое представление протокола
        /// </summary>
        /// <returns>Итоговое сообщение проверки отчета</returns>
        public string GetMessage()
        {
            // An empty Message is replaced, for this output only, by a default text chosen by
            // Status. The Message property itself is not changed.
            string normalMessage = Message;
            if (string.IsNullOrEmpty(normalMessage))
            {
                switch (Status)
                {
                    case ProtocolStatus.Ok:
                    case ProtocolStatus.Warnings:
                        normalMessage = "Проверка контролей пройдена успешно";
                        break;

                    case ProtocolStatus.Errors:
                        normalMessage = "Не пройдена проверка контролей";
                        break;

                    case ProtocolStatus.NotLoad:
                        normalMessage = "Отчёт не загружен";
                        break;
                }
            }

            // The summary and the body are joined with a blank line between them. They are not
            // repeated when they are equal. With no groups the body is an empty string, so a
            // non-empty summary is returned followed by two line breaks.
            string bodyMessage = MakeMessageBody();
            if (normalMessage == bodyMessage)
            {
                return normalMessage;
            }
            else
            {
                return normalMessage + Environment.NewLine + Environment.NewLine + bodyMessage;
            }
        }

        /// <summary>
        /// Формирует тело сообщения группы
        /// </summary>
        /// <returns>Сообщение</returns>
        private string MakeMessageBody()
        {
            // For each group the body has the group Msg. If the group has controls or loads, a
            // colon and one line per item follow. A blank line closes the group. For example, a
            // group "Ошибки" with two controls gives "Ошибки:" followed by the two control lines
            // and an empty line.
            var sb = new StringBuilder();
            if (Groups.Count > 0)
            {
                foreach (Group group in Groups)
                {
                    sb.Append(group.Msg);
                    var controlMsg = new StringBuilder();
                    // Null Controls or Loads lists are treated as empty, since deserialized groups
                    // may carry only one of the two.
                    foreach (Control c in group.Controls ?? new List<Control>())
                    {
                        controlMsg.Append(c.MakeMessageBody());
                        controlMsg.Append(Environment.NewLine);
                    }
                    foreach (Load l in group.Loads ?? new List<Load>())
                    {
                        controlMsg.Append(l.Msg);
                        controlMsg.Append(Environment.NewLine);
                    }

                    // Groups without items get no colon, so their Msg stands alone on its line.
                    if (controlMsg.Length > 0)
                    {
                        sb.Append(":" + Environment.NewLine);
                        sb.Append(controlMsg);
                    }
                    sb.Append(Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Получение имени файла для сохранения протокола
        /// </summary>
        public string GetProtocolFileName()
        {
            // Title must be set. Status is written by its enum name, so a file "r.xml" with status
            // Errors gives "r.xml.Errors.xml". Title.File also triggers the Title's lazy parsing
            // of its items.
            return Title.File + "." + Status + ".xml";
        }
        
        /// <summary>
        /// Установка значений в заголовок протокола статичными данными, доступными в обоих создателях протоколов
        /// </summary>
        private static void FillProtocolTitle(Protocol protocol, ProtocolStatus status, string fileName, WsrReport report)
        {
            // One timestamp is used for both the sent and loaded items, so they always match
            // within a single protocol.
            var dateProtocol = DateTime.Now.ToString(DateFormat);
            // Passing null as the message picks the default text for the status.
            // CreateNotLoadProtocol builds on that text, and CreateProtocolFromFlk and
            // CreateManualProtocol replace it.
            protocol.SetStatus(status, null);
            // A new Title replaces any earlier one, so every factory call starts from a fresh list
            // of items.
            protocol.Title = new Title();
            protocol.Title.Items = new List<TitleItem>();
            protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.dt_send, Value = dateProtocol });
            protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.dt_load, Value = dateProtocol });
            // Without a report the OKPO value is empty. Without a template it is read from the
            // report's own title items; with a template the report's Okpo property is used. The
            // same value fills both the ko and the obj items.
            var okpo = report == null
                ? string.Empty
                : report.Template == null ? report.TitleItems.GetByName("okpo").Value : report.Okpo;
            protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.ko, Value = okpo ?? string.Empty });
            protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.obj, Value = okpo ?? string.Empty });
            protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.file, Value = fileName ?? string.Empty });
            // form_name is written only when a template exists, because its name comes from the
            // template.
            if (report != null && report.Template != null)
            {
                protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.form_name, Value = report.Template.Name ?? string.Empty });
            }
            if (report != null)
            {
                protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.form_code, Value = report.Code.ToString() });
                protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.year, Value = report.Year.ToString() });
                // The raw period is used when WsrReport.IsValidPeriod accepts it. Otherwise the
                // report's Period is used.
                protocol.Title.Items.Add(new TitleItem { Name = TitleItemType.period, Value = WsrReport.IsValidPeriod(report.RawPeriod) ? report.RawPeriod.ToString() : report.Period.ToString() });
            }            
        }

        /// <summary>
        /// Создание протокола-заглушки вместо реальных карточек ошибок
        /// </summary>
        /// <returns>Протокол-заглушка</returns>
        public static Protocol CreateStub(string fileName, ProtocolStatus protocolStatus, WsrReport report)
        {
            // Builds a placeholder protocol with fixed sample content, not one made from real
            // validation results.
            var protocol = new Protocol();
            FillProtocolTitle(protocol, protocolStatus, fileName, report);
            // An Ok stub has no groups. Any status not handled by the switch below also leaves
            // Groups empty.
            if (protocol.Status != ProtocolStatus.Ok)
            {
                protocol.Groups = new List<Group>();
                switch (protocol.Status)
                {
                    case ProtocolStatus.NotLoad:
                        // The NotLoad stub always reports a NotXml load failure with fixed text,
                        // whatever the real reason was.
                        protocol.Groups.Add(
                        new Group
                        {
                            Type = ProtocolStatus.NotLoad,
                            Msg = protocol.Message,
                            Loads = new List<Load> { new Load { Type = LoadStatus.NotXml, Msg = "Файл на загрузку не является xml-файлом" }  }
                        });
                        break;

                    case ProtocolStatus.Errors:
                    case ProtocolStatus.Warnings:
                        // Errors and Warnings stubs share three fixed sample controls. The group
                        // Type follows the requested status.
                        protocol.Groups.Add(
                            new Group
                            {
                                Type = protocol.Status,
                                Msg = protocol.Message,
                                Controls = new List<Control> {
                                                new Control { Idc = 1, Delta = "-2", Gr_st = "Строка 1, графа 2", Left = "300", Msg = "Сообщение об ошибке", Right = "302" },
                                                new Control { Idc = 2, Delta = "-1", Gr_st = "Строка 2, графа 2", Left = "100", Msg = "Сообщение об ошибке", Right = "101",
                                                    Specifics = new List<Specific> { new Specific { Msg = "Код по ОКВЭД", Name = "s1", Value = "65.11.9" } } },
                                                new Control { Idc = 2, Delta = "-1", Gr_st = "Строка 2, графа 2", Left = "200", Msg = "Сообщение об ошибке", Right = "201",
                                                    Specifics = new List<Specific> { new Specific { Msg = "Код по ОКВЭД", Name = "s1", Value = "65.11.8" } } } } });
                        break;
                }
            }
            return protocol;
        }

        /// <summary>
        /// Создание протокола неуспешной загрузки
        /// </summary>
        /// <returns>Протокол</returns>
        public static Protocol CreateNotLoadProtocol(string fileName, LoadStatus status, string reasonMsg, WsrReport report, string additionalMessage = null)
        {
            // A file name is required because Load later rejects any protocol whose title has no
            // file.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            var protocol = new Protocol();
            FillProtocolTitle(protocol, ProtocolStatus.NotLoad, fileName, report);

            // The additional text goes onto both the protocol Message and the load entry, but the
            // group Msg keeps only reasonMsg. For example, reason "R" with additional "A" gives a
            // load message "R A" and a group Msg "R".
            var loadMessage = reasonMsg;
            if (!string.IsNullOrEmpty(additionalMessage))
            {
                // This appends to the default NotLoad message that FillProtocolTitle set through
                // SetStatus.
                protocol.Message += string.Format(" {0}", additionalMessage);
                loadMessage += string.Format(" {0}", additionalMessage);
            }
            protocol.Groups.Add(
                new Group
                {
                    Type = ProtocolStatus.NotLoad,
                    Msg = reasonMsg,
                    Loads = new List<Load> {
                            new Load { Type = status, Msg = loadMessage }
                    }
                });
            return protocol;
        }

        /// <summary>
        /// Converts a report validation result into a protocol. Non-mandatory failures go to a
        /// warnings group and mandatory ones to an errors group. All three arguments are required,
        /// and fileName must be non-empty.
        /// </summary>
        public static Protocol CreateProtocolFromFlk(string fileName, ReportValidationResult flk, WsrReport report, string additionalMessage = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            if (flk == null)
            {
                throw new ArgumentNullException("flk");
            }
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            // Only NotValid, Valid and ValidWithWarnings are mapped. Any other validation status
            // throws here, before anything is built.
            var protocolStatus = ReportStatusToProtocolStatus(flk.Status);
            var msgBase = GetMessageForProtocolStatus(protocolStatus);

            var protocol = new Protocol();
            FillProtocolTitle(protocol, protocolStatus, fileName, report);
            // The additional text is joined with ". ". For example, base text "Отчёт принят" with
            // additional "A" gives "Отчёт принят. A". The same postfix is added to each group's
            // Msg.
            var postfix = string.IsNullOrEmpty(additionalMessage) ? string.Empty : string.Format(". {0}", additionalMessage);
            // This replaces the default message FillProtocolTitle set, so the validation-specific
            // wording wins.
            protocol.Message = string.Format("{0}{1}", msgBase, postfix);
            // For an Ok result the error list is not read at all, so the protocol gets no groups
            // even if flk.Errors has entries.
            if (protocol.Status != ProtocolStatus.Ok)
            {
                var errors = new List<Control>();
                var warnings = new List<Control>();

                foreach (var error in flk.Errors)
                {
                    var control = new Control
                    {
                        Gr_st = error.GetFullAddress(),
                        Left = error.Left.ToString(),
                        Right = error.Right.ToString(),
                        Delta = error.Delta.ToString(),
                        Msg = error.ErrorMessage,
                        Specifics = new List<Specific>(),
                    };
                    // Null Specifics is treated as empty, and specifics with an empty Value are
                    // skipped.
                    foreach (var specific in error.Specifics ?? new SpecificData[0])
                    {
                        if (!string.IsNullOrEmpty(specific.Value))
                        {
                            // The row template is looked up only when the error has a row. In that
                            // case report.Template must be non-null. Without a row template the
                            // dictionary name stays empty and the description is empty.
                            var row = error.Row.HasValue ? report.Template.GetRowTemplate(error.Section, error.Row.Value) : null;
                            var dictName = row == null ? string.Empty : row.GetDictionaryId(row.GetSpecificColumn(specific.Id));
                            string description = string.Empty;
                            if (!string.IsNullOrEmpty(dictName))
                            {
                                // Only the first matching dictionary term is used. When none
                                // matches, the description stays empty.
                                var term = report.Template.DictionaryProvider.FindById(report.Template, dictName, specific.Value).FirstOrDefault();
                                description = term == null ? string.Empty : term.Value;
                            }
                            // The specific is named "s" plus its Id. For example, Id 1 gives "s1",
                            // the same form the stub controls use.
                            control.Specifics.Add(new Specific { Name = string.Format("s{0}", specific.Id), Value = specific.Value, Msg = description });
                        }
                    }
                    int cId;
                    // Idc is set only when SourceName parses as an int. Otherwise Idc keeps the
                    // value Control gives it by default.
                    if (int.TryParse(error.SourceName, out cId))
                    {
                        control.Idc = cId;
                    }

                    // Being mandatory decides the group, not the overall status. An Errors
                    // protocol can still carry a warnings group next to its errors group.
                    if (error.IsMandatory)
                    {
                        errors.Add(control);
                    }
                    else
                    {
                        warnings.Add(control);
                    }
                }

                // An errors group is added only when it has controls, and it comes before the
                // warnings group. Both group messages name the report code and the template
                // version used by the validation.
                if (errors.Count > 0)
                {
                    protocol.Groups.Add(
                        new Group
                        {
                            Type = ProtocolStatus.Errors,
                            Msg = "Ошибки. " + string.Format(TemplateVersionInfoMsg, report.Code, flk.TemplateVersion) + postfix,
                            Controls = errors
                        });
                }

                if (warnings.Count > 0)
                {
                    protocol.Groups.Add(
                        new Group
                        {
                            Type = ProtocolStatus.Warnings,
                            Msg = "Предупреждения. " + string.Format(TemplateVersionInfoMsg, report.Code, flk.TemplateVersion) + postfix,
                            Controls = warnings
                        });
                }
            }
            return protocol;
        }

        /// <summary>
        /// Used by CreateProtocolFromFlk. NotLoad is never produced here, because validation
        /// results have no not-loaded state.
        /// </summary>
        public static ProtocolStatus ReportStatusToProtocolStatus(ReportValidationStatus flkStatus)
        {
            switch (flkStatus)
            {
                case ReportValidationStatus.NotValid:
                    return ProtocolStatus.Errors;

                case ReportValidationStatus.Valid:
                    return ProtocolStatus.Ok;

                case ReportValidationStatus.ValidWithWarnings:
                    return ProtocolStatus.Warnings;

                default:
                    throw new NotSupportedException("Неизвестный статус ФЛК - " + flkStatus);
            }
        }

        /// <summary>
        /// NotLoad and any other status fall into the default branch and throw. Its only caller
        /// passes values from ReportStatusToProtocolStatus, which never returns NotLoad.
        /// </summary>
        private static string GetMessageForProtocolStatus(ProtocolStatus protocolStatus)
        {
            switch (protocolStatus)
            {
                case ProtocolStatus.Errors:
                    return "Не пройдены обязательные контроли";

                case ProtocolStatus.Ok:
                    return "Отчёт принят";

                case ProtocolStatus.Warnings:
                    return "Отчёт принят, но не выполнены предупредительные контроли";

                default:
                    throw new NotSupportedException("Неизвестный статус протокола - " + protocolStatus);
            }
        }

        /// <summary>
        /// Создание протокола без карточек ошибок с заданным вручную статусом
        /// </summary>
        /// <returns>Протокол</returns>
        public static Protocol CreateManualProtocol(string fileName, ProtocolStatus status, WsrReport report, string additionalMessage = null)
        {
            // A protocol with a hand-set status needs a file name and a report, because the title
            // is filled from them.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            var protocol = new Protocol();
            FillProtocolTitle(protocol, status, fileName, report);

            string message;

            // Only Ok, Warnings and Errors are accepted. Ok and Warnings share the "accepted"
            // text; any other status, NotLoad included, throws.
            if (status == ProtocolStatus.Ok || status == ProtocolStatus.Warnings)
            {
                message = "Отчет принят.";
            }
            else if (status == ProtocolStatus.Errors)
            {
                message = "Отчет отправлен на доработку.";
            }
            else
            {
                throw new ArgumentNullException("status", string.Format("Создание протокола по статусу {0} не поддерживается.", status));
            }

            // The additional text follows as its own sentence ending in a period. For example,
            // "Отчет принят." with "A" becomes "Отчет принят. A.".
            if (!string.IsNullOrEmpty(additionalMessage))
            {
                message += string.Format(" {0}.", additionalMessage);
            }

            // The chosen text replaces the default message set by FillProtocolTitle. No groups are
            // added, so the protocol carries no control cards.
            protocol.Message = message;
            return protocol;
        }

        /// <summary>
        /// Статический конструктор для xml-схемы
        /// </summary>
        static Protocol()
        {
            // The static constructor runs once per application domain before the first use of
            // Protocol. Every call to Validate then reuses this compiled schema set.
            s_schemaSet = new XmlSchemaSet();
            // The XSD is read from an assembly manifest resource named by SchemaPath, so the
            // resource must be embedded under exactly that name.
            using (Stream schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SchemaPath))
            {
                // The callback is passed so that problems found while reading the schema go to the
                // empty handler and do not throw from this read.
                XmlSchema schema = XmlSchema.Read(schemaStream, StaticValidationCallback);
                s_schemaSet.Add(schema);
            }
            // Compiling here means no later call to Validate pays the cost of compiling the
            // schema.
            s_schemaSet.Compile();
        }

        /// <summary>
        /// Проверяет, что указанный xml является верным протоколом
        /// </summary>
        /// <param name="protocolBody">Проверяемый xml</param>
        /// <param name="isValid">Признак корректности xml</param>
        /// <param name="errors">Список ошибок валидации</param>
        /// <returns>Созданный XmlDocument</returns>
        public static XmlDocument Validate(byte[] protocolBody, out bool isValid, out string errors)
        {
            // Reading with schema validation reports problems to the handler below and does not
            // stop at the first one.
            var xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.ValidationType = ValidationType.Schema;
            xmlReaderSettings.Schemas = s_schemaSet;

            bool isValidLocal = true;
            string validationErrors = string.Empty;
            xmlReaderSettings.ValidationEventHandler += 
                (sender, args) =>
                {
                    // Only Error severity marks the document invalid. Warnings, such as elements
                    // with no matching schema declaration, are ignored.
                    if (args.Severity == XmlSeverityType.Error)
                    {
                        // Each message ends with a line break, so errors holds one message per
                        // line and is empty when the document is valid.
                        validationErrors += args.Message + Environment.NewLine;
                        isValidLocal = false;
                    }
                };

            var nsm = new XmlNamespaceManager(new NameTable());
            // With the empty prefix bound to the protocol namespace in the parser context,
            // unprefixed elements in a document that has no xmlns declaration are still read in
            // the protocol namespace.
            nsm.AddNamespace(string.Empty, NamespaceUri);

            var parserctx = new XmlParserContext(null, nsm, null, XmlSpace.None);

            var d = new XmlDocument();
            using (XmlReader r = XmlReader.Create(new MemoryStream(protocolBody), xmlReaderSettings, parserctx))
            {
                // Malformed XML makes Load throw, and that exception propagates. When the document
                // is well formed but fails the schema, it is still returned, with isValid set to
                // false.
                d.Load(r);
                isValid = isValidLocal;
            }

            errors = validationErrors;
            return d;
        }

        /// <summary>
        /// Загрузка осуществляет в строгом режиме (не-xml протоколы не загружаются)
        /// Метод переведен на простую десериализацию, что исключает возможность
        /// создавать собственные расширения БЕЗ НАРУШЕНИЯ ОРИГИНАЛЬНОЙ СХЕМЫ
        /// </summary>
        public static Protocol Load(byte[] protocolBody)
        {
            bool isValid;
            string errors;
            // Any schema error stops loading, and the exception carries every collected validation
            // message.
            XmlDocument protocolXml = Validate(protocolBody, out isValid, out errors);
            if (!isValid)
            {
                throw new Exception("Некорректный формат протокола: " + errors);
            }

            // проверка кодировки (если она специфицирована явно - используем ее (для сохранения кириллицы)
            Encoding encoding = null;
            // The declaration's encoding is kept only when the document starts with an XML
            // declaration that names one. Otherwise the protocol keeps the default encoding set by
            // its constructor.
            if (protocolXml.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
            {
                string compatEncoding = ((XmlDeclaration)protocolXml.FirstChild).Encoding;
                if (!string.IsNullOrEmpty(compatEncoding))
                {
                    // GetEncoding throws when the declared name is not a known encoding.
                    encoding = Encoding.GetEncoding(compatEncoding);
                }
            }

            var protocolSerializer = new XmlSerializer(typeof(Protocol));
            using (MemoryStream protocolDocStream = new MemoryStream())
            {
                // The validated document is saved to memory and read again, so deserialization
                // goes through a plain reader without the validation settings.
                protocolXml.Save(protocolDocStream);
                protocolDocStream.Position = 0;  // ставим в начало, иначе XmlSerializer не сможет загрузить
                using (var reader = XmlReader.Create(protocolDocStream))
                {
                    var protocol = (Protocol)protocolSerializer.Deserialize(reader);
                    if (encoding != null)
                    {
                        protocol.Encoding = encoding;
                    }
                    // Reading Title.File makes the title parse its items, so malformed year,
                    // period or form_code values also surface here as exceptions. A missing or
                    // empty file item rejects the protocol.
                    if (string.IsNullOrEmpty(protocol.Title.File))
                    {
                        throw new FormatException("Не задано имя файла отчёта");
                    }
                    return protocol;
                }
            }
        }

        //нужно для корректного выполнения метода Schemas.Compile для Xml
        private static void StaticValidationCallback(object sender, ValidationEventArgs e) { }
    }

    /// <summary>
    /// Turns each of the four protocol statuses into a short readable text. Any other value throws.
    /// </summary>
    public class ProtocolStatusHelper
    {
        public static string GetStringRepresentation(ProtocolStatus status)
        {
            switch (status)
            {
                case ProtocolStatus.Ok:
                    return "Ошибок нет";

                case ProtocolStatus.Errors:
                    return "Отчет содержит ошибки";

                case ProtocolStatus.Warnings:
                    return "Отчет содержит предупреждения";

                case ProtocolStatus.NotLoad:
                    return "Отчет не загружен";

                default:
                    // Enum.GetName returns null for a value without a name, so the message then
                    // has an empty place in its text.
                    throw new ArgumentOutOfRangeException(string.Format("Текстовое представление не определено для {0}", Enum.GetName(typeof(ProtocolStatus), status)));
            }
        }
    }

    /// <summary>
    /// Дополнительное поле в контроле (например, код ОКВЭД)
    /// </summary>
    [Serializable]
    public class Specific
    {
        /// <summary>
        /// Имя
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Значение
        /// </summary>
        [XmlAttribute("value")]
        public string Value { get; set; }

        /// <summary>
        /// Примечание
        /// </summary>
        [XmlAttribute("msg")]
        public string Msg { get; set; }
    }

    /// <summary>
    /// Заголовок, содержащий основные атрибуты отчета
    /// </summary>
    [Serializable]
    public class Title
    {
        /// <summary>
        /// These fields hold typed values parsed from Items on first access. They are filled only
        /// by Initialize, except _file, which UpdateFile can also set.
        /// </summary>
        private string _file;
        private int? _period;
        private int? _year;
        private long? _templateCode;
        private string _templateName;
        private string _okpo;
        private DateTime _loadDate;
        /// <summary>
        /// Set only after Initialize has gone through every item. An exception while parsing leaves
        /// it false, so the next property read parses again and throws again.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Список элементов, из которых формируется заголовок протокола
        /// </summary>
        [XmlElement("item")]
        public List<TitleItem> Items { get; set; }

        /// <summary>
        /// Имя файла
        /// </summary>
        [XmlIgnore]
        public string File
        {
            get
            {
                // Parsing happens once. If Items is changed after the first property read, the
                // typed values no longer follow it.
                EnsureInitialization();
                return _file;
            }            
        }

        /// <summary>
        /// Период, за который представлен отчет
        /// </summary>
        [XmlIgnore]
        public int? Period
        {
            get
            {
                EnsureInitialization();
                return _period;
            }
        }

        /// <summary>
        /// Код обследования
        /// </summary>
        [XmlIgnore]
        public long? TemplateCode
        {
            get
            {
                EnsureInitialization();
                return _templateCode;
            }
        }

        /// <summary>
        /// Год, за который представлен отчет
        /// </summary>
        [XmlIgnore]
        public int? Year
        {
            get
            {
                EnsureInitialization();
                return _year;
            }
        }

        /// <summary>
        /// Наименование обследования
        /// </summary>
        [XmlIgnore]
        public string TemplateName
        {
            get
            {
                EnsureInitialization();
                return _templateName;
            }
        }

        /// <summary>
        /// Отправитель отчета
        /// </summary>
        [XmlIgnore]
        public string Okpo
        {
            get
            {
                EnsureInitialization();
                return _okpo;
            }
        }

        /// <summary>
        /// Дата загрузки отчета
        /// </summary>
        public DateTime LoadDate
        {
            get
            {
                EnsureInitialization();
                return _loadDate;
            }
        }

        /// <summary>
        /// Обновляет значение файла после загрузки
        /// </summary>
        /// <param name="file"></param>
        public void UpdateFile(string file)
        {
            // UpdateFile does not mark the title as parsed. If no property has been read yet, the
            // next read runs Initialize, and the file item replaces this value. Read any property
            // first to keep the update.
            _file = file;
        }

        /// <summary>
        /// Вызывается перед возвратом значений
        /// </summary>
        private void EnsureInitialization()
        {
            if (!_isInitialized)
            {
                Initialize();
            }
        }
        
        /// <summary>
        /// Необходимо для запуска конвертации атрибутов из строчных в нормальные поля
        /// </summary>
        private void Initialize()
        {
            // When Items is null the method returns without setting the flag. A later read, for
            // example after XmlSerializer has filled Items, will parse then.
            if (Items == null)
            {
                return;
            }

            // For most item types a later item overwrites an earlier one of the same name. Types
            // such as ko and dt_send are not handled and are skipped.
            foreach (var item in Items)
            {
                switch (item.Name)
                {
                    case TitleItemType.obj:
                        if (item.Value != null)
                        {
                            _okpo = item.Value.Trim();
                        }
                        break;

                    case TitleItemType.file:
                        if (item.Value != null)
                        {
                            _file = item.Value.Trim();
                        }
                        break;

                    case TitleItemType.year:
                        if (item.Value != null)
                        {
                            string value = item.Value.Trim();
                            if (value.Length > 0)
                            {
                                int year;
                                // A non-empty year that is not an integer throws. An empty or
                                // whitespace-only value leaves Year null.
                                if (!int.TryParse(value, out year))
                                    throw new ApplicationException(
                                        string.Format("Не удалось интерпретировать значение атрибута '{0}' - '{1}' как {2}.",
                                                      item.Name,
                                                      value,
                                                      typeof (int).Name));

                                _year = year;
                            }
                        }
                        break;

                    case TitleItemType.period:
                        if (item.Value != null)
                        {
                            string value = item.Value.Trim();
                            if (value.Length > 0)
                            {
                                int period;
                                if (!int.TryParse(value, out period))
                                    throw new ApplicationException(
                                        string.Format("Не удалось интерпретировать значение атрибута '{0}' - '{1}' как {2}.",
                                                      item.Name,
                                                      value,
                                                      typeof (int).Name));

                                _period = period;
                            }
                        }
                        break;

                    case TitleItemType.form_code:
                        if (item.Value != null)
                        {
                            // Unlike year and period this value is not trimmed; long.TryParse's
                            // default styles accept surrounding white space anyway.
                            string value = item.Value;
                            if (value.Length > 0)
                            {
                                long templateCode;
                                if (!long.TryParse(value, out templateCode))
                                    throw new ApplicationException(
                                        string.Format("Не удалось интерпретировать значение атрибута '{0}' - '{1}' как {2}.",
                                                      item.Name,
                                                      value,
                                                      typeof (long).Name));

                                _templateCode = templateCode;
                            }
                        }
                        break;

                    case TitleItemType.dt_load:
                        // The load date defaults to the current time when the value is empty. When
                        // a non-empty value fails DateTime.TryParse, which uses the current
                        // culture, the date becomes DateTime.MinValue.
                        _loadDate = DateTime.Now;
                        if (item.Value != null && !string.IsNullOrEmpty(item.Value))
                        {
                            DateTime.TryParse(item.Value, out _loadDate);
                        }
                        break;

                    case TitleItemType.form_name:
                        // Unlike the other items, only the first form_name counts: later ones are
                        // ignored once a name has been stored.
                        if(_templateName == null)
                            _templateName = item.Value;
                        break;
                }
            }
            // Marked only after every item has been read, so the typed values stay cached from
            // this point on.
            _isInitialized = true;
        }
    }

    /// <summary>
    /// Элемент строки заголовка протокола
    /// </summary>
    [Serializable]
    public class TitleItem
    {
        /// <summary>
        /// Имя 
        /// </summary>
        [XmlAttribute("name")]
        public TitleItemType Name { get; set; }

        /// <summary>
        /// Значение
        /// </summary>
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
