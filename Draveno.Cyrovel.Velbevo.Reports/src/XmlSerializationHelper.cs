using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Used before a report is saved to strip prefixed namespace declarations from the root
    /// element.
    /// </summary>
    internal class XmlSerializationHelper
    {
        /// <summary>
        /// Удаляет все пространства имён из XML-документа wsr
        /// </summary>
        /// <param name="doc">XML-документ</param>
        internal static void RemoveNamespaces(XmlDocument doc)
        {
            // Создаём пространство имён
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);

            // Для каждого атрибута корневого узла
            foreach (XmlAttribute xa in doc.DocumentElement.Attributes)
            {
                // Атрибут определяет префикс пространства имён ?
                if (xa.Prefix != "xmlns" || xa.Name == "xmlns")
                    continue;

                // Добавляем новое пространство имён
                nsmgr.AddNamespace(xa.LocalName, xa.Value);
            }

            // Для каждого определённого пространства имён
            foreach (string n in nsmgr)
            {
                // Пространство по умолчанию не следует удаляеть
                if (string.IsNullOrEmpty(n) || n == "xml" || n == "xmlns")
                    continue;

                // Дочерние узлы имеют ссылку на пространство имён ?
                if (doc.SelectNodes(string.Format("//{0}:*|//@{0}:*", n), nsmgr).Count > 0)
                    throw new SystemException("Не удаётся сериализовать отчёт-ЭВФ");

                // Удаляем определение пространства имён в корневом элементе
                doc.DocumentElement.RemoveAttribute(string.Format("xmlns:{0}", n));
            }

            // Удаляем описание документа
            if (doc.FirstChild is XmlDeclaration)
                doc.RemoveChild(doc.FirstChild);

            // Заново сохраняем все элементы с новым описанием документа
            List<XmlNode> nodes = new List<XmlNode>(doc.ChildNodes.Count);

            // Для каждого дочернего потомка
            foreach (XmlNode n in doc.ChildNodes)
                nodes.Add(n);

            // Удаляем все дочерние объекты
            doc.RemoveAll();

            // Добавляем новый заголовок
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", Encoding.UTF8.BodyName, null));
            
            // Сохраняем все дочерние объекты
            foreach (XmlNode item in nodes)
                doc.AppendChild(item);
        }
    }
}
