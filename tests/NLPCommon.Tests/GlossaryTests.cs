/*
 * Tests the glossary code: per-language stemmers, and DictionaryFinder locating entries in source
 * or target text exactly or through inflection. Also covered are literal entries, Dictionary
 * editing and DictionaryFilter, AlignmentDictionaryMatcher pairing entries through a segment's
 * word alignment, and word similarity scores. Finder results are compared by their ToString text,
 * so that format is pinned down too.
 */
using System.Collections.Generic;
using System.Linq;
using NLP.Common.Dictionaries;
using NLP.Common.Models;
using NLP.Common.Text;
using Xunit;

namespace NLPCommon.Tests
{
    public class GlossaryTests
    {
        private static readonly DictionaryEntry BallValve = new DictionaryEntry("ball valve", "Kugelventil", false);
        private static readonly DictionaryEntry Valve = new DictionaryEntry("valve", "Ventil", false);

        [Fact]
        public void StemmersCutInflectionsByLanguage()
        {
            // German plurals and ge- participles are expected to stem to a shared base, so "ging"
            // and "gegangen" meet.
            var de = Stemmer.Get("de");
            Assert.Equal("ventil", de.Stem("Ventile"));
            Assert.Equal("haus", de.StemAggressive("Häuser"));
            Assert.Equal(de.StemAggressive("ging"), de.StemAggressive("gegangen"));
            Assert.Equal("helf", de.StemAggressive("geholfen"));
            Assert.Equal(new[] { "Ventil", "Ventils" }, de.StemAll("Ventils"));
            Assert.Contains("en", de.Ends("ventil"));

            var en = Stemmer.Get("en");
            Assert.Equal("open", en.Stem("opening"));
            Assert.Equal("appl", en.Stem("apply"));
            Assert.Equal(new[] { "valv", "valve", "valves" }, en.StemAll("valves"));
            Assert.DoesNotContain("ning", en.Ends("valv"));

            // For "fr" the test expects words to stay unchanged and only the empty ending to be
            // offered.
            Assert.Equal("Ventile", Stemmer.Get("fr").Stem("Ventile"));
            Assert.Equal(new[] { "" }, Stemmer.Get("fr").Ends("x"));
        }

        [Fact]
        public void FinderFindsExactAndInflectedEntries()
        {
            var finder = new DictionaryFinder(new[] { BallValve, Valve }, "en", "de");

            var found = finder.FindInSourceText("The ball valve and two valves.").ToList();

            // Ranges print as start-end offsets. "ball valve" spans 4 to 14, the plural "valves"
            // 23 to 29, and the "valve" inside "ball valve" 9 to 14, which is listed after the
            // longer entry with its own marker.
            Assert.Equal(new[] { "ball valve -> Kugelventil [[4-14]]*", "valve -> Ventil [[23-29]]", "valve -> Ventil [[9-14]]?" }, found.Select(a => a.ToString()));
            // "Ventile" starts at 25, and its 7 letters, ending included, make up the range.
            Assert.Equal(new TextRange(25, 7), finder.FindInTargetText("Das Kugelventil und zwei Ventile").Last().Range);
            // "open valve" matches all of "Ventile offen", from 0 to 13, despite the plural, and
            // "open" is found at 8 to 13.
            Assert.Equal(new[] { "open valve -> Ventil offen [[0-13]]", "open -> offen [[8-13]]?" }, DictionaryFinder.FindInTargetText(
                new[] { new DictionaryEntry("open", "offen", false), new DictionaryEntry("open valve", "Ventil offen", false) }, "Ventile offen", "de").Select(a => a.ToString()));
            Assert.Empty(finder.FindInSourceText(" "));
        }

        [Fact]
        public void LiteralEntriesMatchOnlyExactly()
        {
            var literal = new DictionaryEntry("valve", "Ventil", true);

            Assert.Empty(DictionaryFinder.FindInSourceText(new[] { literal }, "two valves", "en"));
            Assert.Single(DictionaryFinder.FindInSourceText(new[] { literal }, "one valve", "en"));
            // Any run of whitespace in the text may stand for the spaces in the term.
            Assert.Matches(DictionaryFinder.GetExactPattern("ball  valve"), "ball \t valve");
        }

        [Fact]
        public void DictionaryEditsAndFilters()
        {
            var dictionary = new Dictionary();
            dictionary.AddEntry(Valve);
            // An entry equal to Valve is not added again, so three adds leave two entries.
            dictionary.AddEntry(new DictionaryEntry("valve", "Ventil", false));
            dictionary.AddEntry(BallValve);
            Assert.Equal(2, dictionary.Entries.Count);

            dictionary.UpdateEntry(Valve);
            Assert.Equal(BallValve, dictionary.Entries.First());
            dictionary.RemoveEntry(BallValve);
            Assert.Equal(Valve, dictionary.Entries.Single());

            // Patterns are matched from the start of a term without regard to case: "kugel+"
            // accepts "Kugelventil", while "Ventil" rejects it. A third argument of true rejects
            // Valve, whose literal flag is false.
            Assert.True(new DictionaryFilter("val*", "", null).Filter(Valve));
            Assert.False(new DictionaryFilter("val*", "", true).Filter(Valve));
            Assert.False(new DictionaryFilter("", "Ventil", null).Filter((object)BallValve));
            Assert.True(new DictionaryFilter(null, "kugel+", false).Filter(new DictionaryActiveEntry(BallValve, new TextRange(0, 1), true, true)));

            var comparer = new DictionaryEntryEqualityComparer();
            Assert.True(comparer.Equals(Valve, new DictionaryEntry("valve", "Ventil", false)));
            Assert.False(comparer.Equals(Valve, null));
            // Compare puts "ball valve" before "valve", and Distinct with this comparer keeps only
            // one of two equal entries.
            Assert.True(comparer.Compare(BallValve, Valve) < 0);
            Assert.Single(new[] { Valve, new DictionaryEntry("valve", "Ventil", false) }.Distinct(comparer));
        }

        [Fact]
        public void MatcherPairsEntriesThroughTheAlignmentAndReportsMisses()
        {
            var opens = new DictionaryEntry("opens", "schließt", false);
            // Source ranges cover The, ball, valve and opens; target ranges cover Das, Kugelventil
            // and öffnet. The bytes are the alignment scores between them.
            var seg = new Segment("s", "The ball valve opens", null, "", Stage.None).UpdateTranslation("Das Kugelventil öffnet",
                new[] { new TextRange(0, 3), new TextRange(4, 4), new TextRange(9, 5), new TextRange(15, 5) },
                new[] { new TextRange(0, 3), new TextRange(4, 11), new TextRange(16, 6) },
                new byte[] { 255, 0, 0, 0, 255, 0, 0, 255, 0, 0, 0, 255 }, Stage.Machine);

            // Only BallValve is matched, with its two source words aligned to Kugelventil. opens
            // is a miss because "schließt" is not in the target.
            var (matches, misses) = new AlignmentDictionaryMatcher("en", "de").Match(new[] { Valve, BallValve, opens }, seg);

            var match = matches.Single();
            Assert.Equal(BallValve, match.Entry);
            Assert.Equal(new[] { new TextRange(4, 4), new TextRange(9, 5) }, match.SourceRanges);
            Assert.Equal(new[] { new TextRange(4, 11) }, match.TargetRanges);
            Assert.Equal(opens, misses.Single().Entries.Single());

            // An untranslated segment with no alignment gives no matches.
            Assert.Empty(new AlignmentDictionaryMatcher("en", "de").Match(new[] { Valve }, new Segment("s", "valve", null, "", Stage.None)).Matches);
        }

        [Fact]
        public void SimilarityToleratesOneLetterInflection()
        {
            Assert.Equal(1.0, WordSimilarityScores.WeightedDifferenceScore("valve", "valve"));
            Assert.True(WordSimilarityScores.WeightedDifferenceScore("valve", "valves") > 0.8);
            // A changed last letter, as in "valva", keeps the score high, while "calves" is
            // expected to score below "valves".
            Assert.True(WordSimilarityScores.WeightedDifferenceScore("valve", "valves") > WordSimilarityScores.WeightedDifferenceScore("valve", "calves"));
            Assert.Equal(0.0, WordSimilarityScores.WeightedDifferenceScore("valve", "pump"));
            Assert.True(WordSimilarityScores.WeightedDifferenceScore("valve", "valva") > 0.7);
        }
    }
}
