/*
 * Pairs one template row with the XML node it is rendered against; Document renders these in list
 * order, each at its own sheet row.
 */
using System.Xml.XPath;
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	internal class DocumentRow {
		internal TemplateRow _templateRow;
		internal XPathNavigator _data;

		internal DocumentRow(TemplateRow templateRow, XPathNavigator data) {
			this._templateRow = templateRow;
			this._data = data;
		}

		internal XmlSearchResult Render(Worksheet dstWorksheet, int dstRowIndex) {
			return this._templateRow.Render(dstWorksheet, dstRowIndex, this._data);
		}
	}
}
