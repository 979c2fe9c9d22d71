/*
 * Assembles translation context for one segment of an IPTranslatorRoot. Build snapshots the
 * segment order and a hash of all source text, and rebuilds a SupportGraph only when either has
 * changed. GetContext then splits a token budget between preceding translated segments (GetPast)
 * and graph-selected support segments (GetSupport), adds a few following source segments
 * (GetFuture), and drops support pairs that repeat a past pair. GetPast and GetFuture use a
 * segment's Order as an index into the snapshot taken by Build, so Build has to run before context
 * is useful. Exceptions in the graph build and in the per-segment loops are logged through Serilog
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NLP.Common.Text;
using Serilog;

namespace NLP.Common.Models
{
    public class TranslatorContext
    {
        /// <summary>
        /// Build and Reset take this lock while they replace orderedSegIds, sourceHash and
        /// supportGraph.
        /// </summary>
        private readonly object syncRoot = new object();
        private Options options;
        /// <summary>
        /// Segment IDs sorted by Order as of the last rebuild; position i is read as the segment
        /// whose Order is i.
        /// </summary>
        private List<string> orderedSegIds = new List<string>();

        public IPTranslatorRoot IPTranslatorRoot { get; }
        /// <summary>
        /// Null until the first rebuild and again after Reset; GetSupport returns 0 while it is
        /// null.
        /// </summary>
        private SupportGraph supportGraph;
        /// <summary>
        /// MD5 of all source texts joined in order, used only to detect that source text changed
        /// between Build calls.
        /// </summary>
        private byte[] sourceHash;
        public string SourceLanguage { get; }

        /// <summary>
        /// With build set to true the snapshot and graph are made at once; otherwise Build has to
        /// be called before context is requested.
        /// </summary>
        public TranslatorContext(IPTranslatorRoot ipTranslatorRoot, bool build = false)
        {
            IPTranslatorRoot = ipTranslatorRoot;
            SourceLanguage = ipTranslatorRoot.SourceLanguage;
            options = new Options();

            if (build)
            {
                Build();
            }
        }

        public void Build()
        {
            lock (syncRoot)
            {
                try
                {
                    bool changed = false;

                    // A reorder, insertion or removal of segments changes this ID list even when
                    // every text stays the same.
                    var newSegIds = IPTranslatorRoot.Segments.OrderBy(s => s.Order).Select(s => s.SegId).ToList();
                    if (!newSegIds.SequenceEqual(orderedSegIds))
                    {
                        changed = true;
                    }

                    var sourceAll = IPTranslatorRoot.Segments.OrderBy(s => s.Order).Select(s => s.SourceText ?? "");
                    // The separator keeps moved text visible: segments "ab","c" join to "ab|||c"
                    // and "a","bc" join to "a|||bc", so the hashes differ; a null source counts as
                    // empty.
                    var sourceString = string.Join("|||", sourceAll);
                    var sourceBytes = Encoding.UTF8.GetBytes(sourceString);
                    var sourceHashNew = MD5.Create().ComputeHash(sourceBytes);
                    // A null sourceHash means no rebuild has succeeded yet, which forces the first
                    // one.
                    if (sourceHash == null || !sourceHash.SequenceEqual(sourceHashNew))
                    {
                        changed = true;
                    }

                    if (changed)
                    { 
                        // The new IDs and hash are stored only after BuildSupportGraph returns, so
                        // if it throws the old snapshot is kept and the next Build tries again.
                        BuildSupportGraph();
                        orderedSegIds = newSegIds;
                        sourceHash = sourceHashNew;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to build support graph.");
                }
            }
        }

        /// <summary>
        /// Forgets the ordered IDs and the graph but keeps sourceHash, so the next Build detects
        /// the change through the ID comparison whenever segments exist.
        /// </summary>
        public void Reset()
        {
            lock (syncRoot)
            {
                orderedSegIds.Clear();
                supportGraph = null;
            }
        }

        /// <summary>
        /// maxCount is the whole token budget including the segment itself; maxContextCount caps
        /// the part given to context.
        /// </summary>
        public SegmentContext GetContext(string segId, int maxCount, int maxContextCount)
        {
            var segment = IPTranslatorRoot.GetSegment(segId);
            var sourceText = segment.SourceText;
            var targetText = segment.Stage == Stage.None ? "" : segment.TargetText; // Target content is not necessarily garbage: could be in progress or admin will be forced to accept.

            // The segment's own size is the larger of its source and target estimates; an
            // untranslated segment effectively counts its source only.
            var estimatedLength = Math.Max(WordsMinimal.EstimateTokens(sourceText), WordsMinimal.EstimateTokens(targetText));

            var sourcePast = new List<string>();
            var targetPast = new List<string>();

            var sourceSupport = new List<string>();
            var targetSupport = new List<string>();
            
            var sourceFuture = new List<string>();

            // Example: maxCount 1000, own estimate 100, maxContextCount 600 gives min(900, 600) =
            // 600; past gets 2*600/3 = 400 and support gets 600 minus what past actually used, so
            // unused past budget passes to support.
            maxCount = Math.Min(maxCount - estimatedLength, maxContextCount);

            var actualCountPast = GetPast(segId, (2 * maxCount) / 3, sourcePast, targetPast);
            GetSupport(segId, maxCount - actualCountPast, sourceSupport, targetSupport);
            // Future text is not budgeted; only Options.MaxFutureSegs bounds it, and its token
            // total is discarded.
            GetFuture(segId,  sourceFuture);

            // Don't have duplicates
            var pastContextZipped = sourcePast.Zip(targetPast, (a, b) => (source: a, target: b)).ToList();
            // Pairs are compared after trimming, so a support pair that differs from a past pair
            // only in its joiner newlines is removed; past entries are always kept.
            var pastHash = new HashSet<(string source, string target)>(pastContextZipped.Select(s => (source: s.source.Trim(), target: s.target.Trim())));
            var supportContextZipped = sourceSupport.Zip(targetSupport, (a, b) => (source: a, target: b)).ToList();
            supportContextZipped.RemoveAll(s => pastHash.Contains((source: s.source.Trim(), target: s.target.Trim())));

            return new SegmentContext(
                supportContextZipped.Select(c => c.source).ToList(),
                supportContextZipped.Select(c => c.target).ToList(),
                pastContextZipped.Select(c => c.source).ToList(),
                pastContextZipped.Select(c => c.target).ToList(),
                sourceFuture);
        }

        /// <summary>
        /// Walks backward from the segment, collecting translated neighbours until a stop
        /// condition, and returns the estimated tokens added; the lists end up in document order.
        /// </summary>
        public int GetPast(string segId, int maxCount, List<string> sourcePast, List<string> targetPast)
        {
            if (maxCount < 1)
            {
                return 0;
            }

            var segment = IPTranslatorRoot.GetSegment(segId);
            var segmentParId = segment.ParId;

            // Starts with 0 so the sum is 0 when nothing is added.
            var lengths = new List<int> { 0 };

            // The first joiner is decided against the target segment's own paragraph.
            var prevParId = segmentParId;
            for (var i = segment.Order - 1; i >= 0; i--) // Segments are order from 0 ... i ... n
            {
                try
                {
                    var otherSegId = orderedSegIds[i];
                    var otherSeg = IPTranslatorRoot.GetSegment(otherSegId);
                    var otherParId = otherSeg.ParId;

                    // Untranslated segments are assumed to be garbage
                    if (otherSeg.Stage == Stage.None)
                    {
                        break;
                    }
                    
                    var otherSourceText = otherSeg.SourceText;
                    var otherTargetText = otherSeg.TargetText;

                    var otherSourceEstimatedLength = WordsMinimal.EstimateTokens(otherSourceText);
                    var otherTargetEstimatedLength = WordsMinimal.EstimateTokens(otherTargetText);

                    // Completed segments could be completely blank (usually last segment)
                    if (otherSourceEstimatedLength == 0 && otherTargetEstimatedLength == 0)
                    {
                        // Blank segments are passed over without ending the walk and add nothing
                        // to the budget.
                        continue;
                    }

                    // Partial garbage might occur (non-space-delimited languages are affected more likely)
                    if (otherSourceEstimatedLength == 0 || otherTargetEstimatedLength == 0)
                    {
                        break;
                    }
                    
                    // Consecutive segments with no lowercase characters are typically chapter heading (normal rules of punctuation don't apply - safer to break here)
                    if (otherSourceText.All(c => Char.IsUpper(c) || Char.IsWhiteSpace(c)) ||
                        otherTargetText.All(c => Char.IsUpper(c) || Char.IsWhiteSpace(c)))
                    {
                        break;
                    }

                    // The candidate is counted first and removed again if it overflows, so the
                    // returned sum never exceeds maxCount; with maxCount 400 and 390 already used,
                    // a 20-token segment ends the walk.
                    var estimatedLength = Math.Max(otherSourceEstimatedLength, otherTargetEstimatedLength); 
                    lengths.Add(estimatedLength);

                    var totalAdded = lengths.Sum();
                    if (totalAdded > maxCount)
                    {
                        lengths.RemoveAt(lengths.Count - 1);
                        break;
                    }

                    var softJoiner = prevParId == otherParId ? "\n" : "\n\n"; // Paragraph boundaries will use more explicit format publicly
                    sourcePast.Add(otherSourceText.Trim() + softJoiner);
                    targetPast.Add(otherTargetText.Trim() + softJoiner);
                    prevParId = otherParId;

                    // The cap depends on the segment just added: 10 by default while still in the
                    // target's paragraph, 5 once outside it, compared with all past entries
                    // gathered so far.
                    int maxPastSegsInThisParagraph = segmentParId == otherParId ? options.MaxPastSegsInPar : options.MaxPastSegsOutOfPar;
                    if (sourcePast.Count >= maxPastSegsInThisParagraph)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one neighbour is logged and the walk moves on to the next
                    // earlier segment.
                    Log.Error(ex, "Failed to add past segment for segment with id {@SegId}.", segId);
                }
            }

            // Entries were gathered nearest-first, so reversing restores document order.
            sourcePast.Reverse();
            targetPast.Reverse();

            return lengths.Sum();
        }

        /// <summary>
        /// Asks the support graph for related segments through a scoring callback, then adds them
        /// in the returned order until the budget is used; returns the estimated tokens added.
        /// </summary>
        public int GetSupport(string segId, int maxCount, List<string> sourceSupport, List<string> targetSupport)
        {
            if (maxCount < 1 || supportGraph == null)
            {
                return 0;
            }

            List<string> support;

            try
            {
                var segParId = IPTranslatorRoot.GetSegment(segId).ParId;
                // The callback scores one candidate ID: 0 for the segment itself, for a stage
                // without confidence, for a side with no tokens or a side of only uppercase and
                // whitespace, otherwise the stage confidence.
                support = supportGraph.GetSupport(segId, supId =>
                {
                    if (segId == supId)
                    {
                        return 0;
                    }

                    var otherSeg = IPTranslatorRoot.GetSegment(supId);

                    var confidence = GetConfidence(otherSeg.Stage);
                    if (confidence <= 0)
                    {
                        return 0;
                    }

                    var otherSourceText = otherSeg.SourceText;
                    var otherTargetText = otherSeg.TargetText;

                    var otherSourceEstimatedLength = WordsMinimal.EstimateTokens(otherSourceText);
                    var otherTargetEstimatedLength = WordsMinimal.EstimateTokens(otherTargetText);

                    // Partial garbage might occur (non-space-delimited languages are affected more likely)
                    if (otherSourceEstimatedLength == 0 || otherTargetEstimatedLength == 0)
                    {
                        return 0;
                    }

                    // Consecutive segments with no lowercase characters are typically chapter heading (normal rules of punctuation don't apply - safer to break here)
                    if (otherSourceText.All(c => Char.IsUpper(c) || Char.IsWhiteSpace(c)) ||
                        otherTargetText.All(c => Char.IsUpper(c) || Char.IsWhiteSpace(c)))
                    {
                        return 0;
                    }

                    return confidence;
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get support for segment with id {@SegId}.", segId);
                // A failed graph lookup adds nothing and reports 0 tokens.
                return 0;
            }

            // The first support entry is compared with an empty paragraph ID, so it normally gets
            // the paragraph-break joiner.
            var prevParId = "";
            var lengths = new List<int> { 0 };
            // Unlike GetPast there is no count cap and no stage check here; the callback is the
            // only filter before the budget.
            foreach (var supportSegId in support)
            {
                try
                {
                    var otherSeg = IPTranslatorRoot.GetSegment(supportSegId);
                    
                    var otherSourceText = otherSeg.SourceText;
                    var otherTargetText = otherSeg.TargetText;

                    var otherSourceEstimatedLength = WordsMinimal.EstimateTokens(otherSourceText);
                    var otherTargetEstimatedLength = WordsMinimal.EstimateTokens(otherTargetText);
                    
                    var estimatedLength = Math.Max(otherSourceEstimatedLength, otherTargetEstimatedLength);
                    lengths.Add(estimatedLength);

                    var totalAdded = lengths.Sum();
                    if (totalAdded > maxCount)
                    {
                        lengths.RemoveAt(lengths.Count - 1);
                        break;
                    }
                    
                    var softJoiner = prevParId == otherSeg.ParId ? "\n" : "\n\n"; // Paragraph boundaries will use more explicit format publicly
                    sourceSupport.Add(otherSourceText.Trim() + softJoiner);
                    targetSupport.Add(otherTargetText.Trim() + softJoiner);
                    prevParId = otherSeg.ParId;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to add support segment with id {@SupportId} for segment with id {@SegId}.", supportSegId, segId);
                }
            }

            return lengths.Sum();
        }

        /// <summary>
        /// Collects up to Options.MaxFutureSegs following source texts, untrimmed and without
        /// joiners, and stops early at a segment of only uppercase and whitespace; target text is
        /// never read, so stage plays no part.
        /// </summary>
        public int GetFuture(string segId, List<string> sourceFuture)
        {
            var segment = IPTranslatorRoot.GetSegment(segId);
            var segmentParId = segment.ParId;
            
            var lengths = new List<int> { 0 };

            // Future might provide useful semantics to help with translation (like "subsequently defined as a foo"), and it's not
            // explicitly required e.g. in case of grammar inflection because the corresponding source is provided always.
            for (var i = segment.Order + 1; i < orderedSegIds.Count; i++) // Segs are order from 0 ... i ... n
            {
                try
                {
                    var otherSegId = orderedSegIds[i];
                    var otherSeg = IPTranslatorRoot.GetSegment(otherSegId);
                    var otherSegParId = otherSeg.ParId;

                    var otherSourceText = otherSeg.SourceText;

                    var otherSourceEstimatedLength = WordsMinimal.EstimateTokens(otherSourceText);

                    if (otherSourceText.All(c => Char.IsUpper(c) || Char.IsWhiteSpace(c)))
                    {
                        break;
                    }

                    sourceFuture.Add(otherSourceText);
                    lengths.Add(otherSourceEstimatedLength);
                    
                    if (sourceFuture.Count >= options.MaxFutureSegs)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to add future segment for segment with id {@SegId}.", segId);
                }
            }

            return lengths.Sum();
        }

        /// <summary>
        /// Approved gives 1.4, Human 1.0 and Machine 0.7; any other stage gives 0, which makes the
        /// support callback return 0 at once.
        /// </summary>
        private double GetConfidence(Stage stage)
        {
            switch (stage)
            {
                case Stage.Machine: return 0.7;
                case Stage.Human: return 1.0;
                case Stage.Approved: return 1.4;
                default: return 0.0;
            }
        }

        private void BuildSupportGraph()
        {
            // Built from each segment's ID and source text in the Segments collection's order,
            // together with the source language.
            supportGraph = new SupportGraph(IPTranslatorRoot.Segments.Select(seg => (id: seg.SegId, text: seg.SourceText)), SourceLanguage);
        }

        /// <summary>
        /// Returns a fixed introductory sentence pair for en to de, the same pair swapped for de to
        /// en, and an empty list for any other language pair.
        /// </summary>
        private List<(string source, string target)> StubContext(string sourceLanguage, string targetLanguage)
        {
            var stub = (
                source: "The following text is to be translated:\n",
                target: "Der folgende Text soll übersetzt werden:\n"
            );

            if (sourceLanguage == "en" && targetLanguage == "de")
            {
                return new List<(string source, string target)> { stub };
            }

            if (sourceLanguage == "de" && targetLanguage == "en")
            {
                return new List<(string source, string target)> { (source: stub.target, target: stub.source) };
            }

            return new List<(string source, string target)>();
        }

        /// <summary>
        /// Limits for context gathering; the constructor creates an instance with these defaults.
        /// </summary>
        public class Options
        {
            public bool UseStubText { get; set; }

            public int MaxPastSegsInPar { get; set; } = 10;
            public int MaxPastSegsOutOfPar { get; set; } = 5;

            public int MaxFutureSegs { get; set; } = 2;
        }
    }
}
