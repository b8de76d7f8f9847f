/*
 * Builds an event handler for suppress-file errors. It formats each error into one message and
 * sends it to either the plain or the unique logging callback. XML errors are located by line and
 * position. Exception types outside a known list also have their stack trace logged through the
 * plain callback.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using Newtonsoft.Json;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Logger;
using BelraVex.ObmeRix.EVBENORStudioCmd;

namespace BelraVex.ObmeRix.Suppression
{
    public class SuppressMessageErrorHandlerProvider
    {
        readonly Action<string> _logErrorMessageHandler;
        readonly Action<string> _logUniqueErrorMessageHandler;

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

                // Only XML and XML schema errors carry line and position information.
                if (e.SuppressMessageError is XmlException || e.SuppressMessageError is XmlSchemaException)
                {
                    int lineNumber;
                    int linePosition;
                    string msg = string.Empty;

                    if (e.SuppressMessageError is XmlException)
                    {
                        var ex = e.SuppressMessageError as XmlException;
                        lineNumber = ex.LineNumber;
                        linePosition = ex.LinePosition;
                        // The inner exception's message is used; an XmlException with no inner
                        // exception falls back to its own message.
                        msg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                    }
                    else
                    {
                        var ex = e.SuppressMessageError as XmlSchemaException;
                        lineNumber = ex.LineNumber;
                        linePosition = ex.LinePosition;
                        msg = ex.Message;
                    }

                    // The location prefix is added only when a suppress file is named.
                    errorMessage = (string.IsNullOrWhiteSpace(e.SuppressFile)
                            ? string.Empty
                            : string.Format(Resources.SuppressFileErrorWithLocation, e.SuppressFile, lineNumber, linePosition))
                        + msg;
                }
                else
                {
                    errorMessage = (string.IsNullOrWhiteSpace(e.SuppressFile)
                            ? string.Empty
                            : string.Format(Resources.SuppressFileError, e.SuppressFile))
                        + e.SuppressMessageError.Message;
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // UniqueError decides which of the two callbacks receives the message.
                    if (!e.UniqueError)
                        _logErrorMessageHandler(errorMessage);
                    else
                        _logUniqueErrorMessageHandler(errorMessage);
                }

                // Matching uses is, so subclasses count; for example, FileNotFoundException
                // matches IOException. For any other type, the stack trace goes to the plain
                // callback whatever UniqueError says.
                if ((e.SuppressMessageError is UnauthorizedAccessException)
                    || (e.SuppressMessageError is IOException)
                    || (e.SuppressMessageError is MismatchVersionException)
                    || (e.SuppressMessageError is ConstraintException)
                    || (e.SuppressMessageError is MissingPrimaryKeyException)
                    || (e.SuppressMessageError is XmlException)
                    || (e.SuppressMessageError is XmlSchemaException)
                    || (e.SuppressMessageError is ArgumentException)
                    || (e.SuppressMessageError is JsonException))
                {
                    return;
                }

                _logErrorMessageHandler(e.SuppressMessageError.StackTrace);
            };
        }
    }
}
