/*
 * The tests drive preparation, segment edits, machine translations with approval, finalizing,
 * switching documents and shape substitution through the manager, and check both Word's content
 * and the saved data. xUnit builds a new instance for each test, so each test gets its own Word
 * application and manager, and a document holding Text with translation mode already on. The
 * static constructor sets Globals.Factory once, before any instance exists. Data parses the one
 * custom XML part in which the manager keeps the segments, and Body reduces a package to element
 * names and text so that two bodies can be compared.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using IPTranslator.Client;
using IPTranslator.Client.UI;
using IPTranslator.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Tools.Word;
using NLP.Common.Models;
using NLP.Common.OpenXml;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace IPTranslator.Tests
{
    /// <summary>
    /// The ribbon's document jobs, called on DocumentControllerManager as the ribbon's handlers call them, on the Word
    /// stand-in with the offline client. No ribbon is loaded here (its model gallery needs WPF).
    /// </summary>
    public class DocumentJobTests
    {
        /// <summary>
        /// The offsets in the tests count from here: "The valve opens." spans 0 to 16, a space is
        /// at 16, "It closes again." spans 17 to 33 and the paragraph mark is at 33.
        /// </summary>
        private const string Text = "The valve opens. It closes again.\r";

        private readonly Word.Application word = new Word.Application();
        private readonly DocumentControllerManager manager;

        static DocumentJobTests()
        {
            Globals.Factory = new ApplicationFactory();
        }

        public DocumentJobTests()
        {
            var services = new ServiceCollection()
                .AddSingleton<ITranslatorClientFactory>(new MockTranslatorClientFactory())
                .AddSingleton(new TranslatorOptions())
                .BuildServiceProvider();
            manager = new DocumentControllerManager(word, services);
            word.Documents.Add().Content.Text = Text;
            // A constructor cannot await, so the task is waited for synchronously and every test
            // starts in translation mode.
            manager.SetTranslationMode(true).GetAwaiter().GetResult();
        }

        private Word.Document Document => word.ActiveDocument;

        /// <summary>The elements and text of a package's body, in order.</summary>
        private static string Body(string xml) => string.Join(" ", XElement.Parse(xml).Descendants(OpenXmlDocument.w_body).Single()
            .DescendantNodes().Select(n => n is XElement e ? e.Name.LocalName : n.ToString()));

        /// <summary>
        /// Single throws unless the document has exactly one custom XML part.
        /// </summary>
        private static IPTranslatorRoot Data(Word.Document document) => IPTranslatorRootSerializer.Parse(document.CustomXMLParts.Single().XML);

        /// <summary>Selects a part of the document (without the selection event: its popup needs WPF).</summary>
        private void Select(int start, int end) => word.Selection.Range = Document.Range(start, end);

        private void Prepare()
        {
            manager.SelectModel("ende-q2");
            manager.PrepareDocument();
        }

        [Fact]
        public void PrepareWrapsSentencesInTaggedControlsAndSavesTheData()
        {
            // This call comes before any model has been selected. Prepare differs from it only by
            // the model selection, and this call throws.
            Assert.Throws<InvalidOperationException>(() => manager.PrepareDocument());

            Prepare();

            var controls = Document.ContentControls.ToList();
            var data = Data(Document);
            Assert.Equal(new[] { "The valve opens.", "It closes again." }, controls.Select(c => c.Range.Text));
            Assert.Equal(new[] { "The valve opens.", "It closes again." }, controls.Select(c => data.GetSegment(c.Tag).SourceText));
            Assert.Equal(new[] { 0, 1 }, controls.Select(c => data.GetSegment(c.Tag).Order));
            Assert.All(controls, c => Assert.Equal(Word.WdColor.wdColorDarkBlue, c.Range.Font.Color));
            Assert.Equal(("en", "de"), (data.SourceLanguage, data.TargetLanguage));
            Assert.True(manager.State.IsReady);
            Assert.Equal(Text, Document.Content.Text);
        }

        [Fact]
        public void SegmentsAreRemovedAndAddedOnlyOutsideOtherSegments()
        {
            Prepare();
            // Offsets 20 to 22 lie inside the second sentence, so the second segment is removed.
            Select(20, 22);
            manager.RemoveSegment();
            Assert.Single(Document.ContentControls);
            Assert.Throws<InvalidOperationException>(() => manager.RemoveSegment());

            // Offsets 2 to 4 lie inside the first segment, and 0 to 33 overlaps it. Both
            // selections are refused, and the one remaining control is left as it is.
            Select(2, 4);
            Assert.Throws<InvalidOperationException>(() => manager.MakeSegment());
            Select(0, 33);
            Assert.Throws<InvalidOperationException>(() => manager.MakeSegment());
            Assert.Single(Document.ContentControls);

            // Offsets 17 to 33 cover exactly the second sentence, which no segment holds any
            // longer. It gets Order 1 from its position. A different model is selected first, yet
            // the document keeps the languages it had when prepared.
            Select(17, 33);
            manager.SelectModel("deen-f1");
            manager.MakeSegment();
            var data = Data(Document);
            Assert.Equal(("en", "de"), (data.SourceLanguage, data.TargetLanguage));
            Assert.Equal(new[] { ("The valve opens.", 0), ("It closes again.", 1) },
                Document.ContentControls.Select(c => (data.GetSegment(c.Tag).SourceText, data.GetSegment(c.Tag).Order)));
            // The data holds two segments, not three, so the segment removed earlier left no entry
            // in it.
            Assert.Equal(2, data.GetSegments(s => true).Count());
        }

        [Fact]
        public void AppliedMachineTranslationsAreApprovedOrDisapproved()
        {
            Prepare();
            var (first, second) = (Document.ContentControls.First(), Document.ContentControls.Last());

            // UpdateTarget and UpdateStage yield the segment to apply. Applying it writes the
            // target into the control, colors it orange and marks it German.
            manager.ApplySegment(Data(Document).GetSegment(first.Tag).UpdateTarget("Das Ventil öffnet.").UpdateStage(Stage.Machine));
            Assert.Equal(("Das Ventil öffnet.", Word.WdColor.wdColorOrange, Word.WdLanguageID.wdGerman), (first.Range.Text, first.Range.Font.Color, first.Range.LanguageID));
            Assert.Equal(Stage.Machine, Data(Document).GetSegment(first.Tag).Stage);

            // The asserts below expect this call to approve the first segment, and the later
            // disapproval to hit the second. Each call comes just after the translation it acts on
            // was applied.
            manager.ApproveMachineTranslation();
            manager.ApplySegment(Data(Document).GetSegment(second.Tag).UpdateTarget("Es schließt wieder.").UpdateStage(Stage.Machine));
            manager.DisapproveMachineTranslation();

            var data = Data(Document);
            Assert.Equal((Stage.Approved, Word.WdColor.wdColorAutomatic), (data.GetSegment(first.Tag).Stage, first.Range.Font.Color));
            Assert.Equal((Stage.Disapproved, Word.WdColor.wdColorRed), (data.GetSegment(second.Tag).Stage, second.Range.Font.Color));
            // Both sentences are replaced, and the space between the controls and the final
            // paragraph mark stay.
            Assert.Equal("Das Ventil öffnet. Es schließt wieder.\r", Document.Content.Text);
        }

        [Fact]
        public void FinalizeKeepsTheTextAndRemovesControlsDataAndRefNo()
        {
            Prepare();
            manager.SetCustomRef("R-1");

            manager.FinalizeDocument();

            Assert.Empty(Document.ContentControls);
            Assert.Empty(Document.CustomXMLParts);
            Assert.Equal(Text, Document.Content.Text);
            Assert.Null(manager.State.DocumentCustomRef);
        }

        [Fact]
        public void AnotherDocumentGetsItsOwnStateAndData()
        {
            Prepare();
            manager.SetCustomRef("R-1");
            var first = Document;

            word.Documents.Add().Content.Text = "A second text.\r";

            Assert.Equal((false, null, null), (manager.State.IsBound, manager.State.DocumentCustomRef, manager.State.Model));
            // The second document is not prepared yet, so setting its reference adds no custom XML
            // part.
            manager.SetCustomRef("R-2");
            Assert.Empty(Document.CustomXMLParts);
            Prepare();
            Assert.Equal(new[] { "A second text." }, Data(Document).GetSegments(s => true).Select(s => s.SourceText));
            // The reference set before this document was prepared is not in its data, while the
            // first document keeps its own two segments and reference.
            Assert.Null(Data(Document).DocumentCustomRef);
            Assert.Equal(2, Data(first).GetSegments(s => true).Count());
            Assert.Equal("R-1", Data(first).DocumentCustomRef);
        }

        [Fact]
        public void ShapesAndFormulasAreSubstitutedByKeysAndPutBack()
        {
            const string picture = "<w:r><w:drawing><wp:inline><wp:docPr id='1' name='Picture 1'/></wp:inline></w:drawing></w:r>";
            const string formula = "<m:oMath><m:r><m:t>E=mc2</m:t></m:r></m:oMath>";
            // The range ends one character before the final paragraph mark. It becomes a paragraph
            // with a picture between two text runs, followed by a paragraph that holds only a
            // formula.
            Document.Range(0, Text.Length - 1).InsertXML("<pkg:package xmlns:pkg='http://schemas.microsoft.com/office/2006/xmlPackage'><pkg:part pkg:name='/word/document.xml'><pkg:xmlData>" +
                "<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main' xmlns:m='http://schemas.openxmlformats.org/officeDocument/2006/math' " +
                "xmlns:wp='http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing'><w:body>" +
                $"<w:p><w:r><w:t xml:space='preserve'>The valve </w:t></w:r>{picture}<w:r><w:t xml:space='preserve'> opens.</w:t></w:r></w:p><w:p>{formula}</w:p>" +
                "</w:body></w:document></pkg:xmlData></pkg:part></pkg:package>");
            var original = Document.Content.WordOpenXML;

            manager.SubstituteInlineShapes();

            var table = InlineShapeUtils.GetSubstitutionTable(new Microsoft.Office.Tools.Word.Document(Document));
            Assert.StartsWith("The valve [:1:] opens.\r[:2:]\r", Document.Content.Text);
            Assert.Empty(Document.Content.InlineShapes);
            // The first row of the table is skipped. Each later row holds a key in its first cell
            // and the object that key replaced in its second: the picture for [:1:], then the
            // formula for [:2:].
            Assert.Equal(new[] { "[:1:]", "[:2:]" }, table.Rows.Skip(1).Select(r => r.Cells[1].Range.Text));
            Assert.Equal((1, 0, 0, 1), (table.Rows[2].Cells[2].Range.InlineShapes.Count, table.Rows[2].Cells[2].Range.OMaths.Count,
                table.Rows[3].Cells[2].Range.InlineShapes.Count, table.Rows[3].Cells[2].Range.OMaths.Count));

            manager.UnsubstituteInlineShapes();

            Assert.Null(InlineShapeUtils.GetSubstitutionTable(new Microsoft.Office.Tools.Word.Document(Document)));
            // Body keeps only element names and text, so attributes are not compared when the
            // restored body is checked against the body before substitution.
            Assert.Equal(Body(original), Body(Document.Content.WordOpenXML));
            Assert.Empty(Document.ContentControls);
        }
    }
}
