/*
 * Groups dictionary entries with source ranges, with no target side, and prints both as
 * comma-separated lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace NLP.Common.Dictionaries
{
    public class DictionaryMiss
    {
        public List<Models.DictionaryEntry> Entries { get; set; }
        public List<Models.TextRange> SourceRanges { get; set; }

        public override string ToString()
        {
            return $"{string.Join(",",Entries)}; {string.Join(",",SourceRanges)}";
        }
    }
}
