/*
 * Finds where dictionary entries occur in a source or target text by building one regex per entry.
 * Exact wording is searched first, then, for non-literal entries, stem-based variants built with
 * the language's Stemmer. The two result streams are merged longest first, duplicates are dropped,
 * and matches nested inside a longer match are kept but demoted to non-matches. The instance
 * methods forward the stored entries and language to the static versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLP.Common.Models;
using NLP.Common.Text;

namespace NLP.Common.Dictionaries
{
    public class DictionaryFinder 
    {
        public IReadOnlyList<DictionaryEntry> Entries { get; set; }
        public string SourceLanguage { get; }
        public string TargetLanguage { get; }

        public DictionaryFinder(IReadOnlyList<DictionaryEntry> entries, string sourceLanguage, string targetLanguage)
        {
            Entries = entries;
            SourceLanguage = sourceLanguage;
            TargetLanguage = targetLanguage;
        }

        public IEnumerable<DictionaryActiveEntry> FindInSourceText(string sourceText)
        {
            return FindInSourceText(Entries, sourceText, SourceLanguage);
        }

        public IEnumerable<DictionaryActiveEntry> FindInTargetText(string targetText)
        {
            return FindInTargetText(Entries, targetText, TargetLanguage);
        }

        /// <summary>
        /// Blank text gives an empty array. Literal entries only ever get exact matches.
        /// </summary>
        public static IEnumerable<DictionaryActiveEntry> FindInSourceText(IEnumerable<DictionaryEntry> entries, string sourceText, string sourceLanguage)
        {
            if (string.IsNullOrWhiteSpace(sourceText))
                return new DictionaryActiveEntry[] { };

            var exact = FindExact(entries, sourceText, e => e.SourceText);
            var similar = FindSimilar(entries.Where(e => !e.IsLiteral), sourceText, sourceLanguage, e => e.SourceText);

            var results = new List<DictionaryActiveEntry>();
            // OrderByDescending is stable, so for equal lengths exact hits stay ahead of similar
            // ones. A later similar hit with the same range and entry is then skipped, which keeps
            // the exact flags.
            foreach (var active in exact.Concat(similar).OrderByDescending(a => a.Range.Length))
            {
                if (results.Any(a => a.Range.Equals(active.Range) && a.Entry == active.Entry))
                    continue;
                // Example: entries "New York" and "York" in the text "New York" give ranges (0,8)
                // and (4,4). (0,8) is added first, and (4,4), lying inside that longer match, is
                // still listed but with both flags cleared.
                if (results.Any(a => a.IsMatch && !a.Range.Equals(active.Range) && a.Range.Contains(active.Range)))
                {
                    active.IsMatch = false;
                    active.IsExactMatch = false;
                }
                results.Add(active);
            }
            return results;
        }

        /// <summary>
        /// Mirrors FindInSourceText on the target side, using TargetText and the target language.
        /// </summary>
        public static IEnumerable<DictionaryActiveEntry> FindInTargetText(IEnumerable<DictionaryEntry> entries, string targetText, string targetLanguage)
        {
            if (string.IsNullOrWhiteSpace(targetText))
                return new DictionaryActiveEntry[] { };

            var exact = FindExact(entries, targetText, e => e.TargetText);
            var similar = FindSimilar(entries.Where(e => !e.IsLiteral), targetText, targetLanguage, e => e.TargetText);

            var results = new List<DictionaryActiveEntry>();
            foreach (var active in exact.Concat(similar).OrderByDescending(a => a.Range.Length))
            {
                if (results.Any(a => a.Range.Equals(active.Range) && a.Entry == active.Entry))
                    continue;
                if (results.Any(a => a.IsMatch && !a.Range.Equals(active.Range) && a.Range.Contains(active.Range)))
                {
                    active.IsMatch = false;
                    active.IsExactMatch = false;
                }
                results.Add(active);
            }
            return results;
        }

        /// <summary>
        /// Escaping keeps punctuation literal, and spaces are unescaped so any run of whitespace
        /// can become \s+; for example, "New  York" yields New\s+York.
        /// </summary>
        public static string GetExactPattern(string entryText)
        {
            entryText = Regex.Escape(entryText).Replace("\\ ", " ");
            var pattern = Regex.Replace(entryText, @"\b\w+\b", word => 
            {
                return Regex.Escape(word.Value);
            });
            pattern = Regex.Replace(pattern, @"\s+", @"\s+");
            return pattern;
        }

        /// <summary>
        /// Each word becomes an alternation of its stems, each stem followed by a group of its
        /// endings. If StemAll gave cat and Ends gave s and es, "cats" would become (cat(s|es)).
        /// Whitespace is widened to \s+ as in the exact pattern.
        /// </summary>
        public static string GetSimilarPattern(string entryText, string language)
        {
            entryText = Regex.Escape(entryText).Replace("\\ ", " ");
            var stemmer = Stemmer.Get(language);
            var pattern = Regex.Replace(entryText, @"\b\w+\b", word => 
            {
                var stems = stemmer.StemAll(word.Value);
                var ends = new List<string>();
                foreach (var stem in stems)
                {                    
                    var stemEnds = stemmer.Ends(stem);
                    ends.Add(Regex.Escape(stem) + "(" + string.Join("|", stemEnds.Select(Regex.Escape)) + ")");
                }
                return "(" + string.Join("|", ends) + ")";
            });
            pattern = Regex.Replace(pattern, @"\s+", @"\s+");
            return pattern;
        }

        /// <summary>
        /// Lazily yields case-sensitive hits wrapped in word boundaries, taking the longest entry
        /// texts first. Entries whose text on the selected side is blank are skipped.
        /// </summary>
        static IEnumerable<DictionaryActiveEntry> FindExact(IEnumerable<DictionaryEntry> entries, string text, Func<DictionaryEntry, string> select)
        {
            foreach (var entry in entries.OrderByDescending(e => select(e)?.Length ?? 0))
            {
                if (!string.IsNullOrWhiteSpace(select(entry)))
                {
                    var pattern = GetExactPattern(select(entry));
                    var regex = new Regex(@"\b" + pattern + @"\b");
                    foreach (Match m in regex.Matches(text))
                        yield return new DictionaryActiveEntry(entry, new TextRange(m.Index, m.Length), true, true);
                }
            }
        }

        /// <summary>
        /// Walks the entries the same way as FindExact, but uses the stem pattern, ignores case,
        /// and flags each hit as a match that is not exact.
        /// </summary>
        static IEnumerable<DictionaryActiveEntry> FindSimilar(IEnumerable<DictionaryEntry> entries, string text, string language, Func<DictionaryEntry, string> select)
        {
            foreach (var entry in entries.OrderByDescending(e => select(e)?.Length ?? 0))
            {
                if (!string.IsNullOrWhiteSpace(select(entry)))
                {
                    var pattern = GetSimilarPattern(select(entry), language);
                    var regex = new Regex(@"\b" + pattern + @"\b", RegexOptions.IgnoreCase);
                    foreach (Match m in regex.Matches(text))
                        yield return new DictionaryActiveEntry(entry, new TextRange(m.Index, m.Length), true, false);
                }
            }
        }
    }
}
