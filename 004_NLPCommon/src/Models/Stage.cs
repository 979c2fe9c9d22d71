/*
 * Five stages, where None is 0, the default for an unset field.
 */
namespace NLP.Common.Models
{
    public enum Stage
    {
        None,
        Disapproved,
        Machine,
        Human,
        Approved
    }
}
