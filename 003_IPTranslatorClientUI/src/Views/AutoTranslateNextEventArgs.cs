/*
 * Event arguments that request auto-translation of the next segment. Args left as created mean
 * stop, because Done starts true. Otherwise a handler calls SetNextSegment to pass the segment,
 * its document, model, context and dictionary, along with progress counts. The start segment and
 * stage filter come from GotoNextEventArgs.
 */
using IPTranslator.Contracts;
using NLP.Common.Dictionaries;
using NLP.Common.Models;
using System.Collections.Generic;

namespace IPTranslator.Client.UI.Views
{
    public class AutoTranslateNextEventArgs : GotoNextEventArgs
    {
        public int Current { get; private set; }
        public int Total { get; private set; }

        public DocumentRef DocumentRef { get; private set; }

        public Segment Segment { get; private set; }

        public ModelInfo? Model { get; private set; }

        public SegmentContext Context { get; private set; }
        public IReadOnlyList<DictionaryEntry> Dictionary { get; private set; }

        /// <summary>
        /// Should we stop after this?
        /// </summary>
        public bool Done { get; private set; } = true;

        /// <summary>
        /// Indicate that there is no more segment to translate.
        /// </summary>
        public AutoTranslateNextEventArgs(string? startSegId = null, Stage? stageBelow = null) : base(startSegId, stageBelow) { }

        /// <summary>
        /// Trigger the auto-translation
        /// </summary>
        public void SetNextSegment(int current, int total, DocumentRef documentRef, Segment segment, ModelInfo? model, SegmentContext context, IReadOnlyList<DictionaryEntry>? dictionary  = null)
        {
            Current = current;
            Total = total;
            DocumentRef = documentRef;
            Segment = segment;
            Model = model;
            // A null context becomes an empty SegmentContext, so Context is never null after this
            // call; Dictionary may stay null.
            Context = context ?? new SegmentContext();
            Dictionary = dictionary;
            // Only this call clears Done; args never given a segment keep Done true.
            Done = false;
        }
    }
}
