using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CLMonitoring;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    public class CLMonitoringTests : IDisposable
    {
        private readonly List<string> _projectDirs = new List<string>();

        public void Dispose()
        {
            foreach (string dir in _projectDirs)
                Directory.Delete(dir, true);
        }

        private class Callback : ICLMonitoringContractCallback
        {
            public readonly List<PreprocessedFileInfo> Files = new List<PreprocessedFileInfo>();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public void MonitoringComplete(List<PreprocessedFileInfo> preprocessingList, Dictionary<string, List<string>> precompiledHeaderIncludes, bool isLastCallBack)
            {
                Files.AddRange(preprocessingList);
                if (isLastCallBack)
                    Done.Set();
            }
        }

        /// <summary>A small C project in a fresh temp folder (its name in mixed case, as paths keep their case here).</summary>
        private string MakeCProject()
        {
            string dir = Path.Combine(Path.GetTempPath(), "CLMon" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            _projectDirs.Add(dir);
            // Enough functions that gcc runs for a while, so the monitor sees it even on a busy machine.
            var filler = new System.Text.StringBuilder();
            for (int i = 0; i < 3000; i++)
                filler.Append("static int f" + i + "(int x) { return x + " + i + "; }\n");
            File.WriteAllText(Path.Combine(dir, "util.h"), "int twice(int x);\n");
            File.WriteAllText(Path.Combine(dir, "util.c"), "#include \"util.h\"\n" + filler + "int twice(int x) { return f0(x) + x; }\n");
            File.WriteAllText(Path.Combine(dir, "main.c"), "#include \"util.h\"\n" + filler + "int main(void) { return twice(21) - f0(42); }\n");
            return dir;
        }

        /// <summary>Runs CLMonitor to its end: its exit code, standard output and standard error.</summary>
        private static (int ExitCode, string Output, string Error) RunMonitor(string args)
        {
            string monitorExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CLMonitor.exe");
            var info = new ProcessStartInfo("mono", "\"" + monitorExe + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        private static void Run(string file, string args, string dir)
        {
            var info = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false };
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Traces a real gcc build with the CLMonitor program, stops it through the contract the
        /// way the Standalone client does, reads the compilation dump it wrote back and analyzes
        /// it with CLMonitor's analyzeFromDump.
        /// </summary>
        [Fact]
        public void TraceOfGccBuildYieldsItsInvocationsAndDump()
        {
            string dir = MakeCProject();
            string dump = Path.Combine(dir, "compilationdump.gz");
            string monitorExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CLMonitor.exe");
            // Other test runs on this machine may trace at the same time: this one gets a port of
            // its own, through the monitor's setting.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            string tcpRoot = "net.tcp://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            File.WriteAllText(monitorExe + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>" +
                "<add key=\"" + PipeCredentials.TcpRootSetting + "\" value=\"" + tcpRoot + "\" /></appSettings></configuration>\n");
            var started = new ManualResetEventSlim();
            var output = new List<string>();
            var monitor = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + monitorExe + "\" trace --attached")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                }
            };
            monitor.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (output) output.Add(e.Data);
                if (e.Data.StartsWith("Monitoring started")) started.Set();
            };
            monitor.ErrorDataReceived += (s, e) => { };
            monitor.Start();
            monitor.BeginOutputReadLine();
            monitor.BeginErrorReadLine();
            try
            {
                Assert.True(started.Wait(TimeSpan.FromSeconds(60)), "CLMonitor did not start");
                // Its first pass reads every process already running; the build comes after it.
                Thread.Sleep(3000);
                Run("gcc", "-c -DLEVEL=2 main.c -o main.o", dir);
                Run("gcc", "-c util.c -o util.o", dir);
                Thread.Sleep(1000);

                var callback = new Callback();
                var factory = new DuplexChannelFactory<ICLMonitoringContract>(callback, PipeCredentials.CreateBinding(),
                    new EndpointAddress(tcpRoot + PipeCredentials.PipeName));
                factory.CreateChannel().StopMonitoring(dump);
                Assert.True(callback.Done.Wait(TimeSpan.FromSeconds(120)), "no result came back");
                factory.Close();
                Assert.True(monitor.WaitForExit(90000), "CLMonitor did not exit");

                lock (output) Assert.Contains(output, line => line.StartsWith("Compiler invocations detected: "));
                // Compilers that run elsewhere on the machine meanwhile are seen too.
                var main = callback.Files.Single(f => f.SourceFileName == Path.Combine(dir, "main.c"));
                Assert.Single(callback.Files, f => f.SourceFileName == Path.Combine(dir, "util.c"));
                Assert.Equal(dir, main.WorkingDir);
                Assert.Contains("-DLEVEL=2", main.PreprocessorCommandLine);
                Assert.Equal(CLMonitoringPreprocessor.GCC, main.preprocessor);

                // The dump holds each call as it was seen (a call may be seen twice), and only gcc's.
                var invocations = ClMonitoring.ReadCompilationDump(dump).Where(i => i.CurrentDirectory == dir).ToList();
                Assert.Contains(invocations, i => i.CommandLine.EndsWith("gcc -c -DLEVEL=2 main.c -o main.o"));
                Assert.Contains(invocations, i => i.CommandLine.EndsWith("gcc -c util.c -o util.o"));
                Assert.All(invocations, i => Assert.Equal(CLMonitoringPreprocessor.GCC, i.Preprocessor));
                Assert.All(invocations, i => Assert.Matches("gcc -c ", i.CommandLine));

                // Analyze from dump on the command line, with this build's calls only: each file is
                // preprocessed, and the analysis stops where the analyzer core, which checks the
                // licence, is started (it is not here).
                string ownDump = Path.Combine(dir, "own.gz");
                ClMonitoring.WriteCompilationDump(ownDump, invocations);
                var analysis = RunMonitor("analyzeFromDump \"" + ownDump + "\"");
                Assert.Equal(1, analysis.ExitCode);
                Assert.Contains("2/2 [Analysis failed] ", analysis.Output);
                Assert.Contains("[Analysis failed] " + Path.Combine(dir, "main.c"), analysis.Output);
                Assert.Contains("[Analysis failed] " + Path.Combine(dir, "util.c"), analysis.Output);
                Assert.Contains(EnvironmentUtils.GetEVBENORStudioExePath(new ApplicationSettings()), analysis.Error);
            }
            finally
            {
                if (!monitor.HasExited) monitor.Kill();
            }
        }

        /// <summary>
        /// Analyze from dump: a saved compilation dump is read back and turned into one
        /// preprocessing job per source file, with gcc's version and the -E command line; the
        /// analysis preprocesses them with gcc and stops where the analyzer core, which checks the
        /// licence, is started: the core is not here.
        /// </summary>
        [Fact]
        public void DumpIsReadBackAndAnalysisStopsAtTheCore()
        {
            string dir = MakeCProject();
            string dump = Path.Combine(dir, "dump.gz");
            var environment = CurrentEnvironment();
            ClMonitoring.WriteCompilationDump(dump, new List<ClMonitoring.CompilerProcessInfo>
            {
                new ClMonitoring.CompilerProcessInfo(100, dir, "/usr/bin/gcc -c -DLEVEL=2 main.c -o main.o", "/usr/bin/gcc", CLMonitoringPreprocessor.GCC, environment),
                new ClMonitoring.CompilerProcessInfo(101, dir, "/usr/bin/gcc -c util.c -o util.o", "/usr/bin/gcc", CLMonitoringPreprocessor.GCC, environment)
            });

            var errors = new List<Exception>();
            ClMonitoring.ParsePreprocessorInfo(ClMonitoring.ReadCompilationDump(dump), errors.Add,
                out List<PreprocessedFileInfo> jobs, out Dictionary<string, List<string>> precompiledHeaderIncludes);

            Assert.Empty(errors);
            Assert.Equal(new[] { "main.c", "util.c" }, jobs.Select(j => Path.GetFileName(j.SourceFileName)).OrderBy(n => n));
            var main = jobs.Single(j => j.SourceFileName.EndsWith("main.c"));
            Assert.True(main.CompilerVersion > new Version(1, 0));
            Assert.Equal(100, main.OwnerPID);
            Assert.Contains("-DLEVEL=2", main.PreprocessorCommandLine);
            Assert.Contains("-E", main.PreprocessorCommandLine);
            Assert.DoesNotContain("main.o", main.PreprocessorCommandLine);

            // The analysis takes each job as a C++ analysis item, as the monitoring client hands them on.
            var item = new CLMonitoringProjectItem(main, precompiledHeaderIncludes, true);
            Assert.Equal("C", item.Language);
            Assert.Equal(PreprocessorEnum.gcc, item.Preprocessor);

            // The Standalone's analysis session, without a licence entered (none can be here).
            var settings = new ApplicationSettings { RemoveIntermediateFiles = false };
            var licence = new LicenseInfo();
            licence.Reload(settings);
            var session = new StandaloneServiceSession(settings, licence, null);
            var items = new Dictionary<string, IEnumerable<IIndividualFileItem>>
            {
                { dir, jobs.Select(j => (IIndividualFileItem)new CLMonitoringProjectItem(j, precompiledHeaderIncludes, false)).ToList() }
            };
            var stop = Assert.Throws<AggregateException>(() =>
                session.Execute(items, null, null, null, CancellationToken.None, false, false));
            Assert.All(stop.InnerExceptions, e => Assert.IsType<System.ComponentModel.Win32Exception>(e));
            Assert.All(stop.InnerExceptions, e => Assert.Contains(EnvironmentUtils.GetEVBENORStudioExePath(settings), e.Message));

            // gcc preprocessed both files where the dump names them, and the core's configuration
            // was written, with no licence file in it.
            Assert.Contains("int twice(int x) { return f0(x) + x; }", File.ReadAllText(jobs.Single(j => j.SourceFileName.EndsWith("util.c")).PreprocessedFileName));
            Assert.Contains("int main(void)", File.ReadAllText(main.PreprocessedFileName));
            string cfg = File.ReadAllText(Directory.GetFiles(dir, "main.c*.cfg").Single());
            Assert.Contains("preprocessor= gcc", cfg);
            Assert.DoesNotContain("lic-file", cfg);
        }

        /// <summary>
        /// A file the compiler cannot preprocess (its header is gone) is reported as V008 on that
        /// source file, and its analysis is not started.
        /// </summary>
        [Fact]
        public void FileThatDoesNotPreprocessIsReportedAsV008()
        {
            string dir = MakeCProject();
            File.Delete(Path.Combine(dir, "util.h"));
            var errors = new List<Exception>();
            ClMonitoring.ParsePreprocessorInfo(new List<ClMonitoring.CompilerProcessInfo>
                {
                    new ClMonitoring.CompilerProcessInfo(100, dir, "/usr/bin/gcc -c main.c -o main.o", "/usr/bin/gcc", CLMonitoringPreprocessor.GCC, CurrentEnvironment())
                }, errors.Add, out List<PreprocessedFileInfo> jobs, out Dictionary<string, List<string>> precompiledHeaderIncludes);
            Assert.Empty(errors);

            var settings = new ApplicationSettings { RemoveIntermediateFiles = false };
            var session = new StandaloneServiceSession(settings, new LicenseInfo(), null);
            var messages = new List<ErrorInfo>();
            session.FileAnalyzed += (sender, e) => messages.AddRange(e.Messages);
            session.Execute(new Dictionary<string, IEnumerable<IIndividualFileItem>>
                {
                    { dir, jobs.Select(j => (IIndividualFileItem)new CLMonitoringProjectItem(j, precompiledHeaderIncludes, false)).ToList() }
                }, null, null, null, CancellationToken.None, false, false);

            var v008 = Assert.Single(messages, m => m.ErrorCode == "V008");
            Assert.Equal(Path.Combine(dir, "main.c"), v008.FileName);
            Assert.Empty(Directory.GetFiles(dir, "*.cfg"));
        }

        /// <summary>
        /// With a licence entered in the settings, analyzeFromDump asks the analyzer core about it
        /// before any file is analyzed; the core is not here, so the run stops there.
        /// </summary>
        [Fact]
        public void AnalysisWithALicenceEnteredStopsAtTheLicenceCheck()
        {
            string dir = MakeCProject();
            string dump = Path.Combine(dir, "dump.gz");
            ClMonitoring.WriteCompilationDump(dump, new List<ClMonitoring.CompilerProcessInfo>
            {
                new ClMonitoring.CompilerProcessInfo(100, dir, "/usr/bin/gcc -c main.c -o main.o", "/usr/bin/gcc", CLMonitoringPreprocessor.GCC, CurrentEnvironment())
            });
            string settingsPath = Path.Combine(dir, "Settings.xml");
            using (var stream = File.Create(settingsPath))
                new System.Xml.Serialization.XmlSerializer(typeof(ApplicationSettings)).Serialize(stream,
                    new ApplicationSettings { UserName = "user", SerialNumber = "0000-0000-0000-0000", AutoSettingsImport = false });

            var analysis = RunMonitor("analyzeFromDump \"" + dump + "\" -s \"" + settingsPath + "\"");
            Assert.Equal(1, analysis.ExitCode);
            Assert.Equal("", analysis.Output);
            Assert.Contains("--checkreg", analysis.Error);
            Assert.Empty(Directory.GetFiles(dir, "*.i"));
        }

        /// <summary>
        /// Wrapper mode: the monitoring registers gcc's Image File Execution Options Debugger (Mono's
        /// emulated registry) and the wrapper, started with that value as Windows would, sends the
        /// call to the monitoring's pipe and runs gcc, passing on its exit code.
        /// </summary>
        [Fact]
        public void WrappedCompilerCallReachesTheMonitoring()
        {
            string dir = MakeCProject();
            var (exitCodes, files) = WrapCompiler("gcc", dir, "-c -DLEVEL=2 main.c", "-c missing.c");
            Assert.Equal(0, exitCodes[0]);
            Assert.NotEqual(0, exitCodes[1]);

            Assert.True(File.Exists(Path.Combine(dir, "main.o")));
            var main = Assert.Single(files, f => f.SourceFileName == Path.Combine(dir, "main.c"));
            Assert.Equal(CLMonitoringPreprocessor.GCC, main.preprocessor);
            Assert.Contains("-DLEVEL=2", main.PreprocessorCommandLine);
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options\gcc"))
                Assert.Null(key?.GetValue("Debugger"));
        }

        /// <summary>
        /// A define with quotes, a single quote and a backslash, as a build hands it to gcc or clang:
        /// the wrapper runs the compiler with it unchanged (main.c checks its length), and the
        /// monitoring's job preprocesses main.c with it unchanged.
        /// </summary>
        [Theory]
        [InlineData("gcc")]
        [InlineData("clang")]
        public void QuotedDefineReachesWrappedCompilerAndPreprocessedFileUnchanged(string compiler)
        {
            string dir = MakeCProject();
            File.AppendAllText(Path.Combine(dir, "main.c"), "const char p[] = P;\n_Static_assert(sizeof p == 5, \"P changed\");\n");
            // -DP="a'\\b", quoted for the test's own start of the wrapper.
            var (exitCodes, files) = WrapCompiler(compiler, dir, "-c " + BelraVex.ObmeRix.CLMonitoringHelper.QueryInformationProcess.QuotePosixArgument("-DP=\"a'\\\\b\"") + " main.c");
            Assert.Equal(0, exitCodes[0]);

            var session = new StandaloneServiceSession(new ApplicationSettings { RemoveIntermediateFiles = false }, new LicenseInfo(), null);
            var main = Assert.Single(files, f => f.SourceFileName == Path.Combine(dir, "main.c"));
            Assert.Throws<AggregateException>(() => session.Execute(new Dictionary<string, IEnumerable<IIndividualFileItem>>
                { { dir, new List<IIndividualFileItem> { new CLMonitoringProjectItem(main, new Dictionary<string, List<string>>(), false) } } },
                null, null, null, CancellationToken.None, false, false));
            Assert.Contains("const char p[] = \"a'\\\\b\";", File.ReadAllText(main.PreprocessedFileName));
        }

        /// <summary>
        /// Runs each compile through the wrapper that the monitoring registers for the compiler, as
        /// Windows would start it: their exit codes and the monitoring's jobs.
        /// </summary>
        private static (int[] ExitCodes, List<PreprocessedFileInfo> Files) WrapCompiler(string compiler, string dir, params string[] compiles)
        {
            var monitoring = new ClMonitoring(new TraceSourceWrapper(new TraceSource("CLMonitor")))
                { WrappedCompilers = new HashSet<string> { compiler } };
            var files = new List<PreprocessedFileInfo>();
            monitoring.MonitoringCompleted += (sender, e) => files.AddRange(e.PreprocessingList);
            var thread = new Thread(() => monitoring.StartMonitoring(0));
            thread.Start();
            string debugger = null;
            for (int i = 0; i < 100 && debugger == null; i++, Thread.Sleep(100))
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options\" + compiler))
                    debugger = key?.GetValue("Debugger") as string;
            Assert.NotNull(debugger);
            string[] parts = debugger.Split('"');
            int Wrap(string compile)
            {
                var info = new ProcessStartInfo("mono", "\"" + parts[1] + "\"" + parts[2] + " /usr/bin/" + compiler + " " + compile) { WorkingDirectory = dir, UseShellExecute = false };
                using (var process = Process.Start(info))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            int[] exitCodes = compiles.Select(Wrap).ToArray();
            monitoring.StopMonitoring();
            thread.Join();
            return (exitCodes, files);
        }

        private static BelraVex.ObmeRix.CommonTypes.SerializableDictionary<string, string> CurrentEnvironment()
        {
            var environment = new BelraVex.ObmeRix.CommonTypes.SerializableDictionary<string, string>();
            foreach (System.Collections.DictionaryEntry variable in Environment.GetEnvironmentVariables())
                environment[(string)variable.Key] = (string)variable.Value;
            return environment;
        }

        /// <summary>
        /// Files of a compiler whose version is not known: the first one caches the compiler's
        /// platform and the next ones read it back.
        /// </summary>
        [Fact]
        public void EachFileOfCompilerWithoutVersionGetsItsLanguage()
        {
            string dir = MakeCProject();
            string gcc = Path.Combine(dir, "gcc");
            Run("ln", "-s /usr/bin/gcc " + gcc, dir);
            foreach (string file in new[] { "main.c", "util.c" })
            {
                var info = new PreprocessedFileInfo { preprocessor = CLMonitoringPreprocessor.GCC, PreprocessorImageLine = gcc,
                    SourceFileName = Path.Combine(dir, file), PreprocessorCommandLine = "-c " + file, Environment = CurrentEnvironment() };
                Assert.Equal("C", Common.GetLanguageVersionByCompilerCommandLine(info, out string platform, null));
                Assert.Equal("x64", platform);
            }
        }

        /// <summary>
        /// A file that is no dump is refused with the errors the monitoring client turns into its
        /// "dump reading error" warning: a gzip error, or an XML document of another kind.
        /// </summary>
        [Fact]
        public void FileThatIsNoDumpIsRefused()
        {
            string dir = MakeCProject();
            // .NET reports bad gzip data as InvalidDataException, Mono as IOException.
            var notGzip = Record.Exception(() => ClMonitoring.ReadCompilationDump(Path.Combine(dir, "main.c")));
            Assert.True(notGzip is InvalidDataException || notGzip is IOException, notGzip?.ToString());
            string xml = Path.Combine(dir, "other.xml");
            File.WriteAllText(xml, "<Settings><UserName>x</UserName></Settings>");
            Assert.Throws<InvalidOperationException>(() => ClMonitoring.ReadCompilationDump(xml));

            // The command line refuses it the same way, before any analysis.
            var analysis = RunMonitor("analyzeFromDump \"" + Path.Combine(dir, "main.c") + "\"");
            Assert.Equal(1, analysis.ExitCode);
            Assert.StartsWith(Resources.DumpReadingError + ": ", analysis.Error);
            Assert.Equal("", analysis.Output);
        }
    }
}
