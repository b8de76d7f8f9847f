using System;
using System.IO;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The C# analyzer's command line (EVBENOR-Studio_Cmd.exe under mono): arguments, settings, licence.
    /// </summary>
    public class AnalyzerCommandLineTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own directory under the temp folder, so tests running in
        /// parallel never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AnalyzerCommandLineTests", Guid.NewGuid().ToString("N"));

        public AnalyzerCommandLineTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Cleanup failures are swallowed so that a file still held open cannot turn a passing
            // test into a failing one.
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void StartPrintsUsageOnWrongArgumentsAndRefusesWithoutLicence()
        {
            var wrong = TestPrograms.Run("EVBENOR-Studio_Cmd.exe", "--no-such-option");
            Assert.Equal((int)AnalysisRunState.IncorrectArguments, wrong.ExitCode);
            Assert.Contains("--target", wrong.Output);
            // --pipe is an internal option and must not appear in the usage text.
            Assert.DoesNotContain("--pipe", wrong.Output);
            Assert.Contains("no-such-option", wrong.Output);
            Assert.Contains(AnalyzerResources.ErrorMessageIncorrectArguments, wrong.Output);

            var project = Path.Combine(_dir, "App.csproj");
            // A minimal project and solution, so that the arguments are valid and the run gets as
            // far as the licence check.
            File.WriteAllText(project, "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net48</TargetFramework></PropertyGroup></Project>");
            File.WriteAllText(Path.Combine(_dir, "Program.cs"), "class Program { static void Main() { } }");
            var solution = Path.Combine(_dir, "App.sln");
            File.WriteAllText(solution, string.Join(Environment.NewLine,
                "Microsoft Visual Studio Solution File, Format Version 12.00",
                "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App.csproj\", \"{11111111-2222-3333-4444-555555555555}\"",
                "EndProject",
                "Global",
                "\tGlobalSection(SolutionConfigurationPlatforms) = preSolution",
                "\t\tDebug|Any CPU = Debug|Any CPU",
                "\tEndGlobalSection",
                "\tGlobalSection(ProjectConfigurationPlatforms) = postSolution",
                "\t\t{11111111-2222-3333-4444-555555555555}.Debug|Any CPU.ActiveCfg = Debug|Any CPU",
                "\t\t{11111111-2222-3333-4444-555555555555}.Debug|Any CPU.Build.0 = Debug|Any CPU",
                "\tEndGlobalSection",
                "EndGlobal", ""));
            var settings = Path.Combine(_dir, "Settings.xml");
            // Default settings carry no user name or serial number, so no licence can be found.
            SettingsUtils.SaveSettings(settings, new ApplicationSettings());

            var start = TestPrograms.Run("EVBENOR-Studio_Cmd.exe", $"-t \"{solution}\" -s \"{settings}\" -o \"{Path.Combine(_dir, "App.json")}\"");
            // The exit code is a set of flags, so only the IncorrectLicense bit is checked; other
            // bits may be set as well.
            Assert.True((start.ExitCode & (int)AnalysisRunState.IncorrectLicense) != 0, start.Output);
            Assert.Contains(Resources.LicenseInfoNotFound, start.Output);
            // A refused run must not write a report.
            Assert.False(File.Exists(Path.Combine(_dir, "App.json")));
        }

        [Fact]
        public void MissingSolutionIsRefusedAsFileNotFound()
        {
            var missing = Path.Combine(_dir, "Missing.sln");
            var run = TestPrograms.Run("EVBENOR-Studio_Cmd.exe", $"-t \"{missing}\"");
            Assert.Equal((int)AnalysisRunState.FileNotFound, run.ExitCode);
            Assert.Contains(string.Format(AnalyzerResources.ErrorMessageCouldNotFindFileSolutionOrProject, missing), run.Output);
        }
    }
}
