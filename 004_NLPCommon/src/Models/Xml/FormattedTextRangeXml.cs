/*
 * A text span given by start and length attributes, with optional fmt and rev child elements
 * carrying its formatting and revision.
 */
using System;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("frng")]
    public class FormattedTextRangeXml
    {
        [XmlAttribute("s")]
        public int Start { get; set; }

        [XmlAttribute("l")]
        public int Length { get; set; }

        [XmlElement("fmt")]
        public FormatXml Format { get; set; }

        [XmlElement("rev")]
        public RevisionXml Revision { get; set; }
    }
}
