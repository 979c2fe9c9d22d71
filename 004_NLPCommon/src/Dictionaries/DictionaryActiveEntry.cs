/*
 * Records one place where a dictionary entry was found in a text: the entry, its range, and
 * whether it counts as a match and as an exact one.
 */
using System;
using NLP.Common.Models;

namespace NLP.Common.Dictionaries
{
    public class DictionaryActiveEntry
    {
        public DictionaryEntry Entry { get; set; }
        public TextRange Range { get; set; }
        public bool IsMatch { get; set; }
        public bool IsExactMatch { get; set; }

        public DictionaryActiveEntry(DictionaryEntry entry, TextRange range, bool isMatch, bool isExactMatch)
        {
            Entry = entry;
            Range = range;
            IsMatch = isMatch;
            IsExactMatch = isExactMatch;
        }

        public override string ToString()
        {
            // A "?" suffix marks a non-match, "*" marks an exact match, and no suffix marks a
            // similar match.
            return string.Format("{0} [{1}]", Entry, Range) + (!IsMatch ? "?" : IsExactMatch ? "*" : "");
        }
    }
}
