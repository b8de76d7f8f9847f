/*
 * Keeps a registry of loggers keyed by absolute log file path: one main logger set up by Init and
 * any number of subloggers made from it. Init tears down any earlier state, creates the main
 * logger and mirrors EVBENORLogger output into it. Deinit reverses that and disposes every
 * registered logger. Lookups that find nothing return a shared null logger, and scoped proxies
 * remove their logger from the registry when disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LoggingSystem;
using BelraVex.ObmeRix.Analyzer;

namespace BelraVex.ObmeRix
{
    public class LoggingSystemManager
    {
        public static int version => LoggingSystemUtils.version;

        /// <summary>
        /// Forwards logging calls to one logger and ends that logger's life on Dispose, for use in
        /// a using block.
        /// </summary>
        public class PvsLoggerScopeProxy : IDisposable
        {
            public PvsLoggerScopeProxy(PvsLoggerBase logger) =>
                this.logger = logger;

            public void Log(ILogEvent e) =>
                logger.Log(e);

            public void Log(string mes) =>
                logger.Log(mes);

            public void Log<TEvent>(in LogEventBuilder<TEvent> eb) where TEvent : ILogEvent =>
                logger.Log(eb);

            public void AddTransformer(TransformerBase t) =>
                logger.AddTransformer(t);

            public string LogFilePath => logger.LogFilePath;

            public LoggingSystemCategory Categories => logger.Categories;

            public LoggingSystemOptions Options => logger.Options;

            public void Dispose()
            {
                // Deleting the main logger's path runs Deinit, so disposing a scope over the main
                // logger tears down the whole system, subloggers included.
                if (logger != nullLoger) // i do not want to expose nullLogger
                {
                    LoggingSystemManager.Delete(logger.LogFilePath);
                }
            }

            private PvsLoggerBase logger;
        }

        private static LoggingSystem.LoggerToTextWriter PVSLoggerAdditionalWriter;

        public static void Init(string rawLogFilePath, IEnumerable<string> categories, IEnumerable<string> options)
        {
            if (rawLogFilePath == null)
            {
                throw new ArgumentException("Cannot initialize logging system with a null log file path.");
            }

            // Calling Init twice therefore replaces the main logger and drops every sublogger of
            // the first.
            Deinit();

            // Keys are full paths, so relative and absolute spellings of one file reach the same
            // logger.
            rawLogFilePath = Path.GetFullPath(rawLogFilePath);

            var l = LoggingSystem.Factory.Make(rawLogFilePath, categories, options);
            // Deinit has emptied the registry, so this add succeeds and registers the file as an
            // intermediate file.
            Add(rawLogFilePath, l);
            mainLogger = l;

            // Mirrors EVBENORLogger output into the main log file. Deinit unregisters and disposes
            // this writer, so both steps stay paired.
            PVSLoggerAdditionalWriter = new LoggingSystem.LoggerToTextWriter(l);
            EVBENORLogger.AddAdditionalWriter(PVSLoggerAdditionalWriter);
        }

        public static void Deinit()
        {
            if (!Inited())
            {
                return;
            }

            // The writer is detached before it is disposed so EVBENORLogger does not write to a
            // disposed writer.
            EVBENORLogger.RemoveAdditionalWriter(PVSLoggerAdditionalWriter);

            PVSLoggerAdditionalWriter.Dispose();
            PVSLoggerAdditionalWriter = null;

            // Cleared before the loop so that Inited reports false from here on.
            mainLogger = null;
            // ToArray snapshots the keys because DisposeLogger removes entries during the loop.
            foreach (var name in loggers.Keys.ToArray())
            {
                // this will not call Deinit() while we call it x)
                DisposeLogger(name);
            }
        }

        public static void InitSublogger(string rawSubLogFilePath)
        {
            if (!Inited())
            {
                throw new KeyNotFoundException("Cannot initialize sublogger without initing the main logger.");
            }
            rawSubLogFilePath = Path.GetFullPath(rawSubLogFilePath);
            // Both sides are full paths, so the check holds however the caller wrote the path.
            if (mainLogger.LogFilePath == rawSubLogFilePath)
            {
                throw new KeyNotFoundException("Trying to initialize sublogger with a path of the main logger.");
            }

            // if logger with the path exists will delete it
            DeinitSublogger(rawSubLogFilePath);
            var l = LoggingSystem.Factory.Make(mainLogger, rawSubLogFilePath);
            Add(rawSubLogFilePath, l);
        }

        public static void DeinitSublogger(string rawSubLogFilePath)
        {
            // Passing the main logger's path here reaches Delete and runs a full Deinit.
            Delete(Path.GetFullPath(rawSubLogFilePath));
        }

        public static bool Inited() => mainLogger != null;

        // may return nullLogger
        public static LoggingSystem.PvsLoggerBase Get() =>
            Inited() ? mainLogger : nullLoger;

        // may return nullLogger
        public static LoggingSystem.PvsLoggerBase Get(string logFilePath) =>
            loggers.TryGetValue(Path.GetFullPath(logFilePath), out var ret) ? ret : nullLoger;

        // may return nullLogger
        public static PvsLoggerScopeProxy GetScoped() => new PvsLoggerScopeProxy(Get());

        // may return nullLogger
        public static PvsLoggerScopeProxy GetScoped(string logFilePath) => new PvsLoggerScopeProxy(Get(logFilePath));


        private static LoggingSystem.PvsLoggerBase mainLogger = null;

        /// <summary>
        /// Made with null path, categories and options; the Get methods hand it out when nothing
        /// matches.
        /// </summary>
        private static readonly LoggingSystem.PvsLoggerBase nullLoger = LoggingSystem.Factory.Make(null, null, null);

        // Keys are paths of the log files. Absolute.
        private static ConcurrentDictionary<string, PvsLoggerBase> loggers = new ConcurrentDictionary<string, PvsLoggerBase>();

        private static void Add(string logFilePath, LoggingSystem.PvsLoggerBase logger)
        {
            // When the path is already registered, the new logger is neither stored nor registered
            // as an intermediate file.
            if (loggers.TryAdd(logFilePath, logger))
            {
                IntermediateFilesManager.RegisterIntermediateFile(logFilePath);
            }
        }
        // returns True if the logger was removed, false if we did not manage to find appropriate logger.
        private static bool Delete(string logFilePath)
        {
            if (!loggers.ContainsKey(logFilePath))
            {
                return false;
            }

            // mainLogger and subloggers should be disposed differently.
            if (logFilePath == mainLogger.LogFilePath)
            {
                // Going through Deinit means the mirror writer and every sublogger are released
                // along with the main logger.
                Deinit();
            }
            else
            {
                DisposeLogger(logFilePath);
            }
            return true;
        }

        private static void DisposeLogger(string logFilePath)
        {
            // TryRemove makes a second call for the same path a no-op.
            if (loggers.TryRemove(logFilePath, out var logger))
            {
                logger.Dispose();
            }
        }
    }
}
