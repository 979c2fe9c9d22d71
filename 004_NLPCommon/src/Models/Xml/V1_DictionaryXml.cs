/*
 * Dictionary with src and trg language attributes whose entries use the child-element entry form,
 * each as an e element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("Dictionary")]
    public class V1_DictionaryXml
    {
        [XmlAttribute("src")]
        public string SourceLanguage { get; set; }

        [XmlAttribute("trg")]
        public string TargetLanguage { get; set; }

        /// <summary>
        /// Defaults to an empty array rather than null when constructed.
        /// </summary>
        [XmlElement("e")]
        public V1_DictionaryEntryXml[] Entries { get; set; } = new V1_DictionaryEntryXml[0];
    }
}
