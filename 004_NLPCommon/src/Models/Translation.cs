/*
 * Adds decoding settings to the alignment options, and a score plus a past/completion split point
 * to an alignment result.
 */
using System.Collections.Generic;

namespace NLP.Common.Models
{
	public class TranslateOptions : AlignOptions
	{
		public CompletionUnit CompletionUnit { get; set; } = CompletionUnit.Segment;

		public int BeamWidth { get; set; } = 3;
		public int TopK { get; set; } = int.MaxValue;
		/// <summary>
		/// Existing value kept as is.
		/// </summary>
		public int MaxWordLength { get; set; } = 8; // Speed optimization for nbest decoding

		public List<string> DecoderOptions { get; set; } = new List<string>();

		public bool NoAlign { get; set; } = false;

		public double ContrastiveAlpha { get; set; } = 0.0;

		public double BackTranslationLambda { get; set; } = 0.0;
	}
	public class Translation : Alignment
	{
		public double Score { get; set; }

		public int TargetTextPastIndex { get; set; }

		public Translation() : base()
		{
		}

		public Translation(double score, string sourceText, string targetText, int targetTextPastIndex, List<SourceTextRange> sourceRanges, List<TargetTextRange> targetRanges, List<byte> quantizedAlignmentScore)
			:base(sourceText, targetText, sourceRanges, targetRanges, quantizedAlignmentScore)
		{
			this.Score = score;
			this.TargetTextPastIndex = targetTextPastIndex;
		}

		public override string ToString()
		{
			// The split point is shown only when positive. For example, score 0.8734, text "abc
			// def" and index 3 print "0.87: abc| def".
			if (this.TargetTextPastIndex > 0)
			{
				return string.Format("{0:F2}: {1}", this.Score, TargetText.Insert(this.TargetTextPastIndex, "|"));
			}
			else
			{
				return string.Format("{0:F2}: {1}", this.Score, TargetText);
			}
		}
	}
}
