using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer
{
    #region Using directives
    #endregion

    /// <summary>
    /// The i error logger.
    /// </summary>
    public interface IErrorLogger : IDisposable
    {
        #region Public Methods and Operators

        /// <summary>
        /// The write unique error.
        /// </summary>
        /// <param name="msg">
        /// The msg.
        /// </param>
        void LogUniqueError(string msg);

        /// <summary>
        /// The log error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        void LogError(string message);

        /// <summary>
        /// The log error.
        /// </summary>
        /// <param name="format">
        /// The format.
        /// </param>
        /// <param name="arg">
        /// The arg.
        /// </param>
        void LogError(string format, params object[] arg);

        /// <summary>
        /// The log error.
        /// </summary>
        /// <param name="ex">
        /// The ex.
        /// </param>
        /// <param name="additionMessage">
        /// The addition message.
        /// </param>
        void LogError(Exception ex, string additionMessage = "");

        /// <summary>The log error to temp directory.</summary>
        /// <param name="ex">The ex.</param>
        /// <param name="displayStack">The display stack.</param>
        /// <param name="additionMessage">The addition message.</param>
        void LogErrorToTempDirectory(Exception ex, bool displayStack, string additionMessage = "");

        /// <summary>
        /// The log errors.
        /// </summary>
        /// <param name="messages">
        /// The messages.
        /// </param>
        void LogErrors(IEnumerable<string> messages);

        #endregion
    }
}
