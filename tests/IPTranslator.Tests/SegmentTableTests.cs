/*
 * Checks that SegmentTable writes segments as separated text and reads them back as (id, stage,
 * source, target) tuples. It also checks that reading drops the header and any row whose stage
 * does not parse or whose target column is missing.
 */
using System.IO;
using System.Linq;
using IPTranslator.Utils;
using NLP.Common.Models;
using Xunit;

namespace IPTranslator.Tests
{
    public class SegmentTableTests
    {
        private static readonly Segment[] Segments =
        {
            new Segment("a1", "The valve, \"open\"", null, "Das Ventil, \"offen\"", Stage.Human),
            new Segment("a2", "Line\r\nbreak\tand tab", null, "", Stage.None),
        };

        [Fact]
        public void SegmentsSurviveExportAndImport()
        {
            // Tab is chosen because the second segment's source also holds a tab and a line break,
            // so the round trip only passes if those are written in a form that reads back intact.
            var separator = '\t';
            var writer = new StringWriter();
            SegmentTable.Write(writer, separator, Segments);

            var rows = SegmentTable.Read(new StringReader(writer.ToString()), separator).ToList();

            Assert.Equal(new[] { ("a1", Stage.Human, "The valve, \"open\"", "Das Ventil, \"offen\""), ("a2", Stage.None, "Line\r\nbreak\tand tab", "") }, rows);
        }

        [Fact]
        public void HeaderAndRowsWithoutStageAreSkipped()
        {
            var text = "SegId,Stage,Source,Target\r\nx1,Machine,a,b\r\nx2,Bogus,c,d\r\nx3,Approved\r\nx4,Approved,e,\"f\"";

            Assert.Equal(new[] { ("x1", Stage.Machine, "a", "b"), ("x4", Stage.Approved, "e", "f") }, SegmentTable.Read(new StringReader(text), ',').ToArray());
        }
    }
}
