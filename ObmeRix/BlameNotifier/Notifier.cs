/*
 * Emails analyzer warnings to the people who last changed the warned source lines. SendReports
 * reads and filters a warnings report and builds the recipient list from a file, the VCS user
 * list, or both. It then runs one blame process per source file, on a limited number of parallel
 * tasks, to link each warning to a user, a date and a revision. Each listed user gets an HTML mail
 * with only their own warnings. VIP recipients get one combined mail that also lists warnings with
 * no source, no blame or no date. Failures are logged and set Logger.ErrorCode to 1 rather than
 * escaping SendReports.
 */
using CommandLine;
using BelraVex.PlogConverter;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BelraVex.BlameNotifier.BlameFormats;
using Utils = BelraVex.PlogConverter.Utils;

namespace BelraVex.BlameNotifier
{

    /// <summary>
    /// Holds the options and optional logger given at construction. SendReports drives the whole
    /// run. ParseBlameInfoFromWarns, CreateBlameProcess and ReadRecipientsList can also be called
    /// on their own.
    /// </summary>
    public class Notifier
    {
        /// <summary>
        /// Sizing hint for the recipient and grouping dictionaries, not a limit on their size.
        /// </summary>
        private const int InitialCapacity = 50;
        /// <summary>
        /// Threshold passed to TruncateWarnings for the missing-file and failed-blame summary
        /// lists. Past this count, the rest of each list collapses into one entry that counts them.
        /// </summary>
        private readonly uint maxMetaWarnsCount = 5;
        /// <summary>
        /// Limit on concurrent tasks for both the blame phase and the per-user mail phase. It is
        /// also the concurrency level of the per-user report dictionary.
        /// </summary>
        private readonly int maxTasks;

        public CmdOptionsBlameNotifier OptionsBlameNotifier { get; private set; }
        public ILogger Logger { get; private set; }

        /// <summary>
        /// MaxTasks is read once here, so changing it on the options afterwards does not affect
        /// this instance. Every other option is read when used.
        /// </summary>
        public Notifier(CmdOptionsBlameNotifier optionsBlameNotifier, ILogger logger)
        {
            OptionsBlameNotifier = optionsBlameNotifier;
            Logger = logger;
            maxTasks = optionsBlameNotifier.MaxTasks;
        }

        /// <summary>
        /// Logs every exception that FromHierarchy yields for each inner exception, using the
        /// InnerException selector, with each logged in full through ToString. ErrorCode is set to
        /// 1. With no Logger, nothing is logged and no error code is recorded.
        /// </summary>
        private void LogAggregateException(AggregateException e)
        {
            if (Logger != null)
            {
                foreach (Exception innerException in e.InnerExceptions)
                {
                    foreach (Exception hierarchicalException in innerException.FromHierarchy(obj => obj.InnerException))
                    {
                        Logger.LogError(hierarchicalException.ToString());
                        Logger.ErrorCode = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Blank entries are skipped. Relative paths are resolved against the current working
        /// directory. A missing file or an exception from the path or attachment is logged and only
        /// that file is skipped, so the mail is still sent. The same attachment list is added to
        /// every mail this class sends.
        /// </summary>
        private void AddAttachementFiles(ref MailMessage mailMessage)
        {
            if (mailMessage == null || OptionsBlameNotifier.MessageAttachment == null
                || OptionsBlameNotifier.MessageAttachment.Count == 0)
                return;

            foreach (var file in OptionsBlameNotifier.MessageAttachment)
            {
                if (string.IsNullOrWhiteSpace(file))
                    continue;
                try
                {
                    var filePath = Path.GetFullPath(file);

                    if (File.Exists(filePath))
                        mailMessage.Attachments.Add(new Attachment(filePath));
                    else
                        Logger?.LogError($"File \"{filePath}\" does not exist.");
                }
                catch (Exception e)
                {
                    Logger?.LogError($"Attachment error: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Runs the p4 users command without a shell and returns each stdout line unparsed. Any
        /// exception from Start, such as the tool not being found, reaches the caller.
        /// </summary>
        static IEnumerable<string> GetPerforceRecepientsFromCmd()
        {
            // Create a collection to store the output.
            var users = new List<string>();

            // Start the child process.
            using (Process p = new Process { StartInfo = { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true, FileName = "p4", Arguments = "users" } })
            {
                p.Start();

                // Read the output stream first and then wait.
                string output;
                // Stdout is drained to the end before WaitForExit, because waiting first can block
                // once the child fills the pipe buffer.
                while ((output = p.StandardOutput.ReadLine()) != null)
                {
                    users.Add(output);
                }

                // Wait for exit.
                p.WaitForExit();
            }

            return users;
        }

        // return the merge of two recipients lists where all keys in result are unique
        static Dictionary<RecipientType, Dictionary<string, string>> MergeRecepientsLists(Dictionary<RecipientType, Dictionary<string, string>> recipientsFromFile, Dictionary<RecipientType, Dictionary<string, string>> recipientsFromVCS)
        {
            // Either source may be missing. Both missing throws ArgumentNullException, which
            // SendReports catches as an ArgumentException and logs by message.
            if (recipientsFromFile == null && recipientsFromVCS == null)
                throw new ArgumentNullException($"Both lists of recipients to merge are equal to null.");

            if (recipientsFromFile == null)
                return recipientsFromVCS;

            if (recipientsFromVCS == null)
                return recipientsFromFile;

            // When both are present, each must hold every RecipientType key, as both readers in
            // this class create. Otherwise the indexer throws KeyNotFoundException.
            Dictionary<RecipientType, Dictionary<string, string>> result = new Dictionary<RecipientType, Dictionary<string, string>>();
            foreach (var recipientType in Enum.GetValues(typeof(RecipientType)).Cast<RecipientType>())
            {
                // File entries come first in Concat and each group keeps First, so the file wins
                // on a case-insensitive name clash. For example, file "Bob" with value X and VCS
                // "bob" with value Y merge into one entry, "Bob" with X.
                result.Add(
                    recipientType,
                    recipientsFromFile[recipientType]
                        .Concat(recipientsFromVCS[recipientType])
                        .GroupBy(kv => kv.Key, StringComparer.CurrentCultureIgnoreCase)
                        .ToDictionary(
                            g => g.Key,
                            g => g.First().Value,
                            StringComparer.CurrentCultureIgnoreCase
                        )
                );
            }

            return result;
        }

        /// <summary>
        /// Builds recipients from the p4 users output. Only the User dictionary is filled, and the
        /// Vip dictionary stays empty.
        /// </summary>
        Dictionary<RecipientType, Dictionary<string, string>> GetListOfPerforceRecepients()
        {
            // format that returns p4 users command in each line
            // user <email.some@example.com> (User Name) accessed yyyy/mm/dd
            var regexUser = new Regex(ParsingFormatConstants.PerforceUserPattern);
            var regexMail = new Regex(ParsingFormatConstants.PerforceMailPattern);

            // Every RecipientType gets an empty dictionary, so MergeRecepientsLists and
            // SendReports can index any type without a missing-key error.
            var recipientTypes = Enum.GetValues(typeof(RecipientType)).Cast<RecipientType>().ToArray();
            var recipients = new Dictionary<RecipientType, Dictionary<string, string>>(recipientTypes.Length);

            // add only user type, VIP is not supported for current VCS
            foreach (var recipientType in recipientTypes)
                recipients.Add(recipientType, new Dictionary<string, string>(InitialCapacity, StringComparer.CurrentCultureIgnoreCase));

            IEnumerable<string> users = GetPerforceRecepientsFromCmd();

            foreach(var line in users)
            {
                // Both patterns are run on the same line, and their named groups "user" and
                // "email" are read below.
                var userMatch = regexUser.Match(line);
                var emailMatch = regexMail.Match(line);

                // A line missing either part is logged and skipped instead of aborting the whole
                // list.
                if (!userMatch.Success || !emailMatch.Success)
                {
                    Logger?.LogError("Unable to obtain user and email info from the following string: " + line);
                    continue;
                }

                string userName = userMatch.Groups["user"].Value.Trim();
                string email = emailMatch.Groups["email"].Value.Trim();

                // ignore users with the same name in s4 journal
                if (recipients[RecipientType.User].ContainsKey(userName))
                    continue;

                // Names compare without case, so "Ann" and "ANN" are one user. The check above
                // keeps the first entry and stops Add from throwing on a duplicate.
                recipients[RecipientType.User].Add(userName, email);
            }

            return recipients;
        }

        Dictionary<RecipientType, Dictionary<string, string>> GetRecipientsFromVCS()
        {
            // VcsType.Perforce is the only VCS with a user-list source. Any other value throws
            // InvalidOperationException, which SendReports logs by message before stopping.
            if (OptionsBlameNotifier.Vcs == VcsType.Perforce)
                return GetListOfPerforceRecepients();

            throw new InvalidOperationException($"The automatic obtaining of a recipients list is not supported for current VCS: {OptionsBlameNotifier.Vcs}");
        }

        /// <summary>
        /// Static reader for a recipients file. The first non-matching line aborts with
        /// InvalidOperationException, so a partial list is never returned. Missing or unreadable
        /// files throw from File.ReadAllLines.
        /// </summary>
        public static Dictionary<RecipientType, Dictionary<string, string>> ReadRecipientsList(string path)
        {
            var regexRecepients = new Regex(ParsingFormatConstants.RecipientPattern);

            var recipientTypes = Enum.GetValues(typeof(RecipientType)).Cast<RecipientType>().ToArray();
            var recipients = new Dictionary<RecipientType, Dictionary<string, string>>(recipientTypes.Length);

            foreach (var recipientType in recipientTypes)
                recipients.Add(recipientType, new Dictionary<string, string>(InitialCapacity, StringComparer.CurrentCultureIgnoreCase));

            var allRecipients = File.ReadAllLines(path);
            for (int i = 0; i < allRecipients.Length; i++)
            {
                string complexRecipient = allRecipients[i];
                
                // StartsWith tests the raw line, so a comment indented with spaces is not skipped
                // and must still match the pattern.
                if (string.IsNullOrWhiteSpace(complexRecipient) || complexRecipient.StartsWith("#"))
                    continue;

                var match = regexRecepients.Match(complexRecipient);

                if (!match.Success)
                    throw new InvalidOperationException(string.Format("Recipients list has been written incorrectly. Check the line {0} in the file \"{1}\".", i + 1, path));

                string userName = match.Groups["user"].Value.Trim();
                string email = match.Groups["email"].Value.Trim();
                
                // A line is VIP when any group listed in StarGroupNames matched and captured
                // exactly "*". Groups that did not take part in the match fail Success and are
                // ignored.
                var hasStar = ParsingFormatConstants.StarGroupNames.Any((name) =>
                {
                    var group = match.Groups[name];
                    return group.Success && string.Equals(group.Value, "*", StringComparison.Ordinal);
                });

                var recipientType = hasStar ? RecipientType.Vip : RecipientType.User;

                // A duplicate name within one type keeps the first entry. The same name may appear
                // as both User and Vip because each type has its own dictionary.
                if (recipients[recipientType].ContainsKey(userName))
                    continue;

                recipients[recipientType].Add(userName, email);
            }

            return recipients;
        }

        /// <summary>
        /// Loads an XML file into a DataSet, with the schema inferred by ReadXml. Read errors reach
        /// the caller.
        /// </summary>
        private static DataSet ReadPlog(string path)
        {
            var result = new DataSet();
            result.ReadXml(path);

            return result;
        }

        // return errors without blame info and list of blamed errors with utf-8 encoded username and date
        public ValueTuple<IEnumerable<ErrorInfoBlame>, IEnumerable<ErrorInfoAdapter>, IEnumerable<ErrorInfoAdapter>, IEnumerable<ErrorInfoAdapter>> ParseBlameInfoFromWarns(IEnumerable<ErrorInfoAdapter> plogErrors)
        {
            // Bags are used because many tasks add to them at once. ConcurrentBag keeps no order,
            // so the returned sequences come in arbitrary order.
            var fileNotFoundErrorsBag = new ConcurrentBag<ErrorInfoAdapter>();
            var blameExternalErrorsBag = new ConcurrentBag<ErrorInfoAdapter>();
            var noBlameInfoErrorsBag = new ConcurrentBag<ErrorInfoAdapter>();
            var blameInfoErrorsBag = new ConcurrentBag<ErrorInfoBlame>();
            IBlameFormatProvider blameFormat = BlameFormatFactory.GetInstance(OptionsBlameNotifier.Vcs);

            // Warnings are grouped by exact FileName string with the default case-sensitive
            // comparer, so blame runs once per file. AddLast keeps the report order within each
            // file.
            var uniqueFilesWithErrors = new Dictionary<string, LinkedList<ErrorInfoAdapter>>(InitialCapacity);

            foreach(ErrorInfoAdapter item in plogErrors)
            {
                if (!uniqueFilesWithErrors.ContainsKey(item.ErrorInfo.FileName))
                    uniqueFilesWithErrors.Add(item.ErrorInfo.FileName, new LinkedList<ErrorInfoAdapter>());

                uniqueFilesWithErrors[item.ErrorInfo.FileName].AddLast(item);
            }
            // Completed-file count used only in progress messages. Tasks share it, so it is
            // incremented with Interlocked.
            int curr = 0;
            // don't use default scheduler to prevent DoS (hundreds of parallel tasks can be started simultaneously)
            var factory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(this.maxTasks));
            var tasks = new List<Task>(uniqueFilesWithErrors.Count);
            // One Regex instance is shared by all tasks; concurrent Match calls on a Regex are
            // thread-safe.
            var regex = new Regex(blameFormat.RegularExpression);

            tasks.AddRange(uniqueFilesWithErrors.Select(pair =>
                                    factory.StartNew(() =>
                                    {
                                        // Starts as all warnings of the file. If the task returns
                                        // early or throws before the reset below, finally moves
                                        // every one of them to the no-blame bag. A missing or
                                        // failing file therefore shows up both in its summary bag
                                        // and in the no-blame section.
                                        LinkedList<ErrorInfoAdapter> noBlameInfoErrors = pair.Value;

                                        try
                                        {
                                            StringBuilder errorMessage = new StringBuilder();
                                            List<string> blameReport = new List<string>();
                                            // The case-corrected path is used for the existence
                                            // check and the blame process. The original key is
                                            // kept for grouping and display.
                                            string path = PathUtils.GetCaseSensitivePath(pair.Key);
                                            string fileNameKey = pair.Key.Trim('"'); // trim '"'  symbols in keys for the correct display in a report
                                            if (!File.Exists(path))
                                            {
                                                // One summary entry per missing file. It copies the
                                                // first warning's project names, joined with "%",
                                                // and its FavIcon and DefaultOrder so it sorts
                                                // alongside the other entries.
                                                var firstErrorInLine = pair.Value.First();

                                                var errInfo = new ErrorInfo($@"File ""{fileNameKey}"" doesn't exist.",
                                                                            fileNameKey, string.Join("%", firstErrorInLine.ErrorInfo.ProjectNames.ToArray()), null)
                                                { FavIcon = firstErrorInLine.FavIcon, DefaultOrder = firstErrorInLine.DefaultOrder };

                                                var err = new ErrorInfoAdapter(errInfo);
                                                fileNotFoundErrorsBag.Add(err);

                                                return;
                                            }

                                            // The process is disposed when the block ends. Both
                                            // handlers are attached before Start so no output line
                                            // is lost.
                                            using (var blameProcess = CreateBlameProcess(blameFormat, path))
                                            {
                                                // Handlers run on pool threads. Whitespace-only
                                                // lines are dropped, and indexing below assumes each
                                                // source line yields one kept output line in order.
                                                blameProcess.OutputDataReceived += (sender, e) =>
                                                {
                                                    if (!string.IsNullOrWhiteSpace(e.Data))
                                                        blameReport.Add(e.Data);
                                                };

                                                blameProcess.ErrorDataReceived += (sender, e) =>
                                                {
                                                    if (!string.IsNullOrWhiteSpace(e.Data))
                                                        errorMessage.AppendLine(e.Data);
                                                };

                                                // The read calls must follow Start. The
                                                // parameterless WaitForExit also waits for the
                                                // asynchronous output handlers to finish, so
                                                // blameReport and errorMessage are complete
                                                // afterwards.
                                                blameProcess.Start();
                                                blameProcess.BeginOutputReadLine();
                                                blameProcess.BeginErrorReadLine();
                                                blameProcess.WaitForExit();

                                                // On a non-zero exit, the stderr text is recorded as
                                                // a summary entry. Then ExternalException with code
                                                // 1 leaves this file; the catch below logs it and
                                                // copies its code to Logger.ErrorCode.
                                                if (blameProcess.ExitCode != 0)
                                                {
                                                    var firstErrInLine = pair.Value.First();
                                                    // The text keeps a {0} slot. It is filled with an
                                                    // empty string for the report entry and with " on
                                                    // the file ..." for the logged exception. For a.cpp
                                                    // the log reads: Blame has exited with non-zero code
                                                    // on the file "a.cpp". Error message: "...".
                                                    string message = @"Blame has exited with non-zero code{0}. Error message: """ + errorMessage.ToString().Trim() + @"""";

                                                    var errInfo = new ErrorInfo(string.Format(message, string.Empty), fileNameKey, string.Join("%", firstErrInLine.ErrorInfo.ProjectNames.ToArray()), null)
                                                    { FavIcon = firstErrInLine.FavIcon, DefaultOrder = firstErrInLine.DefaultOrder };

                                                    var err = new ErrorInfoAdapter(errInfo);
                                                    blameExternalErrorsBag.Add(err);
                                                    throw new ExternalException(string.Format(message, $@" on the file ""{fileNameKey}"""), 1);
                                                }
                                            }

                                            // Blame succeeded, so from here only warnings whose
                                            // blame line fails the regex count as lacking blame
                                            // information.
                                            noBlameInfoErrors = new LinkedList<ErrorInfoAdapter>();

                                            foreach (ErrorInfoAdapter errorInLine in pair.Value)
                                            {
                                                try
                                                {
                                                    Match m = regex.Match(blameReport[errorInLine.ErrorInfo.LineNumber - 1]);

                                                    if (!m.Success)
                                                    {
                                                        if (Logger != null)
                                                        {
                                                            Logger.LogError("Regular expression doesn't match the blame format. " +
                                                                            string.Format("Original string: {0}. Regular expression: {1}.", blameReport[errorInLine.ErrorInfo.LineNumber - 1], regex));
                                                            Logger.ErrorCode = 1;
                                                        }
                                                        // This warning is reported as lacking blame
                                                        // information, and the remaining warnings of the
                                                        // file are still processed.
                                                        noBlameInfoErrors.AddLast(errorInLine);
                                                        continue; // proceed to the next warning
                                                    }

                                                    // Groups come from the VCS-specific pattern. A group
                                                    // the pattern does not define yields an empty
                                                    // string.
                                                    string user = m.Groups["user"].Value.Trim();
                                                    string dateString = m.Groups["date"].Value.Trim();
                                                    string revision = m.Groups["revision"].Value.Trim();
                                                    DateTime? date;
                                                    // Parsed with the invariant culture against the list
                                                    // of exact formats. On failure the warning is kept
                                                    // with a null date, and SendReports later sorts it
                                                    // into the no-date section or the user mails
                                                    // depending on the date options.
                                                    if (!DateTime.TryParseExact(dateString, ParsingFormatConstants.DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateParse))
                                                        date = null;
                                                    else
                                                        date = dateParse;

                                                    if (date == null && OptionsBlameNotifier.Progress)
                                                        Logger?.Log("Unknown date format: '" + dateString + "'");

                                                    blameInfoErrorsBag.Add(new ErrorInfoBlame(errorInLine, user, date, revision));
                                                }
                                                catch (Exception exc) when (exc is IndexOutOfRangeException || exc is ArgumentOutOfRangeException)
                                                {
                                                    if (Logger != null)
                                                    {
                                                        // This warning is logged but added to no bag, so it
                                                        // appears in no report at all.
                                                        Logger.LogError(string.Format("Blame report for file \"{0}\" doesn't contain line {1}. ", fileNameKey, errorInLine.ErrorInfo.LineNumber) +
                                                                        "Perhaps PVS-Studio Analysis Report hasn't been updated since the last commit");

                                                        Logger.ErrorCode = 1;
                                                    }
                                                }
                                            }
                                        }
                                        catch (ExternalException exception)
                                        {
                                            // Only ExternalException is handled here. Any other
                                            // exception faults the task and surfaces from
                                            // Task.WaitAll as an AggregateException.
                                            if (Logger != null)
                                            {
                                                Logger.LogError(exception.Message);

                                                Logger.ErrorCode = exception.ErrorCode; // explicitly specified
                                            }
                                        }
                                        finally
                                        {
                                            // Runs for every file, whether the task returned,
                                            // finished or threw.
                                            Interlocked.Increment(ref curr);

                                            if (OptionsBlameNotifier.Progress)
                                            {
                                                Logger?.Log($"{curr}/{uniqueFilesWithErrors.Count}: {pair.Key}");
                                            }

                                            // The file's list goes into the shared bag only after
                                            // the file's work ends, so partial lists never reach
                                            // it.
                                            foreach (ErrorInfoAdapter noBlameInfoError in noBlameInfoErrors)
                                                noBlameInfoErrorsBag.Add(noBlameInfoError);
                                        }
                                    })
                    )
            );

            try
            {
                // WaitAll throws only after every task has ended. The fault is logged and the bags
                // are still returned with whatever the tasks completed.
                Task.WaitAll(tasks.ToArray());
            }
            catch(AggregateException exc)
            {
                Logger?.LogError("-----------------------------------------------------------------");
                LogAggregateException(exc);
                Logger?.LogError("-----------------------------------------------------------------");
            }
            
            // Tuple order: blamed warnings, warnings without blame, missing-file summaries,
            // failed-blame summaries. SendReports deconstructs it in this order.
            return new ValueTuple<IEnumerable<ErrorInfoBlame>, IEnumerable<ErrorInfoAdapter>, IEnumerable<ErrorInfoAdapter>, IEnumerable<ErrorInfoAdapter>>(blameInfoErrorsBag, noBlameInfoErrorsBag, fileNotFoundErrorsBag, blameExternalErrorsBag);
        }

        /// <summary>
        /// A warning paired with its blame user, parsed date (null when unparsed) and revision. All
        /// properties are read-only after construction.
        /// </summary>
        public struct ErrorInfoBlame
        {
            public ErrorInfoBlame(ErrorInfoAdapter err, string user, DateTime? date, string revision) 
            {
                Error = err;
                User = user;
                Date = date;
                Revision = revision;
            }

            public DateTime? Date { get; }
            public string User { get; }
            public string Revision { get; }
            public ErrorInfoAdapter Error { get; }
        }
        
        /// <summary>
        /// Builds HTML-only converter arguments from the options. Throws ArgumentException on a bad
        /// level filter and passes on whatever LoadSettings throws.
        /// </summary>
        private ParsedArguments GetArgumentsForPlogConverter()
        {
            var parsedArgs = new ParsedArguments()
            {
                RenderInfo = new RenderInfo()
            };

            // Defaults to the same "|?|" marker that SendReports replaces in paths, so with no
            // root given the replacement leaves paths unchanged.
            parsedArgs.RenderInfo.SrcRoot = OptionsBlameNotifier.SrcRoot ?? "|?|";

            var errorMsg = string.Empty;

            // Stays empty when no level filter option is given, and the empty map becomes LevelMap
            // for FilterErrors.
            var analyzerLevels = new Dictionary<AnalyzerType, ISet<uint>>();
            // set analyzer level
            if (OptionsBlameNotifier.AnalyzerLevelFilter != null && OptionsBlameNotifier.AnalyzerLevelFilter.Any() && !Utils.TryParseLevelFilters(OptionsBlameNotifier.AnalyzerLevelFilter, analyzerLevels, out errorMsg))
            {
                throw new ArgumentException(errorMsg);
            }

            parsedArgs.RenderTypes = new HashSet<LogRenderType>()
            {
                LogRenderType.Html
            };

            parsedArgs.ErrorCodeMappings = new HashSet<ErrorCodeMapping>();
            parsedArgs.LevelMap = analyzerLevels;
            parsedArgs.DisabledErrorCodes = OptionsBlameNotifier.DisabledErrorCodes;
            parsedArgs.SettingsPath = OptionsBlameNotifier.SettingsPath;
            parsedArgs.RenderInfo.NoHelp = true;

            var appSettings = PlogRenderFactory.LoadSettings(OptionsBlameNotifier.SettingsPath);

            // Codes from the options are united with space-separated codes from the settings, and
            // Union drops repeats. For example, options X,Y and settings "Y Z" give X,Y,Z. A null
            // option list counts as empty.
            if (appSettings != null)
                parsedArgs.DisabledErrorCodes = (parsedArgs.DisabledErrorCodes ?? new List<string>()).Union(appSettings.DisableDetectableErrors.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToList();

            parsedArgs.OutputNameTemplate = string.Empty;

            return parsedArgs;
        }

        public Process CreateBlameProcess(IBlameFormatProvider blameFormat, string fileName)
        {
            string temp;
            if (fileName.Contains("@"))
                temp = fileName + "@";
            else
                temp = fileName;
            var start = new Process();
            start.StartInfo.UseShellExecute = false;
            start.StartInfo.RedirectStandardOutput = true;
            start.StartInfo.RedirectStandardError = true;
            start.StartInfo.CreateNoWindow = true;
            start.StartInfo.FileName = blameFormat.VcsInfo.UtilName;
            start.StartInfo.Arguments = string.Join(" ", blameFormat.CmdArgs, "\"" + temp + "\"");
            start.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
            start.StartInfo.StandardOutputEncoding = Encoding.UTF8;

            return start;
        }

        // return html report as a string
        static private string GenerateHtmlReport(ParsedArguments parsedArgs, IEnumerable<ErrorInfoAdapter> errors, ILogger logger = null)
        {
            // The renderer writes into this stream. Its bytes are then copied into a fresh stream,
            // so reading starts at position 0 wherever Render left the first stream's position.
            var memoryStream = new MemoryStream();
            var factory = new PlogRenderFactory(parsedArgs, errors, logger);
            var renderService = factory.GetRenderService(LogRenderType.Html, null);
            renderService.Render(memoryStream);

            using (var htmlStream = new MemoryStream(memoryStream.ToArray()))
            using (var htmlReader = new StreamReader(htmlStream))
            {
                return htmlReader.ReadToEnd();
            }
        }

        /// <summary>
        /// messagePattern must hold exactly one format item; zero or two throw ArgumentException.
        /// </summary>
        private static IEnumerable<ErrorInfoAdapter> TruncateWarnings(IEnumerable<ErrorInfoAdapter> warns, uint threshold, string messagePattern)
        {
            // Matches items such as "{0}", "{0,-5}" or "{0:D3}".
            var formatSpecifiers = Regex.Matches(messagePattern, @"{\d+(,-?\d+)?(:[A-Z]\d*)?}");
            if (formatSpecifiers.Count != 1)
                throw new ArgumentException("messagePattern parameter must contain format specifier.");

            // since IEnumerable isn't necessarily a collection, there is something to optimize
            int count = warns.Count();

            // With threshold 5 and 8 warnings, the first 5 are kept plus one entry formatted with
            // 3, giving 6 in total. At or below the threshold the input is returned as is. The
            // result is deferred, so Take reads the source again each time it is enumerated.
            if (count > threshold)
            {
                // The synthetic entry has only Message set; the count is formatted into it.
                var message = new ErrorInfoAdapter(new ErrorInfo() { Message = string.Format(messagePattern, count - threshold) });
                warns = warns.Take((int) threshold).Concat(Enumerable.Repeat(message, 1));
            }

            return warns;
        }

        /// <summary>
        /// Renders one section of the full report and appends it. Empty input leaves both the
        /// builder and isChanged untouched.
        /// </summary>
        private static void AppendWarnsToFullReport(ParsedArguments parsedArgs, IEnumerable<ErrorInfoAdapter> warns, StringBuilder fullReport, Func<string, string> htmlHeadReplacer, ref bool isChanged, ILogger logger = null)
        {
            if (!warns.Any())
                return;

            isChanged = true;

            // The three filter fields of the shared parsedArgs are saved, cleared for this render,
            // and restored in finally even if rendering throws. This is only called after the
            // parallel user tasks have finished, so no other render sees the temporary values.
            var savedLevelMap = parsedArgs.LevelMap;
            var savedSuppressedCodes = parsedArgs.DisabledErrorCodes;
            var savedSettingsPath = parsedArgs.SettingsPath;
            var htmlServiceReport = string.Empty;

            try
            {
                // These warnings already passed FilterErrors or are synthetic entries, so the
                // renderer gets no level map, disabled codes or settings path for this section.
                parsedArgs.LevelMap = null;
                parsedArgs.DisabledErrorCodes = null;
                parsedArgs.SettingsPath = null;
                htmlServiceReport = GenerateHtmlReport(parsedArgs, warns, logger);
            }
            finally
            {
                parsedArgs.LevelMap = savedLevelMap;
                parsedArgs.DisabledErrorCodes = savedSuppressedCodes;
                parsedArgs.SettingsPath = savedSettingsPath;
            }

            // The caller's replacer renames the section header and adds spacing before the text is
            // appended.
            fullReport.AppendLine(htmlHeadReplacer(htmlServiceReport) + Environment.NewLine);
        }

        /// <summary>
        /// Both sources are optional. A recipients path that does not exist is ignored silently.
        /// With neither source, MergeRecepientsLists throws, and SendReports logs it.
        /// </summary>
        Dictionary<RecipientType, Dictionary<string, string>> GetRecipientsList()
        {
            Dictionary<RecipientType, Dictionary<string, string>> recipientsFile = null;
            Dictionary<RecipientType, Dictionary<string, string>> recipientsVCS = null;

            if (File.Exists(OptionsBlameNotifier.RecipientsListPath))
                recipientsFile = ReadRecipientsList(OptionsBlameNotifier.RecipientsListPath);

            if (OptionsBlameNotifier.VCSBasedRecipientsList)
                recipientsVCS = GetRecipientsFromVCS();

            return MergeRecepientsLists(recipientsFile, recipientsVCS);
        }

        /// <summary>
        /// User recipients get only their own warnings; Vip recipients get the full combined
        /// report.
        /// </summary>
        public enum RecipientType : byte
        {
            User,
            Vip
        }

        // compare recipients lists keys as case insensitive strings
        private class RecipientsDictionaryKeyEqualityComparator : IEqualityComparer<KeyValuePair<string, string>>
        {
            /// <summary>
            /// Compares keys only, ignoring case, so Intersect matches recipients by name even
            /// though one side holds addresses and the other holds empty strings.
            /// </summary>
            public bool Equals(KeyValuePair<string, string> lhs, KeyValuePair<string, string> rhs)
            {
                return String.Equals(lhs.Key, rhs.Key, StringComparison.CurrentCultureIgnoreCase);
            }

            public int GetHashCode(KeyValuePair<string, string> obj)
            {
                // The hash uses the same case-insensitive comparer as Equals, so equal keys hash
                // alike. A null key hashes to 0.
                return obj.Key == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Key);
            }
        }

        // create and send mails part by part
        public void SendReports()
        {
            // Every exception from the run is caught below and logged, so a caller learns of
            // failure only through Logger.ErrorCode.
            try
            {
                // Arguments are built first, so a bad level filter or settings file stops the run
                // before any recipient or blame work.
                var parsedArgs = GetArgumentsForPlogConverter();

                Dictionary<RecipientType, Dictionary<string, string>> recepientsList = GetRecipientsList();

                var slnPath = string.Empty;

                var solutionName = string.Empty;
                var messageSubject = string.Empty;

                // Returns the warnings and, through slnPath, the solution path recorded in the
                // report.
                var plogErrors = Utils.GetErrors(OptionsBlameNotifier.PlogPath, out slnPath);

                // Unknown-analyzer warnings are set aside before filtering and appear only in the
                // VIP report's first section.
                var noSourceChecks = plogErrors.Where(error => error.ErrorInfo.AnalyzerType == AnalyzerType.Unknown).ToList();

                // Drops unknown-analyzer entries, false alarms and entries with a blank file name,
                // then applies the level map and disabled codes.
                plogErrors = Utils.FilterErrors(plogErrors
                            .Where(error => error.ErrorInfo.AnalyzerType != AnalyzerType.Unknown &&
                                         !error.ErrorInfo.FalseAlarmMark &&
                                         !string.IsNullOrWhiteSpace(error.ErrorInfo.FileName))
                            , parsedArgs.LevelMap, parsedArgs.DisabledErrorCodes)
                            .Select(error =>
                            {
                                // Rewrites FileName on the shared error object. Select is
                                // deferred, so this runs on each enumeration: the progress Count
                                // and the grouping in ParseBlameInfoFromWarns.
                                var fn = error.ErrorInfo.FileName.Replace("|?|", parsedArgs.RenderInfo.SrcRoot);
                                error.ErrorInfo.FileName = PathUtils.NormalizePath(fn) ?? fn;
                                return error;
                            });

                slnPath = slnPath.Replace("|?|", parsedArgs.RenderInfo.SrcRoot);

                // Falls back to the report's own file name when the solution path is blank or
                // absent, so "reports/app.plog" gives "app".
                solutionName = (!string.IsNullOrWhiteSpace(slnPath) && File.Exists(slnPath)) ? Path.GetFileNameWithoutExtension(slnPath) 
                                                                                             : Path.GetFileNameWithoutExtension(OptionsBlameNotifier.PlogPath);

                messageSubject = string.IsNullOrWhiteSpace(OptionsBlameNotifier.MessageSubject) ? $"Full PVS-Studio Analysis Results for Solution: {solutionName}"
                                                                                                : OptionsBlameNotifier.MessageSubject;

                var vips = recepientsList[RecipientType.Vip];
                var users = recepientsList[RecipientType.User];

                // With nobody to notify, the run ends before any blame process starts.
                if (!users.Any() && !vips.Any())
                {
                    if (OptionsBlameNotifier.Progress)
                    {
                        Logger?.Log("BlameNotifier hasn't started: recipents list doesn't specify any users who need send report");
                    }
                    return;
                }

                if (OptionsBlameNotifier.Progress)
                {
                    Logger?.Log($"Found {plogErrors.Count()} messages in PVS-Studio plog report");
                    Logger?.Log("-----------------------------------------------------------------");
                    Logger?.Log("Starting blame processes to discover users corresponding to analyzer messages...");
                }

                (var blameInfoErrorsBag, var noBlameInfoErrorsBag, var fileNotFoundErrorsBag, var blameExternalErrorsBag) = ParseBlameInfoFromWarns(plogErrors);

                // The bags are copied into lists once here. Warnings without blame go into a
                // LinkedList so that AppendWarnsToFullReport can take it.
                var blameInfo           = blameInfoErrorsBag.ToList();
                var noDateErrorsBag     = new LinkedList<ErrorInfoAdapter>();
                var fileNotFoundErrors  = fileNotFoundErrorsBag.ToList();
                var noBlameInfoErrors   = new LinkedList<ErrorInfoAdapter>(noBlameInfoErrorsBag);
                var blameExternalErrors = blameExternalErrorsBag.ToList();

                // A LastDays of 0 or less turns the day filter off.
                bool isLastDaysMode = OptionsBlameNotifier.LastDays > 0;

                // The date branches below are skipped for VcsType.Perforce, so there SortByDate
                // and LastDays have no effect. This message tells the user.
                if (OptionsBlameNotifier.Vcs == VcsType.Perforce && (OptionsBlameNotifier.SortByDate || isLastDaysMode))
                    Logger?.Log(Environment.NewLine + "No access to blame date in 'Perforce'");

                // Grouped by blame user name, ignoring case.
                var reportsByUsers = new Dictionary<string, LinkedList<ErrorInfoAdapter>>(InitialCapacity, StringComparer.CurrentCultureIgnoreCase);
                // Reversed comparer, so dates run newest first.
                var reportsByDays  = new SortedDictionary<DateTime, SortedDictionary<string, LinkedList<ErrorInfoAdapter>>>(Comparer<DateTime>.Create((x, y) => y.CompareTo(x)));
                var today          = DateTime.Now;
                // The border keeps the current time of day. Run at noon with LastDays 1, a blame
                // dated yesterday at midnight is before the border and dropped, while one dated
                // today at midnight is kept.
                var borderDay      = today.AddDays(-OptionsBlameNotifier.LastDays);

                foreach (var item in blameInfo)
                {
                    // Date handling applies only for a non-Perforce VCS with date sorting or the
                    // day filter turned on.
                    if (OptionsBlameNotifier.Vcs != VcsType.Perforce && (OptionsBlameNotifier.SortByDate || isLastDaysMode))
                    {
                        // In date mode, an undated warning goes only to the VIP no-date section
                        // and to no user mail.
                        if (item.Date == null)
                        {
                            noDateErrorsBag.AddLast(item.Error);
                            continue;
                        }

                        // Warnings older than the border are dropped from every report.
                        if (isLastDaysMode && item.Date < borderDay)
                            continue;

                        if (OptionsBlameNotifier.SortByDate)
                        {
                            var date = item.Date.Value;
                            if (!reportsByDays.ContainsKey(date))
                                reportsByDays.Add(date, new SortedDictionary<string, LinkedList<ErrorInfoAdapter>>());

                            // The composite key "user|revision" is split on '|' later to rebuild
                            // the header. For example, "ann" and "r7" give "ann|r7".
                            string userRevision = item.User + "|" + item.Revision;
                            if (!reportsByDays[date].ContainsKey(userRevision))
                                reportsByDays[date].Add(userRevision, new LinkedList<ErrorInfoAdapter>());

                            reportsByDays[date][userRevision].AddLast(item.Error);
                        }
                    }

                    // Every warning that reaches here is also grouped per user, whether or not it
                    // was sorted by date.
                    if (!reportsByUsers.ContainsKey(item.User))
                        reportsByUsers.Add(item.User, new LinkedList<ErrorInfoAdapter>());

                    reportsByUsers[item.User].AddLast(item.Error);
                }

                if (OptionsBlameNotifier.Progress)
                    Logger?.Log($"{Environment.NewLine}Found {reportsByUsers.Count} users");

                // The truncated summaries join the no-source list, so they render in the VIP
                // report's first section.
                noSourceChecks.AddRange(TruncateWarnings(fileNotFoundErrors, maxMetaWarnsCount, @"There are other files that were not found: {0}"));
                noSourceChecks.AddRange(TruncateWarnings(blameExternalErrors, maxMetaWarnsCount, @"There are other external blame errors: {0}"));

                // Keeps only recipients who have blamed warnings. Intersect yields elements of
                // users, so their addresses survive.
                users = users.Intersect(reportsByUsers.ToDictionary(pair => pair.Key, pair => string.Empty), new RecipientsDictionaryKeyEqualityComparator())
                        .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.CurrentCultureIgnoreCase);

                // Per-user HTML kept for the VIP report. GetOrAdd stores one report per user key.
                var userReports = new ConcurrentDictionary<string, string>(this.maxTasks, InitialCapacity);

                // A single client is shared by all sends and disposed after the VIP mail.
                using (var notifier = new SmtpClient
                {
                    Port = (int)OptionsBlameNotifier.SmtpPort,
                    Host = OptionsBlameNotifier.SmtpServer,
                    Credentials = new NetworkCredential(OptionsBlameNotifier.SmtpLogin, OptionsBlameNotifier.SmtpPassword),
                    EnableSsl = OptionsBlameNotifier.EnableSSL
                })
                {
                    // generate reports for users
                    if (reportsByUsers.Any())
                    {
                        if(OptionsBlameNotifier.Progress && users.Any())
                        {
                            Logger?.Log("-----------------------------------------------------------------");
                            Logger?.Log("Generating partial messages and sending them to users..." + Environment.NewLine);
                        }

                        // A separate limited scheduler, so at most maxTasks reports render and
                        // send at once.
                        var factoryTasks = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(this.maxTasks));
                        var tasks = new List<Task>(reportsByUsers.Count);
                        tasks.AddRange(
                                    reportsByUsers.Select(user => factoryTasks.StartNew(() =>
                                    {
                                        // parsedArgs is only read during this parallel phase, so
                                        // the tasks can share it.
                                        var html = GenerateHtmlReport(parsedArgs, user.Value, Logger);

                                        // This marker text means nothing was rendered. Such users
                                        // get no mail and no VIP section.
                                        if (html.Contains("No Messages Generated"))
                                            return;

                                        // add to dictionary if someone needs a full report
                                        if (vips.Any())
                                            userReports.GetOrAdd(user.Key, html);

                                        // recipients list contains target user, generate partial report
                                        if (users.ContainsKey(user.Key))
                                        {
                                            // The rendered HTML document is wrapped inside an
                                            // outer html element, with an optional day heading.
                                            var reportSummaryBuilder = new StringBuilder("<html>" + Environment.NewLine);

                                            if (isLastDaysMode)
                                            {
                                                // Pluralizes the heading: LastDays 1 gives "last 1
                                                // day" and 3 gives "last 3days"; for values other
                                                // than 1 the label adds "s" with no space before it.
                                                string lastDaysCaseLabel = OptionsBlameNotifier.LastDays == 1 ? "" : "s";
                                                reportSummaryBuilder.AppendLine($"<h2>Analyzer warnings for the last {OptionsBlameNotifier.LastDays} day{lastDaysCaseLabel}</h2>{Environment.NewLine}");
                                            }

                                            reportSummaryBuilder.AppendLine(html + Environment.NewLine);
                                            reportSummaryBuilder.AppendLine(Environment.NewLine + "</html>");
                                                
                                            // send an email
                                            try
                                            {
                                                MailMessage message = new MailMessage
                                                {
                                                    From = new MailAddress(OptionsBlameNotifier.SmtpSender),
                                                    IsBodyHtml = true,
                                                    Subject = messageSubject,
                                                    Body = reportSummaryBuilder.ToString()
                                                };

                                                // The log line is built here but written only after
                                                // a successful send.
                                                var report = "PVS-Studio Analysis Report for solution \"" + solutionName + "\" sent to user: \"" + user.Key + " <" + users[user.Key] + ">\"";
                                                                                                
                                                // user.Key comes from reportsByUsers and is looked
                                                // up without case, matching the comparer of users.
                                                message.To.Add(users[user.Key]);

                                                // attach files

                                                AddAttachementFiles(ref message);

                                                // synchronize access to the client (prevent concurrent Send calls)
                                                lock (notifier)
                                                {
                                                    notifier.Send(message);
                                                }

                                                if (OptionsBlameNotifier.Progress)
                                                {
                                                    // Logger should be thread-safe implementation
                                                    Logger?.Log(report.ToString());
                                                }

                                            }
                                            catch (Exception exc) when (exc is ArgumentException || exc is FormatException || exc is SmtpException || exc is IOException)
                                            {
                                                // These failures skip only this user. Other
                                                // exception types fault the task and are logged
                                                // after WaitAll.
                                                if (Logger != null)
                                                {
                                                    Logger.LogError(exc.Message);
                                                    Logger.ErrorCode = 1;
                                                }
                                            }
                                        }
                                    }
                                    )));

                        try
                        {
                            // All user tasks finish before the VIP report is built, so userReports
                            // is complete and parsedArgs can be changed safely.
                            Task.WaitAll(tasks.ToArray());
                        }
                        catch (AggregateException exc)
                        {
                            Logger?.LogError("-----------------------------------------------------------------");
                            LogAggregateException(exc);
                            Logger?.LogError("-----------------------------------------------------------------");
                        }
                    }

                    // send a full report for vip users
                    if (vips.Any())
                    {
                        if (OptionsBlameNotifier.Progress)
                        {
                            Logger?.Log("-----------------------------------------------------------------");
                            Logger?.Log("Generating full report message and sending it..." + Environment.NewLine);
                        }

                        // Built on one thread. Every section inside is a full rendered HTML
                        // document.
                        var reportSummaryBuilder = new StringBuilder("<html>" + Environment.NewLine);

                        // html report can be empty so we must check each report if it contains messages
                        var isChanged = false;

                        if (isLastDaysMode)
                        {
                            string lastDaysCaseLabel = OptionsBlameNotifier.LastDays == 1 ? "" : "s";
                            reportSummaryBuilder.AppendLine($"<h2>Analyzer warnings for the last {OptionsBlameNotifier.LastDays} day{lastDaysCaseLabel}</h2>{Environment.NewLine}");
                        }

                        // Three leading sections in order: no-source and summary entries, warnings
                        // with no blame, warnings with no date. Each is renamed by replacing
                        // "MESSAGES", and Replace leaves the text unchanged where the word is
                        // absent.
                        AppendWarnsToFullReport(parsedArgs, noSourceChecks, reportSummaryBuilder, html => html.Replace("MESSAGES", string.Empty)
                                                                                                               .Replace("</body></html>", "<br><br></body></html>"), ref isChanged, Logger);

                        AppendWarnsToFullReport(parsedArgs, noBlameInfoErrors, reportSummaryBuilder, html => html.Replace("MESSAGES", "MESSAGES WITH NO BLAME INFORMATION")
                                                                                                                  .Replace("</body></html>", "<br><br></body></html>"), ref isChanged, Logger);

                        AppendWarnsToFullReport(parsedArgs, noDateErrorsBag, reportSummaryBuilder, html => html.Replace("MESSAGES", "MESSAGES WITH NO DATE")
                                                                                                          .Replace("</body></html>", "<br><br></body></html>"), ref isChanged, Logger);
                        
                        // Per-user layout, used when not sorting by date or when the VCS is
                        // VcsType.Perforce.
                        if (!OptionsBlameNotifier.SortByDate || OptionsBlameNotifier.Vcs == VcsType.Perforce)
                        {
                            // Copying into SortedList orders the users by name with the default
                            // string comparer.
                            var sortedUserReports = new SortedList<string, string>(userReports);
                            if (sortedUserReports.Any())
                            {
                                isChanged = true;
                                foreach (string report in sortedUserReports.Select(report =>
                                    report.Value.Replace(
                                        "MESSAGES",
                                        "MESSAGES FOR <font color=\"blue\" face=\"Arial\">" + report.Key.ToUpper() + "</font>"
                                    ).Replace("</body></html>", "<br><br></body></html>"))
                                )
                                {
                                    // Each user section heading shows the name in upper case.
                                    reportSummaryBuilder.AppendLine(report + Environment.NewLine);
                                }
                            }
                        }
                        else
                        {
                            // Header template for a date group. Only the word "MESSAGES" in its
                            // caption is replaced, with the date.
                            var emptyHtml = new StringBuilder()
                                .AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">")
                                .AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" lang=\"en\">")
                                .AppendLine("<head>")
                                .AppendLine("<title>Messages</title>")
                                .AppendLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=windows-1251\"/>")
                                .AppendLine("<style type=\"text/css\">")
                                .AppendLine("legend")
                                .AppendLine("{")
                                .AppendLine("  color: blue;")
                                .AppendLine("  font: 1.2em bold Comic Sans MS Verdana;")
                                .AppendLine("  text-align: center;")
                                .AppendLine("}")
                                .AppendLine("caption")
                                .AppendLine("{")
                                .AppendLine("    text-align:left;")
                                .AppendLine("}")
                                .AppendLine("</style>")
                                .AppendLine("</head>")
                                .AppendLine("<body>")
                                .AppendLine("<table style=\"width: 100%; font: 12pt normal Century Gothic;\" >")
                                .AppendLine("<caption align=\"left\" style=\"font-weight: bold;background: #fff;color: #000;border: none !important;\">MESSAGES</caption>")
                                .AppendLine("</table></body></html>")
                                .ToString();

                            // Dates come newest first. Each has a header, then one section per
                            // user and revision.
                            foreach (var dateUserReports in reportsByDays)
                            {
                                reportSummaryBuilder.AppendLine(
                                    emptyHtml.Replace(
                                        "MESSAGES", 
                                        "<font size=\"4\" color=\"black\" face=\"Arial\">" + 
                                        dateUserReports.Key.ToShortDateString() + "</font>"
                                    ) + Environment.NewLine);

                                foreach (var userReport in dateUserReports.Value)
                                {
                                    // Each user-revision group is rendered on its own. A group
                                    // with nothing rendered is skipped without setting isChanged.
                                    string html = GenerateHtmlReport(parsedArgs, userReport.Value, Logger);

                                    if (html.Contains("No Messages Generated"))
                                        continue;

                                    isChanged = true;

                                    // Splitting the upper-cased key gives the user and revision,
                                    // so "ann|r7" yields "ANN" and "R7".
                                    string[] userInfo = userReport.Key.ToUpper().Split('|');

                                    string result = html.Replace(
                                        "MESSAGES",
                                        $"<font color=\"blue\" face=\"Arial\">{userInfo[0].ToUpper()}</font>, REV: {userInfo[1].ToUpper()}"
                                    ).Replace("</body></html>", "<br></body></html>");

                                    reportSummaryBuilder.AppendLine(result + Environment.NewLine);
                                }

                                // A rule separates each date's block.
                                reportSummaryBuilder.Append(Environment.NewLine + "<hr><br>");
                            }
                        }

                        // isChanged is still false only when every section was empty, so the VIPs
                        // get an explicit empty notice.
                        if (!isChanged)
                            reportSummaryBuilder.AppendLine(@"<body><h3>No Messages Generated</h3></body>");

                        reportSummaryBuilder.AppendLine(Environment.NewLine + "</html>");

                        // send an email
                        MailMessage message = new MailMessage
                        {
                            From = new MailAddress(OptionsBlameNotifier.SmtpSender),
                            IsBodyHtml = true,
                            Subject = messageSubject,
                            Body = reportSummaryBuilder.ToString()
                        };

                        // One mail goes to every VIP address together, and each recipient gets a
                        // log line.
                        StringBuilder sentMessage = new StringBuilder();
                        foreach (var item in vips)
                        {
                            sentMessage.AppendLine("PVS-Studio Full Analysis Report for solution \"" + solutionName + "\" sent to user: \"" + item.Key + " <" + item.Value + ">");
                            message.To.Add(item.Value);
                        }

                        // attach files
                        AddAttachementFiles(ref message);

                        // No lock is needed because the parallel user tasks have already finished.
                        notifier.Send(message);

                        if (OptionsBlameNotifier.Progress)
                        {
                            Logger?.Log(sentMessage.ToString());
                        }
                    }
                    // end send a full report for vip users
                }
            }
            catch (AggregateException exc)
            {
                // AggregateException is logged through the helper, which sets ErrorCode for each
                // logged exception.
                Logger?.LogError("-----------------------------------------------------------------");
                LogAggregateException(exc);
                Logger?.LogError("-----------------------------------------------------------------");
            }
            catch(Exception exc)
            {
                // Known failure types are logged by message only. Any other exception is logged
                // with its full text and stack. Nothing is rethrown.
                if (Logger != null)
                {
                    Logger.ErrorCode = 1;

                    if(exc is SettingsLoadException  || exc is IndexOutOfRangeException 
                                            || exc is FormatException || exc is ArgumentException 
                                            || exc is InvalidOperationException || exc is SmtpException)
                    {
                        Logger.LogError(exc.Message);
                    }
                    else
                    {
                        Logger.LogError(exc.ToString());
                    }
                }
            }
        }
    }
}
