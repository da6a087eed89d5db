/*
 * Classes that XmlSerializer maps to parts of a form's measures metadata: title field items,
 * dictionaries, section columns and section row cells. Each type is anonymous in the schema
 * (AnonymousType=true). Every value is kept as raw attribute text, except the dictionary terms,
 * which come from repeated term child elements.
 */
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Microdata
{

/// <summary>
/// Поле заголовка формы (элемент item раздела title).
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class metaFormMeasuresItem
{
    /// <summary>
    /// Raw attribute text; these classes do no parsing or checking of it.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string field { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }

    /// <summary>
    /// Holds the dic attribute as written; nothing here resolves it to a metaFormMeasuresDic.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string dic { get; set; }
}

/// <summary>
/// Справочник формы (элемент dic раздела dics).
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class metaFormMeasuresDic
{
    /// <summary>
    /// Each term child element becomes one array entry, in document order.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("term")]
    public string[] term { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string id { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }
}

/// <summary>
/// Графа раздела.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class metaFormMeasuresSectionColumn
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string code { get; set; }

    /// <summary>
    /// The type is kept as text, so callers must interpret it themselves.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string type { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }
}

/// <summary>
/// Ячейка строки раздела.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class metaFormMeasuresSectionRowCell
{
    /// <summary>
    /// Refers to a column by its text only; no link to a metaFormMeasuresSectionColumn object is
    /// made here.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string column { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string format { get; set; }
}
}
