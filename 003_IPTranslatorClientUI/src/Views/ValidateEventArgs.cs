/*
 * Event data holding a single segment identifier string, set only in the constructor.
 */
using System;

namespace IPTranslator.Client.UI.Views
{
    public class ValidateEventArgs : EventArgs
    {
        public string CurrentSegId { get; }

        public ValidateEventArgs(string currentSegId)
        {
            this.CurrentSegId = currentSegId;
        }
    }
}
