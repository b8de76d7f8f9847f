/*
 * Turns suppress-file error events into log messages. GetEventHandler returns a closure over two
 * logging callbacks. It builds a message from the exception and file path, then sends it to the
 * unique-error callback when the event is flagged unique and to the regular one otherwise. For
 * exception types outside a fixed list, it also logs the stack trace through the regular callback.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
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
                string message = string.Empty;
                if ((e.SuppressMessageError is XmlException) || (e.SuppressMessageError is XmlSchemaException))
                {
                    int lineNumber, linePosition;
                    string exceptionMessage = string.Empty;
                    if (e.SuppressMessageError is XmlException)
                    {
                        XmlException xmlExceprion = e.SuppressMessageError as XmlException;
                        lineNumber = xmlExceprion.LineNumber;
                        linePosition = xmlExceprion.LinePosition;
                        // For an XmlException the inner exception's message, when present, is
                        // preferred over the wrapper's own text.
                        exceptionMessage = xmlExceprion.InnerException != null ? xmlExceprion.InnerException.Message : xmlExceprion.Message;
                    }
                    else
                    {
                        XmlSchemaException xmlSchemaException = e.SuppressMessageError as XmlSchemaException;
                        lineNumber = xmlSchemaException.LineNumber;
                        linePosition = xmlSchemaException.LinePosition;
                        exceptionMessage = xmlSchemaException.Message;
                    }
                    // XML errors are reported with line and position. When the file path is empty
                    // or whitespace the whole message stays empty, so nothing is logged for it in
                    // the step below.
                    message = string.IsNullOrWhiteSpace(e.SuppressFile) ? string.Empty : string.Format(Resources.SuppressFileErrorWithLocation, e.SuppressFile, lineNumber, linePosition) + exceptionMessage;
                }
                else
                {
                    // Other errors get a file prefix only when a path is given, so the exception
                    // message is still logged without one.
                    message = (string.IsNullOrWhiteSpace(e.SuppressFile) ? string.Empty : string.Format(Resources.SuppressFileError, e.SuppressFile)) + e.SuppressMessageError.Message;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    if (!e.UniqueError)
                    {
                        _logErrorMessageHandler.Invoke(message);
                    }
                    else
                    {
                        _logUniqueErrorMessageHandler.Invoke(message);
                    }
                }

                // Errors of these types stop here with only the message logged. Any other type
                // falls through so its stack trace is logged as well, through the regular callback
                // even when the error was flagged unique.
                if ((e.SuppressMessageError is UnauthorizedAccessException)
                    || (e.SuppressMessageError is System.IO.IOException)
					|| (e.SuppressMessageError is MismatchVersionException)
                    || (e.SuppressMessageError is ConstraintException)
                    || (e.SuppressMessageError is MissingPrimaryKeyException)
                    || (e.SuppressMessageError is XmlException)
                    || (e.SuppressMessageError is XmlSchemaException)                    
                    || (e.SuppressMessageError is ArgumentException)
                    || (e.SuppressMessageError is Newtonsoft.Json.JsonException)
                )
                {
                    return;
                }

                _logErrorMessageHandler.Invoke(e.SuppressMessageError.StackTrace);
            };
        }
    }
}
