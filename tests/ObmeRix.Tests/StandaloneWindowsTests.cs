using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelraVex.ObmeRix.Mru;
using BelraVex.ObmeRix.Standalone;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The Standalone's code search and recent files, through the classes the editor and the main
    /// window use. (The editor, find references from a report's .dpn, go-to, zoom and options jobs are
    /// in StandaloneEditorTests.cs.)
    /// </summary>
    public class StandaloneWindowsTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "sawindows" + Guid.NewGuid().ToString("N"));

        public StandaloneWindowsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        static readonly Type DependencyManagerType =
            typeof(CodeSearchUtils).Assembly.GetType("BelraVex.ObmeRix.DependencyManagement.DependencyManager");

        static object DependencyManager
        {
            get { return DependencyManagerType.GetProperty("Instance").GetValue(null); }
        }

        /// <summary>
        /// Dependencies as the report window reads them from the .dpn beside a report (see
        /// StandaloneEditorTests for the whole path): they go to the DependencyManager, which the
        /// editor's find references and find definitions search.
        /// </summary>
        string WriteDependencies(params string[] files)
        {
            var dependencies = new List<KeyValuePair<long, HashSet<string>>>
            {
                new KeyValuePair<long, HashSet<string>>(1, new HashSet<string>(files))
            };
            string dpn = Path.Combine(_dir, "report.dpn");
            using (var stream = File.Create(dpn))
                ProtoBuf.Serializer.Serialize(stream, dependencies);
            using (var stream = File.OpenRead(dpn))
                DependencyManagerType.GetProperty("Dependencies").SetValue(DependencyManager,
                    ProtoBuf.Serializer.Deserialize<IEnumerable<KeyValuePair<long, HashSet<string>>>>(stream));
            return dpn;
        }

        internal static bool Search(string method, string file, string symbol, SynchronizedBindingList<FindResult> results)
        {
            return (bool)DependencyManagerType.GetMethod(method).Invoke(DependencyManager,
                new object[] { file, symbol, results, CancellationToken.None });
        }

        /// <summary>
        /// A file that has no part in the dependency data is not searched: the editor then tells the
        /// user so.
        /// </summary>
        [Fact]
        public void FindReferencesInAFileOutsideTheDependencyFileFindsNothing()
        {
            string main = Path.Combine(_dir, "main.cpp");
            string other = Path.Combine(_dir, "other.cpp");
            File.WriteAllText(main, "int counter;\n");
            File.WriteAllText(other, "int counter;\n");
            WriteDependencies(main);

            var results = new SynchronizedBindingList<FindResult>();
            Assert.False(Search("FindAllReferences", other, "counter", results));
            Assert.Empty(results);
        }

        /// <summary>
        /// Definition search in a file whose first hit is a definition and whose later hit is not:
        /// the file is still reported as found, beside its one match.
        /// </summary>
        [Fact]
        public void DefinitionSearchKeepsAFileFoundAfterALaterHitThatIsNoDefinition()
        {
            string file = Path.Combine(_dir, "shape.h");
            File.WriteAllText(file, "struct Shape {};\nShape make();\n");

            var results = new SynchronizedBindingList<FindResult>();
            bool found = false;
            CodeSearchUtils.FindTablessTextInFile("Shape", "Shape", file, results, StringComparison.InvariantCulture, SearchMode.CppDefinition, ref found);
            Assert.Single(results);
            Assert.True(found);
        }

        /// <summary>
        /// The recent-files menu as the main window keeps it: a report opened is listed first, and is
        /// listed again by the menu of the next run.
        /// </summary>
        [Fact]
        public void RecentFilesPersistAcrossRuns()
        {
            var storage = new FileInfo(Path.Combine(_dir, "settings", "RecentFilesStandalone.mru"));
            string first = Path.Combine(_dir, "first.plog"), second = Path.Combine(_dir, "second.plog");

            var menu = new MruStripMenu(new ToolStripMruRootItem(new ToolStripMenuItem("Recent Files")), (n, f) => { },
                storage, 10, new ToolStripMruMenuItemFactory());
            menu.LoadFromFileStorage();
            menu.AddFile(first);
            menu.AddFile(second);
            menu.AddFile(first);
            menu.SaveToFileStorage();

            var rootItem = new ToolStripMenuItem("Recent Files");
            string clicked = null;
            var nextRun = new MruStripMenu(new ToolStripMruRootItem(rootItem), (n, f) => clicked = f,
                storage, 10, new ToolStripMruMenuItemFactory());
            nextRun.LoadFromFileStorage();

            Assert.Equal(new[] { "1 " + first, "2 " + second }, rootItem.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
            rootItem.DropDownItems[1].PerformClick();
            Assert.Equal(second, clicked);
        }
    }
}
