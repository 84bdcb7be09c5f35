/*
 * Counts words, either by cutting page text into lowercase words or by reading back the word-count
 * lines that SaveTokenCounts writes; Merge sums another corpus into this one, so many pages can be
 * pooled into one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace AnswerCloudKnownObjects.Bayesian
{
    // The word counts of one page or of many.
    public class Corpus
    {
        internal readonly Dictionary<string, long> Counts = new Dictionary<string, long>();

        public Corpus()
        {
        }

        // Reads a page and counts its words.
        public Corpus(string file) : this(file, false)
        {
        }

        // tokenCounts: the file holds counts as SaveTokenCounts writes them, not page text.
        public Corpus(string file, bool tokenCounts)
        {
            if (!tokenCounts)
            {
                // Anything but letters and decimal digits separates words, underscore included; a
                // separator at either end leaves an empty piece, which is skipped below.
                foreach (var word in Regex.Split(File.ReadAllText(file).ToLowerInvariant(), @"[^\p{L}\p{Nd}]+"))
                {
                    if (word != "")
                        Add(word, 1);
                }
                return;
            }
            foreach (var line in File.ReadAllLines(file))
            {
                var parts = line.Split(' ');
                // A line must be one word, a single space and plain digits; "word", "word x" and "
                // 1" each throw FormatException, and a repeated word adds up.
                if (parts.Length != 2 || parts[0] == "")
                    throw new FormatException("Not a word and a count: \"" + line + "\" in " + file);
                Add(parts[0], long.Parse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture));
            }
        }

        public void SaveTokenCounts(string file)
        {
            File.WriteAllLines(file, Counts.Select(c => c.Key + " " + c.Value));
        }

        public void Merge(Corpus other)
        {
            foreach (var c in other.Counts)
                Add(c.Key, c.Value);
        }

        private void Add(string word, long count)
        {
            // An unseen word starts at 0.
            Counts[word] = Counts.GetValueOrDefault(word) + count;
        }
    }
}
