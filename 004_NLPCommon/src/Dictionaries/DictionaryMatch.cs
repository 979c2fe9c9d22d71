/*
 * Pairs one dictionary entry with every range where it was found in the source and in the target,
 * printed as entry; source ranges <-> target ranges.
 */
using System.Collections.Generic;
using System.Linq;

namespace NLP.Common.Dictionaries
{
    public class DictionaryMatch
    {
        public Models.DictionaryEntry Entry { get; set; }
        public List<Models.TextRange> SourceRanges { get; set; }
        public List<Models.TextRange> TargetRanges { get; set; }

        public override string ToString()
        {
            return $"{this.Entry}; {string.Join(",", SourceRanges)} <-> {string.Join(",", TargetRanges)}";
        }
    }
}
