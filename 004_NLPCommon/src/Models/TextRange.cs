using Newtonsoft.Json;

namespace NLP.Common.Models
{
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
