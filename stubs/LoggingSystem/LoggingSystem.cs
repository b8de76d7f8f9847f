// Stand-in for the analyzer's logging library (LoggingSystem): loggers that write each event as a
// JSON line ({"id": ..., "event": {...}}) to their raw log file, filtered by category, with the
// options the command line accepts and the general events of a run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LoggingSystem
{
    [Flags]
    public enum LoggingSystemCategory
    {
        None = 0,
        General = 1,
        Backend = 2,
        All = General | Backend
    }

    public interface ILogEvent
    {
        string Id();

        LoggingSystemCategory Categories();

        void Transform(TransformerBase t);
    }

    /// <summary>
    /// Changes events before they are written (e.g. masks sensitive values); events call the
    /// overload of their own type.
    /// </summary>
    public abstract class TransformerBase
    {
    }

    /// <summary>
    /// Builds its event only when a logger writes it.
    /// </summary>
    public readonly struct LogEventBuilder<TEvent> where TEvent : ILogEvent
    {
        private readonly Func<TEvent> _build;

        public LogEventBuilder(Func<TEvent> build)
        {
            _build = build;
        }

        public TEvent Build() => _build();
    }

    /// <summary>
    /// The options of --loggingOptions, by their command-line names.
    /// </summary>
    public class LoggingSystemOptions
    {
        public const string SkipSensitiveName = "skip-sensitive";
        public const string DumpIntermediateFilesName = "dump-intermediate-files";
        public const string EmbedRunsName = "embed-runs";
        public const string CreateBinaryLogsName = "create-binary-logs";

        public bool SkipSensitive { get; private set; }
        public bool DumpIntermediateFiles { get; private set; }
        public bool EmbedRuns { get; private set; }
        public bool CreateBinaryLogs { get; private set; }

        public static LoggingSystemOptions Parse(IEnumerable<string> options)
        {
            var result = new LoggingSystemOptions();
            foreach (var option in options ?? Enumerable.Empty<string>())
            {
                switch (option.Trim())
                {
                    case SkipSensitiveName: result.SkipSensitive = true; break;
                    case DumpIntermediateFilesName: result.DumpIntermediateFiles = true; break;
                    case EmbedRunsName: result.EmbedRuns = true; break;
                    case CreateBinaryLogsName: result.CreateBinaryLogs = true; break;
                    default: throw new ArgumentException($"Unknown logging option '{option}'.");
                }
            }
            return result;
        }

        public List<string> ToStringList()
        {
            var list = new List<string>();
            if (SkipSensitive) list.Add(SkipSensitiveName);
            if (DumpIntermediateFiles) list.Add(DumpIntermediateFilesName);
            if (EmbedRuns) list.Add(EmbedRunsName);
            if (CreateBinaryLogs) list.Add(CreateBinaryLogsName);
            return list;
        }
    }

    /// <summary>
    /// A logger writing to one raw log file; the null logger (no file) drops everything.
    /// </summary>
    public class PvsLoggerBase : IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<TransformerBase> _transformers = new List<TransformerBase>();
        private StreamWriter _writer;

        internal PvsLoggerBase(string logFilePath, LoggingSystemCategory categories, LoggingSystemOptions options)
        {
            LogFilePath = logFilePath;
            Categories = categories;
            Options = options;
            if (logFilePath != null)
            {
                _writer = new StreamWriter(logFilePath, false, new UTF8Encoding(false)) { AutoFlush = true };
            }
        }

        public string LogFilePath { get; }

        public LoggingSystemCategory Categories { get; }

        public LoggingSystemOptions Options { get; }

        public void AddTransformer(TransformerBase t)
        {
            lock (_lock)
                _transformers.Add(t);
        }

        public void Log(ILogEvent e)
        {
            if (_writer == null || (e.Categories() & Categories) == 0)
                return;
            lock (_lock)
            {
                foreach (var t in _transformers)
                    e.Transform(t);
                Write(e.Id(), JObject.FromObject(e));
            }
        }

        public void Log(string message)
        {
            if (_writer == null)
                return;
            lock (_lock)
                Write("message", new JValue(message));
        }

        public void Log<TEvent>(in LogEventBuilder<TEvent> eb) where TEvent : ILogEvent
        {
            if (_writer != null)
                Log(eb.Build());
        }

        private void Write(string id, JToken body)
        {
            var line = new JObject { ["id"] = id, ["timestamp"] = DateTime.UtcNow.ToString("o"), ["event"] = body };
            _writer?.WriteLine(line.ToString(Formatting.None));
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _writer?.Dispose();
                _writer = null;
            }
        }
    }

    public static class Factory
    {
        /// <summary>
        /// A logger of the given file (null: the null logger); no categories means all of them.
        /// </summary>
        public static PvsLoggerBase Make(string logFilePath, IEnumerable<string> categories, IEnumerable<string> options)
        {
            var flags = LoggingSystemCategory.None;
            foreach (var category in categories ?? Enumerable.Empty<string>())
            {
                if (!Enum.TryParse(category.Trim(), true, out LoggingSystemCategory flag))
                    throw new ArgumentException($"Unknown logging category '{category}'.");
                flags |= flag;
            }
            return new PvsLoggerBase(logFilePath, flags == LoggingSystemCategory.None ? LoggingSystemCategory.All : flags,
                LoggingSystemOptions.Parse(options));
        }

        /// <summary>
        /// A sublogger: its own file, the main logger's categories and options.
        /// </summary>
        public static PvsLoggerBase Make(PvsLoggerBase parent, string logFilePath)
        {
            return new PvsLoggerBase(logFilePath, parent.Categories, parent.Options);
        }
    }

    /// <summary>
    /// Hands the text written to it on to a logger, a line at a time.
    /// </summary>
    public class LoggerToTextWriter : TextWriter
    {
        private readonly PvsLoggerBase _logger;
        private readonly StringBuilder _line = new StringBuilder();

        public LoggerToTextWriter(PvsLoggerBase logger)
        {
            _logger = logger;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            if (value == '\n')
            {
                _logger.Log(_line.ToString().TrimEnd('\r'));
                _line.Clear();
            }
            else
            {
                _line.Append(value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_line.Length > 0)
                _logger.Log(_line.ToString());
            _line.Clear();
            base.Dispose(disposing);
        }
    }

    public abstract class GeneralEvent : ILogEvent
    {
        public abstract string Id();

        public LoggingSystemCategory Categories() => LoggingSystemCategory.General;

        public void Transform(TransformerBase t)
        {
        }
    }

    public class UtilityEvent : GeneralEvent
    {
        public string path;
        public string version;
        public string hash;
        public int logVersion;
        public bool isStable;

        public override string Id() => "utility";
    }

    public class MachineEvent : GeneralEvent
    {
        public string os;
        public string osVersion;
        public string platform;
        public ulong totalRamInBytes;
        public ulong physicalRamInBytes;
        public ulong availableRamInBytes;

        public override string Id() => "machine";
    }

    public class InputEvent : GeneralEvent
    {
        public class LoggingSettings
        {
            public List<string> categories;
            public List<string> options;
            public string sourceLog;
        }

        public List<string> arguments;
        public string projectFile;
        public string cwd;
        public string timestamp;
        public LoggingSettings logging;

        public override string Id() => "input";
    }

    public class OutputEvent : GeneralEvent
    {
        public class Artifacts
        {
            public string outputFilePath;
        }

        public int returnCode;
        public Artifacts artifacts;
        public int isFailed;

        public override string Id() => "output";
    }

    public class CrashInfoEvent : GeneralEvent
    {
        public string stacktraceFile;
        public List<string> stacktrace;

        public override string Id() => "crash-info";
    }
}
