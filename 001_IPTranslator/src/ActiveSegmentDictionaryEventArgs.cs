/*
 * Event data pairing a segment id with its active dictionary entries, which can be flattened into
 * their distinct underlying dictionary entries.
 */
using NLP.Common.Dictionaries;
using NLP.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPTranslator;

public class ActiveSegmentDictionaryEventArgs : EventArgs
{
    public string SegId { get; }
    public IReadOnlyList<DictionaryActiveEntry> ActiveDictionary { get; }

    public ActiveSegmentDictionaryEventArgs(string segId, IReadOnlyList<DictionaryActiveEntry> activeDictionary)
    {
        SegId = segId;
        // A null list becomes empty, so GetDictionary returns an empty list instead of throwing.
        ActiveDictionary = activeDictionary ?? new List<DictionaryActiveEntry>();
    }

    public IReadOnlyList<DictionaryEntry> GetDictionary()
    {
        // Several active entries may share one Entry, and Distinct keeps one of each by
        // DictionaryEntry's equality.
        return ActiveDictionary.Select(a => a.Entry).Distinct().ToList();
    }
}
