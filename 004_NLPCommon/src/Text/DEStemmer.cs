using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NLP.Common.Text
{
    /// <summary>
    /// A rule-based stemmer for German.
    /// </summary>
    public class DEStemmer : Stemmer
    {
        /// <summary>
        /// Articles and relative pronouns all collapse to the single stem "d". The comparer ignores
        /// case, so "Der" matches too.
        /// </summary>
        private static HashSet<string> special = new HashSet<string>(new string[] { "der", "des", "dem", "den", "die", "das", "deren", "dessen", "denen"}, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sorted longest first; OrderByDescending is stable, so ends of equal length keep the
        /// order they have in DELanguageMinimal.Ends.
        /// </summary>
        static List<string> ends = DELanguageMinimal.Ends.OrderByDescending(e => e.Length).ToList();
        /// <summary>
        /// Longest first is required by the regex below: alternation tries alternatives left to
        /// right, so "aneinander" must precede "an" and "bereit" must precede "be".
        /// </summary>
        static List<string> prefixes = DELanguageMinimal.VolatileVerbPrefixes.OrderByDescending(e => e.Length).ToList();

        /// <summary>
        /// The trailing empty alternative lets the match always succeed, with length 0 when no
        /// prefix is present.
        /// </summary>
        static Regex verbform_prefix = new Regex("^(" + String.Join("|", prefixes) + "|)", RegexOptions.IgnoreCase);
        static Regex vowels = new Regex(@"[aeiouäâáàêéèîíìöôóòüûúùyý]+", RegexOptions.IgnoreCase);

        /// <summary>
        /// Stem a single word.
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public override string Stem(string word)
        {
            word = word.ToLower();
            if (special.Contains(word))
            {
                // Ends("d") below reverses this mapping.
                return "d";
            }
            return Stemmer.Stem(word, ends, DELanguageMinimal.PieceConstraint);
        }

        /// <summary>
        /// Returns a particularly aggressive stem which may not contain any information what the original word or other stems would've been. Do not use in search engines.
        /// </summary>
        /// <param name="word"></param>
        public override string StemAggressive(string word)
        {
            var stem = Stem(word);

            // Drop trailing "t"
            string altstem;
            if(RemoveEnd(stem, "t", out altstem))
            {
                stem = altstem;
            }

            // Strip a volatile prefix and normalise strong verb forms
            var pre = verbform_prefix.Match(stem);
            // Success is always true because of the empty alternative. A stem with no prefix still
            // reaches GetVerbGroundForm whole. A stem that is only a prefix, e.g. "aus", is left
            // unchanged.
            if (pre.Success && stem.Length > pre.Length)
            {
                // "ge" stays on the verb form so the switch can see it, e.g. "gegang" -> "geh",
                // and the prefix is then dropped.
                var verbform = pre.Value != "ge" ? stem.Substring(pre.Length) : stem;
                verbform = GetVerbGroundForm(verbform);
                stem = (pre.Value != "ge" ? pre.Value : "") + verbform; // "ging" -> "gehging" since pre is ge; "gegangen" would otherwise be handled correctly with "gegang"->"geh". Prevent doubles.
            }

            // Simplify Umlauts to simple chars
            stem = stem.Replace("ä", "a");
            stem = stem.Replace("ö", "o");
            stem = stem.Replace("ü", "u");
            // "ß" becomes "s" before the "ss" collapse below, so "ß" and "ss" spellings end up in
            // the same form.
            stem = stem.Replace("ß", "s");

            // Collapses runs of "s", e.g. "schloss" -> "schlos".
            stem = Regex.Replace(stem, @"ss+", "s");

            return stem;
        }

        /// <summary>
        /// Stem known strong verbs for comparsion, since some verbs simply can't be handled by the optimal, general approach of stemming.
        /// </summary>
        /// <param name="stem"></param>
        /// <returns></returns>
        static string GetVerbGroundForm(string stem)
        {
            // Matches the whole stem exactly. Only the listed forms are rewritten; everything else
            // falls to the default.
            switch (stem)
            {
                // ging (geh) geo|g (geh)
                case "ging":
                case "gegang":
                    return "geh";
                // gab (geb)
                case "gib":
                case "gab":
                    return "geb";
                // wird (werd)
                case "wird":
                case "geword":
                    return "werd";
                // helfen
                case "geholf":
                case "half":
                    return "helf";
                // schließen geschl h (sch l)
                case "geschlos":
                case "geschloss":
                    return "schlies";
                // fließen
                case "geflos":
                case "gefloss":
                    return "flies";
                // nimmt, genommen
                case "genomm":
                    return "nehm";
                // schieben geschob (schieb)
                case "geschob":
                    return "schieb";
                // schreiben geschrieb (schreib)
                case "geschrieb":
                    return "schreib";
                // lesen    gele s (les)
                case "lies":
                    return "les";
                // schneid (schneid+) fängt mit st? nei wegen schneide
                case "geschnit":
                case "geschnitt":
                    return "schneid";
                // flectcht (flecht)
                case "flocht":
                    return "flecht";
                // gewand nach wendig
                case "gewandt":
                case "gewand":
                    return "wend";
                default:
                    // The length of at least 5 leaves at least three characters after stripping,
                    // e.g. "gesag" -> "sag"; a four-letter stem such as "gehe" is kept.
                    if(stem.Length >= 5 && (stem.StartsWith("ge") || stem.StartsWith("zu")))
                    {
                        return stem.Substring(2);
                    }
                    return stem;
            }
        }

        /// <summary>
        /// Stem a single word to all possible combinations. Useful for query expansion and stem to word generation.
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public override IEnumerable<string> StemAll(string word)
        {
            // The word is not lowercased here, but the set ignores case, so "Der" still returns
            // "d".
            if (special.Contains(word))
            {
                return (new[] { "d" });
            }
            return Stemmer.StemAll(word, ends, DELanguageMinimal.PieceConstraint);
        }


        /// <summary>
        /// Stem a known unit in the same way the constructor would've broken the original word into pieces.
        /// Useful for improving finding stems for queries or other words. Not accurate for determining meaning or semantic, since morphems are easy to read but morphology is different to semantic.
        /// </summary>
        /// <param name="stem"></param>
        /// <returns></returns>
        public override List<string> Ends(string stem)
        {
            if (stem == "d")
            {
                // Each article with its leading "d" removed ("er", "es", "ie", …), plus "" for the
                // bare "d".
                return special.Select(s => s.Substring(1)).Append("").ToList();
            }
            return Stemmer.Ends(stem, ends, DELanguageMinimal.PieceConstraint);
        }

    }
}
