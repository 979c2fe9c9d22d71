/*
 * Tracked-change data for a formatted range: a revision type plus the text it removed. Clone
 * copies both values into a new instance.
 */
namespace NLP.Common.Models;

public class Revision
{
    public RevisionType Type { get; set; }

    public string? RemovedText { get; set; }

    public Revision Clone()
    {
        return new Revision()
        {
            Type = this.Type,
            RemovedText = this.RemovedText,
        };
    }

    /// <summary>
    /// Two nulls are equal and one null is not. RemovedText is compared ordinally.
    /// </summary>
    public static bool Equals(Revision? a, Revision? b)
    {
        if (a == null && b == null)
            return true;

        if (a == null || b == null)
            return false;

        return a.Type == b.Type && string.Equals(a.RemovedText, b.RemovedText);
    }
}
