using System;
using System.Collections.Generic;
using System.Linq;

namespace NLP.Common.Text
{
    /// <summary>
    /// A rule-based stemmer for English.
    /// </summary>
    public class ENStemmer : Stemmer
    {
        /// <summary>
        /// Longest ends first, matching the order DEStemmer uses.
        /// </summary>
        List<string> ends = ENLanguageMinimal.Ends.OrderByDescending(e => e.Length).ToList();

        /// <summary>
        /// Stem a single word.
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public override string Stem(string word)
        {
            word = word.ToLower();
            // Fixed mappings here bypass the suffix rules entirely.
            switch(word)
            {
                // Special
                case "an": return "a";
                // The irregular past form maps to the same stem as its base.
                case "fed":
                case "feed": return "feed";

                // Scandal!
                case "fully": return "full";

                // ply
                case "family": return "famil";
                // These "-ply" words drop only the final "y", so the "pl" stays in the stem.
                case "ply": return "pl";
                case "assembly": return "assembl";
                case "apply": return "appl";
                case "unapply": return "unappl";
                case "reply": return "repl";
                case "multiply": return "multipl";
                case "simply": return "simpl";
                case "comply": return "compl";
                case "supply": return "suppl";
                case "undersupply": return "undersuppl";
                case "oversupply": return "oversuppl";
            }
            return Stemmer.Stem(word, ends, ENLanguageMinimal.PieceConstraint);
        }

        /// <summary>
        /// Stem a single word to all possible combinations. Useful for query expansion and stem to word generation.
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public override IEnumerable<string> StemAll(string word)
        {
            // Unlike Stem, this neither lowercases the word nor applies the fixed mappings above.
            return Stemmer.StemAll(word, ends, ENLanguageMinimal.PieceConstraint);
        }

        public override List<string> Ends(string stem)
        {
            return Stemmer.Ends(stem, ends, ENLanguageMinimal.PieceConstraint);
        }
    }
}
