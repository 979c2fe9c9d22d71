/*
 * Tests OpenXmlDocument on flat-XML Word packages that Package builds in memory by wrapping body
 * markup in a main document part and appending extra parts. Covered are content-control tag, text,
 * formatting ranges and language, and text read through hyperlinks, smart tags, insertions and
 * math letters. Also covered are keeping only the first paragraph, and replacing drawings by text
 * keys, then merging them back with their relationship and media parts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NLP.Common.OpenXml;
using Xunit;

namespace NLPCommon.Tests
{
    public class OpenXmlTests
    {
        /// <summary>
        /// Namespace declarations spliced into the markup so that the w, pkg and r prefixes
        /// resolve.
        /// </summary>
        private const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
        private const string Pkg = "xmlns:pkg=\"http://schemas.microsoft.com/office/2006/xmlPackage\"";
        private const string R = "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";

        private static string Package(string body, string parts = "") =>
            $"<pkg:package {Pkg}><pkg:part pkg:name=\"/word/document.xml\"><pkg:xmlData><w:document {W} {R}><w:body>{body}</w:body></w:document></pkg:xmlData></pkg:part>{parts}</pkg:package>";

        [Fact]
        public void ContentControlsGiveTagTextFormattingAndLanguage()
        {
            var doc = new OpenXmlDocument(Package(
                "<w:p><w:sdt><w:sdtPr><w:tag w:val=\"A1\"/></w:sdtPr><w:sdtContent>" +
                "<w:r><w:rPr><w:lang w:val=\"en-US\"/></w:rPr><w:t xml:space=\"preserve\">The </w:t></w:r>" +
                "<w:r><w:rPr><w:b/><w:rFonts w:ascii=\"Arial\"/></w:rPr><w:t>valve</w:t></w:r>" +
                "<w:r><w:sym w:font=\"Symbol\" w:char=\"F044\"/><w:sym w:font=\"Wingdings\" w:char=\"F044\"/><w:tab/></w:r>" +
                "<w:ins><w:r><w:t xml:space=\"preserve\"> opens</w:t></w:r></w:ins>" +
                "</w:sdtContent></w:sdt></w:p>"));

            var (tag, text, ranges, lang) = doc.GetContentControlData(false).Single();

            // Only the first 13 characters are compared exactly; the ending check shows that text
            // inside w:ins is read too.
            Assert.Equal(("A1", "The valve∆?? ", "en-US"), (tag, text.Substring(0, 13), lang));
            Assert.EndsWith(" opens", text);
            var bold = ranges.Single();
            // The one range is the bold run: "valve" starts at 4, after "The ", and is 5 long.
            Assert.Equal((4, 5, "Arial"), (bold.Start, bold.Length, bold.Format.Font.Ascii));
        }

        [Fact]
        public void RunsInsideHyperlinksAndSmartTagsAreRead()
        {
            var (text, _) = OpenXmlDocument.GetRevisedText($"<w:p {W}><w:r><w:t xml:space=\"preserve\">See </w:t></w:r><w:hyperlink><w:r><w:t>EP 1</w:t></w:r></w:hyperlink>" +
                "<w:smartTag><w:r><w:t xml:space=\"preserve\"> here</w:t></w:r></w:smartTag></w:p>", true, false);

            // Runs inside w:hyperlink and w:smartTag are read in document order with their spaces
            // kept.
            Assert.Equal("See EP 1 here", text);
        }

        [Fact]
        public void MathLettersBecomePlainFormattedLetters()
        {
            // With the second flag true, the bold mathematical capitals become plain "AB" plus one
            // bold range. With it false, as in the last assertion, the original characters stay.
            var (text, ranges) = OpenXmlDocument.GetRevisedText($"<w:r {W}><w:t>\U0001D400\U0001D401 x</w:t></w:r>", true, true);

            Assert.Equal("AB x", text);
            Assert.True(ranges.Single().Format.Bold);
            Assert.Equal("\U0001D400\U0001D401 x", OpenXmlDocument.GetRevisedText($"<w:r {W}><w:t>\U0001D400\U0001D401 x</w:t></w:r>", true, false).Item1);
        }

        [Fact]
        public void UnwrapKeepsOnlyTheFirstParagraph()
        {
            var doc = new OpenXmlDocument(Package("<w:p><w:r><w:t>one</w:t></w:r></w:p><w:p><w:r><w:t>two</w:t></w:r></w:p><w:sectPr/>"));

            doc.UnwrapParagraph();

            // Only one p element is left in the body, so both the second paragraph and the
            // w:sectPr are removed.
            Assert.Equal(new[] { "p" }, XDocument.Parse(doc.ToString()).Descendants(OpenXmlDocument.w_body).Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void ShapesAreSubstitutedByKeysAndBackWithTheirParts()
        {
            var drawing = "<w:drawing><blip r:embed=\"rId5\"/></w:drawing>";
            var doc = new OpenXmlDocument(Package($"<w:p><w:r><w:t xml:space=\"preserve\">See </w:t></w:r><w:r>{drawing}</w:r></w:p>",
                "<pkg:part pkg:name=\"/word/_rels/document.xml.rels\" pkg:contentType=\"application/vnd.openxmlformats-package.relationships+xml\"><pkg:xmlData>" +
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId5\" Type=\"image\" Target=\"media/image1.png\"/></Relationships></pkg:xmlData></pkg:part>" +
                "<pkg:part pkg:name=\"/word/media/image1.png\"><pkg:binaryData>AAAA</pkg:binaryData></pkg:part>"));

            // Keys come from the zero-based index, so the first drawing becomes "[:1:]". The
            // returned map gives each key a document holding its drawing.
            var subs = doc.Substitute(x => x.Name == OpenXmlDocument.w_drawing, (x, i) => $"[:{i + 1}:]");

            Assert.Equal("See [:1:]", OpenXmlDocument.GetRevisedText(XDocument.Parse(doc.ToString()).Descendants(OpenXmlDocument.w_par).Single(), true, false).Item1);
            Assert.Single(XDocument.Parse(subs["[:1:]"].ToString().Replace("<w:body><w:p /></w:body>", "")).Descendants(OpenXmlDocument.w_drawing));

            var keyed = new OpenXmlDocument(Package("<w:p><w:r><w:t>See </w:t></w:r><w:sdt><w:sdtPr><w:tag w:val=\"[:1:]\"/></w:sdtPr><w:sdtContent><w:r><w:t>[:1:]</w:t></w:r></w:sdtContent></w:sdt></w:p>"));
            // Everything after the first part of the substituted package, minus the closing tag,
            // is copied so that the shape keeps its relationship and media parts.
            var shape = new OpenXmlDocument(Package($"<w:p><w:r>{drawing}</w:r></w:p>", doc.ToString().Split("</pkg:part>", 2)[1].Replace("</pkg:package>", "")));

            // Content controls are located, keyed by their tag's val attribute and replaced by the
            // mapped document; true reports that a replacement was made.
            Assert.True(keyed.Unsubstitute(new Dictionary<string, OpenXmlDocument> { ["[:1:]"] = shape }, x => x.Name == OpenXmlDocument.w_contentControl,
                x => (string)x.Element(OpenXmlDocument.w_contentControlProps).Element(OpenXmlDocument.w_tag).Attribute(OpenXmlDocument.w_ns + "val")));

            var result = XDocument.Parse(keyed.ToString());
            Assert.Empty(result.Descendants(OpenXmlDocument.w_contentControl));
            var embed = (string)result.Descendants().Single(e => e.Name.LocalName == "blip").Attribute(OpenXmlDocument.dr_embed);
            // Merging gives the relationship id and the media part name new suffixed names, as the
            // expected prefixes show.
            Assert.StartsWith("rId5-0-", embed);
            Assert.Contains(result.Descendants(OpenXmlDocument.pkg_part), p => ((string)p.Attribute(OpenXmlDocument.pkg_name)).StartsWith("/word/media/image1-1-"));
            // With an empty map no key resolves, so Unsubstitute returns false.
            Assert.False(keyed.Unsubstitute(new Dictionary<string, OpenXmlDocument>(), x => x.Name == OpenXmlDocument.w_par, x => "[:9:]"));
        }
    }
}
