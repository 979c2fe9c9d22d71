/*
 * Builds a similarity graph over text sources and uses it to pick supporting sources for a given
 * one. The constructor stems each source's words into Nodes, derives rarity weights, then links
 * every node in parallel to at most 20 best-scoring neighbours in Edges. GetSupport walks only
 * those edges, greedily choosing neighbours that cover words not yet covered, scaled by a
 * caller-supplied confidence.
 */
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace NLP.Common.Text
{
    public class SupportGraph 
    {
        private bool stemErrorLogged=false;
        public Dictionary<string, List<string>> Nodes { get; }
        public ConcurrentDictionary<string, List<string>> Edges { get; }
        public IReadOnlyDictionary<string, double> WordWeights { get; }
        public Stemmer Stemmer { get; }
        public HashSet<string> StopWords { get; }
        /// <summary>
        /// Number of greedy passes in GetSupport; each pass restarts from the full word set of the
        /// source.
        /// </summary>
        private int cycles = 3;

        public SupportGraph(IEnumerable<(string id, string content)> sources, string sourceLanguage)
        {
            Stemmer = Stemmer.Get(sourceLanguage);            
            // Stop words are stemmed like source words so that ExceptWith can match them.
            StopWords = new HashSet<string>(NLP.Common.Text.StopWords.Get(sourceLanguage).Select(s => Stem(s)));

            IntCounter<string> wordCounter = new IntCounter<string>();

            Nodes = new Dictionary<string, List<string>>();
            if (sources != null)
            {

                foreach (var source in sources)
                {
                    var id = source.id;
                    var content = source.content;
                    try
                    {
                        var values = GetWords(content)//
                            .Where(w => !string.IsNullOrWhiteSpace(w))//
                            .ToList();
                        // A duplicate id throws here, is logged, and its words are not counted, so
                        // the first source with that id is kept.
                        Nodes.Add(id, values);
                        wordCounter.Inc(values, 1);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Failed to add source {@Id} to the support graph.", id);
                    }
                }
            }
            else
            {
                Log.Warning("No sourced to build support graph.");
            }

            // Weight is (1/count)^0.7, so rarer words weigh more: a count of 1 gives 1.0, a count
            // of 8 about 0.23.
            WordWeights = wordCounter.ToDictionary(kv => kv.Key, kv => Math.Pow(1.0 / kv.Value, 0.7));
            Edges = new ConcurrentDictionary<string, List<string>>();
            BuildEdges();

        }

        private string Stem(string s)
        {
            try
            {
                return Stemmer.Stem(s);
            }
            catch (Exception e)
            {
                if(!stemErrorLogged)
                    Log.Error(e, "Failed to stem word.");
                stemErrorLogged = true;
                return s;
            }
        }

        private List<string> GetWords(string text)
        {
            // Tokens are runs of word characters and hyphens, stemmed with order and duplicates
            // kept.
            return Regex.Matches(text ?? "", "[\\w\\-]+")//
                .Cast<Match>()//
                .Select(m => Stem(m.Value))//
                 .ToList();
        }

        private void BuildEdges()
        {
            var keys = Nodes.Keys.ToList();
            var tasks = new List<Task>();
            // Example: 10 nodes on 4 processors give batches of 3 starting at 0, 3, 6 and 9, so
            // four tasks; the +1 keeps the size above zero.
            int batchSize = keys.Count / Environment.ProcessorCount + 1;
            for (int i = 0; i < keys.Count; i += batchSize)
            {
                var batch = keys.Skip(i).Take(batchSize);
                tasks.Add(Task.Run(() =>
                {
                    foreach (var cur in batch)
                    {
                        try
                        {
                            // Tokens of word characters containing a digit are left out, as are
                            // stop words; only the current side is filtered this way.
                            var curSet = new HashSet<string>(Nodes[cur].Where(s => !Regex.IsMatch(s, @"^\w*\d+\w*$")));
                            curSet.ExceptWith(StopWords);

                            // Ordered by score then id, so Min is the weakest kept candidate;
                            // adding then removing Min caps the set at 20.
                            var bestOthers = new SortedSet<(double score, string next)>();

                            foreach (var other in keys)
                            {
                                try
                                {
                                    if (cur == other)
                                        continue;

                                    var otherWords = Nodes[other];

                                    var score = ComputeScore(curSet, otherWords);
                                    if (score > 0.001 && (bestOthers.Count < 20 || score > bestOthers.Min.score))
                                    {
                                        bestOthers.Add((score, other));
                                        if (bestOthers.Count > 20)
                                            bestOthers.Remove(bestOthers.Min);
                                    }

                                }
                                catch (Exception e)
                                {
                                    Log.Error(e, "Failed to score edge candidates for item in support graph.");
                                }
                            }

                            // SortedSet enumerates ascending, so the list starts with the lowest
                            // score. A node whose processing threw gets no entry, and GetSupport
                            // returns nothing for it.
                            Edges[cur] = bestOthers.Select(c => c.next).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Failed to build support graph edges for batch.");
                        }
                    }
                }));
            }
            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// Sums weights of distinct current words found in the other node, damped by the other
        /// node's distinct new words: shared weights 1.0 and 0.5 with 10 new words give 1.5 *
        /// e^-0.5, about 0.91.
        /// </summary>
        private double ComputeScore(HashSet<string> curSet, List<string> otherWords)
        {
            var shared = curSet.Intersect(otherWords).ToList();
            var newWords = otherWords.Except(curSet).Distinct().ToList();
            var score = shared.Sum(w => WordWeights[w]) * Math.Exp(-0.05 * newWords.Count);
            return score;
        }

        /// <summary>
        /// Returns neighbour ids in the order chosen; an unknown id or one without edges gives an
        /// empty list.
        /// </summary>
        public List<string> GetSupport(string id, Func<string, double> getConfidence)
        {
            if (!Nodes.ContainsKey(id) || !Edges.ContainsKey(id))
                return new List<string>();
            List<string> res = new List<string>();

            var cur = Nodes[id];
            var candidates = Edges[id];
            var visited = new HashSet<string>() { id };

            // visited persists across passes while curSet is rebuilt from the source's words, so a
            // neighbour passed over because its words were already covered can still be chosen in
            // a later pass.
            for (int cycle = 0; cycle < cycles; cycle++)
            {
                var curSet = new HashSet<string>(cur.Where(s => !Regex.IsMatch(s, @"^\w*\d+\w*$")));
                curSet.ExceptWith(StopWords);

                for (int i = 0; i < candidates.Count; i++)
                {
                    double optScore = 0;
                    string opt = "";
                    foreach (var neighbour in Edges[id])
                    {
                        if (!visited.Contains(neighbour))
                        {
                            var confidence = getConfidence(neighbour);
                            if (confidence <= 0)
                                continue;
                            var neighbourWords = Nodes[neighbour];
                            var score = ComputeScore(curSet, neighbourWords) * confidence;
                            if (score > optScore)
                            {
                                optScore = score;
                                opt = neighbour;
                            }
                        }
                    }
                    // No unvisited neighbour scored above zero, so this pass ends.
                    if (string.IsNullOrEmpty(opt))
                        break;
                    res.Add(opt);
                    visited.Add(opt);
                    // Removing the chosen node's words makes the next pick favour words still
                    // uncovered.
                    curSet.ExceptWith(Nodes[opt]);
                }
            }

            return res;
        }
    }
}
