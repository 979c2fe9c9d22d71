/*
 * Search arguments that add Total and Remaining counts; these start null and stay null unless a
 * handler fills them.
 */
namespace IPTranslator.Client.UI.Views
{
    public class SearchCountEventArgs: SearchEventArgs
    {
        public SearchCountEventArgs(string? startSegId, string? sourceTerm, string? targetTerm, bool useRegex, bool matchCase, bool requireBoth) : base(startSegId, sourceTerm, targetTerm, useRegex, matchCase, requireBoth)
        {
        }

        public int? Total { get; set; }
        public int? Remaining { get; set; }
    }
}
