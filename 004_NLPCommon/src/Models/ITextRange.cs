/*
 * A read-only view of a span's start, length and end positions.
 */
namespace NLP.Common.Models
{
    public interface ITextRange
    {
        int Start { get; }
        int Length { get; }
        int End { get; }
    }
}
