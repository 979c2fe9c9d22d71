/*
 * Character formatting for a text range, written under fmt with short attribute names. Each
 * property carries a DefaultValue, so XmlSerializer leaves out any attribute whose value is null
 * or 0 and unset properties stay out of the XML.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("fmt")]
    public class FormatXml
    {
        [XmlAttribute("f")]
        [DefaultValue(null)]
        public string Font { get; set; }

        [XmlAttribute("fs")]
        [DefaultValue(0)]
        public int FontSize { get; set; }

        /// <summary>
        /// Superscript and Subscript are plain integers, without the -1|0|+1 convention the style
        /// flags use.
        /// </summary>
        [XmlAttribute("sup")]
        [DefaultValue(0)]
        public int Superscript { get; set; }

        [XmlAttribute("sub")]
        [DefaultValue(0)]
        public int Subscript { get; set; }

        [XmlAttribute("it")]
        [DefaultValue(0)]
        public int Italic { get; set; } // -1|0|+1

        [XmlAttribute("bd")]
        [DefaultValue(0)]
        public int Bold { get; set; } // -1|0|+1

        [XmlAttribute("so")]
        [DefaultValue(0)]
        public int StrikedOut { get; set; } // -1|0|+1

        [XmlAttribute("ul")]
        [DefaultValue(0)]
        public int Underlined { get; set; } // -1|0|+1
    }
}
