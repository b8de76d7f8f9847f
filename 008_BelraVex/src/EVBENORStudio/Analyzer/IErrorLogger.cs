/*
 * Contract for a disposable error sink that accepts plain messages, format strings with arguments,
 * exceptions with an optional note, batches of messages and messages passed through
 * LogUniqueError.
 */
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer
{
    public interface IErrorLogger : IDisposable
    {
        void LogError(string message);

        void LogError(string format, params object[] arg);

        void LogError(Exception ex, string additionMessage = "");

        void LogErrorToTempDirectory(Exception ex, bool displayStack, string additionMessage = "");

        void LogErrors(IEnumerable<string> messages);

        void LogUniqueError(string msg);
    }
}
