using System;
using System.IO;
using System.Linq;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using Microsoft.CodeAnalysis;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The C# project parser's choice among the projects a workspace loads for a multi-targeted
    /// project ("App(net48)", "App(netstandard2.0)"): the target framework preferred, else the
    /// first. (MSBuild's project collection itself does not start under Mono: its .NET Framework
    /// build calls Windows' GetEnvironmentStrings, so the parsers' loading is not run here.)
    /// </summary>
    public class ProjectParsersTests
    {
        [Fact]
        public void MultiTargetedProjectResolvesToThePreferredFrameworkElseTheFirst()
        {
            var workspace = new AdhocWorkspace();
            var frameworks = new[] { "App(net48)", "App(netstandard2.0)", "App" }
                .Select(name => TargetFrameworkInfo.Create(workspace.AddProject(name, LanguageNames.CSharp)))
                .ToList();

            Assert.Equal(TargetFrameworkType.NETFramework, frameworks[0].Type);
            Assert.Equal(TargetFrameworkType.NETStandard, frameworks[1].Type);
            Assert.Equal(TargetFrameworkType.Unknown, frameworks[2].Type);

            var tfs = frameworks.Take(2).ToList();
            Assert.Same(tfs[0], TargetFrameworkResolver.ResolveTargetFramework(tfs));
            Assert.Equal("netstandard2.0", TargetFrameworkResolver.ResolveTargetFramework(tfs, new TargetFrameworkInfo("netstandard2.0")).Raw);
            Assert.Same(tfs[0], TargetFrameworkResolver.ResolveTargetFramework(tfs, new TargetFrameworkInfo("net6.0")));
        }

        /// <summary>
        /// A C++ project opened with no configuration or platform given, whose file is not
        /// well-formed XML, fails alone: its state is returned and no project is added.
        /// </summary>
        [Fact]
        public void MalformedCppProjectFailsWithoutEndingTheRun()
        {
            var path = Path.Combine(Path.GetTempPath(), "Malformed" + Guid.NewGuid().ToString("N") + ".vcxproj");
            File.WriteAllText(path, "<Project>");
            try
            {
                var parser = new VcxProjectParser(new AnalyzerOptions(), new ApplicationSettings(), CancellationToken.None, null, null);
                Assert.NotEqual(AnalysisRunState.Success, parser.OpenProject(path));
                Assert.Empty(parser.Projects);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
