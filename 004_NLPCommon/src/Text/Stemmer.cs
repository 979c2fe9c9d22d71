/*
 * Base stemmer with pass-through defaults, a factory that picks a stemmer by language code, and
 * static helpers that strip the first accepted suffix from an ordered list under a caller-supplied
 * constraint. The protected helpers let subclasses test endings while keeping at least two
 * characters of stem.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NLP.Common.Text
{
    public class Stemmer
    {
        /// <summary>
        /// Default for unknown languages: the word comes back unchanged.
        /// </summary>
        public virtual string Stem(string word) => word;

        public virtual string StemAggressive(string word) => Stem(word);

        public virtual IEnumerable<string> StemAll(string word) { yield return word; }

        public virtual List<string> Ends(string stemmed) => new List<string>() { "" };

        /// <summary>
        /// Strips end only if at least two characters stay: "tested" with "ed" gives "test", but
        /// "red" is rejected; stemmed is null on failure.
        /// </summary>
        protected bool RemoveEnd(string word, string end, out string stemmed)
        {
            if (word.EndsWith(end, StringComparison.Ordinal) && word.Length >= (end.Length + 2))
            {
                stemmed = word.Remove(word.Length - end.Length);
                return true;
            }
            else
            {
                stemmed = null;
                return false;
            }
        }

        /// <summary>
        /// Unlike RemoveEnd there is no length check: a match reports true but keeps the word
        /// whole.
        /// </summary>
        protected bool SkipEnd(string word, string end, out string stemmed)
        {
            if (word.EndsWith(end, StringComparison.Ordinal))
            {
                stemmed = word;
                return true;
            }
            else
            {
                stemmed = null;
                return false;
            }
        }

        /// <summary>
        /// Example: "flies", "ies", "y" has length 5 &gt;= 3+2, giving "fl" + "y" = "fly".
        /// </summary>
        protected bool ReplaceEnd(string word, string end, string rep, out string stemmed)
        {
            if (word.EndsWith(end, StringComparison.Ordinal) && word.Length >= (end.Length + 2))
            {
                stemmed = word.Remove(word.Length - end.Length) + rep;
                return true;
            }
            else
            {
                stemmed = null;
                return false;
            }
        }

        /// <summary>
        /// Any code other than "de" or "en", including null, gets the pass-through base stemmer.
        /// </summary>
        public static Stemmer Get(string language)
        {
            switch (language)
            {
                case "de": return new DEStemmer();
                case "en": return new ENStemmer();
                default: return new Stemmer();
            }
        }
        /// <summary>
        /// Ends are tried in list order and the first whose stripped form passes the constraint
        /// wins, so longer endings must precede their own suffixes; an empty end offers the whole
        /// word to the constraint.
        /// </summary>
        public static string Stem(string word, List<string> ends, Func<string,string,bool> constraint)
        {
            foreach (var end in ends)
            {
                if (word.Length > end.Length && word.EndsWith(end))
                {
                    var newWord = word.Substring(0, word.Length - end.Length);
                    if (constraint(newWord, end))
                        return newWord;
                }
            }
            return word;
        }

        /// <summary>
        /// found stays true only while no form was accepted, so the original word is yielded just
        /// when nothing matched.
        /// </summary>
        public static IEnumerable<string> StemAll(string word, List<string> ends, Func<string, string, bool> constraint)
        {
            bool found = true;
            foreach (var end in ends)
            {
                if (word.Length > end.Length && word.EndsWith(end))
                {
                    var newWord = word.Substring(0, word.Length - end.Length);
                    if (constraint(newWord, end))
                    {
                        yield return newWord;
                        found = false;
                    }
                }
            }
            if(found)
                yield return word;
        }
        /// <summary>
        /// Lists, in order, the endings not ending in "@@" that the constraint accepts for this
        /// stem.
        /// </summary>
        public static List<string> Ends(string stem, List<string> ends, Func<string, string, bool> constraint)
        {
            List<string> res = new List<string>();
            foreach (var end in ends.Where(e => !e.EndsWith("@@")))
            {
                if (!end.EndsWith("@@"))
                {
                    if (constraint(stem, end))
                        res.Add(end);
                }
            }
            return res;
        }
    }
}
