/*
 * Pairs a segment id with one validation error of that segment, for an event about ignoring that
 * error.
 */
using NLP.Common.Models;
using System;

namespace IPTranslator.Client.UI.Views
{
    public class IgnoreValidationErrorEventArgs : EventArgs
    {
        public string SegId { get; }
        public ValidationError Error { get; }

        public IgnoreValidationErrorEventArgs(string segId, ValidationError error)
        {
            SegId = segId;
            Error = error;
        }
    }
}
