using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CommandLine;
using CommandLine.Text;
using BelraVex.BlameNotifier.BlameFormats;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier
{
    /// <summary>
    /// The command line of BlameNotifier: the report, who gets it, the version control system
    /// to blame with and the SMTP server that sends the mails.
    /// </summary>
    public class CmdOptionsBlameNotifier
    {
        /// <summary>
        /// Required options make parsing fail when they are absent, so PlogPath, SmtpServer and
        /// SmtpSender are set once parsing succeeds. IsValidPlogPath still checks that the file
        /// exists.
        /// </summary>
        [Option('p', "plog", Required = true, HelpText = "Path to the analyzer report (.plog).")]
        public string PlogPath { get; set; }

        [Option('r', "recipients", HelpText = "Path to the recipients list: one \"user email\" per line; a '*' before the user or the email marks a recipient of the full report.")]
        public string RecipientsListPath { get; set; }

        /// <summary>
        /// This is only meaningful with Perforce; see IsAutoRecipientsListSupported.
        /// </summary>
        [Option('a', "vcs-recipients", HelpText = "Take the recipients from the version control system (Perforce only).")]
        public bool VCSBasedRecipientsList { get; set; }

        [Option('t', "vcs", Default = VcsType.Git, HelpText = "Version control system: Git, Mercurial, Svn or Perforce.")]
        public VcsType Vcs { get; set; }

        [Option('c', "settings", HelpText = "Path to the settings file (Settings.xml). By default the user's settings file is used.")]
        public string SettingsPath { get; set; }

        [Option('R', "srcroot", HelpText = "Replaces the source root placeholder (|?|) of the report's paths.")]
        public string SrcRoot { get; set; }

        [Option('x', "server", Required = true, HelpText = "SMTP server.")]
        public string SmtpServer { get; set; }

        /// <summary>
        /// The u suffix gives the default the property's uint type.
        /// </summary>
        [Option("port", Default = 25u, HelpText = "SMTP port.")]
        public uint SmtpPort { get; set; }

        [Option('u', "login", HelpText = "SMTP user name.")]
        public string SmtpLogin { get; set; }

        [Option('w', "password", HelpText = "SMTP password.")]
        public string SmtpPassword { get; set; }

        [Option('s', "sender", Required = true, HelpText = "Mail address the reports are sent from.")]
        public string SmtpSender { get; set; }

        [Option("ssl", HelpText = "Use SSL for the SMTP connection.")]
        public bool EnableSSL { get; set; }

        [Option("subject", HelpText = "Subject of the mails.")]
        public string MessageSubject { get; set; }

        [Option('m', "attach", HelpText = "Files attached to every mail.")]
        public IList<string> MessageAttachment { get; set; }

        [Option('l', "analyzer", HelpText = "Analyzers and levels to report, e.g. GA:1,2 OP:1.")]
        public IList<string> AnalyzerLevelFilter { get; set; }

        [Option('d', "disable", HelpText = "Diagnostic codes to leave out, e.g. V101 V102.")]
        public IList<string> DisabledErrorCodes { get; set; }

        [Option("days", HelpText = "Report only the warnings on lines changed in the last N days.")]
        public uint LastDays { get; set; }

        [Option("sort-by-date", HelpText = "Sort the full report by the date of the change.")]
        public bool SortByDate { get; set; }

        [Option("progress", HelpText = "Print the progress.")]
        public bool Progress { get; set; }

        /// <summary>
        /// ReplaceMaxTasks replaces values below 1.
        /// </summary>
        [Option('j', "max-tasks", Default = 0, HelpText = "Number of blame processes run at once (0: one per processor).")]
        public int MaxTasks { get; set; }

        public bool IsValidPlogPath()
        {
            return !string.IsNullOrWhiteSpace(PlogPath) && File.Exists(PlogPath);
        }

        public bool IsValidRecipientsListPath()
        {
            return !string.IsNullOrWhiteSpace(RecipientsListPath) && File.Exists(RecipientsListPath);
        }

        /// <summary>
        /// Only Perforce can list its users with their mail addresses.
        /// </summary>
        public bool IsAutoRecipientsListSupported()
        {
            return Vcs == VcsType.Perforce;
        }

        /// <summary>
        /// True when the blame utility of the chosen version control system is found in PATH.
        /// </summary>
        public bool IsBlameConsist()
        {
            var utilName = BlameFormatFactory.GetInstance(Vcs).VcsInfo.UtilName;
            // An unset PATH gives no entries, and empty entries such as those from ";;" are
            // dropped.
            var paths = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            return paths.Any(path =>
            {
                try
                {
                    // PATH entries may be quoted, so the quotes are trimmed before combining.
                    return File.Exists(Path.Combine(path.Trim('"'), utilName));
                }
                catch (ArgumentException)
                {
                    // Path.Combine throws ArgumentException for invalid path characters. Such an
                    // entry is skipped rather than ending the search.
                    return false;
                }
            });
        }

        /// <summary>
        /// A number of tasks below 1 is replaced with the number of processors.
        /// </summary>
        public void ReplaceMaxTasks()
        {
            // For example, 0 on an 8-processor machine becomes 8, and so does any negative value.
            if (MaxTasks < 1)
                MaxTasks = Environment.ProcessorCount;
        }

        public string GetUsage()
        {
            // A null HelpWriter keeps the parser from printing the help itself, so the text can be
            // returned instead.
            using (var parser = new Parser(settings => settings.HelpWriter = null))
            {
                // Parsing "--help" yields the help-request result that AutoBuild needs to list
                // every option.
                var result = parser.ParseArguments<CmdOptionsBlameNotifier>(new[] { "--help" });
                var helpText = HelpText.AutoBuild(result, help => help, example => example);
                helpText.Heading = EnvironmentUtils.GetEVBENORToolHeading(Assembly.GetEntryAssembly());
                helpText.Copyright = string.Empty;
                return helpText.ToString();
            }
        }
    }
}
