using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Math;

namespace NLP.Common.Text
{
    /// <summary>
    /// Contains a minimal set of stopwords and approximations of the expected output of current morphosyntactic analyzers for English, used as a fallback baseline.
    /// </summary>
    public static class ENLanguageMinimal
    {

        /// <summary>
        /// Non-lexicalised suffixes for English. Generated using banditit and suffixR on a list of lexicalized suffixes.
        /// </summary>
        public static IReadOnlyList<string> Ends { get; }
            = (new string[] { "", "s", "d", "e", "es", "ed", "ing", "y", "ie", "ies", "ied", "ying", "ly", "ely", "ily", "led",
                "ted", "red", "ped", "ded", "ged", "bed", "ned", "med", "ling", "ting", "ring", "ping", "ding", "ging", "bing", "ning", "ming",
                "er", "ler", "ter", "rer", "per", "der", "ger", "ber", "ner", "mer", "ers", "lers", "ters", "rers", "pers", "ders", "gers", "bers", "ners", "mers",
                "able", "eble", "ible", "ably", "ebly", "ibly" })
            .Distinct().ToList();

        /// <summary>
        /// Doubled-consonant endings: PieceConstraint accepts them only when the part ends in the
        /// same consonant, e.g. "running" -&gt; "run" + "ning".
        /// </summary>
        private static HashSet<string> consonant_ing = new HashSet<string>()
        {
            "ling", "ting", "ring", "ping", "ding", "ging", "bing", "ning", "ming"
        };

        private static HashSet<string> consonant_ed = new HashSet<string>()
        {
            "led", "ted", "red", "ped", "ded", "ged", "bed", "ned", "med"
        };

        private static HashSet<string> consonant_er = new HashSet<string>()
        {
            "ler", "ter", "rer", "per", "der", "ger", "ber", "ner", "mer", "lers", "ters", "rers", "pers", "ders", "gers", "bers", "ners", "mers"
        };

        /// <summary>
        /// Proper stopword selection without context information.
        /// http://www.ranks.nl/stopwords
        /// Please do not remove "Should", "We", "II", "up", because they can be useful for indexing and are useful for testing assembly indentification and cleaup.
        /// </summary>
        public static IReadOnlyList<string> Stopwords { get; } =
            (new string[] {
                "the","of","a","to","and","in","is","or","for","be","an","as","that","by","with","at","are","may","on","which","from","one",
                "can","this","according","fig","such","it","least","wherein","not","more","between","unit","has","also","each","other","further",
                "will","those","these","but","where","there","thereby","thus","hence","because","therefore","therefor","although","since"
            });

        public static bool PieceConstraint(string part, string end)
        {
            // Parts under two characters are refused.
            if (part.Length < 2) return false;
            // A bare "d" is only taken after "ee", e.g. "freed" -> "free" + "d".
            if (end == "d" && !part.EndsWith("ee")) return false;
            // Refuses "ed"/"e" after "e" or "i", so "agreed" does not split as "agre" + "ed". The
            // non-short-circuit | gives the same result as ||.
            if ((end == "ed" | end == "e") && (part.EndsWith("e") || part.EndsWith("i"))) return false;
            // "hunting" cannot split as "hun" + "ting" because 'n' is not 't'.
            if (consonant_ing.Contains(end) && part.Last() != end.First()) return false;
            if (consonant_ed.Contains(end) && part.Last() != end.First()) return false;
            if (consonant_er.Contains(end) && part.Last() != end.First()) return false;
            // Anything not refused above is allowed.
            return true;
        }
    }
}
