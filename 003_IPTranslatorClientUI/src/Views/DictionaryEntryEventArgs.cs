/*
 * Carries the one dictionary entry that an add, change or remove event refers to.
 */
using NLP.Common.Models;
using System;

namespace IPTranslator.Client.UI.Views
{
    public class DictionaryEntryEventArgs : EventArgs
    {
        public DictionaryEntry Entry { get; }

        public DictionaryEntryEventArgs(DictionaryEntry entry)
        {
            Entry = entry;
        }
    }
}
