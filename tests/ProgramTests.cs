/*
 * Starts the built CatgoryCorpusBuilder as its own dotnet process over a fresh temporary tree with
 * one page per category folder, then checks the corpus.txt files it leaves: which folders get one,
 * the probabilities in them, how cached _Processed pages are reused, and that a broken cache is
 * reported while the run goes on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using AnswerCloudKnownObjects.Bayesian;
using Xunit;

namespace CatgoryCorpusBuilder.Tests
{
    // Runs the built program on a tree of its own, as the README starts it.
    public class ProgramTests
    {
        /// <summary>
        /// Creates the folder if needed and writes page_1.txt there, replacing any earlier page of
        /// that folder.
        /// </summary>
        private static string Page(string top, string folder, string text)
        {
            Directory.CreateDirectory(Path.Combine(top, folder));
            var page = Path.Combine(top, folder, "page_1.txt");
            File.WriteAllText(page, text);
            return page;
        }

        // Top lies five folders deep, below a folder named like the category Arts.
        private static string Tree()
        {
            var top = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "arts", "Top");
            Page(top, "Arts", "alpha shared shared");
            Page(top, "Arts/Movies", "film");
            Page(top, "Arts/A", "letter shared");
            Page(top, "Arts/A/B/C/D", "deep");
            Page(top, "Science", "shared beta beta");
            Page(top, "World", "worldword");
            Page(top, "Regional", "regionword");
            Page(top, "Adult", "adultword");
            return top;
        }

        private static string Run(string top)
        {
            // Standard input is closed at once so the program can't wait on the console, and
            // output is read to the end before WaitForExit so a full pipe can't block it.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The program's dll is expected beside the assembly that holds Corpus.
            start.ArgumentList.Add(Path.Combine(Path.GetDirectoryName(typeof(Corpus).Assembly.Location), "CatgoryCorpusBuilder.dll"));
            start.ArgumentList.Add(top);
            using var program = Process.Start(start);
            program.StandardInput.Close();
            var output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            Assert.Equal(0, program.ExitCode);
            return output;
        }

        private static string CorpusFile(string top, string folder)
        {
            return Path.Combine(top, folder, "corpus.txt");
        }

        private static Dictionary<string, double> Probabilities(string top, string folder)
        {
            // Each line is split at its space into a word and an invariant-culture number.
            return File.ReadAllLines(CorpusFile(top, folder)).Select(l => l.Split(' ')).ToDictionary(p => p[0], p => double.Parse(p[1], CultureInfo.InvariantCulture));
        }

        [Fact]
        public void EachCategoryDownToFourLevelsGetsItsCorpus()
        {
            var top = Tree();
            Run(top);

            // Arts/A/B/C, four levels below Top, gets a corpus; Arts/A/B/C/D at five does not, and
            // neither does Adult.
            foreach (var folder in new[] { "Arts", "Arts/Movies", "Arts/A", "Arts/A/B", "Arts/A/B/C", "Science", "World" })
                Assert.True(File.Exists(CorpusFile(top, folder)), folder);
            Assert.False(File.Exists(CorpusFile(top, "Adult")));
            Assert.False(File.Exists(CorpusFile(top, "Arts/A/B/C/D")));

            var arts = Probabilities(top, "Arts");
            Assert.Equal(1.0, arts["alpha"]);
            // hits: Arts, Arts/Movies and Arts/A, 6 words, 3 of them "shared";
            // misses: Science and Adult, 4 words, 1 of them "shared": 0.5 / (0.5 + 0.25)
            Assert.Equal(2.0 / 3, arts["shared"], 12);
            // Words seen only on World, Regional or the too-deep page belong to neither the hits
            // nor the misses of Arts.
            Assert.False(arts.ContainsKey("worldword"));
            Assert.False(arts.ContainsKey("regionword"));
            Assert.False(arts.ContainsKey("deep"));
            // The piece "A" drops only folders named A, so the misses are again Science and Adult.
            Assert.Equal(2.0 / 3, Probabilities(top, "Arts/A")["shared"], 12);
        }

        [Fact]
        public void PagesAreReadFromTheirCacheOnTheNextRun()
        {
            var top = Tree();
            Run(top);
            var before = File.ReadAllText(CorpusFile(top, "Arts"));
            // The first run leaves a count cache beside the page, in the format SaveTokenCounts
            // writes.
            Assert.Equal(new[] { "alpha 1", "shared 2" }, File.ReadAllLines(Path.Combine(top, "Arts", "page_1_Processed.txt")));

            // The page text changes, yet the second run must read the old cache, so the Arts
            // corpus stays the same; a file with the suffix twice is expected to be gone.
            var page = Page(top, "Arts", "changed");
            var stray = page.Replace(".txt", "_Processed_Processed.txt");
            File.WriteAllText(stray, "alpha 1");
            Run(top);

            Assert.Equal(before, File.ReadAllText(CorpusFile(top, "Arts")));
            Assert.False(File.Exists(stray));
        }

        [Fact]
        public void BrokenCacheIsReportedAndTheRunGoesOn()
        {
            var top = Tree();
            var page = Page(top, "Science", "shared");
            // "shared two" is not a word and a count, so this cache can't be read; the output must
            // name the page after "! ERR " and the other corpora must still appear.
            File.WriteAllText(page.Replace(".txt", "_Processed.txt"), "shared two");

            var output = Run(top);

            Assert.Contains("! ERR " + page, output);
            foreach (var folder in new[] { "Arts", "Arts/Movies", "Science", "World" })
                Assert.True(File.Exists(CorpusFile(top, folder)), folder);
        }
    }
}
