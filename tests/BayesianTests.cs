/*
 * Checks Corpus and Filter on small pages written to temporary files: how text is cut into words,
 * how counts round-trip and merge, which count lines are rejected, and the hit shares Filter.Load
 * derives.
 */
using System;
using System.IO;
using AnswerCloudKnownObjects.Bayesian;
using Xunit;

namespace CatgoryCorpusBuilder.Tests
{
    public class BayesianTests
    {
        private static string Write(params string[] lines)
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void PageIsCutIntoLowerCaseWordsOfLettersAndDigits()
        {
            // The accent and the punctuation still give three "héllo"; "_x_" yields "x", and
            // "r2d2" stays whole because digits join letters.
            var page = new Corpus(Write("Héllo, héllo-WORLD!", "r2d2  _x_ héllo"));

            Assert.Equal(3, page.Counts["héllo"]);
            Assert.Equal(1, page.Counts["world"]);
            Assert.Equal(1, page.Counts["r2d2"]);
            Assert.Equal(1, page.Counts["x"]);
            Assert.Equal(4, page.Counts.Count);
        }

        [Fact]
        public void SavedCountsReadBackAndMergeAddsThem()
        {
            var page = new Corpus(Write("a b b"));
            var file = Path.GetTempFileName();
            page.SaveTokenCounts(file);

            // The saved file holds a 1 and b 2; reading it back and merging the page doubles them
            // to 2 and 4.
            var merged = new Corpus(file, true);
            merged.Merge(page);

            Assert.Equal(new[] { "a 1", "b 2" }, File.ReadAllLines(file));
            Assert.Equal(2, merged.Counts["a"]);
            Assert.Equal(4, merged.Counts["b"]);
        }

        [Theory]
        [InlineData("word")]
        [InlineData("word x")]
        [InlineData(" 1")]
        public void MalformedCountLineThrows(string line)
        {
            Assert.Throws<FormatException>(() => new Corpus(Write("ok 1", line), true));
        }

        [Fact]
        public void LoadGivesTheShareOfHitsForEachWord()
        {
            var filter = new Filter();
            // Misses come first: "only" appears just in the hits, so its share is 1, and "other"
            // just in the misses, so 0.
            filter.Load(new Corpus(Write("both other other other")), new Corpus(Write("only both")));

            Assert.Equal(1.0, filter.Probabilities["only"]);
            // hit 1/2, miss 1/4: 0.5 / 0.75
            Assert.Equal(2.0 / 3, filter.Probabilities["both"], 12);
            Assert.Equal(0.0, filter.Probabilities["other"]);
        }

        [Fact]
        public void EmptyHitsGiveZeroNotNaN()
        {
            var filter = new Filter();
            // The empty hit corpus has total 0, which Load raises to 1, so "word" gets 0 / (0 + 1)
            // = 0 rather than 0 / 0.
            filter.Load(new Corpus(Write("word")), new Corpus());
            var file = Path.GetTempFileName();
            filter.ToFile(file);

            Assert.Equal(new[] { "word 0" }, File.ReadAllLines(file));
        }
    }
}
