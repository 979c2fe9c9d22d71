/*
 * Search settings fixed by the constructor: start segment id, source and target terms, and
 * switches for regex, case matching and requiring both terms. Handled is the only settable member,
 * so a handler can report that it took the search.
 */
namespace IPTranslator.Client.UI.Views
{
    /// <summary>
    /// Settings for search fields and option
    /// </summary>
    public class SearchEventArgs
    {
        public SearchEventArgs(string? startSegId, string? sourceTerm, string? targetTerm, bool useRegex, bool matchCase, bool requireBoth)
        {
            StartSegId = startSegId;
            SourceTerm = sourceTerm;
            TargetTerm = targetTerm;
            UseRegex = useRegex;
            MatchCase = matchCase;
            RequireBoth = requireBoth;
        }

        public string? StartSegId { get; }
        public string? SourceTerm { get; }
        public string? TargetTerm { get; }
        public bool UseRegex { get;  }
        public bool MatchCase { get;  }
        public bool RequireBoth { get;  }

        public bool Handled { get; set; }
    }
}
