/*
 * Defines the XML root of a translator document and a static helper that reads and writes it with
 * one shared XmlSerializer. Document identity, creation time, version and languages are
 * attributes, while dictionaries, segments, ignored validation errors and translation memories are
 * child elements. Parse and Read turn text into this object graph, and ToString and Write turn it
 * back into text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    #region Dto

    /// <summary>
    /// The root element name comes from a constant on IPTranslatorRoot, so both types use the same
    /// name.
    /// </summary>
    [Serializable]
    [XmlRoot(IPTranslatorRoot.IPTranslatorRootElementName)]
    public class IPTranslatorRootXml
    {
        [XmlAttribute("DocumentId")]
        public Guid DocumentId { get; set; }

        [XmlAttribute("DocumentRef")]
        public string DocumentCustomRef { get; set; }

        [XmlAttribute("DocumentCreated")]
        public DateTime DocumentCreated { get; set; }

        [XmlAttribute("Version")]
        public int Version { get; set; }

        [XmlAttribute("SourceLanguage")]
        public string SourceLanguage { get; set; }

        [XmlAttribute("TargetLanguage")]
        public string TargetLanguage { get; set; }

        /// <summary>
        /// Maps a Dictionaries list of V1_DictionaryXml items, separate from the single Dictionary
        /// element below; a file may contain either or both.
        /// </summary>
        [XmlArray("Dictionaries")]
        [XmlArrayItem("Dictionary")]
        public V1_DictionaryXml[] V1_Dictionaries { get; set; }

        [XmlElement("Dictionary")]
        public DictionaryXml Dictionary { get; set; }

        [XmlArray("Segments")]
        [XmlArrayItem("seg")]
        public SegmentXml[] Segments { get; set; }

        [XmlArray("IgnoreValidationErrors")]
        [XmlArrayItem("e")]
        public IgnoreValidationErrorXml[] IgnoreValidationErrors { get; set; }

        [XmlArray("TranslationMemories")]
        [XmlArrayItem("tm")]
        public TranslationMemoryXml[] TranslationMemories { get; set; }
    }

    public static class IPTranslatorRootXmlSerializer
    {
        /// <summary>
        /// Constructing an XmlSerializer generates serialization code at run time, so it is built
        /// once here and reused by every call.
        /// </summary>
        static IPTranslatorRootXmlSerializer()
        {
            serializer = new XmlSerializer(typeof(IPTranslatorRootXml));
        }

        private static XmlSerializer serializer;

        public static IPTranslatorRootXml Parse(string xml)
        {
            return Read(new StringReader(xml));
        }

        public static IPTranslatorRootXml Read(TextReader reader)
        {
            // Any deserialization failure is logged and rethrown as InvalidOperationException with
            // the original as its inner exception, so callers deal with one exception type.
            try
            {
                return (IPTranslatorRootXml)serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to deserialize IP.Translator xml.");
                throw new InvalidOperationException("Failed to deserialize IP.Translator xml.", ex);
            }
        }

        /// <summary>
        /// A StringWriter reports UTF-16, so the XML declaration in the returned string names that
        /// encoding.
        /// </summary>
        public static string ToString(IPTranslatorRootXml ipTranslatorRoot)
        {
            var stringWriter = new StringWriter();
            Write(stringWriter, ipTranslatorRoot);
            return stringWriter.ToString();
        }

        /// <summary>
        /// Unlike Read, errors during serialization propagate unwrapped.
        /// </summary>
        public static void Write(TextWriter writer, IPTranslatorRootXml ipTranslatorRoot)
        {
            serializer.Serialize(writer, ipTranslatorRoot);
        }
    }

    #endregion Dto
}
