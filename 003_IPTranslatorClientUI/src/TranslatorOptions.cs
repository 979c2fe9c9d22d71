/*
 * Holds translator settings with defaults (beam width 4, context size 600, alignment with context
 * on) and per-language option lists that GetOptions selects by target language code.
 */
using NLP.Common.Models;
using System.Collections.Generic;

namespace IPTranslator.Client.UI
{
    public class TranslatorOptions
    {
        public int BeamWidth { get; set; } = 4;
        public int MaxContextSize { get; set; } = 600;
        public bool AlignWithContext { get; set; } = true;

        public double ContrastiveAlpha { get; set; }
        public double BackTranslationLambda { get; set; }

        public List<string> DeOptions { get; set; } = new();
        public List<string> EnOptions { get; set; } = new();

        /// <summary>
        /// Only the exact codes "de" and "en" select a list; any other code, such as "DE", or a
        /// null list yields a new empty list.
        /// </summary>
        public IReadOnlyList<string> GetOptions(string targetLanguage) => targetLanguage switch
        {
            "de" => DeOptions ?? new List<string>(),
            "en" => EnOptions ?? new List<string>(),
            _ => new List<string>()
        };

        public bool UseStubText { get; set; }
    }
}
