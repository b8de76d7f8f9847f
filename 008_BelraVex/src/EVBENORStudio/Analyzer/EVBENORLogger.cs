/*
 * Writes informational messages to standard output and error messages to standard error. Every
 * write goes through one shared lock, so lines from concurrent callers never interleave, and batch
 * or exception output stays together. A static flag can silence info output, but errors are always
 * written. Exceptions are turned into one text block that covers the whole inner-exception chain.
 * A timing summary can be sent to the log or written to a file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer
{
    public static class EVBENORLogger
    {
        /// <summary>
        /// Used as a concurrent set of messages already reported (the byte value is ignored); keys
        /// are compared ignoring case, so "Foo" and "foo" count as one message.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte> _loggedUniqueMessages = new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Monitor locks are reentrant, so methods that already hold this lock can still call
        /// LogInternal.
        /// </summary>
        private static readonly object _sendMessageLocker = new object();

        public static bool SilentMode { get; set; } = false;

        public static void LogUniqueError(string msg)
        {
            // Only the first occurrence of a message reaches standard error; later calls with the
            // same text write nothing.
            if (!_loggedUniqueMessages.ContainsKey(msg))
            {
                _loggedUniqueMessages.TryAdd(msg, 0);

                LogInternal(Console.Error, msg);
            }
        }

        public static void LogInfo(string format, params object[] arg)
        {
            if (SilentMode)
            {
                return;
            }

            LogInternal(Console.Out, format, arg);
        }

        public static void LogInfoIncremental(string format, ref int counter, params object[] arg)
        {
            if (SilentMode)
            {
                // The counter still advances while silent, so numbering stays the same whether or
                // not lines are shown.
                Interlocked.Increment(ref counter);
                return;
            }

            LogInternalIncremental(Console.Out, ref counter, format, arg);
        }

        public static void LogErrors(IEnumerable<string> messages)
        {
            // Holding the lock for the whole loop keeps the batch contiguous; each inner LogError
            // call re-enters the same lock.
            lock (_sendMessageLocker)
            {
                foreach (var message in messages)
                    LogError(message);
            }
        }

        public static void LogError(string message)
        {
            LogInternal(Console.Error, message);
        }

        public static void LogError(string format, params object[] arg)
        {
            LogInternal(Console.Error, format, arg);
        }

        public static void LogError(Exception ex, string additionMessage = "")
        {
            LogError(ex, true, additionMessage);
        }

        public static void LogError(Exception ex, bool displayStack, string additionMessage = "")
        {
            lock (_sendMessageLocker)
            {
                Exception currException = ex;
                bool currIsInner = false;
                string nl = Environment.NewLine + Environment.NewLine;
                // The optional extra message comes first, on its own line, ahead of the exception
                // chain.
                string fullMessage = (string.IsNullOrWhiteSpace(additionMessage)) ? string.Empty : additionMessage + Environment.NewLine;
                // Walks the chain from the outermost exception inward, so an exception with one
                // inner exception produces two sections, the second headed "Inner Exception:".
                do
                {
                    if (currIsInner)
                        fullMessage += "Inner Exception: " + Environment.NewLine + nl;
                    if (!string.IsNullOrWhiteSpace(currException.Message))
                        fullMessage += "Exception message: " + Environment.NewLine + currException.Message + nl;
                    if (displayStack)
                        fullMessage += "Stack: " + currException.StackTrace + nl;

                    if (currException is FileNotFoundException ff && !string.IsNullOrWhiteSpace(ff.FusionLog))
                    {
                        fullMessage += "Fusion log: " + Environment.NewLine + ff.FusionLog + nl;
                    }

                    currException = currException.InnerException;
                    currIsInner = true;
                }
                while (currException != null);

                LogInternal(Console.Error, fullMessage);

                // Loader exceptions are logged as separate blocks right after the main block,
                // still under the lock; only the top-level exception is checked, and stack display
                // carries through.
                if (ex is ReflectionTypeLoadException reflectException && reflectException.LoaderExceptions != null)
                {
                    foreach (Exception loaderException in reflectException.LoaderExceptions)
                    {
                        if (loaderException != null)
                            LogError(loaderException, displayStack);
                    }
                }
            }
        }

        public static void PrintPerformanceLog(Dictionary<string, TimeSpan> totalDurationRules, bool printInLog = true, string pathFile = "")
        {
            // If a file already exists at pathFile, the method returns at once, and nothing is
            // printed or written even when printInLog is true.
            if (!string.IsNullOrEmpty(pathFile) && File.Exists(pathFile))
                return;
            // The sum of all durations in milliseconds, which is the base for each share; for
            // example, 30 s and 10 s give 75.00 % and 25.00 %.
            var totalTicks = totalDurationRules.Aggregate(default(TimeSpan), (a, dr) => a.Add(dr.Value)).TotalMilliseconds;
            StringBuilder sb = new StringBuilder();
            foreach (var dr in totalDurationRules.OrderByDescending(dr => dr.Value))
            {
                // Each line reads name, duration as hh:mm:ss (the days part is not shown), and a
                // percentage right-aligned to width 5 with two decimals, longest first.
                var msg = string.Format("{0} - {1} - {2,5:#0.00} %", dr.Key, dr.Value.ToString(@"hh\:mm\:ss"), (dr.Value.TotalMilliseconds / totalTicks) * 100);
                if (printInLog)
                {
                    LogInfo(msg);
                }
                else
                {
                    sb.AppendLine(msg);
                }
            }

            // The file is written only when printInLog is false, and any failure, including an
            // empty pathFile, is swallowed.
            try
            {
                if (!printInLog)
                {
                    using (StreamWriter sw = new StreamWriter(pathFile))
                    {
                        sw.Write(sb);
                    }
                }
            }
            catch
            { }
        }

        private static void LogInternal(TextWriter stream, string format, params object[] arg)
        {
            // Formats with the target writer's format provider, so numbers and dates follow that
            // stream's culture.
            var msg = string.Format(stream.FormatProvider, format, arg);
            LogInternal(stream, msg);
        }

        private static void LogInternal(TextWriter stream, string msg)
        {
            lock (_sendMessageLocker)
            {
                stream.WriteLine(msg);
            }
        }

        private static void LogInternalIncremental(TextWriter stream, ref int counter, string format, params object[] arg)
        {
            lock (_sendMessageLocker)
            {
                List<object> allArgs = new List<object>();
                // The incremented counter becomes argument {0}, and the caller's arguments shift
                // to {1} onward; with counter 4, "Rule {0}: {1}" prints "Rule 5: x". Incrementing
                // under the lock keeps the numbers in line order.
                allArgs.Add(Interlocked.Increment(ref counter));
                allArgs.AddRange(arg);
                var msg = string.Format(stream.FormatProvider, format, allArgs.ToArray());
                stream.WriteLine(msg);
            }
        }
    }
} 
