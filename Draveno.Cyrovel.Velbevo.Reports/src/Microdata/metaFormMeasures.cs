using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Microdata
{

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class metaFormMeasures
{
    
    private metaFormMeasuresItem[] titleField;
    
    private metaFormMeasuresSection[] sectionsField;
    
    private metaFormMeasuresDic[] dicsField;
    
    private ulong codeField;
    
    private uint idpField;
    
    private bool idpFieldSpecified;
    
    private uint idfField;
    
    private bool idfFieldSpecified;
    
    private string shifrField;
    
    private string nameField;
    
    private string objField;
    
    private uint oKUDField;
    
    private bool oKUDFieldSpecified;
    
    private string formatversionField;
    
    private string versionField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
    public metaFormMeasuresItem[] title
    {
        get
        {
            return this.titleField;
        }
        set
        {
            this.titleField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("section", IsNullable=false)]
    public metaFormMeasuresSection[] sections
    {
        get
        {
            return this.sectionsField;
        }
        set
        {
            this.sectionsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("dic", IsNullable=false)]
    public metaFormMeasuresDic[] dics
    {
        get
        {
            return this.dicsField;
        }
        set
        {
            this.dicsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public ulong code
    {
        get
        {
            return this.codeField;
        }
        set
        {
            this.codeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint idp
    {
        get
        {
            return this.idpField;
        }
        set
        {
            this.idpField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool idpSpecified
    {
        get
        {
            return this.idpFieldSpecified;
        }
        set
        {
            this.idpFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint idf
    {
        get
        {
            return this.idfField;
        }
        set
        {
            this.idfField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool idfSpecified
    {
        get
        {
            return this.idfFieldSpecified;
        }
        set
        {
            this.idfFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string shifr
    {
        get
        {
            return this.shifrField;
        }
        set
        {
            this.shifrField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name
    {
        get
        {
            return this.nameField;
        }
        set
        {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string obj
    {
        get
        {
            return this.objField;
        }
        set
        {
            this.objField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint OKUD
    {
        get
        {
            return this.oKUDField;
        }
        set
        {
            this.oKUDField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool OKUDSpecified
    {
        get
        {
            return this.oKUDFieldSpecified;
        }
        set
        {
            this.oKUDFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute("format-version")]
    public string formatversion
    {
        get
        {
            return this.formatversionField;
        }
        set
        {
            this.formatversionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string version
    {
        get
        {
            return this.versionField;
        }
        set
        {
            this.versionField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class metaFormMeasuresSection
{
    
    private metaFormMeasuresSectionColumn[] columnsField;
    
    private metaFormMeasuresSectionRow[] rowsField;
    
    private string codeField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("column", IsNullable=false)]
    public metaFormMeasuresSectionColumn[] columns
    {
        get
        {
            return this.columnsField;
        }
        set
        {
            this.columnsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("row", IsNullable=false)]
    public metaFormMeasuresSectionRow[] rows
    {
        get
        {
            return this.rowsField;
        }
        set
        {
            this.rowsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string code
    {
        get
        {
            return this.codeField;
        }
        set
        {
            this.codeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class metaFormMeasuresSectionRow
{
    
    private metaFormMeasuresSectionRowCell[] cellField;
    
    private string[] textField;
    
    private string codeField;
    
    private bool notmatrixtupleField;
    
    private bool notmatrixtupleFieldSpecified;
    
    [System.Xml.Serialization.XmlElementAttribute("cell")]
    public metaFormMeasuresSectionRowCell[] cell
    {
        get
        {
            return this.cellField;
        }
        set
        {
            this.cellField = value;
        }
    }
    
    [System.Xml.Serialization.XmlTextAttribute()]
    public string[] Text
    {
        get
        {
            return this.textField;
        }
        set
        {
            this.textField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string code
    {
        get
        {
            return this.codeField;
        }
        set
        {
            this.codeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute("not-matrix-tuple")]
    public bool notmatrixtuple
    {
        get
        {
            return this.notmatrixtupleField;
        }
        set
        {
            this.notmatrixtupleField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool notmatrixtupleSpecified
    {
        get
        {
            return this.notmatrixtupleFieldSpecified;
        }
        set
        {
            this.notmatrixtupleFieldSpecified = value;
        }
    }
}
}
