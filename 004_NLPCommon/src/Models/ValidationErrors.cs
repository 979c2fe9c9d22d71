/*
 * Validation result for one segment, made through factories: NotValidated records only the segment
 * ID, while Validated also stores the given error list.
 */
using System.Collections.Generic;

namespace NLP.Common.Models
{
    public class ValidationErrors
    {
        /// <summary>
        /// Shared instance with a null SegId and IsValidated left false.
        /// </summary>
        public static readonly ValidationErrors NoMoreErrors = new ValidationErrors { SegId = null };

        public static ValidationErrors NotValidated(string segId)
        {
            return new ValidationErrors { SegId = segId, IsValidated = false };
        }

        public static ValidationErrors Validated(string segId, List<ValidationError> errors)
        {
            // The given list replaces the default empty one, so a null argument leaves Errors
            // null.
            return new ValidationErrors { SegId = segId, Errors = errors, IsValidated = true };
        }

        public string SegId { get; set; }

        public bool IsValidated { get; set; }

        public List<ValidationError> Errors { get; set; } = new List<ValidationError>();
    }
}
