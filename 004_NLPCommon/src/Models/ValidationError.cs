/*
 * Holds one validation message, and ToString returns that message unchanged.
 */
namespace NLP.Common.Models
{
    public class ValidationError
    {
        public string Message { get; set; }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
