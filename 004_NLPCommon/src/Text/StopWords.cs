/*
 * Loads per-language stop word lists once from embedded text resources and hands out the shared
 * sets by language code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NLP.Common.Text
{
    public static class StopWords
    {
        private static HashSet<string> de;
        private static HashSet<string> en;
        private static HashSet<string> fr;
        private static HashSet<string> it;
        private static HashSet<string> es;
        
        /// <summary>
        /// All five resources must be embedded; a missing one makes the type initializer throw, and
        /// every later use of the class fails.
        /// </summary>
        static StopWords()
        {
            de = LoadStopWords("de");
            en = LoadStopWords("en");
            fr = LoadStopWords("fr");
            it = LoadStopWords("it");
            es = LoadStopWords("es");
        }

        private static HashSet<string> LoadStopWords(string lang)
        {
            var asm = typeof(StopWords).Assembly;

            using (var stream = asm.GetManifestResourceStream(asm.GetName().Name + ".assets.stop_words_" + lang + ".txt"))
            using (var reader = new StreamReader(stream))
            {
                // Splitting on CR and LF separately leaves blank pieces for CRLF, which are
                // dropped; entries are trimmed, lowercased and compared case-insensitively.
                return new HashSet<string>(
                    reader.ReadToEnd()
                    .Split('\r', '\n')
                    .Where(l => !string.IsNullOrWhiteSpace(l))
                    .Select(l => l.Trim().ToLower()),
                    System.StringComparer.OrdinalIgnoreCase);
            }

        }

        /// <summary>
        /// Returns the shared set itself, so changes through it reach every caller; unknown codes
        /// get an empty array.
        /// </summary>
        public static ICollection<string> Get(string language)
        {
            switch(language)
            {
                case "de": return de;
                case "en": return en;
                case "fr": return fr;
                case "es": return es;
                case "it": return it;
                default: return new string[0] { };
            }
        }
    }
}
