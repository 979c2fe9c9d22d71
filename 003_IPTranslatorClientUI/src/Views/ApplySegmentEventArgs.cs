/*
 * Carries the segment to apply; a handler sets Handled to report that it applied it.
 */
using NLP.Common.Models;

namespace IPTranslator.Client.UI.Views
{
    public class ApplySegmentEventArgs
    {
        public Segment Segment { get; }
        public bool Handled { get; set; }

        public ApplySegmentEventArgs(Segment segment)
        {
            Segment = segment;
        }
    }
}
