/*
 * Disposable error logger: errors are logged as plain or formatted text, as message lists or as
 * exceptions, with variants for the temp directory and for unique messages.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer
{
    public interface IErrorLogger : IDisposable
    {
        void LogError(string message);

        void LogError(string format, params object[] arg);

        void LogError(Exception ex, string additionMessage = "");

        void LogErrorToTempDirectory(Exception ex, bool displayStack, string additionMessage = "");

        void LogErrors(System.Collections.Generic.IEnumerable<string> messages);

        void LogUniqueError(string msg);
    }
}
