/*
 * Dictionary entry whose src, trg and lit values are child elements, whereas DictionaryEntryXml
 * stores them as attributes.
 */
using System;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("DictionaryEntry")]
    public class V1_DictionaryEntryXml
    {
        [XmlElement("src")]
        public string SourceText { get; set; }

        [XmlElement("trg")]
        public string TargetText { get; set; }

        [XmlElement("lit")]
        public bool IsLiteral { get; set; }
    }
}
