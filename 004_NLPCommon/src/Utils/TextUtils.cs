using System;

namespace NLP.Common.Utils
{
    public static class TextUtils
    {
        /// <summary>
        /// Gets the start of the word that the position is in (or directly follows).
        /// </summary>
        public static int MoveToPreviousBoundary(string text, int position)
        {
            position = Math.Max(0, Math.Min(position, text.Length));
            while (position > 0 && char.IsLetterOrDigit(text[position - 1]))
            {
                position--;
            }
            return position;
        }
    }
}
