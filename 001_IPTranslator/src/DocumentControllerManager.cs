/*
 * Runs translation work on Word's active document. The ribbon calls the public methods, which keep
 * the translation data in `root`, write it to a custom XML part and show `State` on the ribbon.
 * Turning translation mode on pings the translator service for its models and loads the document's
 * data. PrepareDocument and MakeSegment wrap text in content controls tagged with new segment ids.
 * ReadSegments records their text and paragraph id, UpdateOrder renumbers them and SaveRoot writes
 * the data back, in that order. EnsureRoot and RebuildAlignments throw when no model is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using IPTranslator.Client;
using IPTranslator.Contracts;
using IPTranslator.Utils;
using Microsoft.Extensions.DependencyInjection;
using NLP.Common.Models;
using NLP.Common.OpenXml;
using Serilog;
using Actions = IPTranslator.Contracts.Actions;
using Office = Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace IPTranslator
{
    /// <summary>
    /// Carries out the ribbon's actions on the active document: its translation data (IPTranslatorRoot, kept in the
    /// document as a custom XML part) and its segments (content controls tagged with their segment ids).
    /// </summary>
    internal partial class DocumentControllerManager
    {
        public Word.Application Application { get; }
        public IServiceProvider ServiceProvider { get; }
        /// <summary>
        /// Starts as Empty, so translation mode is off until SetTranslationMode(true) succeeds.
        /// Several methods change this object in place and then pass it to SetState only to refresh
        /// the ribbon.
        /// </summary>
        public DocumentState State { get; private set; } = DocumentState.Empty;

        /// <summary>
        /// Null while translation mode is off or the document has no data part. SegmentControls
        /// then finds no segments.
        /// </summary>
        private IPTranslatorRoot root;

        public DocumentControllerManager(Word.Application application, IServiceProvider serviceProvider)
        {
            Application = application;
            ServiceProvider = serviceProvider;
            Application.WindowSelectionChange += Application_WindowSelectionChange;
            Application.DocumentChange += Application_DocumentChange;
        }

        /// <summary>
        /// Read again on each use, so after a document switch every method works on the newly
        /// active document.
        /// </summary>
        private Word.Document Document => Application.ActiveDocument;

        private ITranslatorClient CreateClient() => ServiceProvider.GetRequiredService<ITranslatorClientFactory>().Create();

        private void SetState(DocumentState state)
        {
            State = state;
            // The ribbon may not exist yet; the state is still kept.
            Globals.Ribbons.TranslatorRibbon?.Set(state);
        }

        public async Task SetTranslationMode(bool on)
        {
            if (!on)
            {
                root = null;
                activeSegment = ActiveSegmentEventArgs.Empty;
                popup?.Hide();
                SetState(DocumentState.Empty);
                return;
            }

            // A new client is made for each call. If the ping throws, nothing is loaded and the
            // state stays as it was.
            var ping = await CreateClient().Ping(new Actions.Ping.Request());
            LoadDocument(ping.AvailableModels);
        }

        /// <summary>Another document became the active one: in translation mode, its own data and state, and no active segment.</summary>
        private void Application_DocumentChange()
        {
            try
            {
                if (State.IsTranslationMode)
                {
                    activeSegment = ActiveSegmentEventArgs.Empty;
                    LoadDocument(State.AvailableModels);
                }
            }
            catch (Exception ex)
            {
                // Logged rather than thrown, so a failure never leaves Word's event handler.
                Log.Error(ex, "Failed to load the translation data of the active document.");
            }
        }

        private void LoadDocument(List<ModelInfo> models)
        {
            root = LoadRoot(Document);
            var state = DocumentState.Default;
            state.AvailableModels = models;
            state.IsBound = root != null;
            // The model is found by the stored language pair, not by name. With no matching model,
            // Model stays null and EnsureRoot will refuse to run.
            state.Model = root == null ? null : models.FirstOrDefault(m => m.SourceLanguage == root.SourceLanguage && m.TargetLanguage == root.TargetLanguage);
            state.DocumentCustomRef = root?.DocumentCustomRef;
            SetState(state);
        }

        public void SelectModel(string name)
        {
            // An unknown name sets Model to null.
            State.Model = State.AvailableModels.FirstOrDefault(m => m.Name == name);
            SetState(State);
        }

        public void PrepareDocument()
        {
            var data = EnsureRoot();
            var segmenter = data.GetSourceSegmenter();
            using (RevisionsUtils.Off(Document))
            {
                // The paragraph list is taken once, before any control is added. Paragraphs that
                // already hold a content control are left alone, so running this again only
                // segments new paragraphs.
                foreach (var par in Document.Paragraphs.Cast<Word.Paragraph>().ToList())
                {
                    if (par.Range.ContentControls.Count > 0)
                    {
                        continue;
                    }

                    // sentence spans, wrapped from the last so that the earlier positions stay
                    var spans = new List<(int start, int end)>();
                    var start = par.Range.Start;
                    foreach (var sentence in segmenter.Segment(par.Range.Text.TrimEnd('\r')).ToList())
                    {
                        if (!string.IsNullOrWhiteSpace(sentence))
                        {
                            var lead = sentence.Length - sentence.TrimStart().Length;
                            // Positions add up the sentences' lengths, so the segmenter's pieces
                            // must cover the text in order. For a paragraph at 10 with pieces "Hi.
                            // " and "Go.", the spans are (10,13) and then (14,17), leaving out the
                            // blank after the first sentence.
                            spans.Add((start + lead, start + sentence.TrimEnd().Length));
                        }
                        start += sentence.Length;
                    }
                    foreach (var (from, to) in Enumerable.Reverse(spans))
                    {
                        Document.Range(from, to).ContentControls.Add(Word.WdContentControlType.wdContentControlRichText).Tag = NewSegId();
                    }

                    // par.Range is asked for again so the range includes the new controls. Each
                    // paragraph gets a fresh paragraph id.
                    ReadSegments(par.Range, Guid.NewGuid().ToString("N"));
                }
            }
            UpdateOrder();
            SaveRoot();
            State.IsBound = true;
            SetState(State);
        }

        public void FinalizeDocument()
        {
            // The list is taken before `root` is cleared, since SegmentControls finds nothing once
            // `root` is null. Deleting with false keeps the text and removes only the control.
            foreach (var cc in SegmentControls())
            {
                cc.Range.Font.Color = Word.WdColor.wdColorAutomatic;
                cc.Delete(false);
            }
            FindDataPart(Document)?.Delete();
            root = null;
            State.IsBound = false;
            State.DocumentCustomRef = null;
            SetState(State);
        }

        public void MakeSegment()
        {
            var selection = Application.Selection.Range;
            if (selection.ParentContentControl != null || selection.ContentControls.Count > 0 || string.IsNullOrWhiteSpace(selection.Text))
            {
                throw new InvalidOperationException("Select text outside of the segments.");
            }

            var data = EnsureRoot();
            var cc = selection.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText);
            cc.Tag = NewSegId();
            // The new control's tag is not in the data yet, so it yields null and is skipped. The
            // paragraph id comes from a segment already in the paragraph, if any.
            var parId = selection.Paragraphs.First.Range.ContentControls.Cast<Word.ContentControl>().Select(c => data.GetSegment(c.Tag)?.ParId).FirstOrDefault(p => p != null);
            ReadSegments(selection.Paragraphs.First.Range, parId ?? Guid.NewGuid().ToString("N"));
            UpdateOrder();
            SaveRoot();
            State.IsBound = true;
            SetState(State);
        }

        public void RemoveSegment()
        {
            var cc = Application.Selection.Range.ParentContentControl;
            if (cc == null || root?.GetSegment(cc.Tag) == null)
            {
                throw new InvalidOperationException("The selection is not inside a segment.");
            }

            // The data entry is removed before the control, and UpdateOrder then closes the gap in
            // the numbering.
            root.RemoveSegment(cc.Tag);
            cc.Range.Font.Color = Word.WdColor.wdColorAutomatic;
            cc.Delete(false);
            UpdateOrder();
            SaveRoot();
        }

        public void ApproveMachineTranslation()
        {
            SetMachineTranslationStage(Stage.Approved);
        }

        public void DisapproveMachineTranslation()
        {
            SetMachineTranslationStage(Stage.Disapproved);
        }

        private void SetMachineTranslationStage(Stage stage)
        {
            foreach (var cc in SegmentControls())
            {
                var segment = root.GetSegment(cc.Tag);
                // Only segments still at the Machine stage change. Human or already-reviewed
                // segments keep their stage and colour.
                if (segment.Stage == Stage.Machine)
                {
                    root.UpdateSegment(segment.UpdateStage(stage));
                    cc.Range.Font.Color = GetColor(stage);
                }
            }
            SaveRoot();
        }

        public void SetCustomRef(string customRef)
        {
            if (root == null)
            {
                return;
            }

            // The ribbon is not refreshed here.
            root.DocumentCustomRef = customRef;
            State.DocumentCustomRef = customRef;
            SaveRoot();
        }

        public void SubstituteInlineShapes()
        {
            var count = InlineShapeUtils.Substitute(Globals.Factory.GetVstoObject(Document));
            Log.Information("Substituted {@Count} inline shapes and formulas.", count);
        }

        public void UnsubstituteInlineShapes()
        {
            InlineShapeUtils.Unsubstitute(Globals.Factory.GetVstoObject(Document));
        }

        public void RebuildAlignments()
        {
            // All Word and data reads happen here, on the calling thread, before the background
            // loop starts.
            var data = root ?? throw new InvalidOperationException("The document is not prepared.");
            var model = State.Model ?? throw new InvalidOperationException("Select a model first.");
            var client = CreateClient();
            var documentRef = GetDocumentRef();
            var finder = data.GetDictionaryFinder();

            // Because the loop runs in Task.Run, its awaits do not resume on the calling thread,
            // which GetResult blocks until every segment is aligned. An error from any call is
            // thrown here, and SaveRoot is then skipped.
            Task.Run(async () =>
            {
                foreach (var segment in data.GetSegments(s => s.HasTranslation && !s.FromTranslationMemory))
                {
                    // Only glossary entries that occur in this segment's source text are sent,
                    // each once.
                    var options = new AlignOptions { Dictionary = finder.FindInSourceText(segment.SourceText).Select(a => a.Entry).Distinct().ToList() };
                    var alignment = await client.Align(documentRef, segment.SourceText, segment.TargetText, model.Name, model.SourceLanguage, model.TargetLanguage, options);
                    data.UpdateSegment(segment.UpdateTranslation(alignment.TargetText, alignment.SourceRanges.Cast<TextRange>().ToList(),
                        alignment.TargetRanges.Cast<TextRange>().ToList(), alignment.QuantizedAlignmentScore.ToArray(), null));
                }
            }).GetAwaiter().GetResult();
            SaveRoot();
        }

        private DocumentRef GetDocumentRef()
        {
            return new DocumentRef(root.DocumentId, Document.Name, root.DocumentCustomRef, root.DocumentCreated);
        }

        private Word.WdColor GetColor(Stage stage)
        {
            switch (stage)
            {
                case Stage.None: return State.UntranslatedColor;
                case Stage.Machine: return State.MachineTranslationColor;
                case Stage.Disapproved: return State.DisapprovedColor;
                // Approved, Human and any other stage show in the document's own colour.
                default: return Word.WdColor.wdColorAutomatic;
            }
        }

        private static string NewSegId() => Guid.NewGuid().ToString("N");

        /// <summary>The document's translation data, made with the chosen model's languages if there is none yet.</summary>
        private IPTranslatorRoot EnsureRoot()
        {
            // The model is required even when data already exists. Its languages are used only
            // when the document has no data part.
            var model = State.Model ?? throw new InvalidOperationException("Select a model first.");
            root ??= LoadRoot(Document) ?? new IPTranslatorRoot { SourceLanguage = model.SourceLanguage, TargetLanguage = model.TargetLanguage };
            return root;
        }

        /// <summary>Stores the text and formatting of the segments in a paragraph as Word holds them, untranslated ones coloured.</summary>
        private void ReadSegments(Word.Range paragraph, string parId)
        {
            foreach (var (tag, text, ranges, lang) in new OpenXmlDocument(paragraph.WordOpenXML).GetContentControlData(true))
            {
                var segment = root.EnsureSegment(tag, text, ranges);
                // Keeps the segment's order and sets only its paragraph id. New segments are
                // numbered later by UpdateOrder.
                root.UpdateSegment(segment.UpdateMeta(parId, segment.Order));
            }
            foreach (Word.ContentControl cc in paragraph.ContentControls)
            {
                // Segments with no translation yet are coloured; the others keep their colour.
                if (root.GetSegment(cc.Tag)?.Stage == Stage.None)
                {
                    cc.Range.Font.Color = State.UntranslatedColor;
                }
            }
        }

        /// <summary>The segments are numbered in the order of their content controls in the document.</summary>
        private void UpdateOrder()
        {
            // Numbers follow the controls' positions: three segments in the document get 0, 1 and
            // 2. This must run after controls are added or removed.
            var order = 0;
            foreach (var cc in SegmentControls())
            {
                var segment = root.GetSegment(cc.Tag);
                root.UpdateSegment(segment.UpdateMeta(segment.ParId, order++));
            }
        }

        private List<Word.ContentControl> SegmentControls()
        {
            // Content controls whose tag is not a segment of the data are ignored. The list is a
            // snapshot, so callers may delete controls while looping over it.
            return Document.ContentControls.Cast<Word.ContentControl>().Where(cc => root?.GetSegment(cc.Tag) != null).ToList();
        }

        private static Office.CustomXMLPart FindDataPart(Word.Document document)
        {
            return document.CustomXMLParts.Cast<Office.CustomXMLPart>()
                .FirstOrDefault(p => XDocument.Parse(p.XML).Root?.Name.LocalName == IPTranslatorRoot.IPTranslatorRootElementName);
        }

        private static IPTranslatorRoot LoadRoot(Word.Document document)
        {
            var part = FindDataPart(document);
            if (part == null)
            {
                return null;
            }

            var data = IPTranslatorRootSerializer.Parse(part.XML);
            // Loads the translation memories the data refers to, called with false.
            data.LoadTranslationMemories(false);
            return data;
        }

        private void SaveRoot()
        {
            // The old part is deleted before the new one is added, so the document keeps only one
            // data part, replaced as a whole on each save.
            FindDataPart(Document)?.Delete();
            Document.CustomXMLParts.Add(IPTranslatorRootSerializer.ToString(root));
        }
    }
}
