using System;
using System.Linq;
using IPTranslator.Client;
using IPTranslator.Client.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Tools.Word;
using NLP.Common.Models;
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
            manager.SetTranslationMode(true).GetAwaiter().GetResult();
        }

        private Word.Document Document => word.ActiveDocument;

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
            Select(20, 22);
            manager.RemoveSegment();
            Assert.Single(Document.ContentControls);
            Assert.Throws<InvalidOperationException>(() => manager.RemoveSegment());

            Select(2, 4);
            Assert.Throws<InvalidOperationException>(() => manager.MakeSegment());
            Select(0, 33);
            Assert.Throws<InvalidOperationException>(() => manager.MakeSegment());
            Assert.Single(Document.ContentControls);

            Select(17, 33);
            manager.MakeSegment();
            var data = Data(Document);
            Assert.Equal(new[] { ("The valve opens.", 0), ("It closes again.", 1) },
                Document.ContentControls.Select(c => (data.GetSegment(c.Tag).SourceText, data.GetSegment(c.Tag).Order)));
            Assert.Equal(2, data.GetSegments(s => true).Count());
        }

        [Fact]
        public void AppliedMachineTranslationsAreApprovedOrDisapproved()
        {
            Prepare();
            var (first, second) = (Document.ContentControls.First(), Document.ContentControls.Last());

            manager.ApplySegment(Data(Document).GetSegment(first.Tag).UpdateTarget("Das Ventil öffnet.").UpdateStage(Stage.Machine));
            Assert.Equal(("Das Ventil öffnet.", Word.WdColor.wdColorOrange, Word.WdLanguageID.wdGerman), (first.Range.Text, first.Range.Font.Color, first.Range.LanguageID));
            Assert.Equal(Stage.Machine, Data(Document).GetSegment(first.Tag).Stage);

            manager.ApproveMachineTranslation();
            manager.ApplySegment(Data(Document).GetSegment(second.Tag).UpdateTarget("Es schließt wieder.").UpdateStage(Stage.Machine));
            manager.DisapproveMachineTranslation();

            var data = Data(Document);
            Assert.Equal((Stage.Approved, Word.WdColor.wdColorAutomatic), (data.GetSegment(first.Tag).Stage, first.Range.Font.Color));
            Assert.Equal((Stage.Disapproved, Word.WdColor.wdColorRed), (data.GetSegment(second.Tag).Stage, second.Range.Font.Color));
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
            manager.SetCustomRef("R-2");
            Assert.Empty(Document.CustomXMLParts);
            Prepare();
            Assert.Equal(new[] { "A second text." }, Data(Document).GetSegments(s => true).Select(s => s.SourceText));
            Assert.Null(Data(Document).DocumentCustomRef);
            Assert.Equal(2, Data(first).GetSegments(s => true).Count());
            Assert.Equal("R-1", Data(first).DocumentCustomRef);
        }
    }
}
