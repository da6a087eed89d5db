using System;
using System.Xml.Serialization;

namespace UniversalDataExchangeFormat.Format
{
    /// <summary>
    /// Описательная часть универсального формата обмена (корневой элемент data-info)
    /// </summary>
    [XmlRoot("data-info")]
    public class datainfo
    {
        public string formatversion;
        public DateTime version;
        [XmlIgnore]
        public bool versionSpecified;
        public datainfoInfo info;
        public datainfoData data;
    }

    /// <summary>
    /// Общие сведения о выгрузке
    /// </summary>
    public class datainfoInfo
    {
        public string description;
        public datainfoInfoTask task;
        public datainfoInfoPeriod period;
        public string filename;
        public datainfoInfoCrc crc;
        public DateTime date;
        public string encoding;
        public string delimiter;
        public string customparameters;
    }

    /// <summary>
    /// Статистическая работа (форма)
    /// </summary>
    public class datainfoInfoTask
    {
        [XmlAttribute]
        public string code;
        [XmlAttribute]
        public string OKUD;
    }

    /// <summary>
    /// Период данных
    /// </summary>
    public class datainfoInfoPeriod
    {
        [XmlAttribute]
        public string periodicity;
        [XmlAttribute]
        public string year;
        [XmlAttribute]
        public string number;
        [XmlAttribute]
        public string name;
    }

    /// <summary>
    /// Контрольная сумма данных
    /// </summary>
    public class datainfoInfoCrc
    {
        [XmlAttribute]
        public string algorithm;
    }

    /// <summary>
    /// Описание столбцов данных
    /// </summary>
    public class datainfoData
    {
        [XmlElement("column")]
        public datainfoDataColumn[] column = new datainfoDataColumn[0];
    }

    /// <summary>
    /// Описание столбца данных
    /// </summary>
    public class datainfoDataColumn
    {
        [XmlAttribute]
        public int n;
        [XmlAttribute]
        public columntype type;
        [XmlAttribute]
        public string uid;
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string code;
        [XmlAttribute]
        public string okei;
        [XmlAttribute]
        public string okeiname;
        [XmlAttribute]
        public bool cumulative;
    }

    /// <summary>
    /// Тип столбца данных
    /// </summary>
    public enum columntype
    {
        MANAGED_DEFAULT
    }

    /// <summary>
    /// Тип данных столбца
    /// </summary>
    public enum UdefDataType
    {
        String,
        STRING = String
    }
}
