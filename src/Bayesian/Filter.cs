using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AnswerCloudKnownObjects.Bayesian
{
    // The Bayesian filter of one category: for each word, the probability that a page holding it
    // belongs to the category.
    public class Filter
    {
        internal readonly SortedDictionary<string, double> Probabilities = new SortedDictionary<string, double>(StringComparer.Ordinal);

        public void Load(Corpus misses, Corpus hits)
        {
            // A corpus with no words gives 0 for its share: its counts are all 0.
            double hitTotal = Math.Max(1, hits.Counts.Values.Sum());
            double missTotal = Math.Max(1, misses.Counts.Values.Sum());
            foreach (var word in hits.Counts.Keys.Union(misses.Counts.Keys))
            {
                double hit = hits.Counts.GetValueOrDefault(word) / hitTotal;
                double miss = misses.Counts.GetValueOrDefault(word) / missTotal;
                Probabilities[word] = hit / (hit + miss);
            }
        }

        public void ToFile(string file)
        {
            File.WriteAllLines(file, Probabilities.Select(p => p.Key + " " + p.Value.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
