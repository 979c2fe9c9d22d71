/*
 * Revision details for a formatted range: an integer type and the removed text, both stored as
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("rev")]
    public class RevisionXml
    {
        [XmlAttribute("t")]
        public int Type { get; set; }

        [XmlAttribute("rm")]
        public string RemovedText { get; set; }
    }
}
