using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;

namespace NLP.Common.Text
{
    /// <summary>
    /// Contains a minimal set of stopwords and approximations of current morphosyntactic analyzers for German, used as a fallback baseline.
    /// </summary>
    public static class DELanguageMinimal
    {
        /// <summary>
        /// Non-lexicalised suffixes for German. Generated using banditit and suffixR on a list of lexicalized suffixes.
        /// </summary>
        public static IReadOnlyList<string> Ends { get; } =
            (new string[] {  "",    "e",    "em",   "en",   "er",   "es",   "ens",  "ers",  "ern",  "s",    "se",   "ses",  "sen",  "us",   "et",    "t",    "en",  "n",    "nd",    "nde",    "ndem",    "nden",    "ndes",    "nder",  "end",  "ende",  "endem",  "enden",  "endes",  "ender",  "et",   "ete",   "etem",   "eten",   "etes",   "eter",  "t",    "te",   "tem",   "ten",    "tes",    "ter",  "tet",    "tete",    "tetem",    "teten",    "tetes",    "teter",    "ene",    "enen",    "enes",    "ener",    "enem"})
            .Distinct().ToList();

        /// <summary>
        /// Volatile verb prefixes (TrennModA), essentially all German verb stems may start with one of these prefixes.
        /// This being a rule-based system, we need to hard-code some of this stuff.
        /// Example: "es ging" -> (es) (geh)
        /// </summary>
        public static IReadOnlyList<string> VolatileVerbPrefixes { get; } =
            (new string[] { "ab", "an", "aneinander", "auf", "aus", "bereit", "bei", "be", "dar", "da", "durch", "ein", "er", "ex", "fort", "frei", "gegen", "ge", "hin", "her", "hoch", "runter", "rüber", "selbst", "um", "unter", "über", "vor", "weiter", "wieder", "zurück", "zusammen", "zu", "zueinander", "zwischen" });

        /// <summary>
        /// Proper stopword selection without context information, would be impossible to judge although some stopwords are stronger clues than others.
        /// http://www.ranks.nl/stopwords/german
        /// </summary>
        public static IReadOnlyList<string> Stopwords { get; } =
            (new string[] { "der", "die", "und", "in", "des", "eine", "ist", "das", "von", "mit", "einer", "oder", "ein", "den", "dem", "zu", "auf", "werden", "einem", "wird", "dass", "kann", "im", "einen", "für", "durch", "an", "sind", "wobei", "als", "bei", "eines", "nach", "aus", "zur", "sich", "auch", "fig", "zum", "um", "bis", "es", "über", "insbesondere", "nicht", "zwischen", "können", "a", "sein", "beispielsweise", "so", "wie", "diese", "dadurch", "gemäß", "umfasst", "bevorzugt", "wenn", "vorzugsweise", "aufweist", "dieser", "dabei", "vorgesehen", "unter", "jeweils", "am", "sie", "mittels", "welche", "sowie", "gekennzeichnet", "weist", "weiteren", "nur", "besonders", "hat", "vor", "vom", "dies", "diesem", "aber", "wegen", "weil", "dieses", "diesen", "welcher", "welches", "welchen", "welchem", "jene", "jener", "jenes", "jenen", "jenem", "obwohl" });

        /// <summary>
        /// Disallowed combinations of end parts in a constructed German word.
        /// </summary>
        /// <param name="part"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static bool PieceConstraint(string part, string end)
        {
            // Expensive to break: Allow only stems of two chars or more to be taken off.
            if (end == "@@" || end == "") return true;
            // Constraints for verbs wrt to "n"
            if (part.Length < 3) return false;
            // Order matters in this method: every early "return true" below overrides all later
            // rejections. An end of "ens@@" is kept only after a part ending in "leb", "wünsch",
            // "streb" or "fahr"; any other part refuses it.
            if (end == "ens@@" && !part.EndsWith("leb") && !part.EndsWith("wünsch") && !part.EndsWith("streb") && !part.EndsWith("fahr"))
            {
                // Parts under three characters have already been refused above, so this only sees
                // parts of at least three.
                return false;
            }
            // Separate out "n"
            if (end.StartsWith("n") && !part.EndsWith("r") && !part.EndsWith("l")) return false;

            // Some verbs cannot be stemmed to a star-form.
            if (end.StartsWith("t") && (part.EndsWith("bau") || part.EndsWith("grau") || part.EndsWith("schau") || part.EndsWith("stau") || part.EndsWith("trau") || part.EndsWith("streu"))) return true;

            // Words ending in -s
            if (end == "s" && (part.EndsWith("era") || part.EndsWith("ema") || part.EndsWith("ima") || part.EndsWith("sma") || part.EndsWith("gma")
                || part.EndsWith("eo") || part.EndsWith("ndo") || part.EndsWith("nto") || part.EndsWith("io")
                || part.EndsWith("menü") || part.EndsWith("büro") || part.EndsWith("rollo") || part.EndsWith("queue") || part.EndsWith("niveau") || part.EndsWith("plateau")
                || part.EndsWith("bau") || part.EndsWith("grau") || part.EndsWith("blau")

#region PASTE-2
 // << This is manual work when enlarging the vocabulary: Copy the results from PrefixSuffixSeg here. >>

 || part.EndsWith("stau") || part.EndsWith("klischee") || part.EndsWith("knie") || part.EndsWith("cookie") || part.EndsWith("streu") || part.EndsWith("milieu")

#endregion PASTE-2
))
                return true;

            // An end starting with "s" or "t" may only follow a letter from this consonant string;
            // after any other letter it is refused. The listed "-s" and "-t" exceptions above
            // return first, so they must stay above this line.
            if ((end.StartsWith("s") || end.StartsWith("t")) && !"qwrtzpsdfghjklxcvbnmß".Contains(part.Last())) return false;
            // This must come before the double-letter check below, which would otherwise refuse
            // "s" followed by "se", e.g. "busse" -> "bus" + "se".
            if (part.EndsWith("s") && (end == "se" || end == "ses" || end == "sen")) return true;
            // The end cannot be empty here, because "" returned at the top, so First() has a
            // character to read.
            if(end.First() == part.Last()) return false; // Doppelkonsonant        X == Don't take off a piece if it results in a reoccuring vowel, example: "berichtet" -> "berichte t"
            // The "ene" family is only taken off after a consonant, e.g. "fallene" may split as
            // "fall" + "ene", but a vowel-final part is refused.
            if (end.StartsWith("ene") && !"qwrtzpsdfghjklxcvbnmß".Contains(part.Last())) return false; // Disable giving up "en" on "e" for "- ene enen enes ener enem"
            // && binds tighter than ||, so this reads (tem after "sys") or (em after "syst"); both
            // splits of "system..." are refused.
            if(end == "tem" && part.EndsWith("sys") || (end == "em" && part.EndsWith("syst"))) return false; // systems handled incorrectly, example: "systems system s" -> "systems system tem"
            // Anything not refused above is an allowed split.
            return true;
        }
    }
}
