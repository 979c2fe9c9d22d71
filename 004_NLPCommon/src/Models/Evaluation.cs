/*
 * Carries a source and target text pair with average logit and error values at piece and token
 * level.
 */
namespace NLP.Common.Models
{
    public class Evaluation
    {
        public string SourceText { get; set; }
        public string TargetText { get; set; }
        public float PieceAvgLogit { get; set; }
        public float PieceAvgError { get; set; }
        public float TokenAvgLogit { get; set; }
        public float TokenAvgError { get; set; }
    }
}
