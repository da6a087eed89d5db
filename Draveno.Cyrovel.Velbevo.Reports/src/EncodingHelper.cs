using System.IO;
using System.Text;
using System.Xml;
using Ude;

namespace Draveno.Cyrovel.Velbevo.Reports
{
	/// <summary>
	/// Методы, помогающие определить кодировку документа
	/// </summary>
	public static class EncodingHelper
	{
		/// <summary>
		/// Возвращает кодировку, указанную в заголовке xml-документа в аттрибуте кодировки encoding
		/// </summary>
		/// <param name="reader">XmlReader над документом</param>
		/// <returns>null если в документе не указана кодировка либо она неизвестна</returns>
		public static Encoding GetEncodingFromXml(XmlReader reader)
		{
			//Перемещаем указатель на первый элемент, однако получаем кодировку только до первого элемента 
			// (иначе это не заголовок, а часть документа)
			while (reader.NodeType != XmlNodeType.Element)
			{
				// Only a declaration met before the first element counts; anything after it is
				// document content, so the loop stops at the first element.
				if (reader.NodeType == XmlNodeType.XmlDeclaration)
				{
					var enStr = reader.GetAttribute("encoding");
					if (!string.IsNullOrEmpty(enStr))
					{
						// Encoding.GetEncoding throws for a name it does not know, so an unknown
						// encoding in the declaration raises rather than returning null.
						return Encoding.GetEncoding(enStr);
					}
				} 
				// If the reader never reaches an element, Read returns false at the end of input
				// and the method returns null.
				if (!reader.Read())
					return null;
			}
			return null;
		}
        /// <summary>
        /// Определяет кодировку потока по анализу определенных байтов
        /// </summary>
        /// <param name="stream">Исходный поток</param>
        /// <returns>null если кодировку определить не удалось</returns>
        public static Encoding GetEncodingFromStream(Stream stream)
        {
            var position = stream.Position;
            // The detector must see the stream from the start; the caller's position is saved
            // first and restored after detection.
            stream.Position = 0;
            var cd = new CharsetDetector();
            cd.Feed(stream);
            cd.DataEnd();
            stream.Position = position;
            // Charset stays null or empty when the detector found no match, which gives the null
            // result.
            var charset = cd.Charset;
            if (!string.IsNullOrWhiteSpace(charset))
                return Encoding.GetEncoding(charset);

            return null;
        }
	}
}
