/*
 * Bundles the text around a segment for translation: support lists for each language, the
 * preceding source and target segments, and the following source segments. Any null list becomes
 * an empty one, so callers can enumerate without null checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace NLP.Common.Models
{
	public class SegmentContext
	{
		public IReadOnlyList<string> SourceSupport { get; }
		public IReadOnlyList<string> TargetSupport { get; }

		public IReadOnlyList<string> SourcePast { get; }
		public IReadOnlyList<string> TargetPast { get; }
		public IReadOnlyList<string> SourceFuture { get; }

		public SegmentContext(IReadOnlyList<string> sourceSupport, IReadOnlyList<string> targetSupport,
			IReadOnlyList<string> sourcePast, IReadOnlyList<string> targetPast, IReadOnlyList<string> sourceFuture)
		{
			this.SourceSupport = sourceSupport ?? new List<string>();
			this.TargetSupport = targetSupport ?? new List<string>();
			this.SourcePast = sourcePast ?? new List<string>();
			this.TargetPast = targetPast ?? new List<string>();
			this.SourceFuture = sourceFuture ?? new List<string>();
		}

		public SegmentContext()
		{
			this.SourceSupport = new List<string>();
			this.TargetSupport = new List<string>();
			this.SourcePast = new List<string>();
			this.TargetPast = new List<string>();
			this.SourceFuture = new List<string>();
		}

		/// <summary>
		/// Yields the support entries first, then the past ones, lazily over the stored lists.
		/// </summary>
		public IEnumerable<string> GetSourceSupportAndPast()
		{
			return this.SourceSupport.Concat(this.SourcePast);
		}
		public IEnumerable<string> GetTargetSupportAndPast()
		{
			return this.TargetSupport.Concat(this.TargetPast);
		}
	}
}
