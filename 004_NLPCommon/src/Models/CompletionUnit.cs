/*
 * Four units whose values follow declaration order, from Word at 0 to Character at 3.
 */
namespace NLP.Common.Models
{
    public enum CompletionUnit
    {
        Word,
        Segment,
        Full,
        Character
    }
}
