/*
 * Builds an event handler that turns a suppress-file error into a log message and chooses which of
 * two logging callbacks receives it. XML and schema errors get the file, line and position in
 * front of the parser message; other errors get the file in front of the exception message. For
 * any exception type outside a fixed list of expected I/O, format and data errors, the stack trace
 * is also logged.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace BelraVex.ObmeRix.Suppression
{
    public class SuppressMessageErrorHandlerProvider
    {
        private readonly Action<string> _logErrorMessageHandler;
        private readonly Action<string> _logUniqueErrorMessageHandler;
        public SuppressMessageErrorHandlerProvider(Action<string> logErrorMessageHandler, Action<string> logUniqueErrorMessageHandler)
        {
            _logErrorMessageHandler = logErrorMessageHandler;
            _logUniqueErrorMessageHandler = logUniqueErrorMessageHandler;
        }

        public EventHandler<SuppressMessageErrorEventArgs> GetEventHandler()
        {
            return (sender, e) =>
            {
                string errorMessage = string.Empty;

                // For XmlException the inner exception's message is used in place of the outer one
                // when it exists.
                if (e.SuppressMessageError is XmlException || e.SuppressMessageError is XmlSchemaException)
                {
                    int lineNumber, linePosition;
                    string innerMessage = string.Empty;
                    if (e.SuppressMessageError is XmlException)
                    {
                        var er = e.SuppressMessageError as XmlException;
                        lineNumber = er.LineNumber;
                        linePosition = er.LinePosition;
                        innerMessage = er.InnerException?.Message ?? er.Message;
                    }
                    else
                    {
                        var er = e.SuppressMessageError as XmlSchemaException;
                        lineNumber = er.LineNumber;
                        linePosition = er.LinePosition;
                        innerMessage = er.Message;
                    }
                    // If no suppress file is named, the message is empty and nothing is logged for
                    // the XML case; otherwise the resource format is filled with file, line and
                    // position, and the parser text is appended.
                    errorMessage = string.IsNullOrWhiteSpace(e.SuppressFile) ?
                        string.Empty :
                        string.Format(Resources.SuppressFileErrorWithLocation, e.SuppressFile, lineNumber, linePosition) + innerMessage;
                }
                else
                {
                    // Unlike the XML branch, a missing file name still leaves the bare exception
                    // message to log.
                    errorMessage = (string.IsNullOrWhiteSpace(e.SuppressFile) ?
                        string.Empty :
                        string.Format(Resources.SuppressFileError, e.SuppressFile)) + e.SuppressMessageError.Message;
                }

                if (string.IsNullOrEmpty(errorMessage) == false)
                {
                    // Errors flagged as unique go to the second callback and all others go to the
                    // first.
                    if (!e.UniqueError)
                    {
                        _logErrorMessageHandler(errorMessage);
                    }
                    else
                    {
                        _logUniqueErrorMessageHandler(errorMessage);
                    }
                }

                // Expected failure types stop here; any other exception gets its stack trace
                // logged through the plain callback, even when no message was logged.
                if (e.SuppressMessageError is UnauthorizedAccessException ||
                    e.SuppressMessageError is IOException ||
                    e.SuppressMessageError is MismatchVersionException ||
                    e.SuppressMessageError is ConstraintException ||
                    e.SuppressMessageError is MissingPrimaryKeyException ||
                    e.SuppressMessageError is XmlException ||
                    e.SuppressMessageError is XmlSchemaException ||
                    e.SuppressMessageError is ArgumentException ||
                    e.SuppressMessageError is Newtonsoft.Json.JsonException)
                {
                    return;
                }
                else
                {
                    _logErrorMessageHandler(e.SuppressMessageError.StackTrace);
                }
            };
        }
    }
}
