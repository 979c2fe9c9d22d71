using System.Collections.Generic;
using System.Linq;

namespace NLP.Common.Text
{
    public static partial class WordSimilarityScores
    {
        /// <summary>
        /// The cost of two unmatched character runs: half a unit for each character of either run,
        /// so a substituted character costs one unit and an inserted or dropped one half a unit.
        /// </summary>
        private static double ComputeDiff(IEnumerable<char> query, IEnumerable<char> key)
        {
            // Example: "ab" against "xyz" costs (2 + 3) / 2 = 2.5, and two empty runs cost 0.
            return (query.Count() + key.Count()) / 2.0;
        }
    }
}
