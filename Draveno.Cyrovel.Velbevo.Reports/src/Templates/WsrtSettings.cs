using System;
using System.Xml.Serialization;


namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Holds a template's top-level settings. The constructor defaults stand for any element that
    /// is missing from the XML, and validation is read and written through its text form.
    /// </summary>
    public class WsrtSettings
    {
        public WsrtSettings()
        {
            Sign = true;                      
            Validation = WsrtValidation.Always;
            NotEmpty = true;
        }

        [XmlIgnore]
        public WsrtTemplate OwnerTemplate { get; set; }

        [XmlElement("sign")]
        public bool Sign { get; set; }

        [XmlIgnore]
        public WsrtValidation Validation { get; set; }

        [XmlElement("validation")]
        public String ValidationSurrogate
        {
            get { return Validation.ToString(); }
            // Parses the name case-insensitively. An empty value keeps the default Always, and an
            // unknown name makes Enum.Parse throw ArgumentException.
            set
            {
                if(!String.IsNullOrEmpty(value))
                    Validation = (WsrtValidation) Enum.Parse(typeof(WsrtValidation), value, true);
            }
        }        
               
        [XmlElement("notEmpty")]
        public bool NotEmpty { get; set; }
    }
}
