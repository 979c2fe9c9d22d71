/*
 * Holds one source segment with its target text, the word ranges on each side, the formatted
 * ranges and a source-by-target alignment matrix quantized to bytes. Apart from the constructors
 * and EnsureValid, changes happen through the Update and Set methods, which each return a modified
 * Clone and leave the original untouched. UpdateTranslation is the step that ties things together.
 * It stores new ranges and scores, then rebuilds the target formatting by carrying each source
 * formatted range over to the best-aligned target range. GetDequantizedScores turns the bytes back
 * into a float matrix for that step and for other callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace NLP.Common.Models
{
	public class Segment
	{
		public string SegId { get; private set; } = "";
		public string ParId { get; private set; } = "";
		public int Order { get; private set; } = -1;

		public string SourceText { get; private set; } = "";
		public IReadOnlyList<TextRange> SourceRanges { get; private set; } = new List<TextRange>();
		public IReadOnlyList<FormattedTextRange> SourceFormattedRanges { get; private set; } = new List<FormattedTextRange>();

		public string TargetText { get; private set; } = "";
		public IReadOnlyList<TextRange> TargetRanges { get; private set; } = new List<TextRange>();
		public IReadOnlyList<FormattedTextRange> TargetFormattedRanges { get; private set; } = new List<FormattedTextRange>();
		/// <summary>
		/// Row-major, source by target: the score for source range i and target range j is at i *
		/// TargetRanges.Count + j, and bytes 0 to 255 stand for 0.0 to 1.0. For example, 2 source
		/// ranges and 3 target ranges need 6 bytes.
		/// </summary>
		public IReadOnlyList<byte> AlignmentScores { get; private set; } = new byte[0];

		public Stage Stage { get; private set; }
		/// <summary>
		/// True for any stage ordered after None in the Stage enum.
		/// </summary>
		public bool HasTranslation => this.Stage > Stage.None;
		public bool HasAlignment => this.AlignmentScores.Count > 0;
		public bool FromTranslationMemory { get; private set; }

		public Segment()
		{
		}
		public Segment(string segId, string parId, int order, string sourceText, IReadOnlyList<TextRange> sourceRanges, IReadOnlyList<FormattedTextRange> sourceFormattedRanges, string targetText, IReadOnlyList<TextRange> targetRanges, IReadOnlyList<FormattedTextRange> targetFormattedRanges, IReadOnlyList<byte> alignmentScores, Stage stage, bool fromTranslationMemory = false)
		{
			// A non-empty target given with stage None is treated as a machine translation, so
			// HasTranslation becomes true.
			if (!string.IsNullOrEmpty(targetText) && stage == Stage.None)
			{
				stage = Stage.Machine;
			}
			this.SegId = segId;
			this.ParId = parId ?? "";
			this.Order = order;
			this.SourceText = sourceText ?? "";
			this.SourceRanges = sourceRanges ?? new List<TextRange>();
			this.SourceFormattedRanges = sourceFormattedRanges ?? new List<FormattedTextRange>();
			this.TargetText = targetText ?? "";
			this.TargetRanges = targetRanges ?? new List<TextRange>();
			this.TargetFormattedRanges = targetFormattedRanges ?? new List<FormattedTextRange>();
			this.AlignmentScores = alignmentScores ?? new byte[0];
			this.Stage = stage;
			this.FromTranslationMemory = fromTranslationMemory;
		}
		/// <summary>
		/// This lighter form leaves ParId empty, Order at -1, and the word ranges and alignment
		/// empty, so HasAlignment is false.
		/// </summary>
		public Segment(string segId, string sourceText, IEnumerable<FormattedTextRange> sourceRanges, string targetText, Stage stage)
		{
			if (!string.IsNullOrEmpty(targetText) && stage == Stage.None)
			{
				stage = Stage.Machine;
			}
			this.SegId = segId;
			this.SourceText = sourceText ?? "";
			this.SourceFormattedRanges = sourceRanges?.ToList() ?? new List<FormattedTextRange>();
			this.TargetText = targetText ?? "";
			this.Stage = stage;
		}
		public Segment(string translationMemoryFile, string segId, string sourceText, string targetText)
		{
			// The id is prefixed with the memory file and a "?" separator, so ids from different
			// memory files do not collide.
			segId = translationMemoryFile + "?" + segId;
			this.SegId = segId;
			// A null source or target text becomes the literal "n/a" here, not "" as in the other
			// constructors.
			this.SourceText = sourceText ?? "n/a";
			this.TargetText = targetText ?? "n/a";
			this.Stage = Stage.Human;
			this.FromTranslationMemory = true;
		}

		public Segment Clone()
		{
			// Every list and the score array are copied into new containers, so reassigning them
			// on the clone never touches this instance; the elements themselves are not cloned.
			var segment = new Segment()
			{
				SegId = this.SegId,
				ParId = this.ParId,
				Order = this.Order,

				SourceText = this.SourceText,
				SourceRanges = this.SourceRanges?.ToList() ?? new List<TextRange>(),
				SourceFormattedRanges = this.SourceFormattedRanges?.ToList() ?? new List<FormattedTextRange>(),

				TargetText = this.TargetText,
				TargetRanges = this.TargetRanges?.ToList() ?? new List<TextRange>(),
				TargetFormattedRanges = this.TargetFormattedRanges?.ToList() ?? new List<FormattedTextRange>(),
				AlignmentScores = this.AlignmentScores?.ToArray() ?? new byte[0],

				Stage = this.Stage,
				FromTranslationMemory = this.FromTranslationMemory
			};
			return segment;
		}

		public Segment UpdateTranslation(string targetText, IReadOnlyList<TextRange> sourceRanges, IReadOnlyList<TextRange> targetRanges, byte[] alignmentScores, Stage? stage)
		{
			var segment = this.Clone();
			segment.TargetText = targetText.TrimEnd('\r', '\n', '\v', '\t'); // Because sometimes a large TAB is tagged onto the end.
			segment.SourceRanges = sourceRanges.ToList();
			segment.TargetRanges = targetRanges.ToList();
			segment.AlignmentScores = alignmentScores ?? new byte[0];
			// A null stage keeps the stage copied from this segment.
			segment.Stage = stage.HasValue ? stage.Value : segment.Stage;

			// Actually, this is an hack to force formatted range recomputation.
			segment.ComputeTargetFormattedRanges();

			return segment;
		}

		/// <summary>
		/// Projects source formatting onto the target. For each source word range overlapping a
		/// formatted range, it picks the target range with the highest alignment score. Full
		/// containment copies the format over that whole target range. Partial overlap maps only
		/// the overlapping characters into the target.
		/// </summary>
		private void ComputeTargetFormattedRanges()
		{
			List<FormattedTextRange> targetFormattedRanges = new List<FormattedTextRange>();
			// The empty list is assigned first, so any early return leaves the target with no
			// formatting rather than stale formatting.
			this.TargetFormattedRanges = targetFormattedRanges; // This will be the result.

			// Must have a valid alignment scores.
			if (this.AlignmentScores.Count == 0 || !this.SourceFormattedRanges.Any()) return;

			// This runs outside the try, so a score count that does not match the range counts
			// throws out of UpdateTranslation.
			float[,] scores = this.GetDequantizedScores();

			foreach (FormattedTextRange sourceFormattedRange in this.SourceFormattedRanges)
			{
				// An exception here, such as a Substring out of range, abandons the remaining
				// source ranges for this formatted range only. Ranges already added are kept, and
				// the next formatted range is still processed.
				try
				{
					for (int i = 0; i < this.SourceRanges.Count; i++)
					{
						TextRange sourceRange = this.SourceRanges[i];
						if (!sourceRange.IsValid || !sourceRange.Overlaps(sourceFormattedRange)) continue;

						bool contains = sourceFormattedRange.Contains(sourceRange);

						// Get the best aligned target range.
						int targetRangeIndex = -1;
						// A score must be strictly above 0.5 to count. A byte of 128 (0.502)
						// qualifies, but 127 (0.498) does not.
						double maxScore = 0.5;
						for (int j = 0; j < this.TargetRanges.Count; j++)
						{
							if (scores[i, j] > maxScore)
							{
								targetRangeIndex = j;
								maxScore = scores[i, j];
							}
						}
						// If no target range passes the threshold, this source range contributes
						// no formatting.
						if (targetRangeIndex < 0) continue;
						TextRange targetRange = this.TargetRanges[targetRangeIndex];

						// At teh moment, we just keep simple.
						// We do not compare word counts just the original string presence, hoping that word order will not be modified. 
						// We convert the ranges to the ranges in the space of the corresponding language.
						string sourceRangeText = SourceText.Substring(sourceRange.Start, sourceRange.Length);
						string targetRangeText = TargetText.Substring(targetRange.Start, targetRange.Length);

						// Old format range is covering the full match of the translation.
						if (contains)
						{
							// The source word lies fully inside the formatted range, so the whole
							// aligned target range gets the format.
							var format = sourceFormattedRange.Format.Clone();
							FormattedTextRange targetRangeFormat = new FormattedTextRange() { Format = format, Start = targetRange.Start, Length = targetRange.Length };
							targetFormattedRanges.Add(targetRangeFormat);
						}
						else
						{
							// We have an overlap, but not a full coverage. 
							// We are probably here for partial covers.                        
							int maxStart = Math.Max(sourceRange.Start, sourceFormattedRange.Start);
							int minEnd = Math.Min(sourceRange.End, sourceFormattedRange.End);
							// Example: source range [10,18) and formatted range [14,20) give
							// maxStart 14 and minEnd 18, so 4 formatted characters.
							if (maxStart < minEnd)
							{
								int subFormattedRangeLength = minEnd - maxStart;
								if (sourceRangeText == targetRangeText)
								{
									// Identical text on both sides lets the same offset be reused.
									// In the example above, a target range starting at 30 gives a
									// formatted start of 30 + 14 - 10 = 34.
									int targetRangeStart = targetRange.Start + maxStart - sourceRange.Start;
									var format = sourceFormattedRange.Format.Clone();
									FormattedTextRange subFormattedTextRange = new FormattedTextRange() { Format = format, Start = targetRangeStart, Length = subFormattedRangeLength };
									targetFormattedRanges.Add(subFormattedTextRange);
								}
								else
								{
									string subFormattedRangeText = SourceText.Substring(maxStart, subFormattedRangeLength);
									// When the texts differ, the formatted substring is searched
									// for inside the target word. If it is not found, no
									// formatting is added for this pair.
									int index = targetRangeText.IndexOf(subFormattedRangeText);
									if (index >= 0)
									{
										// We have a relative position of the format in the target.
										index += targetRange.Start;

										var format = sourceFormattedRange.Format.Clone();
										FormattedTextRange subFormattedTextRange = new FormattedTextRange() { Format = format, Start = index, Length = subFormattedRangeLength };
										targetFormattedRanges.Add(subFormattedTextRange);
									}
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Copies the source side over as the target. The alignment becomes an identity matrix,
		/// since each range maps to itself.
		/// </summary>
		public Segment SetSourceAsTranslation(Stage? stage)
		{
			var segment = this.Clone();

			segment.TargetText = this.SourceText;
			segment.TargetRanges = this.SourceRanges.ToList();
			segment.TargetFormattedRanges = this.SourceFormattedRanges;
			// The count is taken from the source ranges, which now serve as the target ranges too,
			// so the score count matches the ranges.
			segment.AlignmentScores = this.DiagonalScores(SourceRanges.Count);

			// If this is an internal request, we have not to change it.
			segment.Stage = stage.HasValue ? stage.Value : segment.Stage;

			return segment;
		}

		/// <summary>
		/// Replaces the target text but clears the target ranges and alignment scores, since the
		/// old ones no longer describe the new text. The stage is kept.
		/// </summary>
		public Segment UpdateTarget(string targetText, List<FormattedTextRange> targetFormattedRanges = null)
		{
			var segment = this.Clone();
			segment.TargetText = targetText;
			segment.TargetRanges = new List<TextRange>();
			segment.TargetFormattedRanges = targetFormattedRanges ?? new List<FormattedTextRange>();
			segment.AlignmentScores = new byte[0];

			return segment;
		}
		public Segment UpdateTargetFormattedRanges(List<FormattedTextRange> targetFormattedRanges)
		{
			var segment = this.Clone();
			segment.TargetFormattedRanges = targetFormattedRanges;
			return segment;
		}
		public Segment UpdateStage(Stage stage)
		{
			var segment = this.Clone();
			segment.Stage = stage;
			return segment;
		}
		public Segment UpdateMeta(string parId, int order)
		{
			var segment = this.Clone();
			segment.ParId = parId;
			segment.Order = order;
			return segment;
		}

		/// <summary>
		/// Unpacks the row-major byte matrix into [source, target] floats, or [target, source] when
		/// transposed. With logit set, each value becomes a natural logarithm.
		/// </summary>
		public float[,] GetDequantizedScores(bool logit = false, double eps = 1e-10, bool transposed = false)
		{
			// Alignment counts that do not match the range counts throw here; EnsureValid clears
			// such scores beforehand.
			if (this.AlignmentScores.Count != this.SourceRanges.Count * this.TargetRanges.Count) throw new ArgumentOutOfRangeException("AlignmentScores.Length != SourceRanges.Count * TargetRanges.Count");
			if (!transposed)
			{
				var scores = new float[this.SourceRanges.Count, this.TargetRanges.Count];
				for (int i = 0; i < this.SourceRanges.Count; i++)
				{
					for (int j = 0; j < this.TargetRanges.Count; j++)
					{
						// For example, with 3 target ranges, source 1 and target 2 read byte 5; a
						// value of 204 gives 0.8.
						var score = this.AlignmentScores[i * this.TargetRanges.Count + j] / 255.0;
						// eps keeps a zero score from becoming log(0), giving about -23.0 instead
						// of negative infinity.
						scores[i, j] = logit ? (float)Math.Log(score + eps) : (float)score;
					}
				}
				return scores;
			}
			else
			{
				var scores = new float[this.TargetRanges.Count, this.SourceRanges.Count];
				for (int i = 0; i < this.SourceRanges.Count; i++)
				{
					for (int j = 0; j < this.TargetRanges.Count; j++)
					{
						var score = this.AlignmentScores[i * this.TargetRanges.Count + j] / 255.0;
						scores[j, i] = logit ? (float)Math.Log(score + eps) : (float)score;
					}
				}
				return scores;
			}
		}

		/// <summary>
		/// If the counts do not go together, it is better to completely invalidate the alignments.
		/// </summary>
		internal void EnsureValid()
		{
			// Clearing the scores makes HasAlignment false and keeps GetDequantizedScores from
			// throwing on this segment.
			if (this.AlignmentScores.Count != this.SourceRanges.Count * this.TargetRanges.Count)
			{
				this.AlignmentScores = new byte[0];
			}
		}

		private IReadOnlyList<byte> DiagonalScores(int count)
		{
			var alignmentScores = new byte[count * count];
			// Quantised score, 0 to 255 presenting the score from 0.0 to 1.0 
			// the main diagonal gets the full score, the rest stays zero.
			for (int i = 0; i < count; i++)
			{
				// With a count of 3, bytes 0, 4 and 8 are set to 255 (score 1.0), and all the rest
				// stay 0.
				alignmentScores[i + count * i] = 255;
			}
			return alignmentScores;
		}
	}
}
