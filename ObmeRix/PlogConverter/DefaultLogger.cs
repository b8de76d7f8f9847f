using System;
using System.IO;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Writes messages to the console: ordinary ones to standard output, errors to standard error.
    /// Safe to call from several tasks at once.
    /// </summary>
    public class DefaultLogger : ILogger
    {
        private readonly object _sync = new object();

        public DefaultLogger() : this(Console.Out, Console.Error)
        {
        }

        public DefaultLogger(TextWriter writer, TextWriter errorWriter)
        {
            Writer = writer;
            ErrorWriter = errorWriter;
        }

        public TextWriter Writer { get; }
        public TextWriter ErrorWriter { get; }
        public int ErrorCode { get; set; }

        public void Log(string message)
        {
            lock (_sync)
                Writer?.WriteLine(message);
        }

        public void LogError(string message)
        {
            lock (_sync)
                ErrorWriter?.WriteLine(message);
        }
    }
}
