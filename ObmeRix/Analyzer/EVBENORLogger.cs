/*
 * Central static logger: info text goes to the console's standard output, errors go to standard
 * error, every line is echoed to any registered extra writers, and error text is recorded as
 * ErrorInfo entries readable through RedirectedMessages. Public methods funnel into the two
 * LogInternal overloads. The formatting overload renders arguments and records the result only
 * when the target is Console.Error, while the plain overload just writes. One lock object
 * serializes console writes, list additions and whole multi-part error reports. Monitor locks are
 * re-entrant, so the nested locking in LogErrors and LogError(Exception) does not deadlock on the
 * same thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer
{
    public static class EVBENORLogger
    {
        /// <summary>
        /// Case-insensitive record of texts already sent through LogUniqueError; it lives for the
        /// whole process, so a repeat is suppressed even when only its letter case differs.
        /// </summary>
        private static readonly ConcurentSet<string> _loggedUniqueMessages = new ConcurentSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _sendMessageLocker = new object();
        /// <summary>
        /// Plain List; additions are guarded by _sendMessageLocker.
        /// </summary>
        private static readonly List<ErrorInfo> _redirectedMessages = new List<ErrorInfo>();
        /// <summary>
        /// Extra sinks that receive every line written by LogInternal after the primary stream;
        /// callers add and remove them, and they are written outside the lock.
        /// </summary>
        private static readonly List<TextWriter> _additionalWriters = new List<TextWriter>();

        private static void SaveToRedirectedMessages(string message)
        {
            lock (_sendMessageLocker)
            {
                _redirectedMessages.Add(
                    new ErrorInfo
                    {
                        Message = message
                    });
            }
        }

        /// <summary>
        /// Hands out the live list itself, so a caller holding it sees entries added later.
        /// </summary>
        public static IEnumerable<ErrorInfo> RedirectedMessages => _redirectedMessages;

        public static void AddAdditionalWriter(TextWriter writer)
        {
            _additionalWriters.Add(writer);
        }

        public static void RemoveAdditionalWriter(TextWriter writer)
        {
            _additionalWriters.Remove(writer);
        }

        /// <summary>
        /// When true, only LogInfo and LogInfoNewLine return without output; error methods still
        /// write.
        /// </summary>
        public static bool SilentMode { set; get; }

        // Do not log message with the same text
        public static void LogUniqueError(string msg)
        {
            if (!_loggedUniqueMessages.Contains(msg))
            {
                _loggedUniqueMessages.Add(msg);
                // This binds to the non-formatting LogInternal overload, which does not record, so
                // the SaveToRedirectedMessages call below stores the message exactly once.
                LogInternal(Console.Error, msg);

                SaveToRedirectedMessages(msg);
            }
        }

        public static void LogInfoNewLine()
        {
            if (SilentMode)
                return;

            LogInternal(Console.Out, string.Empty);
        }

        public static void LogInfo(string format, params object[] arg)
        {
            if (SilentMode)
                return;

            LogInternal(Console.Out, format, arg);
        }

        /// <summary>
        /// Holding the lock for the whole batch keeps these messages together, so another thread's
        /// locked writes cannot land between them.
        /// </summary>
        public static void LogErrors(IEnumerable<string> messages)
        {
            lock (_sendMessageLocker)
            {
                foreach (var message in messages)
                    LogError(message);
            }
        }

        /// <summary>
        /// The two-argument call binds to the plain LogInternal overload, which writes without
        /// recording; the next line stores the entry, so each message is recorded once.
        /// </summary>
        public static void LogError(string message)
        {
            LogInternal(Console.Error, message);
            SaveToRedirectedMessages(message);
        }

        /// <summary>
        /// Goes through the formatting overload, which records the formatted text itself because
        /// the target is Console.Error, so no separate save is made here.
        /// </summary>
        public static void LogError(string format, params object[] arg)
        {
            LogInternal(Console.Error, format, arg);
        }

        /// <summary>
        /// Convenience overload that always includes stack traces.
        /// </summary>
        public static void LogError(Exception ex, string additionMessage = "", TextWriter outputStream = null)
        {
            LogError(ex, displayStack: true, additionMessage: additionMessage, outputStream: outputStream);
        }

        /// <summary>
        /// Builds one text block for the exception and each inner exception in turn, then writes it
        /// in a single call to outputStream, or Console.Error when that is null; the block is not
        /// added to RedirectedMessages because it goes through the plain overload.
        /// </summary>
        public static void LogError(Exception ex, bool displayStack, string additionMessage = "", TextWriter outputStream = null)
        {
            // To write full type loading exceptions
            lock (_sendMessageLocker)
            {
                Exception lastEx = ex;
                bool isInnerException = false;
                string ending = Environment.NewLine + Environment.NewLine;
                string additionalInformation;

                if (string.IsNullOrWhiteSpace(additionMessage))
                    additionalInformation = string.Empty;
                else
                    additionalInformation = additionMessage + Environment.NewLine;

                // Example: additionMessage "Load failed" and exception "A" wrapping "B", with
                // displayStack false, gives "Load failed", then "Exception message:" with A, then
                // "Inner Exception:", then "Exception message:" with B, sections separated by
                // blank lines.
                do
                {
                    if (isInnerException)
                        additionalInformation += "Inner Exception: " + Environment.NewLine + ending;

                    // A blank message drops only this section; the loop still moves on to the
                    // inner exception.
                    if (!string.IsNullOrWhiteSpace(lastEx.Message))
                        additionalInformation += "Exception message: " + Environment.NewLine + lastEx.Message + ending;

                    if (displayStack)
                        additionalInformation += "Stack: " + lastEx.StackTrace + ending;

                    if (lastEx is FileNotFoundException fileNotFoundEx && !string.IsNullOrWhiteSpace(fileNotFoundEx.FusionLog))
                        additionalInformation += "Fusion log: " + Environment.NewLine + fileNotFoundEx.FusionLog + ending;

                    lastEx = lastEx.InnerException;
                    isInnerException = true;
                } while (lastEx != null);

                if (outputStream == null)
                    outputStream = Console.Error;
                LogInternal(outputStream, additionalInformation);

                // Loader exceptions are logged separately after the main block, each through the
                // same output stream. Null entries in that array are skipped.
                if (ex is ReflectionTypeLoadException reflectionTypeLoadException && reflectionTypeLoadException.LoaderExceptions != null)
                {
                    // Each loader exception goes through a recursive call, so it is reported with
                    // its own inner chain and its own loader exceptions while the lock is
                    // re-entered.
                    foreach (Exception exception in reflectionTypeLoadException.LoaderExceptions)
                    {
                        if (exception != null)
                            LogError(exception, displayStack, "", outputStream);
                    }
                }
            }
        }

        /// <summary>
        /// Reports each rule's share of the total time, longest first, either through LogInfo or
        /// into the file at pathFile; an existing pathFile stops the method before anything is
        /// computed, so an earlier report is never overwritten.
        /// </summary>
        public static void PrintPerformanceLog(Dictionary<string, TimeSpan> totalDurationRules, bool printInLog = true, string pathFile = "")
        {
            if (!String.IsNullOrEmpty(pathFile) && File.Exists(pathFile))
                return;

            // Example: rules A = 3 s and B = 1 s give a total of 4000 ms, so A prints as "A -
            // 00:00:03 - 75.00 %" and B as "B - 00:00:01 - 25.00 %".
            double totalMilliseconds = totalDurationRules.Select(x=> x.Value).Aggregate(
                new TimeSpan(), (a, dr) => a.Add(dr)).TotalMilliseconds;

            StringBuilder performanceResult = new StringBuilder();
            foreach (var diagnosticRule in totalDurationRules.OrderByDescending(dr => dr.Value))
            {
                var performanceLogString = String.Format("{0} - {1} - {2,5:#0.00} %", diagnosticRule.Key,
                    diagnosticRule.Value.ToString("hh\\:mm\\:ss"),
                    diagnosticRule.Value.TotalMilliseconds / totalMilliseconds * 100);
                
                // In log mode each line goes through LogInfo, so SilentMode suppresses the whole
                // report.
                if(printInLog)
                    EVBENORLogger.LogInfo(performanceLogString);
                else
                    performanceResult.AppendLine(performanceLogString);
            }

            // Any failure opening or writing the file is swallowed and the report is lost; this
            // includes an empty pathFile when printInLog is false.
            try
            {
                if(! printInLog)
                    using (StreamWriter resultFileStream = new StreamWriter(pathFile))
                    {
                        resultFileStream.Write(performanceResult);
                    }
            }
            catch
            {
                // ignored
            }
        }

        #region private methods

        // This internal function makes the same thing that string.Format does
        // But firstly it appends all text to one line, and only after this
        // It send the text to output stream
        static void LogInternal(TextWriter stream, string format, params object[] arg)
        {
            // Uses the target writer's own format provider, so numbers and dates follow that
            // writer's culture.
            string result = string.Format(stream.FormatProvider, format, arg);

            // Redirect Console.Error messages into (fields)
            if (ReferenceEquals(stream, Console.Error))
            {
                SaveToRedirectedMessages(result);
            }

            LogInternal(stream, result);
        }

        static void LogInternal(TextWriter stream, string msg)
        {
            // Only the primary write is locked; the additional writers below are visited without
            // the lock.
            lock (_sendMessageLocker)
            {
                stream.WriteLine(msg);
            }

            foreach (var writer in _additionalWriters)
                writer.WriteLine(msg);
        }
        #endregion private methods
    }
}
