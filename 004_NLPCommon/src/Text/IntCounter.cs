/*
 * Tallies values in a dictionary and yields each distinct value with its total, in the
 * dictionary's enumeration order.
 */
using System.Collections;
using System.Collections.Generic;

namespace NLP.Common.Text
{
    /// <summary>
    /// Counts how often each value occurs; enumerates as value/count pairs.
    /// </summary>
    public class IntCounter<T> : IEnumerable<KeyValuePair<T, int>>
    {
        private readonly Dictionary<T, int> counts = new Dictionary<T, int>();

        public void Inc(IEnumerable<T> values, int by)
        {
            foreach (var value in values)
            {
                // Each occurrence adds by, so a value listed twice gains 2 × by. Totals that reach
                // zero stay listed, and a null value throws.
                counts[value] = (counts.TryGetValue(value, out var count) ? count : 0) + by;
            }
        }

        public IEnumerator<KeyValuePair<T, int>> GetEnumerator() => counts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
