using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    /// <summary>
    /// Результат проверки отчета
    /// </summary>
    [Serializable]
    public class Control
    {
        /// <summary>
        /// код проверки
        /// </summary>
        [XmlAttribute("idc")]
        public int Idc { get; set; }

        /// <summary>
        /// текст сообщения
        /// </summary>
        [XmlAttribute("msg")]
        public string Msg { get; set; }

        /// <summary>
        /// номер графы или строки
        /// </summary>
        [XmlAttribute("gr_st")]
        public string Gr_st { get; set; }

        /// <summary>
        /// левая часть выражения
        /// </summary>
        [XmlAttribute("left")]
        public string Left { get; set; }

        /// <summary>
        /// правая часть выражения
        /// </summary>
        [XmlAttribute("right")]
        public string Right { get; set; }

        /// <summary>
        /// отклонение
        /// </summary>
        [XmlAttribute("delta")]
        public string Delta { get; set; }

        /// <summary>
        /// список значений разрезов
        /// </summary>
        [XmlElement("spec")]
        public List<Specific> Specifics { get; set; }

        /// <summary>
        /// Генерация сообщения по результатам проверки
        /// </summary>
        /// <returns></returns>
        public string MakeMessageBody()
        {
            // Renders the check as one line, with slice values appended in parentheses only when
            // there are any.
            StringBuilder body = new StringBuilder();
            body.AppendFormat("{0}: {1}, графа/строка: {2}, левая часть: {3}, правая часть: {4}, отклонение: {5}",
                Idc, Msg, Gr_st, Left, Right, Delta);

            StringBuilder specBody = new StringBuilder();
            // Throws if Specifics is null; with an empty list the parenthesised part is not added.
            foreach (Specific spec in Specifics)
            {
                // Puts a separator before every item except the first.
                if (specBody.Length > 0)
                    specBody.Append(", ");

                specBody.AppendFormat("{0} = {1}", spec.Msg, spec.Value);
            }
            if (specBody.Length > 0)
            {
                body.Append(" (");
                body.Append(specBody);
                body.Append(")");
            }
            return body.ToString();
        }
    }
}
