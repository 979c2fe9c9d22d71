using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLP.Common.Models;
using NLP.Common.Text;

namespace NLP.Common.Dictionaries
{
    /// <summary>The alignment dictionary matcher.</summary>
    public class AlignmentDictionaryMatcher : DictionaryMatcher
    {
        /// <summary>The eps.</summary>
        private const double eps = 1e-5;

        // weighting factors
        /// <summary>The f word.</summary>
        private const double fWord = 0.1;
        /// <summary>The f stem.</summary>
        private const double fStem = 0.05;
        /// <summary>The f mini.</summary>
        private const double fMini = 0.85;
        /// <summary>The f case hi.</summary>
        private const double fCaseHi = 0.1;
        /// <summary>The f case lo.</summary>
        private const double fCaseLo = 0.05;
        /// <summary>The f literal.</summary>
        private const double fLiteral = 0.1;

        /// <summary>The minimum similarity score for a candidate.</summary>
        private const double CutOff = 0.8;

        /** Minimum alignment score */
        private const double minAlignmentScore = -9.0;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentDictionaryMatcher"/> class.
        /// </summary>
        /// <param name="sourceLanguage">The source language.</param>
        /// <param name="targetLanguage">The target language.</param>
        public AlignmentDictionaryMatcher(string sourceLanguage, string targetLanguage)
        {
            this.sourceStemmer = Stemmer.Get(sourceLanguage);
            this.targetStemmer = Stemmer.Get(targetLanguage);
        }

        /// <summary>The source stemmer.</summary>
        private Stemmer sourceStemmer;

        /// <summary>The target stemmer.</summary>
        private Stemmer targetStemmer;

        /// <summary>Match dictionary entries to a segment.</summary>
        /// <param name="dictionary">Dictionary entries to match with text.</param>
        /// <param name="segment">Segment containing the text to match with dictionary entries.</param>
        /// <returns>The list of matched dictionary entries (including the pairing of ranges) and a list with unmatched entries.</returns>
        public (IReadOnlyList<DictionaryMatch> Matches, IReadOnlyList<DictionaryMiss> Misses) Match(IReadOnlyList<DictionaryEntry> dictionary, Segment segment)
        {
            // Without an alignment nothing can be scored, so both lists come back empty.
            if (!segment.HasAlignment)
            {
                return (new List<DictionaryMatch>(), new List<DictionaryMiss>());
            }

            return this.Match(dictionary, segment.SourceText, segment.TargetText, segment.SourceRanges, segment.TargetRanges, segment.GetDequantizedScores(true, 1e-10, false));
        }

        /// <summary>
        /// Match dictionary entries to segment alignment matrix.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="sourceText">The source text.</param>
        /// <param name="targetText">The target text.</param>
        /// <param name="sourceRanges">The source ranges.</param>
        /// <param name="targetRanges">The target ranges.</param>
        /// <param name="alignmentScore">The alignment score.</param>
        /// <returns>The dictionary matches and missed matches.</returns>
        public (IReadOnlyList<DictionaryMatch> Matches, IReadOnlyList<DictionaryMiss> Misses) Match(
            IReadOnlyList<DictionaryEntry> dictionary,
            string sourceText,
            string targetText,
            IReadOnlyList<TextRange> sourceRanges,
            IReadOnlyList<TextRange> targetRanges,
            float[,] alignmentScore)
        {
            // An empty dictionary returns before the matrix check, so a mismatched matrix is not
            // reported in that case.
            if (dictionary.Count == 0)
            {
                return (new List<DictionaryMatch>(), new List<DictionaryMiss>());
            }

            // The matrix is indexed [source range index, target range index], so its dimensions
            // must equal the two range counts.
            if (alignmentScore.GetLength(0) != sourceRanges.Count ||
                alignmentScore.GetLength(1) != targetRanges.Count)
            {
                throw new ArgumentException("alignmentScore does not match sourceRanges and targetRanges");
            }

            // analyze:
            // foreach keyline in dictionary
            //   foreach keyline.words.count window over segment.query.align
            //     score sum of alignment weights inside window
            //     adjust score with weights for word/stem/mini/case matches

            try
            {
                var sourceCandidates = new List<Candidate>();
                var targetCandidates = new List<Candidate>();
                var sourceTokenRanges = GetTokenRanges(sourceText, sourceRanges, this.sourceStemmer);
                var targetTokenRanges = GetTokenRanges(targetText, targetRanges, this.targetStemmer);
                foreach (var entry in dictionary)
                {
                    var sourceTokens = GetTokens(entry.SourceText, this.sourceStemmer);
                    var targetTokens = GetTokens(entry.TargetText, this.targetStemmer);
                    // Literal entries receive the bonus on both the source and target candidates.
                    var baseScore = entry.IsLiteral ? fLiteral : 0.0;

                    sourceCandidates.AddRange(this.FindCandidates(sourceTokenRanges, sourceTokens, baseScore, entry));
                    targetCandidates.AddRange(this.FindCandidates(targetTokenRanges, targetTokens, baseScore, entry));
                }

                var sourceCandidatesByEntry = sourceCandidates.GroupBy(c => c.Entry).ToDictionary(c => c.Key, c => c.ToList());
                var targetCandidatesByEntry = targetCandidates.GroupBy(c => c.Entry).ToDictionary(c => c.Key, c => c.ToList());

                // Returns a list of the candidate pairs that have matching entries, tuple contains both candidates
                // and their match score, ordered by match score descending.
                var pairs = GetCandidatePairs(sourceRanges, targetRanges, sourceCandidatesByEntry, targetCandidatesByEntry, alignmentScore);

                var sourceUsed = new HashSet<TextRange>();
                var targetUsed = new HashSet<TextRange>();
                var matches = SearchMatches(pairs, sourceUsed, targetUsed);
                // This must run after SearchMatches: it reads the source ranges claimed by
                // matches, and it adds to that same set as it goes.
                var misses = CollectMisses(sourceCandidates, sourceUsed);

                return (matches, misses);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the tokens from a text using a stemmer.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="stemmer">The stemmer.</param>
        /// <returns>The tokens.</returns>
        private static IList<Token> GetTokens(string text, Stemmer stemmer)
        {
            // Null or blank entry text gives no tokens, so FindCandidates yields nothing for that
            // side.
            if (string.IsNullOrWhiteSpace(text))
            {
                return new Token[0];
            }

            // Splitting on \b keeps punctuation runs as their own tokens. Whitespace-only pieces
            // are dropped.
            return
                Regex.Split(text, @"\b")
                    .Where(t => !string.IsNullOrWhiteSpace(t))
                    .Select(t => new Token(t, stemmer.Stem(t), stemmer.StemAggressive(t)))
                    .ToList();
        }

        /// <summary>search match list.</summary>
        /// <param name="pairs">    List of candidate pairs</param>
        /// <param name="sourceUsed">Records the source ranges that are already used.</param>
        /// <param name="targetUsed">Records the target ranges that are already used.</param>
        /// <returns>The list of matches.</returns>
        private static List<DictionaryMatch> SearchMatches(
            IReadOnlyList<(Candidate source, Candidate target, double score)> pairs,
            HashSet<TextRange> sourceUsed,
            HashSet<TextRange> targetUsed)
        {
            var matches = new List<DictionaryMatch>();
            foreach (var (sourceMatch, targetMatch, matchScore) in pairs)
            {
                // A pair is taken only when none of its ranges on either side are claimed yet. A
                // lower-scored pair that overlaps an accepted one is dropped entirely, not
                // trimmed.
                if (sourceMatch.Ranges.Any(g => sourceUsed.Contains(g)))
                {
                    continue;
                }

                if (targetMatch.Ranges.Any(g => targetUsed.Contains(g)))
                {
                    continue;
                }

                // The entry is taken from the source side. Pairs are only formed between
                // candidates of the same entry.
                matches.Add(new DictionaryMatch
                {
                    Entry = sourceMatch.Entry,
                    SourceRanges = sourceMatch.Ranges.Select(g => new TextRange(g.Start, g.Length)).ToList(),
                    TargetRanges = targetMatch.Ranges.Select(g => new TextRange(g.Start, g.Length)).ToList()
                });
                // These sets are shared with CollectMisses, so claimed ranges never reappear there
                // as misses.
                sourceUsed.UnionWith(sourceMatch.Ranges);
                targetUsed.UnionWith(targetMatch.Ranges);
            }

            return matches;
        }

        /// <summary>
        /// Collect misses from the source candidates.
        /// </summary>
        /// <param name="sourceCandidates">The source candidates.</param>
        /// <param name="sourceUsed">Which source ranges are used.</param>
        /// <returns>The misses.</returns>
        private static List<DictionaryMiss> CollectMisses(
            IReadOnlyList<Candidate> sourceCandidates,
            HashSet<TextRange> sourceUsed)
        {
            var misses = new List<DictionaryMiss>();
            // Candidates are grouped by the distinct set of their ranges, ignoring order and
            // duplicates. Larger sets come first, so a longer span claims its ranges before any
            // group covering a subset of them. OrderByDescending keeps first-seen order when sizes
            // tie.
            var groups = sourceCandidates.GroupBy(g => (IReadOnlyList<TextRange>)g.Ranges, new SetEqualityComparer<TextRange>())
                .OrderByDescending(c => c.Key.Count);
            foreach (var candidateGroup in groups.ToList())
            {
                var ranges = candidateGroup.Key;
                if (ranges.Any(g => sourceUsed.Contains(g)))
                {
                    continue;
                }

                // One miss lists every distinct entry that was a candidate over exactly this set
                // of ranges.
                misses.Add(new DictionaryMiss
                {
                    Entries = candidateGroup.Select(c => c.Entry).Distinct().ToList(),
                    SourceRanges = ranges.Select(g => new TextRange(g.Start, g.Length)).ToList()
                });

                sourceUsed.UnionWith(ranges);
            }

            return misses;
        }

        /// <summary>Gets candidate pairs.</summary>
        /// <param name="sourceRanges">Source ranges.</param>
        /// <param name="targetRanges">Target ranges.</param>
        /// <param name="sourceCandidatesByEntry">Source candidates by entry.</param>
        /// <param name="targetCandidatesByEntry">Target candidates by entry.</param>
        /// <param name="alignScore">Alignment scores.</param>
        /// <returns>The candidate pairs.</returns>
        private static List<(Candidate sourceMatch, Candidate targetMatch, double score)> GetCandidatePairs(
            IReadOnlyList<TextRange> sourceRanges,
            IReadOnlyList<TextRange> targetRanges,
            Dictionary<DictionaryEntry, List<Candidate>> sourceCandidatesByEntry,
            Dictionary<DictionaryEntry, List<Candidate>> targetCandidatesByEntry,
            float[,] alignScore)
        {
            // Zero-length ranges are left out; candidates never contain them, because an empty
            // range text produces no tokens. Two non-empty ranges that compare equal would make
            // ToDictionary throw.
            var indexOfSourceRange = sourceRanges.Select((r, i) => (r, i)).Where(ri => ri.r.Length > 0).ToDictionary(ri => ri.r, ri => ri.i);
            var indexOfTargetRange = targetRanges.Select((r, i) => (r, i)).Where(ri => ri.r.Length > 0).ToDictionary(ri => ri.r, ri => ri.i);

            var pairs = new List<(Candidate sourceMatch, Candidate targetMatch, double score)>();
            foreach (var entry in sourceCandidatesByEntry.Keys)
            {
                foreach (var sourceCandidate in sourceCandidatesByEntry[entry])
                {
                    // An entry with source candidates but no target candidates yields no pairs,
                    // and can only surface later as a miss.
                    var targetCandidates = targetCandidatesByEntry.TryGetValue(entry, out var value) ? value : new List<Candidate>();
                    foreach (var targetCandidate in targetCandidates)
                    {
                        var sourceIndexes = sourceCandidate.Ranges.Select(r => indexOfSourceRange[r]);
                        var targetIndexes = targetCandidate.Ranges.Select(r => indexOfTargetRange[r]);
                        double segScore = 0.0;
                        var n = 0;
                        foreach (var i in sourceIndexes)
                        {
                            foreach (var j in targetIndexes)
                            {
                                segScore += alignScore[i, j];
                                n++;
                            }
                        }

                        //score is comprised of the average of alignment pair
                        //match probabilities and subject scores.
                        segScore /= Math.Pow(n, 1.2); //this is the unregularizing term needed for multisegment regions to be competitive with single segment regions

                        // The cutoff applies only to the normalized alignment sum, before the
                        // candidate scores are added. Example: 2 source ranges by 2 target ranges
                        // give n = 4, so the sum is divided by 4^1.2 ≈ 5.28.
                        if (segScore < minAlignmentScore)
                        {
                            continue;
                        }

                        // Candidate scores are log values of at most 0, plus 0.1 for literal
                        // entries. So a literal pair can gain up to 0.2 over a non-literal pair
                        // with the same alignment.
                        segScore += sourceCandidate.Score + targetCandidate.Score;

                        pairs.Add((sourceCandidate, targetCandidate, segScore));
                    }
                }
            }

            // Sorted by descending score so that SearchMatches can claim ranges greedily, best
            // pair first. List.Sort is not stable, so pairs with equal scores come in no fixed
            // order.
            pairs.Sort((a, b) => -a.score.CompareTo(b.score));

            return pairs;
        }

        /// <summary>Find dictionary match candidates.</summary>
        /// <param name="tokens">List of tokens.</param>
        /// <param name="query">Query.</param>
        /// <param name="baseScore">Base score.</param>
        /// <param name="entry">Dictionary entry.</param>
        /// <returns>The candidates.</returns>
        private IEnumerable<Candidate> FindCandidates(IList<(Token token, TextRange range)> tokens, IList<Token> query, double baseScore, DictionaryEntry entry)
        {
            if (query.Count == 0)
            {
                yield break;
            }

            // There are tokens.Count - query.Count + 1 window starts. When the segment has fewer
            // tokens than the entry, the loop does not run and no candidates come back.
            for (int i = 0; i < tokens.Count - query.Count + 1; i++)
            {
                var tokenGroup = tokens.Skip(i).Take(query.Count).Select(t => t.token).ToList();
                var score = this.Compare(query, tokenGroup);
                if (score > CutOff)
                {
                    // Several tokens can come from the same range, so ranges are de-duplicated. A
                    // candidate therefore covers whole ranges, not just the matched words.
                    var ranges = tokens.Skip(i).Take(query.Count).Select(t => t.range).Distinct().ToList();
                    // Example: a window score of 0.9 gives log(0.9) ≈ -0.105. Any score above the
                    // 0.8 cutoff maps into (-0.223, 0].
                    yield return new Candidate(ranges, Math.Log(score) + baseScore, entry);
                }
            }
        }

        /// <summary>
        /// Gets tokens as tuples of token and range.
        /// Tokens are split on spaces.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="ranges">The ranges.</param>
        /// <param name="stemmer">The stemmer.</param>
        /// <returns>The list of token and range tuples.</returns>
        private static List<(Token token, TextRange range)> GetTokenRanges(string text, IReadOnlyList<TextRange> ranges, Stemmer stemmer)
        {
            // Only invalid ranges are skipped here. Segment text is split only on spaces, so
            // punctuation attached to a word stays inside that token, while entry text in
            // GetTokens is split at regex word boundaries. Every token keeps the whole range it
            // came from.
            return
                ranges.Where(range => range.IsValid)
                    .Select(range => (range, text: range.GetText(text)))
                    .SelectMany(a => a.text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
                                              (a, tokenText) => (a, tokenText))
                    .Select(a => (a, stem: stemmer.Stem(a.tokenText)))
                    .Select(a => (a, mini: stemmer.StemAggressive(a.Item1.tokenText)))
                    .Select(a => (new Token(a.Item1.Item1.tokenText, a.Item1.stem, a.mini), a.Item1.Item1.a.range))
                    .ToList();
        }

        /// <summary>
        /// Compare/score the similarity of the first overlapping |query| tokens in key with query.
        /// </summary>
        /// <param name="query">      The query.</param>
        /// <param name="key">        The key.</param>
        /// <returns>Similarity score [0,1].</returns>
        private double Compare(IList<Token> query, List<Token> key)
        {
            if (key.Count != query.Count)
            {
                return 0;
            }

            int i = 0;
            double scoreSum = 0;

            for (int j = 0; j < query.Count; j++)
            {
                var qText = query[j].Text.ToLower();
                var qStem = query[j].Stem.ToLower();
                var qMini = query[j].Mini.ToLower();
                // Case class: 2 when every character is uppercase, 1 when only some are, 0 when
                // none are. A query more uppercase than the key costs 0.1; a key more uppercase
                // than the query costs 0.05.
                var qCase = query[j].Text.All(c => char.IsUpper(c)) ? 2 : query[j].Text.Any(c => char.IsUpper(c)) ? 1 : 0;

                var kText = key[j].Text.ToLower();
                var kStem = key[j].Stem.ToLower();
                var kMini = key[j].Mini.ToLower();
                var kCase = key[j].Text.All(c => char.IsUpper(c)) ? 2 : key[j].Text.Any(c => char.IsUpper(c)) ? 1 : 0;

                // The aggressive stems must share their first and last character, or the whole
                // window scores 0. Setting i to 1 makes the result 0 / 1 = 0 rather than hitting
                // the i <= 0 branch. Mini forms must be non-empty here, because First() throws on
                // an empty string.
                if (qMini.First() != kMini.First() || qMini.Last() != kMini.Last())
                {
                    scoreSum = 0;
                    i = 1;

                    break;
                }

                var wordScore = WordSimilarityScores.WeightedDifferenceScore(qText, kText);
                var stemScore = WordSimilarityScores.WeightedDifferenceScore(qStem, kStem);
                var miniScore = WordSimilarityScores.WeightedDifferenceScore(qMini, kMini);
                var caseScore = qCase > kCase ? fCaseHi : qCase < kCase ? fCaseLo : 0;
                // The three similarity weights sum to 1.0, and the case penalty is subtracted per
                // word. Example: a word whose three similarity scores are all 1.0, with an
                // all-caps query against a lowercase key (2 > 0), adds 1.0 - 0.1 = 0.9.
                scoreSum += (fWord * wordScore) + (fStem * stemScore) + (fMini * miniScore) - caseScore;

                i++;
            }

            if (i <= 0)
            {
                return 0;
            }

            // Average per-word score over the window, compared against CutOff (0.8) by
            // FindCandidates.
            return scoreSum / i;
        }

        /// <summary>The token.</summary>
        private class Token
        {
            /// <summary>Initializes a new instance of the <see cref="Token"/> class.</summary>
            /// <param name="text">The text.</param>
            /// <param name="stem">The stem.</param>
            /// <param name="mini">The mini.</param>
            public Token(string text, string stem, string mini)
            {
                this.Text = text;
                this.Stem = stem;
                this.Mini = mini;
            }

            /// <summary>Gets the text.</summary>
            public string Text { get; }

            /// <summary>Gets the stem.</summary>
            public string Stem { get; }

            /// <summary>Gets the mini.</summary>
            public string Mini { get; }

            /// <summary>Solely for debugging.</summary>
            /// <returns>The display string.</returns>
            public override string ToString()
            {
                return this.Text + "; " + this.Stem + "; " + this.Mini;
            }
        }

        /// <summary>Set equality comparer.</summary>
        /// <typeparam name="T">Value type.</typeparam>
        private class SetEqualityComparer<T> : IEqualityComparer<IReadOnlyList<T>>
        {
            /// <summary>Equalities.</summary>
            /// <param name="x">The x to process.</param>
            /// <param name="y">The y to process.</param>
            /// <returns>True if it succeeds, false if it fails.</returns>
            public bool Equals(IReadOnlyList<T> x, IReadOnlyList<T> y)
            {
                // The lists are equal when they hold the same distinct elements, because the
                // intersection then has as many elements as the union.
                return x.Intersect(y).Count() == x.Union(y).Count();
            }

            /// <summary>Gets the hash code.</summary>
            /// <param name="obj">The object to process.</param>
            /// <returns>The hash code.</returns>
            public int GetHashCode(IReadOnlyList<T> obj)
            {
                // The XOR of the distinct element hashes does not depend on order or repeats,
                // which keeps it consistent with Equals.
                return obj.Distinct().Aggregate(0, (agg, o) => agg ^ o.GetHashCode());
            }
        }

        /// <summary>The candidate.</summary>
        private class Candidate
        {
            /// <summary>Initializes a new instance of the <see cref="Candidate"/> class.</summary>
            /// <param name="ranges">The ranges.</param>
            /// <param name="score">The score.</param>
            /// <param name="entry">The entry.</param>
            public Candidate(List<TextRange> ranges, double score, DictionaryEntry entry)
            {
                this.Ranges = ranges;
                this.Score = score;
                this.Entry = entry;
            }

            /// <summary>Gets the ranges</summary>
            public List<TextRange> Ranges { get; }

            /// <summary>Gets or sets the score.</summary>
            public double Score { get; set; }

            /// <summary>Gets the entry.</summary>
            public DictionaryEntry Entry { get; }

            /// <summary>Solely for debugging</summary>
            /// <returns>The display string.</returns>
            public override string ToString()
            {
                return $"{Entry}, ({string.Join(";", this.Ranges)}), {this.Score:F2}";
            }
        }
    }
}
