/*
 * One ignored validation message: a segment id plus the message hash.
 */
namespace NLP.Common.Models
{
    public class IgnoreValidationError
    {
        public string SegId { get; set; }
        public int Hash { get; set; }
    }
}
