using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BelraVex.BlameNotifier;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.PlogConverter;
using CommandLine;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// BlameNotifier from end to end: real git, hg and svn repositories, and mails caught by a
    /// loopback SMTP server.
    /// </summary>
    public class BlameNotifierTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "BlameNotifierTests", Guid.NewGuid().ToString("N"));

        public BlameNotifierTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void StartPrintsUsageOnWrongArgumentsAndRefusesWithoutLicence()
        {
            var wrong = TestPrograms.Run("BlameNotifier.exe", "--no-such-option");
            // Unlike the analyzer, BlameNotifier exits with 1 for wrong arguments.
            Assert.Equal(1, wrong.ExitCode);
            Assert.Contains("--plog", wrong.Output);

            var plog = WriteReport(new ErrorInfo("A warning", Path.Combine(_dir, "a.cs"), "Project"));
            var recipients = WriteFile("recipients.txt", "Alice alice@example.com");
            var settings = Path.Combine(_dir, "Settings.xml");
            SettingsUtils.SaveSettings(settings, new ApplicationSettings());
            // No SMTP server listens here; the licence check refuses the run before any mail is
            // sent.
            var start = TestPrograms.Run("BlameNotifier.exe", $"--plog \"{plog}\" --recipients \"{recipients}\" --settings \"{settings}\" --server 127.0.0.1 --sender blame@example.com");
            Assert.Equal(1, start.ExitCode);
            Assert.Contains("License was not entered", start.Output);
        }

        // Behind the licence check: Notifier made as Program.Main makes it.
        [Theory]
        [InlineData(VcsType.Git)]
        [InlineData(VcsType.Mercurial)]
        [InlineData(VcsType.Svn)]
        public void SendReportsMailsEachAuthorTheirWarningsAndTheVipTheFullReport(VcsType vcs)
        {
            var source = MakeRepository(vcs);
            var plog = WriteReport(
                Warning("V501", "Alice warning", source, 1),
                Warning("V502", "Bob warning", source, 3),
                Warning("V503", "A warning in a removed file", Path.Combine(_dir, "Removed.cs"), 1));
            // The '#' line has no address but passes, unlike "Bob" in the recipients test below.
            // The '*' marks the recipient who gets the full report.
            var recipients = WriteFile("recipients.txt", "# authors\nAlice alice@example.com\nBob bob@example.com\n*Boss boss@example.com\n");

            using (var smtp = new LoopbackSmtpServer())
            {
                var logger = Send(plog, recipients, smtp.Port, "--vcs", vcs.ToString());

                Assert.True(logger.ErrorCode == 0, logger.ErrorWriter.ToString());
                var alice = smtp.MailTo("alice@example.com");
                Assert.Contains("Alice warning", alice);
                Assert.DoesNotContain("Bob warning", alice);
                var bob = smtp.MailTo("bob@example.com");
                Assert.Contains("Bob warning", bob);
                Assert.DoesNotContain("Alice warning", bob);
                var boss = smtp.MailTo("boss@example.com");
                Assert.Contains("MESSAGES FOR <font color=\"blue\" face=\"Arial\">ALICE</font>", boss);
                Assert.Contains("MESSAGES FOR <font color=\"blue\" face=\"Arial\">BOB</font>", boss);
                // The body is HTML, so the quotes around the path and the apostrophe arrive as
                // entities. The removed file has no author, so its warning appears only in the
                // full report.
                Assert.Contains("Removed.cs&quot; doesn&#39;t exist.", boss);
                // One mail each for Alice, Bob and Boss; the warning in the removed file produces
                // no mail of its own.
                Assert.Equal(3, smtp.Mails.Count);
            }
        }

        [Fact]
        public void LastDaysLeavesOutWarningsOnLinesChangedBefore()
        {
            // Alice's commit is dated long before the last 30 days; Bob's commit is the current
            // one.
            var source = MakeRepository(VcsType.Git, aliceCommitDate: "2020-01-01T12:00:00");
            var plog = WriteReport(
                Warning("V501", "Alice warning", source, 1),
                Warning("V502", "Bob warning", source, 3));
            var recipients = WriteFile("recipients.txt", "Alice alice@example.com\nBob bob@example.com\n*Boss boss@example.com\n");

            using (var smtp = new LoopbackSmtpServer())
            {
                var logger = Send(plog, recipients, smtp.Port, "--days", "30");

                Assert.Equal(0, logger.ErrorCode);
                Assert.Contains("Bob warning", smtp.MailTo("bob@example.com"));
                var boss = smtp.MailTo("boss@example.com");
                Assert.Contains("Analyzer warnings for the last 30 days", boss);
                Assert.DoesNotContain("Alice warning", boss);
                // Alice's only warning falls outside the window, so she gets no mail at all: two
                // mails, not three.
                Assert.Equal(2, smtp.Mails.Count);
            }
        }

        [Fact]
        public void LevelFilterAndDisabledCodesLeaveWarningsOut()
        {
            var source = MakeRepository(VcsType.Git);
            var plog = WriteReport(
                Warning("V501", "Kept warning", source, 1),
                Warning("V502", "Disabled warning", source, 1),
                Warning("V503", "Low level warning", source, 2, level: 2));
            var recipients = WriteFile("recipients.txt", "Alice alice@example.com\n");

            using (var smtp = new LoopbackSmtpServer())
            {
                // "GA:1" keeps only level-1 warnings of general analysis, which drops V503 at
                // level 2; --disable drops V502 by code.
                var logger = Send(plog, recipients, smtp.Port, "--analyzer", "GA:1", "--disable", "V502");

                Assert.Equal(0, logger.ErrorCode);
                var alice = smtp.MailTo("alice@example.com");
                Assert.Contains("Kept warning", alice);
                Assert.DoesNotContain("Disabled warning", alice);
                Assert.DoesNotContain("Low level warning", alice);
            }
        }

        [Fact]
        public void FileThatBlameRefusesEndsWithErrorCodeAndStaysInTheFullReport()
        {
            var source = MakeRepository(VcsType.Git);
            var untracked = Path.Combine(_dir, "New.cs");
            // This file is never added to the repository, so blame fails on it.
            File.WriteAllText(untracked, "int d;\n");
            var plog = WriteReport(
                Warning("V501", "Alice warning", source, 1),
                Warning("V502", "Untracked warning", untracked, 1));
            var recipients = WriteFile("recipients.txt", "Alice alice@example.com\n*Boss boss@example.com\n");

            using (var smtp = new LoopbackSmtpServer())
            {
                var logger = Send(plog, recipients, smtp.Port);

                // The blame failure sets the error code, but the other mails are still sent.
                Assert.Equal(1, logger.ErrorCode);
                Assert.Contains("Blame has exited with non-zero code", logger.ErrorWriter.ToString());
                Assert.Contains("Alice warning", smtp.MailTo("alice@example.com"));
                Assert.Contains("Untracked warning", smtp.MailTo("boss@example.com"));
            }
        }

        [Fact]
        public void BlameLineThatDoesNotMatchLeavesTheFilesOtherWarningsBlamed()
        {
            Tool("git", "init -q", _dir);
            var source = Path.Combine(_dir, "Source.cs");
            File.WriteAllText(source, "int a;\n");
            Tool("git", "add Source.cs", _dir);
            Tool("git", "-c \"user.name=O'Brien\" -c user.email=obrien@example.com commit -q -m change", _dir);
            File.WriteAllText(source, "int a;\nint b;\n");
            Commit(VcsType.Git, "Bob", "", _dir);
            var plog = WriteReport(
                Warning("V501", "Unblamed warning", source, 1),
                Warning("V502", "Bob warning", source, 2));
            var recipients = WriteFile("recipients.txt", "Bob bob@example.com\n*Boss boss@example.com\n");

            using (var smtp = new LoopbackSmtpServer())
            {
                var logger = Send(plog, recipients, smtp.Port);

                Assert.Contains("doesn't match the blame format", logger.ErrorWriter.ToString());
                Assert.Contains("Bob warning", smtp.MailTo("bob@example.com"));
                Assert.Contains("Unblamed warning", smtp.MailTo("boss@example.com"));
            }
        }

        [Fact]
        public void RecipientLineWithoutMailAddressStopsSendingWithItsLineNumber()
        {
            var plog = WriteReport(Warning("V501", "A warning", Path.Combine(_dir, "a.cs"), 1));
            var recipients = WriteFile("recipients.txt", "Alice alice@example.com\nBob\n");

            using (var smtp = new LoopbackSmtpServer())
            {
                var logger = Send(plog, recipients, smtp.Port);

                Assert.Equal(1, logger.ErrorCode);
                Assert.Contains("Check the line 2", logger.ErrorWriter.ToString());
                Assert.Empty(smtp.Mails);
            }
        }

        // Source.cs: lines 1 and 2 committed by Alice, line 3 by Bob.
        private string MakeRepository(VcsType vcs, string aliceCommitDate = null)
        {
            var workingCopy = _dir;
            // svn needs a repository plus a checkout; git and hg work directly in _dir.
            if (vcs == VcsType.Svn)
            {
                Tool("svnadmin", "create repository", _dir);
                Tool("svn", "checkout -q \"file://" + Path.Combine(_dir, "repository") + "\" workingCopy", _dir);
                workingCopy = Path.Combine(_dir, "workingCopy");
            }
            else
                Tool(vcs == VcsType.Git ? "git" : "hg", "init -q", _dir);

            var source = Path.Combine(workingCopy, "Source.cs");
            File.WriteAllText(source, "int a;\nint b;\n");
            Tool(vcs == VcsType.Git ? "git" : vcs == VcsType.Mercurial ? "hg" : "svn", "add Source.cs", workingCopy);
            // The date is passed only to git, because Commit appends options only in its git
            // branch.
            Commit(vcs, "Alice", aliceCommitDate == null ? "" : " --date=" + aliceCommitDate, workingCopy);
            File.WriteAllText(source, "int a;\nint b;\nint c;\n");
            Commit(vcs, "Bob", "", workingCopy);
            return source;
        }

        private static void Commit(VcsType vcs, string author, string options, string workingCopy)
        {
            // The identity is given per command, so no global user configuration is needed.
            if (vcs == VcsType.Git)
                Tool("git", $"-c user.name={author} -c user.email={author}@example.com commit -q -a -m change" + options, workingCopy);
            else if (vcs == VcsType.Mercurial)
                Tool("hg", $"commit -q -u {author} -m change", workingCopy);
            else
                Tool("svn", $"commit -q --username {author} -m change", workingCopy);
        }

        private DefaultLogger Send(string plog, string recipients, int smtpPort, params string[] options)
        {
            // The fixed arguments come first, followed by the test's own options.
            var args = new[] { "--plog", plog, "--recipients", recipients, "--server", "127.0.0.1", "--port", smtpPort.ToString(), "--sender", "blame@example.com" }.Concat(options);
            // With unknown arguments refused, a misspelt option yields no parsed value, and the
            // NotNull below catches it.
            var parsed = new Parser(settings => settings.IgnoreUnknownArguments = false).ParseArguments<CmdOptionsBlameNotifier>(args).Value;
            Assert.NotNull(parsed);
            parsed.ReplaceMaxTasks();

            // Standard and error output are captured so that tests can inspect the messages.
            var logger = new DefaultLogger(new StringWriter(), new StringWriter());
            new Notifier(parsed, logger).SendReports();
            return logger;
        }

        private static ErrorInfo Warning(string code, string message, string file, int line, uint level = 1)
        {
            // The analyzer type is General, so "GA:" level filters apply to these warnings.
            return new ErrorInfo(message, file, "Project") { ErrorCode = code, LineNumber = line, Level = level, AnalyzerType = AnalyzerType.General };
        }

        private string WriteReport(params ErrorInfo[] errors)
        {
            var dataSet = new DataSet();
            var errorTable = new DataTable();
            var metaTable = new DataTable();
            // The schema is built first; the meta table is added before the error table, and
            // WriteSchema stores the schema in the file.
            DataTableUtils.CreateEVBENORDataTable(errorTable, metaTable, errorTable.DefaultView);
            dataSet.Tables.Add(metaTable);
            dataSet.Tables.Add(errorTable);
            foreach (var error in errors)
                DataTableUtils.AppendErrorInfoToDataTable(errorTable, error);

            // Every call writes the same report.plog, overwriting the previous one.
            var path = Path.Combine(_dir, "report.plog");
            dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static void Tool(string program, string arguments, string workingDirectory)
        {
            // Version-control tools run directly rather than under mono.
            var result = TestPrograms.Run(program, arguments, workingDirectory, viaMono: false);
            Assert.True(result.ExitCode == 0, program + " " + arguments + ": " + result.Output);
        }
    }

    /// <summary>
    /// Starts the programs built beside the tests (under mono) and other tools.
    /// </summary>
    internal static class TestPrograms
    {
        /// <summary>
        /// Standard output and error are returned joined, standard output first.
        /// </summary>
        public static (int ExitCode, string Output) Run(string program, string arguments, string workingDirectory = null, bool viaMono = true, string monoRegistryPath = null)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = viaMono ? "mono" : program,
                Arguments = viaMono ? "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + arguments : arguments,
                WorkingDirectory = workingDirectory ?? AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (monoRegistryPath != null)
                startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = monoRegistryPath;
            using (var process = Process.Start(startInfo))
            {
                // Standard error is read asynchronously while standard output is read. If both
                // pipes were read one after the other, a full pipe could block the child.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // The child gets 120000 ms (two minutes) before the test fails.
                Assert.True(process.WaitForExit(120000), program + " did not exit");
                return (process.ExitCode, output + error.Result);
            }
        }
    }

    /// <summary>
    /// A small SMTP server on 127.0.0.1 that keeps the mails it is sent.
    /// </summary>
    internal sealed class LoopbackSmtpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; Port reads it back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public LoopbackSmtpServer()
        {
            _listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public List<(List<string> To, string Body)> Mails { get; } = new List<(List<string> To, string Body)>();

        public string MailTo(string address)
        {
            // Serve threads add mails concurrently. Single also fails the test unless exactly one
            // mail went to the address.
            lock (Mails)
                return Mails.Single(mail => mail.To.Contains(address)).Body;
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw, which ends the Accept loop
            // through the caught exceptions.
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                // SMTP requires the server to greet before the client sends anything.
                writer.WriteLine("220 localhost");
                var to = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.ToUpperInvariant();
                    // "RCPT TO:" is 8 characters long; the address is taken from the original line
                    // rather than the upper-cased copy, so its case is kept. For example, "RCPT
                    // TO:<a@b>" gives "a@b".
                    if (command.StartsWith("RCPT TO:"))
                        to.Add(line.Substring(8).Trim(' ', '<', '>'));

                    if (command == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        var data = new StringBuilder();
                        // A lone "." ends the data, and a line starting with ".." loses its first
                        // dot, undoing the client's dot-stuffing.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        lock (Mails)
                            Mails.Add((to, DecodeBody(data.ToString())));
                        // A fresh list for the next mail on the same connection, since the stored
                        // mail keeps the old list.
                        to = new List<string>();
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }

                    // Every other command (EHLO, MAIL FROM, RCPT TO) is answered with 250, as is
                    // the end of DATA.
                    writer.WriteLine("250 OK");
                }
            }
        }

        private static string DecodeBody(string data)
        {
            // The headers end at the first blank line. Without one, split is -1 and Substring
            // throws.
            var split = data.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var headers = data.Substring(0, split);
            var body = data.Substring(split + 4);
            if (Regex.IsMatch(headers, "Content-Transfer-Encoding:\\s*base64", RegexOptions.IgnoreCase))
                return Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\r\n", string.Empty)));
            if (Regex.IsMatch(headers, "Content-Transfer-Encoding:\\s*quoted-printable", RegexOptions.IgnoreCase))
            {
                var bytes = new List<byte>();
                // Soft line breaks ("=" at the end of a line) are removed before decoding escapes.
                var text = body.Replace("=\r\n", string.Empty);
                for (var i = 0; i < text.Length; i++)
                {
                    // An escape needs two hex digits within the text, e.g. "=3D" becomes one byte.
                    // A '=' without them is kept as it is.
                    if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                    {
                        bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                        bytes.Add((byte)text[i]);
                }
                // The bytes are decoded as UTF-8, so "=C3=A9" becomes a single é.
                return Encoding.UTF8.GetString(bytes.ToArray());
            }
            return body;
        }
    }
}
