/*
 * XML form of one dictionary entry, holding source text, target text and a literal flag as src,
 * trg and lit attributes.
 */
using System;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("DictionaryEntry")]
    public class DictionaryEntryXml
    {
        [XmlAttribute("src")]
        public string SourceText { get; set; }

        [XmlAttribute("trg")]
        public string TargetText { get; set; }

        [XmlAttribute("lit")]
        public bool IsLiteral { get; set; }
    }
}
