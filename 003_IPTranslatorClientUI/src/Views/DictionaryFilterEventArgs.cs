/*
 * Event arguments with source, target and SymFilter values; each is nullable, so any of them can
 * be left unset.
 */
using System;

namespace IPTranslator.Client.UI.Views
{
    public class DictionaryFilterEventArgs : EventArgs
    {
        public string? SrcFilter { get; }
        public string? TrgFilter { get; }
        public bool? SymFilter { get; }

        public DictionaryFilterEventArgs(string? srcFilter, string? trgFilter, bool? symFilter)
        {
            SrcFilter = srcFilter;
            TrgFilter = trgFilter;
            SymFilter = symFilter;
        }
    }
}
