/*
 * Tests the analyzer's command line: the dependency cache checked against its sources root and
 * saved to disk, how one dependency unit is serialized, and cancelling a run through a marker on
 * standard input. xUnit builds a new instance for every test, so each test gets its own temporary
 * folder, made by the constructor and deleted by Dispose. The tests replace Console.In and
 * subscribe to the static DependencyCache.MakeHashError, both of which are shared by the whole
 * process, so the class joins the "Command line run" collection, whose tests xUnit does not run in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// What the command line checks before and cancels during a run: the dependency cache against its sources
    /// root (--dependencyCacheSourcesRoot), and the cancel marker of a --writeToStdout run.
    /// </summary>
    [Collection("Command line run")]
    public class AnalyzerCommandLineCacheTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance keeps tests, and repeated runs, from seeing one another's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AnalyzerCommandLineCacheTests", Guid.NewGuid().ToString("N"));

        public AnalyzerCommandLineCacheTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "src"));
        }

        public void Dispose()
        {
            // The recursive delete also removes the caches folder that Save writes.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void DependencyCacheIsValidatedAgainstItsSourcesRootAndSavedWithHashes()
        {
            // The root ends in a separator, and the saved file is later expected to hold the bare
            // name a.cpp.
            var root = Path.Combine(_dir, "src") + Path.DirectorySeparatorChar;
            var source = Path.Combine(root, "a.cpp");
            var missing = Path.Combine(root, "gone.cpp");
            File.WriteAllText(source, "int a;");
            var project = Path.Combine(_dir, "App.vcxproj");
            var cacheRoot = Path.Combine(_dir, "caches");
            string hashError = null;
            // The handler keeps only the last message; it is removed in finally so it does not
            // outlive this test.
            DependencyCache.MakeHashErrorHandler onHashError = (sender, e) => hashError = e.Message;
            DependencyCache.MakeHashError += onHashError;
            try
            {
                // gone.cpp is never written, so hashing it during Save has to fail and raise
                // MakeHashError, which is what the NotNull check after Save asserts.
                var cache = new DependencyCache(project, new[] { source, missing }, cacheRoot, root, true, false, false);
                Assert.Equal(DependencyCache.ValidationResult.Success, cache.ValidateFilePath());
                cache.AddDependencies(source, new[] { Path.Combine(root, "a.h") });
                cache.AddDependencies(missing, new string[0]);
                cache.Save();
                Assert.NotNull(hashError);
                Assert.True(cache.DependsOnAny(source, new[] { Path.Combine(root, "a.h") }));
            }
            finally
            {
                DependencyCache.MakeHashError -= onHashError;
            }

            // The cache file is named after the project file plus ".deps.json", inside cacheRoot.
            var saved = File.ReadAllText(Path.Combine(cacheRoot, "App.vcxproj.deps.json"));
            Assert.Contains("|?|a.cpp", saved);
            Assert.Contains("\"Hash\"", saved);

            // A null sources root is reported as not specified, and a folder that does not exist
            // as not correct.
            Assert.Equal(DependencyCache.ValidationResult.DepCacheSourceRootNotSpecified,
                new DependencyCache(project, new[] { source }, cacheRoot, null, false, false, false).ValidateFilePath());
            Assert.Equal(DependencyCache.ValidationResult.DepCacheSourceRootNotCorrect,
                new DependencyCache(project, new[] { source }, cacheRoot, Path.Combine(_dir, "nowhere"), false, false, false).ValidateFilePath());
        }

        /// <summary>
        /// A unit's dependencies are written sorted by path, whatever order they were found in.
        /// </summary>
        [Fact]
        public void DependencyUnitIsWrittenWithItsDependenciesSorted()
        {
            // Reversing h0..h39 inserts h39 first, so a written order that only follows insertion
            // would fail; sorted order puts h10.h before h2.h.
            var headers = Enumerable.Range(0, 40).Select(i => Path.Combine(_dir, "src", "h" + i + ".h")).Reverse().ToDictionary(h => h, h => "");
            var unit = new DependencyUnit(Path.Combine(_dir, "src", "a.cpp"), headers);
            var json = JsonConvert.SerializeObject(new[] { new KeyValuePair<DependencyUnit, object>(unit, null) }, new DependencyUnitDictionaryConverter());
            var written = JArray.Parse(json)[0]["Dependencies"].Cast<JProperty>().Select(p => p.Name).ToList();
            Assert.Equal(headers.Keys.OrderBy(h => h), written);
        }

        [Fact]
        public void CancelMarkerOnStandardInputCancelsTheRun()
        {
            var stdin = Console.In;
            var finished = false;
            using (var tokenSource = new CancellationTokenSource())
            {
                try
                {
                    // The non-marker "progress" line comes first, so the marker is only found if
                    // reading goes past other lines.
                    Console.SetIn(new StringReader("progress" + Environment.NewLine + StdoutCommunication.CancelAnalysisMarker + Environment.NewLine));
                    StdoutCommunication.ProcessCancelAnalysisMarkerInStdIn(tokenSource, () => finished, e => { });
                    // WaitOne returns false after 10 seconds without cancellation, so the test
                    // fails instead of hanging.
                    Assert.True(tokenSource.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    finished = true;
                    // Console.In is process-wide and must be restored for the tests that run
                    // later.
                    Console.SetIn(stdin);
                }
            }
        }
    }
}
