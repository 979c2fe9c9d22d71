/*
 * Scores how close two strings are by walking them in step, resynchronising after each mismatch
 * and summing the differences of the skipped pieces; the result is exp(-alpha * total), so
 * identical strings give 1.0.
 */
using System;
using System.Linq;

namespace NLP.Common.Text
{
    public static partial class WordSimilarityScores
    {
        const double alphaWgtDiff = 0.22314355131420976;

        public static double WeightedDifferenceScore(string query, string key)
        {

            int queryIndex = 0;
            int keyIndex = 0;
            double totalDiff = 0;
            while (queryIndex < query.Length && keyIndex < key.Length)
            {
                if (query[queryIndex] == key[keyIndex])
                {
                    queryIndex++;
                    keyIndex++;
                }
                else
                {
                    var maxDistQry = 3;
                    var maxDistKey = 3;

                    // Offsets ii and jj each run 0..2 within bounds, tried by smallest ii+jj, and
                    // the stable sort keeps smaller ii first on ties. Example: "color" vs "colour"
                    // mismatch at index 4; (0,1) matches 'r', so "u" goes to ComputeDiff and both
                    // indices move past the 'r'.
                    var candidates = Enumerable.Range(0, maxDistQry)
                        .Where(ii => queryIndex + ii < query.Length)
                        .SelectMany(ii => Enumerable.Range(0, maxDistKey), (ii, jj) => new { ii, jj })
                        .Where(a => keyIndex + a.jj < key.Length)
                        .OrderBy(a => a.ii + a.jj)
                        .Select(a => (a.ii, a.jj));

                    bool found = false;
                    foreach (var candidate in candidates)
                    {
                        if (query[queryIndex + candidate.ii] == key[keyIndex + candidate.jj])
                        {
                            totalDiff += ComputeDiff(query.Skip(queryIndex).Take(candidate.ii), key.Skip(keyIndex).Take(candidate.jj));
                            queryIndex += candidate.ii + 1;
                            keyIndex += candidate.jj + 1;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // No resync while at least three characters remain on both sides counts as
                        // unrelated and scores 0; otherwise the remaining tails are compared
                        // below.
                        if (queryIndex + maxDistQry <= query.Length && keyIndex + maxDistKey <= key.Length)
                            return 0;
                        break;
                    }
                }
            }
            if (queryIndex < query.Length || keyIndex < key.Length)
            {
                totalDiff += ComputeDiff(query.Skip(queryIndex), key.Skip(keyIndex));
            }
            return Math.Exp(-alphaWgtDiff * totalDiff);
        }
    }
}
