/*
 * Keeps a translator popup and a glossary pane following the segment under Word's selection. When
 * the selection moves into another segment's content control, that segment is stored in
 * activeSegment together with a translation context and the glossary entries found in its source.
 * ShowTranslatorPopup and ShowDictionaryTaskPane reuse activeSegment when either view is opened
 * later. The popup is created on first use and writes accepted targets back through ApplySegment.
 * Glossary edits from the pane or the popup go through ChangeDictionary, which saves the data and
 * refreshes both views. Visibility choices are kept in State and passed on with SetState.
 */
using System;
using System.Linq;
using IPTranslator.Client;
using IPTranslator.Client.UI;
using IPTranslator.Client.UI.Views;
using IPTranslator.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Tools;
using NLP.Common.Models;
using Serilog;
using Word = Microsoft.Office.Interop.Word;

namespace IPTranslator
{
    internal partial class DocumentControllerManager
    {
        /// <summary>
        /// Starts as the Empty value, so activeSegment.Segment can be read without first testing
        /// activeSegment for null.
        /// </summary>
        private ActiveSegmentEventArgs activeSegment = ActiveSegmentEventArgs.Empty;
        /// <summary>
        /// Replaced only when the document's data object changes; otherwise the same context object
        /// is kept and built again on each segment change.
        /// </summary>
        private TranslatorContext translatorContext;
        private TranslatorPopup popup;
        private CustomTaskPane dictionaryTaskPane;

        /// <summary>
        /// Null until ShowDictionaryTaskPane first creates the pane.
        /// </summary>
        private GlossaryPane GlossaryPane => (GlossaryPane)dictionaryTaskPane?.Control;

        /// <summary>A selection inside a segment makes it the active segment of the popup and the glossary pane.</summary>
        private void Application_WindowSelectionChange(Word.Selection selection)
        {
            try
            {
                // Does nothing outside translation mode, before the document has data, or while no
                // model is chosen.
                if (!State.IsTranslationMode || root == null || State.Model == null)
                {
                    return;
                }

                var segment = root.GetSegment(selection.Range.ParentContentControl?.Tag);
                // Stops when the selection's content control tag matches no segment, or when the
                // selection is still inside the active segment, so moving within one segment
                // rebuilds nothing.
                if (segment == null || segment.SegId == activeSegment.Segment?.SegId)
                {
                    return;
                }

                if (translatorContext?.IPTranslatorRoot != root)
                {
                    translatorContext = new TranslatorContext(root);
                }
                translatorContext.Build();
                var options = ServiceProvider.GetRequiredService<TranslatorOptions>();
                // Each token limit comes from the model, or from the MaxContextSize option when
                // the model leaves it unset; both limits fall back to the same option.
                var context = translatorContext.GetContext(segment.SegId, State.Model.MaxTokens ?? options.MaxContextSize, State.Model.MaxContexTokens ?? options.MaxContextSize);
                activeSegment = new ActiveSegmentEventArgs(GetDocumentRef(), segment, State.Model, context, root.GetDictionaryFinder().FindInSourceText(segment.SourceText).ToList());

                if (State.IsTranslatorPopupEnabled)
                {
                    // The returned task is discarded, so the selection event returns at once while
                    // the popup loads the segment.
                    _ = GetPopup().SetSegment(activeSegment, Owner);
                }
                // Passes true for a new segment; ChangeDictionary passes false when only the
                // glossary changed.
                GlossaryPane?.SetEntries(activeSegment.ActiveDictionary, true);
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so a failure here does not propagate out of Word's
                // selection event.
                Log.Error(ex, "Failed to activate the segment at the selection.");
            }
        }

        public void ShowTranslatorPopup(bool show)
        {
            State.IsTranslatorPopupEnabled = show;
            if (!show)
            {
                // The popup may never have been created; hiding it keeps the instance for reuse.
                popup?.Hide();
            }
            else if (activeSegment.Segment != null)
            {
                // Reopening shows the last active segment. If there is none yet, the popup appears
                // at the next selection change.
                _ = GetPopup().SetSegment(activeSegment, Owner);
            }
            SetState(State);
        }

        public void ShowDictionaryTaskPane(bool show)
        {
            if (dictionaryTaskPane == null)
            {
                // Created once and reused; the pane's add, change and remove events go to this
                // class's handlers.
                dictionaryTaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(new GlossaryPane(Entry_Added, Entry_Changed, Entry_Removed), "Glossary");
                dictionaryTaskPane.Width = 320;
                // Keeps State in step when the user closes the pane from its own title bar. The
                // comparison skips SetState when the change came from this method, since State is
                // updated before Visible below.
                dictionaryTaskPane.VisibleChanged += (s, e) =>
                {
                    if (State.IsDictionaryTaskPaneVisible != dictionaryTaskPane.Visible)
                    {
                        State.IsDictionaryTaskPaneVisible = dictionaryTaskPane.Visible;
                        SetState(State);
                    }
                };
            }

            State.IsDictionaryTaskPaneVisible = show;
            dictionaryTaskPane.Visible = show;
            // Runs when hiding too, filling the pane from the last active segment.
            GlossaryPane.SetEntries(activeSegment.ActiveDictionary, true);
            SetState(State);
        }

        private TranslatorPopup GetPopup()
        {
            // Created lazily and then kept. Its Apply goes to ApplySegment and its glossary
            // additions go to Entry_Added.
            return popup ??= new TranslatorPopup(ServiceProvider.GetRequiredService<ITranslatorClientFactory>(), ServiceProvider.GetRequiredService<TranslatorOptions>(), ApplySegment, Entry_Added);
        }

        /// <summary>Writes the popup's segment into the document and the data.</summary>
        internal Segment ApplySegment(Segment segment)
        {
            // The control is looked up when the target is applied, so a segment whose control was
            // deleted after it became active throws here.
            var cc = SegmentControls().FirstOrDefault(c => c.Tag == segment.SegId) ?? throw new InvalidOperationException("The segment is no longer in the document.");
            WriteTarget(cc, segment);
            SaveRoot();
            // Returns the stored segment after WriteTarget's update, so the popup continues from
            // the saved version.
            return root.GetSegment(segment.SegId);
        }

        private void Entry_Added(object sender, DictionaryEntryEventArgs e) => ChangeDictionary(d => d.AddEntry(e.Entry));

        private void Entry_Changed(object sender, DictionaryEntryEventArgs e) => ChangeDictionary(d => d.UpdateEntry(e.Entry));

        private void Entry_Removed(object sender, DictionaryEntryEventArgs e) => ChangeDictionary(d => d.RemoveEntry(e.Entry));

        /// <summary>Changes the document's glossary, saves it and hands the active segment's new glossary to the pane and the popup.</summary>
        private void ChangeDictionary(Action<Dictionary> change)
        {
            // The glossary is changed and saved even when no segment is active; only the refresh
            // below needs one.
            change(Root.Dictionary);
            SaveRoot();
            if (activeSegment.Segment == null)
            {
                return;
            }

            // The active segment's entries are searched again in its source text, so an added or
            // removed term shows up at once.
            var args = new ActiveSegmentDictionaryEventArgs(activeSegment.Segment.SegId, root.GetDictionaryFinder().FindInSourceText(activeSegment.Segment.SourceText).ToList());
            GlossaryPane?.SetEntries(args.ActiveDictionary, false);
            popup?.SetSegmentDictionary(args);
        }
    }
}
