/*
 * Base class for matchers, giving them a check that an entry has non-blank text on both sides.
 */
using NLP.Common.Models;

namespace NLP.Common.Dictionaries
{
    public abstract class DictionaryMatcher
    {
        protected bool IsValidEntry(DictionaryEntry entry)
        {
            return !string.IsNullOrWhiteSpace(entry.SourceText) && !string.IsNullOrWhiteSpace(entry.TargetText);
        }
    }
}
