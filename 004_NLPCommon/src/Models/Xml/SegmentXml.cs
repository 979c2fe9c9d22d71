/*
 * XML form of one segment: IDs, order, source and target text, stage, and formatted ranges as
 * attributes or child arrays. Plain ranges and alignment scores are kept as compact attribute
 * strings and exposed through XmlIgnore properties that convert on every get and set. Range
 * strings hold space-separated start-length pairs, and scores are raw Deflate-compressed bytes in
 * Base64.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace NLP.Common.Models.Xml
{
    [Serializable]
    [XmlRoot("seg")]
    public class SegmentXml
    {
        // General Attributes
        [XmlAttribute("id")]
        public string SegId { get; set; }

        [XmlAttribute("pid")]
        public string ParId { get; set; } // Optional

        /// <summary>
        /// Stays -1 when the ord attribute is absent from the XML.
        /// </summary>
        [XmlAttribute("ord")]
        public int Order { get; set; } = -1; // Optional

        [XmlAttribute("src")]
        public string SourceText { get; set; }

        [XmlAttribute("srcr")]
        public string SourceRangesXml { get; set; }

        [XmlIgnore]
        public IReadOnlyList<TextRange> SourceRanges
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(SourceRangesXml))
                    {
                        return new List<TextRange>();
                    }
                    // Example: "0-5 6-3" parses to ranges (0,5) and (6,3), and repeated spaces are
                    // ignored; any malformed pair sends the getter to the catch, which returns an
                    // empty list rather than a partial one.
                    return SourceRangesXml.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(r =>
                    {
                        var parts = r.Split(new char[] { '-' });
                        return new TextRange(Int32.Parse(parts[0]), Int32.Parse(parts[1]));
                    }).ToList();
                }
                catch (Exception)
                {
                    return new List<TextRange>();
                }
            }
            set
            {
                // Null removes the attribute, while an empty list writes an empty string.
                if (value == null)
                {
                    SourceRangesXml = null;
                    return;
                }
                SourceRangesXml = string.Join(" ", value.Select(r => $"{r.Start}-{r.Length}"));
            }
        }

        [XmlArray("fsrcr")]
        [XmlArrayItem("frng")]
        public FormattedTextRangeXml[] SourceFormattedRanges { get; set; } = new FormattedTextRangeXml[0];

        [XmlAttribute("trg")]
        public string TargetText { get; set; }

        [XmlAttribute("trgr")]
        public string TargetRangesXml { get; set; }

        [XmlIgnore]
        public IReadOnlyList<TextRange> TargetRanges
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(TargetRangesXml))
                    {
                        return new List<TextRange>();
                    }
                    // Uses the same format and failure rule as SourceRanges, and each get parses
                    // the string anew.
                    return TargetRangesXml.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(r =>
                        {
                            var parts = r.Split(new char[] { '-' });
                            return new TextRange(Int32.Parse(parts[0]), Int32.Parse(parts[1]));
                        }).ToList();
                }
                catch (Exception)
                {
                    return new List<TextRange>();
                }
            }
            set
            {
                if (value == null)
                {
                    TargetRangesXml = null;
                    return;
                }
                TargetRangesXml = string.Join(" ", value.Select(r => $"{r.Start}-{r.Length}"));
            }
        }

        [XmlArray("ftrgr")]
        [XmlArrayItem("frng")]
        public FormattedTextRangeXml[] TargetFormattedRanges { get; set; } = new FormattedTextRangeXml[0];

        [XmlAttribute("aln")]
        public string AlignmentScoresXml { get; set; }

        [XmlIgnore]
        public byte[] AlignmentScores
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(AlignmentScoresXml))
                    {
                        return new byte[0];
                    }
                    // Invalid Base64 or a corrupt Deflate stream gives an empty array, the same as
                    // a missing attribute.
                    return UncompressScores(Convert.FromBase64String(AlignmentScoresXml));
                }
                catch (Exception)
                {
                    return new byte[0];
                }
            }
            set
            {
                if (value == null)
                {
                    AlignmentScoresXml = null;
                    return;
                }
                AlignmentScoresXml = Convert.ToBase64String(CompressScores(value));
            }
        }

        /// <summary>
        /// Inflates raw Deflate data, which has no zlib or gzip header, into a new array.
        /// </summary>
        public static byte[] UncompressScores(byte[] compressed)
        {
            using (var output = new MemoryStream())
            {
                using (var ms = new MemoryStream(compressed))
                {
                    using (var ds = new DeflateStream(ms, CompressionMode.Decompress, leaveOpen: true))
                    {
                        ds.CopyTo(output);
                        return output.ToArray();
                    }
                }
            }
        }

        public static byte[] CompressScores(byte[] uncompressed)
        {
            using (var ms = new MemoryStream())
            {
                using (var ds = new DeflateStream(ms, CompressionLevel.Optimal, leaveOpen: true))
                {
                    ds.Write(uncompressed, 0, uncompressed.Length);
                }
                // ms is read only after the DeflateStream is disposed, because disposal writes the
                // final compressed block; leaveOpen keeps ms usable for that read.
                return ms.ToArray();
            }
        }

        [XmlAttribute("stg")]
        public int Stage { get; set; }
    }
}
