/*
 * Holds one paired source and target occurrence of a dictionary phrase with its match flags, and
 * renders it as a one-line summary.
 */
using System.Linq;
using NLP.Common.Models;

namespace NLP.Common.Dictionaries
{
    public class DictionaryInstance
    {
        public TextRange SourceRange { get; set; }
        public string SourcePhrase { get; set; }
        public bool IsSourceMatchedExact { get; set; }
        public TextRange TargetRange { get; set; }
        public string[] TargetPhrases { get; set; }
        public bool IsTargetMatched { get; set; }
        public bool IsTargetMatchedExact { get; set; }
        public bool IsSymbol { get; set; }

        public override string ToString()
        {
            var source = SourcePhrase + (IsSourceMatchedExact ? "*" : "");
            // TargetPhrases must be set, since string.Join throws on a null array. The markers
            // follow the same "?" and "*" scheme as active entries.
            var target = string.Join("|", TargetPhrases) + (!IsTargetMatched ? "?" : IsTargetMatchedExact ? "*" : "");
            return source + " <-> " + target + (IsSymbol ? " [SYM]" : "");
        }
    }
}
