/*
 * Chooses a report reader from the file extension: .json, .plog, or raw analyzer output for
 * anything else. All readers share TryLoadPlog, which turns the errors a reader expects into a
 * false result reported through a callback, and rethrows every other error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;

using Newtonsoft.Json;

using BelraVex.ObmeRix.Analyzer;

namespace BelraVex.ObmeRix.CommonTypes
{
    public abstract class AnalyzerReportLoader : IDisposable
    {
        protected string InputLogPath { get; private set; }

        protected AnalyzerReportLoader(string inputLogPath)
        {
            InputLogPath = inputLogPath;
        }

        /// <summary>
        /// Extensions are compared with the OS-dependent rule. A null path falls through to the raw
        /// loader, and failLogsFilesDirectory is only passed on for raw logs.
        /// </summary>
        public static AnalyzerReportLoader Create(string inputLogPath, string failLogsFilesDirectory)
        {
            if (inputLogPath?.EndsWith(".json", EnvironmentUtils.OSDependentPathComparisonOption) == true)
            {
                return new JsonPlogLoader(inputLogPath);
            }

            if (inputLogPath?.EndsWith(".plog", EnvironmentUtils.OSDependentPathComparisonOption) == true)
            {
                return new XmlPlogLoader(inputLogPath);
            }

            return new RawLogLoader(inputLogPath, failLogsFilesDirectory);
        }

        /// <summary>
        /// Only exceptions the concrete loader accepts are reported, leaving logErrors null and
        /// returning false. Any other exception is rethrown with throw;, which keeps its stack
        /// trace.
        /// </summary>
        public bool TryLoadPlog(
            out IEnumerable<ErrorInfo> logErrors,
            ApplicationSettings settings,
            Action<Exception> fromatedExceptionLogger)
        {
            try
            {
                logErrors = LoadPlog(settings);
                return true;
            }
            catch (Exception e)
            {
                if (NeedLogLoadingException(e))
                {
                    fromatedExceptionLogger(e);

                    logErrors = null;

                    return false;
                }
                throw;
            }
        }

        protected abstract IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings);

        protected abstract bool NeedLogLoadingException(Exception e);

        public abstract void Dispose();

        /// <summary>
        /// Treats the whole file as the analyzer's standard output and parses it line by line.
        /// </summary>
        private class RawLogLoader : AnalyzerReportLoader
        {
            private readonly CppCoreRawWarningsAnalyzerProcessor _cppCoreRawWarningsAnalyzerProcessor;

            internal RawLogLoader(string inputLogPath, string failLogsFilesDirectory) : base(inputLogPath)
            {
                _cppCoreRawWarningsAnalyzerProcessor = new CppCoreRawWarningsAnalyzerProcessor();
            }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings)
            {
                IList<string> preprocessedFileDependencies;

                // With an empty analyzed file and empty standard error, only the JSON and include
                // parsing applies, and the echo and banner filters are skipped.
                return _cppCoreRawWarningsAnalyzerProcessor.ProcessAnalyzerOutput(
                    analyzedSourceFilePath: string.Empty,
                    projectName: string.Empty,
                    strStandardError: string.Empty,
                    strStandardOutput: File.ReadAllText(InputLogPath),
                    isEncoded: false,
                    logFileEncoding: null,
                    settings: settings,
                    preprocessedFileDependencies: out preprocessedFileDependencies,
                    solutionFilePath: string.Empty
                );
            }

            /// <summary>
            /// Every exception from raw parsing is reported instead of rethrown.
            /// </summary>
            protected override bool NeedLogLoadingException(Exception e)
            {
                return true;
            }

            public override void Dispose()
            {
                _cppCoreRawWarningsAnalyzerProcessor.Dispose();
            }
        }

        /// <summary>
        /// Reads a JSON report through a stream reader and converts each warning. A null report
        /// gives an empty sequence. ToList converts everything before returning, so errors surface
        /// inside TryLoadPlog. Settings are ignored.
        /// </summary>
        private class JsonPlogLoader : AnalyzerReportLoader
        {
            internal JsonPlogLoader(string inputLogPath) : base(inputLogPath)
            {
            }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings = null)
            {
                using (var reader = new StreamReader(InputLogPath))
                {
                    var report = JsonEvbenorReport.Deserialize(reader);
                    var result = report?
                        .Warnings
                        .Select(w => report.WarningToErrorInfo(w))
                        .ToList();

                    return result ?? Enumerable.Empty<ErrorInfo>();
                }
            }

            protected override bool NeedLogLoadingException(Exception e)
            {
                // Only JSON errors are reported; I/O errors are rethrown.
                return e is JsonException;
            }

            public override void Dispose()
            {
                // do nothing
            }
        }

        /// <summary>
        /// Builds the two tables' structure before ReadXml, so the XML fills prepared columns; the
        /// first table is then converted to ErrorInfo items.
        /// </summary>
        private class XmlPlogLoader : AnalyzerReportLoader
        {
            internal XmlPlogLoader(string inputLogPath) : base(inputLogPath)
            {
            }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings = null)
            {
                var dataSet = new DataSet();
                dataSet.Tables.AddRange(new[] { new DataTable(), new DataTable() });
                var loadedLog = dataSet.Tables[0];
                var definitions = dataSet.Tables[1];
                loadedLog.CreateEVBENORDataTable(definitions, loadedLog.DefaultView);
                dataSet.ReadXml(InputLogPath);
                return loadedLog.TransformTableToList();
            }

            protected override bool NeedLogLoadingException(Exception e)
            {
                // Only XML format errors are reported.
                return e is XmlException;
            }

            public override void Dispose()
            {
                // do nothing
            }
        }
    }
}
