using NLP.Common.Models;

namespace IPTranslator.Client.UI.Views
{
    public class GotoNextEventArgs
    {
        /// <summary>
        /// Segment in which to start search
        /// </summary>
        public string? StartSegId { get; }

        /// <summary>
        /// Filter to translate only segments below the given stage
        /// </summary>
        public Stage? StageBelow { get; }
        /// <summary>
        /// Starts false; a handler sets it so the raiser can tell whether any subscriber acted.
        /// </summary>
        public bool Handled { get; set; }

        public GotoNextEventArgs(string? startSegId = null, Stage? stageBelow = null)
        {
            StartSegId = startSegId;
            StageBelow = stageBelow;
        }
    }
}
