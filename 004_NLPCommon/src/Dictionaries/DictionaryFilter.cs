/*
 * Tests dictionary entries against wildcard patterns on source and target text and against an
 * optional literal flag. The constructor builds both regexes once, and Filter reuses them for
 * every entry.
 */
using System;
using System.Text.RegularExpressions;
using NLP.Common.Models;

namespace NLP.Common.Dictionaries
{
    public class DictionaryFilter
    {
        public string SourceText { get; }
        public string TargetText { get; }
        public bool? IsSymbol { get; }

        public DictionaryFilter(string sourceText, string targetText, bool? isSymbol)
        {
            SourceText = sourceText;
            TargetText = targetText;
            IsSymbol = isSymbol;
            sourceFilter = MakeRegexFilter(SourceText);            
            targetFilter = MakeRegexFilter(TargetText);
        }

        private Regex sourceFilter;
        private Regex targetFilter;

        /// <summary>
        /// After escaping, * becomes .*, ? becomes . and + becomes .+. Matching ignores case and is
        /// anchored only at the start, so both "ca*" and plain "cat" match "catalog". A blank
        /// filter matches anything.
        /// </summary>
        private static Regex MakeRegexFilter(string filter)
        {
            return !string.IsNullOrWhiteSpace(filter) ? 
                new Regex("^" + Regex.Escape(filter).Replace("\\*", ".*").Replace("\\?", ".").Replace("\\+", ".+"), RegexOptions.IgnoreCase) :
                new Regex(".*");
        }

        /// <summary>
        /// Lets the filter act as a general predicate: active entries are tested by their Entry,
        /// and any other type is rejected.
        /// </summary>
        public bool Filter(object obj)
        {
            if (obj is DictionaryEntry entry)
                return Filter(entry);
            if (obj is DictionaryActiveEntry active)
                return Filter(active.Entry);
            return false;
        }

        public bool Filter(DictionaryEntry entry)
        {
            // A null IsSymbol skips the literal check, and null texts are tested as empty strings.
            if (IsSymbol != null && entry.IsLiteral != IsSymbol)
                return false;
            return sourceFilter.IsMatch(entry.SourceText ?? "") &&
                   targetFilter.IsMatch(entry.TargetText ?? "");
        }
    }
}
