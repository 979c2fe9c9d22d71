/*
 * Two kinds of revision: adding or removing.
 */
namespace NLP.Common.Models
{
    public enum RevisionType
    {
        Add,
        Remove
    }
}
