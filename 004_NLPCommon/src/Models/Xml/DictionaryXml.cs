/*
 * Dictionary for one language pair, with both languages as attributes and its entries as repeated
 * e elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("Dictionary")]
    public class DictionaryXml
    {
        [XmlAttribute("SourceLanguage")]
        public string SourceLanguage { get; set; }

        [XmlAttribute("TargetLanguage")]
        public string TargetLanguage { get; set; }

        /// <summary>
        /// Defaults to an empty array rather than null when constructed.
        /// </summary>
        [XmlElement("e")]
        public DictionaryEntryXml[] Entries { get; set; } = new DictionaryEntryXml[0];
    }
}
