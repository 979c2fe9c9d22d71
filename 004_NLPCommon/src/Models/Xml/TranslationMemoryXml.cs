/*
 * One tm element carrying a single path attribute, listed under the root's TranslationMemories.
 */
using System;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("tm")]
    public class TranslationMemoryXml
    {
        [XmlAttribute("path")]
        public string Path { get; set; }
    }
}
