/*
 * Builds one corpus.txt for each category folder below a base folder, using the
 * AnswerCloudKnownObjects.Bayesian Corpus and Filter types. Main queues the base folder's child
 * folders, and analyze is then called repeatedly: it takes one folder, gathers the page text in
 * its own subtree as hits, and gathers page text from the rest of the tree as misses. The rest of
 * the tree excludes branches that share a name piece with the folder's category path. Both corpora
 * go to a Filter, which writes corpus.txt, and the folder's children are queued. loadrec does the
 * recursive gathering and caches token counts for each page beside the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using AnswerCloudKnownObjects.Bayesian;

namespace CatgoryCorpusBuilder
{
    class Program
    {
        //D:\Discs\apps\zip\Top
        static string basedir = "D:\\Discs\\apps\\zip\\Top";
        // "{ mobile sub category } \ Top \ { first sub category } \ ... { n level sub category }" ?
        static int leveldeep = 4;
        /// <summary>
        /// Marks where the category part of a path starts; everything after the first "\Top\" is
        /// the category, for example "Arts\Movies".
        /// </summary>
        static string topmarker = Path.DirectorySeparatorChar + "Top" + Path.DirectorySeparatorChar;
        /// <summary>
        /// Folders still to be processed; analyze takes from it and adds to it under a lock, so
        /// each folder is visited after its parent.
        /// </summary>
        static Queue<string> q = new Queue<string>(100000);
        static Dictionary<string, Corpus> Corpuses = new Dictionary<string, Corpus>();
        /// <summary>
        /// Receives the current thread's name once per analyze call, from its finally block.
        /// </summary>
        static System.Collections.Generic.List<string> donethreads = new List<string>();
        /// <summary>
        /// Time of the last progress line from loadrec, shared by all calls so output is throttled
        /// across the whole run.
        /// </summary>
        static DateTime lout = DateTime.Now;
        static void Main(string[] args)
        {
            if (args.Length > 0) basedir = args[0];
            string[] topdirs = Directory.GetDirectories(basedir);



            foreach (var d in topdirs)
            {
                // Any top folder whose name ends in "adult", ignoring case, is left out together
                // with its whole subtree.
                if(!d.ToLower().EndsWith("adult"))
                q.Enqueue(d);
            }


            Thread[] tds = new Thread[7];
            // analyze runs on this thread and queues the children of each folder it handles, so
            // the loop ends only when no folders are left at any depth.
            while(q.Count>0)
            {
                analyze();
            }

        }

        private static void analyze()
        {
            try {
                string n = "";

                lock (q)
                {

                    // Dequeue on an empty queue throws; the exception is swallowed and n stays "",
                    // so the call returns at the next check.
                    try
                    {
                        n = q.Dequeue();
                    }
                    catch (Exception)
                    { }
                }


                if (n == "") return;
                // Depth is measured on the part of the path after "\Top\"; a path without that
                // marker is kept whole, so the base folder itself, a rooted path, is never cut off
                // by the depth test.
                var st = n.Contains(topmarker) ? n.Split(new string[] { topmarker }, StringSplitOptions.None)[1] : n;


                // With leveldeep 4, "Arts\Movies\Genres\Comedy" (4 pieces) is processed, but
                // "Arts\Movies\Genres\Comedy\Old" (5) returns here, before its children are
                // queued, so the walk stops at that depth.
                if (st.Split(Path.DirectorySeparatorChar).Length > leveldeep && !Path.IsPathRooted(st)) return;
                Console.WriteLine(n.Split(new string[] { topmarker }, StringSplitOptions.None)[1] + " " + File.Exists(Path.Combine(n, "corpus.txt")));

                Console.WriteLine("=========================================================");
                // Deleting first makes the next test true, so corpus.txt is rebuilt on every
                // visit.
                if (File.Exists(Path.Combine(n, "corpus.txt")))
                {
                    File.Delete(Path.Combine(n, "corpus.txt"));
                }
                if (!File.Exists(Path.Combine(n, "corpus.txt")))
                {



                    var ct = n.Split(new string[] { topmarker }, StringSplitOptions.None)[1].Split(new string[] { Path.DirectorySeparatorChar.ToString() }, StringSplitOptions.None).Length;

                    Filter crpt = new Filter();
                    Corpus crp = new Corpus();
                    Corpus crpf = new Corpus();

                    Console.WriteLine("Loading hits");
                    // A failure while loading hits is only logged, and the misses still load. A
                    // failure in the misses load goes to the outer catch, which skips saving and
                    // queueing children.
                    try
                    {
                        loadrec(crp, n, n, false);
                    }catch(Exception e)
                    {
                        Console.WriteLine(e.Message);
                        Console.Write(e.StackTrace);
                    }
                    Console.WriteLine("Loading misses");
                    // Misses start at the base folder with exclude set, so loadrec drops every
                    // branch related to n.
                    loadrec(crpf, n, basedir, true); // Top

                    

                    Console.WriteLine("processing: " + n);
                    // Misses are passed first and hits second.
                    crpt.Load(crpf, crp);
                    Console.WriteLine("saving: " + n);
                    if (File.Exists(Path.Combine(n, "corpus.txt")))
                    {
                        File.Delete(Path.Combine(n, "corpus.txt"));
                    }
                    crpt.ToFile(Path.Combine(n, "corpus.txt"));



                    Console.WriteLine("saved: " + n);
                }
                // Children are queued only after this folder's corpus is written.
                var newdirs = Directory.GetDirectories(n);



                foreach (var d in newdirs)
                {
                    // The unlocked test avoids taking the lock for folders already queued, and the
                    // test is repeated inside the lock before enqueueing.
                    if (!q.Contains(d))
                    {
                        lock (q)
                        {
                            try
                            {
                                if (!q.Contains(d))
                                {
                                    q.Enqueue(d);
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                                Console.Write(e.StackTrace);
                            }
                        }

                    }
                }

            }

            catch (Exception e)
            {
                // Waits for a line of console input before this call ends, so a failure pauses the
                // whole loop.
                Console.WriteLine(e.Message);
                Console.Write(e.StackTrace);
                Console.ReadLine();
            }
            finally {
                // Runs after every call, including the early returns for an empty dequeue and for
                // depth.
                try
                {
                    var T = Thread.CurrentThread.Name;
                    Console.WriteLine("Closing Thread :" + T + " !!!");
                    donethreads.Add(T);
                    Console.WriteLine("Closed Thread :" + T + " !!!");
                }
                catch (Exception)
                { }
            }
        }

        
        /// <summary>
        /// Merges into crp the page files of dir and of its subfolders, visited in random order
        /// down to leveldeep pieces below "\Top\". With exclude set, it skips any subtree whose
        /// folder names share a piece with the category cat.
        /// </summary>
        private static void loadrec(Corpus crp, string cat, string dir, bool exclude)
        {

            string dt = dir.Contains(topmarker) ? dir.Split(new string[] { topmarker }, StringSplitOptions.None)[1] : dir;
            string cat_ = cat.Contains(topmarker) ? cat.Split(new string[] { topmarker }, StringSplitOptions.None)[1] : cat;
            if (dt.Split(Path.DirectorySeparatorChar).Length > leveldeep && !Path.IsPathRooted(dt)) return;

            // Prints at most one progress line every 5 seconds.
            if (DateTime.Now.Subtract(lout).TotalSeconds > 5)
            {
                lout = DateTime.Now;
                Console.WriteLine(Thread.CurrentThread.Name + ": [" + cat_ + "] " + dt + " " + exclude);
            }
            if (exclude)
            {



                // strict : exclude needs no further checks!
                var orgs = cat.Split(new string[] { topmarker }, StringSplitOptions.None);
                if (orgs.Length > 1)
                {
                    // Example: category "Arts\Movies_and_TV" gives the pieces Arts, Movies, and,
                    // TV, world, regional, reference. Any folder whose path below the base, cut the
                    // same way, has one of these as a piece, ignoring case, is skipped with its whole
                    // subtree.
                    string fu = orgs[1] + ",world,regional,reference";
                    var orgnames = fu.Split(new string[] { Path.DirectorySeparatorChar.ToString(), "_", "," }, StringSplitOptions.None);
                    // For the base folder itself this gives ".", which matches no piece, so the
                    // base folder is never skipped.
                    var dirnames = Path.GetRelativePath(basedir, dir).ToLower().Split(Path.DirectorySeparatorChar, '_', ',');
                    foreach (var s in orgnames)
                    {
                        // "and" and empty pieces are ignored because they would match many folders.
                        if (s != "" && s.ToLower() != "and" && dirnames.Contains(s.ToLower()) && exclude)
                        {

                            return;
                        }
                    }
                }
            }

            // passed: exclude tested, now using cat mingle
            string org = cat + " " + dir + " " + exclude;


            // Removes files that carry the processed suffix twice, as the rename below would give
            // when applied to an already processed name.
            var ofilestodelete = Directory.GetFiles(dir, "page_*_Processed_Processed.txt");


            foreach (var f in ofilestodelete)
            {
                File.Delete(f);
            }


            // This pattern also matches the cached "_Processed.txt" files, which is why they are
            // skipped just below.
            var files = Directory.GetFiles(dir, "page_*.txt");
            foreach (var f in files)
            {
                if (f.EndsWith("_Processed.txt"))
                    continue;
                try { 
                // A cached page_3_Processed.txt beside page_3.txt is loaded in place of
                // re-tokenizing page_3.txt.
                if (File.Exists(f.Replace(".txt", "_Processed.txt")))
                {
                    crp.Merge(new Corpus(f.Replace(".txt", "_Processed.txt"), true));
                    }
                    else
                    {
                            // When no cache exists, the page is tokenized, its token counts are
                            // written as the cache for later runs, and then it is merged.
                            var crp_ = new Corpus(f);


                            if (!File.Exists(f.Replace(".txt", "_Processed.txt")))
                                crp_.SaveTokenCounts(f.Replace(".txt", "_Processed.txt"));

                    crp.Merge(
                            crp_
                        );
                            crp_ = null;
                    }
                }
                catch (Exception e)
                {
                    // A failing page is logged and skipped, and the remaining pages still load.
                    Console.WriteLine(Thread.CurrentThread.Name + "! ERR " + f + e.Message + "\n" + e.StackTrace);
                }
            }
            var newdirs_ = Directory.GetDirectories(dir);
            // Subfolders are shuffled by giving each a distinct random key; iterating the sorted
            // keys' values yields a random visiting order.
            SortedDictionary<double, string> kl = new SortedDictionary<double, string>();
            // The seed is the current millisecond, 0 to 999, so calls within the same millisecond
            // shuffle folder lists of equal length the same way.
            var rnd = new Random(DateTime.Now.Millisecond);
            var dt_ = dir.Contains(topmarker) ? dir.Split(new string[] { topmarker }, StringSplitOptions.None)[1] : dir;

            if (dt_.Split(Path.DirectorySeparatorChar).Length > leveldeep && !Path.IsPathRooted(dt)) return;
            foreach (var ai in newdirs_)
            {

                double ix;
                ix = rnd.NextDouble();
                while (kl.ContainsKey(ix))
                {
                    ix = rnd.NextDouble();
                }
                kl.Add(ix, ai);
            }
            




            // Each child enters loadrec again with the same cat and exclude flag, so the depth and
            // exclusion tests are applied to every folder on entry.
            foreach (var d in kl.Values)
            {
                var d_ = dir.Contains(topmarker) ? dir.Split(new string[] { topmarker }, StringSplitOptions.None)[1] : dir;

                if (d_.Split(Path.DirectorySeparatorChar).Length > leveldeep && !Path.IsPathRooted(dt)) return;

                loadrec(crp, cat, d, exclude);
            }








        }

        
    }
}
