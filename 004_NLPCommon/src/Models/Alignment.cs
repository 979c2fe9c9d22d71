/*
 * Holds one aligned text pair: source and target strings, their range lists and a list of
 * quantized alignment scores stored as bytes. The full constructor keeps the passed lists by
 * reference without copying them, and the parameterless one leaves every property null.
 */
using System.Collections.Generic;

namespace NLP.Common.Models
{
    public class Alignment
    {
        public string SourceText { get; set; }
        public string TargetText { get; set; }
        public List<SourceTextRange> SourceRanges { get; set; }
        public List<TargetTextRange> TargetRanges { get; set; }
        public List<byte> QuantizedAlignmentScore { get; set; }

        public Alignment(string sourceText, string targetText, List<SourceTextRange> sourceRanges, List<TargetTextRange> targetRanges, List<byte> quantizedAlignmentScore)
        {
            SourceText = sourceText;
            TargetText = targetText;
            SourceRanges = sourceRanges;
            TargetRanges = targetRanges;
            QuantizedAlignmentScore = quantizedAlignmentScore;
        }

        public Alignment()
        {
        }
    }
}
