/*
 * Holds one grid column's saved width, keyed by its Id, written as XML attributes; XmlSerializer
 * needs the parameterless constructor.
 */
using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models.DataGridSettings
{
    [Serializable]
    public class ColumnSetting
    {
        public ColumnSetting()
        {
            
        }
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public float Width { get; set; }
    }
}
