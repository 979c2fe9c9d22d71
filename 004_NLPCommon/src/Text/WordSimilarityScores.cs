using System;
using System.Linq;

namespace NLP.Common.Text
{
    public static partial class WordSimilarityScores
    {
        const double alphaWgtDiff = 0.22314355131420976;

        public static double WeightedDifferenceScore(string qry_word, string key_word)
        {

            int qry_i = 0;
            int key_j = 0;
            double totalIdiff = 0;
            while (qry_i < qry_word.Length && key_j < key_word.Length)
            {
                if (qry_word[qry_i] == key_word[key_j])
                {
                    qry_i++;
                    key_j++;
                }
                else
                {
                    var maxDistQry = 3;
                    var maxDistKey = 3;

                    var cands = Enumerable.Range(0, maxDistQry)
                        .Where(ii => qry_i + ii < qry_word.Length)
                        .SelectMany(ii => Enumerable.Range(0, maxDistKey), (ii, jj) => new { ii, jj })
                        .Where(a => key_j + a.jj < key_word.Length)
                        .OrderBy(a => a.ii + a.jj)
                        .Select(a => (a.ii, a.jj));

                    bool found = false;
                    foreach (var cand in cands)
                    {
                        if (qry_word[qry_i + cand.ii] == key_word[key_j + cand.jj])
                        {
                            totalIdiff += ComputeDiff(qry_word.Skip(qry_i).Take(cand.ii), key_word.Skip(key_j).Take(cand.jj));
                            qry_i += cand.ii + 1;
                            key_j += cand.jj + 1;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        if (qry_i + maxDistQry <= qry_word.Length && key_j + maxDistKey <= key_word.Length)
                            return 0;
                        break;
                    }
                }
            }
            if (qry_i < qry_word.Length || key_j < key_word.Length)
            {
                totalIdiff += ComputeDiff(qry_word.Skip(qry_i), key_word.Skip(key_j));
            }
            return Math.Exp(-alphaWgtDiff * totalIdiff);
        }
    }
}
