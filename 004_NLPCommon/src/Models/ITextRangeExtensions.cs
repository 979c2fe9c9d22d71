/*
 * Range tests on Start and End. Overlaps treats ends as exclusive, so [0,5) and [5,8) do not
 * overlap, while Contains accepts shared bounds.
 */
namespace NLP.Common.Models;

public static class ITextRangeExtensions
{
    public static bool Overlaps(this ITextRange self, ITextRange other)
    {
        return self.Start < other.End && self.End > other.Start;
    }

    public static bool Contains(this ITextRange self, ITextRange other)
    {
        return self.Start <= other.Start && self.End >= other.End;
    }

    public static bool Equals(this ITextRange self, ITextRange other)
    {
        return self.Start == other.Start && self.End == other.End;
    }
}
