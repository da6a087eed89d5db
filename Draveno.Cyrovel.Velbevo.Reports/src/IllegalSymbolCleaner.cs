using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Класс для очистки строки XML от запрещенных символов
    /// </summary>
    public static class IllegalSymbolCleaner
    {
        /// <summary>
        /// Очистка строки XML от запрещенных символов согласно спецификации
        /// Extensible Markup Language (XML) 1.0 (Third Edition):
        /// 
        /// Char ::= #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]
        /// 
        /// любой символ Unicode, за исключением суррогатных блоков, FFFE, и FFFF.
        /// (The FFFE and FFFF are "illegal" in the sense that you will never see them in a valid Unicode string.
        /// См. http://www.w3.org/TR/REC-xml/#charsets )
        /// </summary>
        /// <param name="value">Строка для очистки</param>
        /// <param name="correctResult">Строка, очищеная от запрещенных символов</param>
        /// <returns>Аттрибут, указывающий, были ли найдены в строке запрещённые символы</returns>
        public static bool CheckIllegalSymbolInString(string value, out string correctResult)
        {
            bool exists = false;
            StringBuilder resultBuilder = new StringBuilder();
            foreach (var actualChar in value)
            {
                // These ranges follow the XML 1.0 Char production for a single UTF-16 code unit.
                // Surrogate halves (D800 to DFFF) are dropped too, so characters above FFFF are
                // removed as well.
                if (actualChar >= 0x20 && actualChar <= 0xD7FF ||
                    actualChar >= 0xE000 && actualChar <= 0xFFFD ||
                    (actualChar == 0x9 || actualChar == 0xA || actualChar == 0xD))
                {
                    resultBuilder.Append(actualChar);
                }
                else
                {
                    exists = true;
                }
            }
            // A new string is always built; callers decide whether to keep it based on the
            // returned flag.
            correctResult = resultBuilder.ToString();
            return exists;
        }

        public static byte[] ClearIllegalSymbolFromBytes(byte[] bytes)
        {
            string xmlStr = null;
            Encoding encoding = Encoding.UTF8;
            using (var ms = new MemoryStream(bytes))
            {
                // The reader is used only to learn the declared encoding; MoveToContent makes it
                // read the declaration first.
                var reader = new XmlTextReader(ms);
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.MoveToContent();
                // The bytes are decoded with the encoding the reader detected from the document.
                encoding = reader.Encoding;
                if (reader.Encoding.Equals(Encoding.GetEncoding("windows-1251")))
                {
                    xmlStr = Encoding.GetEncoding("windows-1251").GetString(bytes);
                }
                else
                {
                    xmlStr = encoding.GetString(bytes);
                }
            }
            var clearedXml = ClearIllegalSymbolFromXml(xmlStr);
            // The result is encoded with the same encoding as the input, matching the text's
            // declaration.
            return encoding.GetBytes(clearedXml);
        }

        public static string ClearIllegalSymbolFromXml(string in_string)
        {
            // A null input returns null, not an empty string.
            if (in_string == null) return null;
            string correctResult;
            if (CheckIllegalSymbolInString(in_string, out correctResult))
            {
                return correctResult;
            }
            else
            {
                return in_string;
            }
        }
    }
}
