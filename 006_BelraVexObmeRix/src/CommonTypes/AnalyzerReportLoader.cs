/*
 * Picks a report loader from the input path's extension and turns the report file into a
 * collection of ErrorInfo. Create sends a path ending in ".json" to the JSON loader, ".plog" to
 * the XML DataSet loader, and anything else, null included, to the raw loader, which feeds the
 * file text to a warnings processor. TryLoadPlog runs the chosen loader's LoadPlog and asks
 * NeedLogLoadingException whether a failure is reported through the callback as a false result or
 * rethrown. Callers must Dispose the loader; of the three, only the raw loader has a processor to
 * release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.CommonTypes
{
    public abstract class AnalyzerReportLoader : IDisposable
    {
        /// <summary>
        /// Each subclass reads InputLogPath; the JSON and XML loaders ignore settings and default
        /// it to null.
        /// </summary>
        protected abstract IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings);

        /// <summary>
        /// Decides which exceptions from LoadPlog become a false result from TryLoadPlog; any
        /// exception it rejects propagates to the caller.
        /// </summary>
        protected abstract bool NeedLogLoadingException(Exception e);

        public abstract void Dispose();

        protected AnalyzerReportLoader(string inputLogPath)
        {
            InputLogPath = inputLogPath;
        }

        protected string InputLogPath { get; private set; }

        public static AnalyzerReportLoader Create(string inputLogPath, string failLogsFilesDirectory)
        {
            // The match uses the OS-dependent path comparison option, so "a.JSON" counts as JSON
            // only where that option ignores case; a null path fails both tests through ?. and ==
            // true and falls through to the raw loader.
            if (inputLogPath?.EndsWith(".json", EnvironmentUtils.OSDependentPathComparisonOption) == true)
            {
                return new JsonPlogLoader(inputLogPath);
            }
            else if (inputLogPath?.EndsWith(".plog", EnvironmentUtils.OSDependentPathComparisonOption) == true)
            {
                return new XmlPlogLoader(inputLogPath);
            }
            else 
            {
                return new RawLogLoader(inputLogPath, failLogsFilesDirectory);
            }
        }

        /// <summary>
        /// Returns true with the loader's result, or false with null errors after the exception has
        /// gone to the logger callback; only the LoadPlog call itself is inside the try.
        /// </summary>
        public bool TryLoadPlog(out IEnumerable<ErrorInfo> logErrors, ApplicationSettings settings, Action<Exception> fromatedExceptionLogger)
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
                else
                {
                    // A bare throw keeps the original stack trace for exceptions the loader does
                    // not want reported.
                    throw;
                }
            }
        }
        private class RawLogLoader : AnalyzerReportLoader
        {
            private readonly CppCoreRawWarningsAnalyzerProcessor _cppCoreRawWarningsAnalyzerProcessor;

            internal RawLogLoader(string inputLogPath, string failLogsFilesDirectory) : base(inputLogPath)
            {
                _cppCoreRawWarningsAnalyzerProcessor = new CppCoreRawWarningsAnalyzerProcessor();
            }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings)
            {
                // The whole file is read into memory and passed as analyzer stdout, with empty
                // project, directory and source names, no line callback and no preprocessing; the
                // preprocessed-files output is discarded.
                return _cppCoreRawWarningsAnalyzerProcessor.ProcessAnalyzerOutput(
                    projectName: string.Empty,
                    directory: string.Empty,
                    analyzedSourceFile: string.Empty,
                    analyzerStdout: File.ReadAllText(InputLogPath),
                    preprocessOnly: false,
                    onLine: null,
                    settings: settings,
                    preprocessedI_files: out var _,
                    generatedPvsConfigFilePath: string.Empty,
                    useShortenPaths: false,
                    keepPreprocessedFiles: false);
            }

            /// <summary>
            /// Every failure, including a missing file from ReadAllText, is reported through the
            /// callback instead of rethrown.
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

        private class JsonPlogLoader : AnalyzerReportLoader
        {
            internal JsonPlogLoader(string inputLogPath) : base(inputLogPath)
            { }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings = null)
            {
                using (var reader = new StreamReader(InputLogPath))
                {
                    // A null report gives an empty array rather than null; ToList runs
                    // WarningToErrorInfo on every warning now, so any conversion failure occurs
                    // inside TryLoadPlog's try.
                    var report = JsonPvsReport.Deserialize(reader);
                    return report?.Warnings.Select(w => report.WarningToErrorInfo(w)).ToList()
                           ?? (IEnumerable<ErrorInfo>)Array.Empty<ErrorInfo>();
                }
            }

            protected override bool NeedLogLoadingException(Exception e)
            {
                // Only JSON parse errors are reported; I/O errors such as a missing file are
                // rethrown by TryLoadPlog.
                return e is JsonException;
            }

            public override void Dispose()
            {
            }
        }

        private class XmlPlogLoader : AnalyzerReportLoader
        {
            internal XmlPlogLoader(string inputLogPath) : base(inputLogPath)
            { }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings = null)
            {
                // The helper shapes both tables before ReadXml so the file's rows are read into
                // that layout; only the first table is converted to the result.
                var dataSet = new System.Data.DataSet();
                dataSet.Tables.AddRange(new System.Data.DataTable[] { new System.Data.DataTable(), new System.Data.DataTable() });
                var dataTable = dataSet.Tables[0];
                var tableLevel = dataSet.Tables[1];

                DataTableUtils.CreateEVBENORDataTable(dataTable, tableLevel, dataTable.DefaultView);

                dataSet.ReadXml(InputLogPath);
                return DataTableUtils.TransformTableToList(dataTable);
            }

            protected override bool NeedLogLoadingException(Exception e)
            {
                // Only malformed XML is reported; a missing file or a data constraint failure is
                // rethrown.
                return e is XmlException;
            }

            public override void Dispose()
            {
            }
        }
    }
}
