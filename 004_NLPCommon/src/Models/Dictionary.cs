/*
 * Holds alignment settings and a bilingual entry list. The list is kept free of value duplicates
 * by DictionaryEntry equality, which compares source text, target text and the literal flag
 * together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NLP.Common.Models
{
    public class AlignOptions
    {
        public int ShortLength { get; set; } = 5;
        public float DictionaryReward { get; set; }
        public List<DictionaryEntry> Dictionary { get; set; } = new List<DictionaryEntry>();
    }

    public class CaptureOptions : AlignOptions
    {
        public CompletionUnit CompletionUnit { get; set; } = CompletionUnit.Segment;
        public List<string> DecoderOptions { get; set; } = new List<string>();
    }

    public class Dictionary
    {
        public string SourceLanguage { get; set; }
        public string TargetLanguage { get; set; }

        public ObservableCollection<DictionaryEntry> Entries { get; set; } = new ObservableCollection<DictionaryEntry>();

        public void AddEntry(DictionaryEntry entry)
        {
            // Duplicates are found by value, so an equal entry with another reference is not
            // added.
            if (Entries.Any(e => e.Equals(entry))) return;

            Entries.Add(entry);
        }

        public void RemoveEntry(DictionaryEntry entry)
        {
            // Remove matches by Equals, so it takes out the first value-equal entry, if there is
            // one.
            Entries.Remove(entry);
        }

        public void UpdateEntry(DictionaryEntry entry)
        {
            // Equality covers every field, so this only swaps an equal entry for this instance at
            // the end of the list; an entry with changed text is simply added as a new one.
            RemoveEntry(entry);
            AddEntry(entry);
        }
    }

    public class DictionaryEntry : IEquatable<DictionaryEntry>
    {
        public string SourceText { get; set; }
        public string TargetText { get; set; }
        public bool IsLiteral { get; set; }
        public DictionaryEntry() { }
        public DictionaryEntry(string sourceText, string targetText, bool isLiteral)
        {
            // Nulls become empty strings here, but the parameterless constructor leaves both texts
            // null, and null and empty compare unequal.
            SourceText = sourceText ?? "";
            TargetText = targetText ?? "";
            IsLiteral = isLiteral;
        }

        public override bool Equals(object obj)
        {
            return obj is DictionaryEntry e ? Equals(e) : false;
        }

        public override int GetHashCode()
        {
            // Value-equal entries get the same hash, and a null text contributes 0.
            return (SourceText?.GetHashCode() ?? 0) ^ (TargetText?.GetHashCode() ?? 0) ^ IsLiteral.GetHashCode();
        }

        public bool Equals(DictionaryEntry other)
        {
            return other != null && other.SourceText == SourceText && other.TargetText == TargetText && other.IsLiteral == IsLiteral;
        }

        public override string ToString()
        {
            return $"{SourceText} -> {TargetText}";
        }
    }
}
