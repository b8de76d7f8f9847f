/*
 * Adapts the static EVBENORLogger to IErrorLogger while adding a per-instance log file from the
 * LoggerToFile base. Message-only errors are forwarded unchanged. An exception logged with a stack
 * is written in full to the file, and the console gets one short unique notice pointing to that
 * file's path. If the file cannot be opened, the full exception goes to Console.Error instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// Errors go to the console through EVBENORLogger; exceptions logged with a stack are also
    /// written to this logger's file.
    /// </summary>
    public class ErrorLogger : LoggerToFile, IErrorLogger
    {
        /// <summary>
        /// Composite format string whose {0} receives the exception message; used only when the
        /// caller passes no message of its own.
        /// </summary>
        readonly string _defaultAdditionalMessage;

        public ErrorLogger(Func<string> directoryNameFunc, string fileNamePrefix, string defaultAdditionalMessage = "")
            : base(directoryNameFunc, fileNamePrefix)
        {
            _defaultAdditionalMessage = defaultAdditionalMessage;
        }

        public void LogError(string message)
        {
            EVBENORLogger.LogError(message);
        }

        public void LogError(string format, params object[] arg)
        {
            EVBENORLogger.LogError(format, arg);
        }

        public void LogError(Exception ex, string additionMessage = "")
        {
            LogErrorToTempDirectory(ex, displayStack: true, additionMessage: additionMessage);
        }

        public void LogErrorToTempDirectory(Exception ex, bool displayStack, string additionMessage = "")
        {
            if (displayStack)
            {
                // Asking for the stream creates the log file on first use; a null result means an
                // earlier creation failure that was already reported.
                TextWriter fileStream = GetFileStream();
                if (fileStream != null)
                    LogInformationMsg(ex, additionMessage);

                // When fileStream is null, EVBENORLogger falls back to Console.Error.
                EVBENORLogger.LogError(ex, displayStack, additionMessage, fileStream);
            }
            else
            {
                EVBENORLogger.LogError(ex, displayStack, additionMessage);
            }
        }

        public void LogErrors(IEnumerable<string> messages)
        {
            EVBENORLogger.LogErrors(messages);
        }

        public void LogUniqueError(string msg)
        {
            EVBENORLogger.LogUniqueError(msg);
        }

        void LogInformationMsg(Exception ex, string additionMessage)
        {
            string infoMsg = string.Format(Resources.EndMessageForErrorLogger, Environment.NewLine, _logFilePath);
            string endingMessage = additionMessage;

            if (string.IsNullOrEmpty(endingMessage))
            {
                endingMessage = string.IsNullOrEmpty(_defaultAdditionalMessage)
                    ? string.Format(Resources.DefaultErrorMessageForErrorLogger, ex.Message)
                    : string.Format(_defaultAdditionalMessage, ex.Message);
            }

            // The period test looks at endingMessage alone, but any added period goes after
            // infoMsg: "Failed." ends the notice with infoMsg, while "Failed" ends it with a
            // period. Going through LogUniqueError, an identical notice is shown once per process.
            if (endingMessage.Last() == '.')
                EVBENORLogger.LogUniqueError($"{endingMessage + infoMsg}");
            else
                EVBENORLogger.LogUniqueError($"{endingMessage + infoMsg}.");
        }
    }
}
