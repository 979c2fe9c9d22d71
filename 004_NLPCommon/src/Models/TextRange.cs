using Newtonsoft.Json;

namespace NLP.Common.Models
{
	/// <summary>
	/// A text range with a start index and length; the start is inclusive while the end is exclusive.
	/// Two ranges with the same start and length are equal.
	/// </summary>
	public class TextRange : ITextRange
	{
		public int Start { get; set; }
		public int Length { get; set; }
		[JsonIgnore]
		public int End => Start + Length;
		[JsonIgnore]
		public bool IsValid => Start >= 0 && Length > 0;

		public TextRange()
		{
		}
		public TextRange(int start, int length)
		{
			this.Start = start;
			this.Length = length;
		}

		public string GetText(string text)
		{
			return text.Substring(Start, Length);
		}

		public override bool Equals(object obj)
		{
			// Type checks use TextRange, so a SourceTextRange and a TargetTextRange with the same
			// start and length are equal, and Score is ignored.
			return obj is TextRange r && r.Start == Start && r.Length == Length;
		}

		public override int GetHashCode()
		{
			// Hashes only the fields Equals compares, keeping equal ranges in the same bucket.
			return (Start * 397) ^ Length;
		}

		public override string ToString()
		{
			return $"[{Start}-{End}]";
		}
	}
	public class SourceTextRange : TextRange
	{
		public SourceTextRange() : base()
		{
		}
		public SourceTextRange(int start, int length) : base()
		{
			this.Start = start;
			this.Length = length;
		}
	}
	public class TargetTextRange : TextRange
	{
		public float Score { get; set; }

		public TargetTextRange() : base()
		{
		}
		public TargetTextRange(float score, int start, int length) : base()
		{
			this.Score = score;
			this.Start = start;
			this.Length = length;
		}
	}
}
