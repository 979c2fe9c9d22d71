/*
 * Pairs a segment ID with an integer hash, written as id and h attributes on an e element.
 */
using System;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("e")]
    public class IgnoreValidationErrorXml
    {
        [XmlAttribute("id")]
        public string SegId { get; set; }

        [XmlAttribute("h")]
        public int Hash { get; set; }
    }
}
