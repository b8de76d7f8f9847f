/*
 * Loads an analyzer report into ErrorInfo records, choosing the reader from the file extension.
 * Create returns a JSON, XML or raw-text loader. Callers then use TryLoadPlog, which runs that
 * loader's LoadPlog and asks the same loader whether a thrown exception means the file has the
 * wrong format. Format errors are logged and produce a false result, while other exceptions are
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer
{
    // factory for loading plogs with different formats
    public abstract class PlogLoader
    {
        protected string InputLogPath { get; private set; }

        protected PlogLoader(string inputLogPath)
        {
            InputLogPath = inputLogPath;
        }

        /// <summary>
        /// Extensions are compared with the OS-dependent rule: ".json" gives the JSON loader,
        /// ".plog" the XML loader, and anything else, including a null path, the raw-text loader.
        /// </summary>
        public static PlogLoader Create(string inputLogPath)
        {
            if (inputLogPath?.EndsWith(".json", EnvironmentUtils.OSDependentPathComparisonOption) == true)
                return new JsonPlogLoader(inputLogPath);
            else if (inputLogPath?.EndsWith(".plog", EnvironmentUtils.OSDependentPathComparisonOption) == true)
                return new XmlPlogLoader(inputLogPath);
            else
                return new RawLogLoader(inputLogPath);
        }

        /// <summary>
        /// On success logErrors holds the loaded records; on a format error it is null and false is
        /// returned. Exceptions the loader does not claim are rethrown with their original stack.
        /// </summary>
        public bool TryLoadPlog(out IEnumerable<ErrorInfo> logErrors, ApplicationSettings settings)
        {
            try
            {
                logErrors = this.LoadPlog(settings);

                return true;
            }
            catch (Exception exception)
            {
                if (this.NeedLogLoadingException(exception))
                {
                    EVBENORLogger.LogError(AnalyzerResources.OutputLogIsInIncorrectFormat, exception.Message);

                    logErrors = null;

                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        protected abstract IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings);

        protected abstract bool NeedLogLoadingException(Exception e);

        #region Inherited loaders

        class RawLogLoader : PlogLoader
        {
            internal RawLogLoader(string inputLogPath) : base(inputLogPath) { }

            /// <summary>
            /// The whole file is read as text and handed to ProcessAnalyzerOutput; the external
            /// error list it fills is discarded.
            /// </summary>
            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings)
            {
                IList<string> externalErrors;

                var plogText = File.ReadAllText(InputLogPath);
                return ErrorInfoExtentions.ProcessAnalyzerOutput(
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    plogText,
                    false,
                    null,
                    settings,
                    out externalErrors,
                    string.Empty
                );
            }

            /// <summary>
            /// Every exception, including a missing or unreadable file, counts as a format error
            /// here, so TryLoadPlog reports each of them as false.
            /// </summary>
            protected override bool NeedLogLoadingException(Exception e)
            {
                return true;
            }
        }

        class JsonPlogLoader : PlogLoader
        {
            internal JsonPlogLoader(string inputLogPath) : base(inputLogPath) { }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings = null)
            {
                IEnumerable<ErrorInfo> errorInfos;

                using (var sr = new StreamReader(InputLogPath))
                {
                    // A null report yields an empty sequence rather than null.
                    JsonEvbenorReport report =
                        (JsonEvbenorReport)JsonSerializer.CreateDefault().Deserialize(sr, typeof(JsonEvbenorReport));

                    errorInfos =
                        report?.Warnings.Select(w => JsonEvbenorReport.Warning.WarningToErrorInfo(w)).ToList();

                    errorInfos = errorInfos ?? Enumerable.Empty<ErrorInfo>();
                }

                return errorInfos;
            }

            /// <summary>
            /// Only malformed JSON counts as a format error; other failures, such as a missing
            /// file, propagate.
            /// </summary>
            protected override bool NeedLogLoadingException(Exception e)
            {
                return e is JsonReaderException;
            }
        }

        class XmlPlogLoader : PlogLoader
        {
            internal XmlPlogLoader(string inputLogPath) : base(inputLogPath) { }

            protected override IEnumerable<ErrorInfo> LoadPlog(ApplicationSettings settings = null)
            {
                var dataSet = new System.Data.DataSet();
                dataSet.Tables.AddRange(new[] { new System.Data.DataTable(), new System.Data.DataTable() });

                // Order is really important here:
                var errorTable = dataSet.Tables[0];
                var positionsTable = dataSet.Tables[1];

                // CreateEVBENORDataTable sets up both tables before ReadXml fills them, and the
                // error table is then turned into the result list.
                DataTableUtils.CreateEVBENORDataTable(errorTable, positionsTable, errorTable.DefaultView);

                dataSet.ReadXml(this.InputLogPath);

                var logErrors = DataTableUtils.TransformTableToList(errorTable);
                return logErrors;
            }

            /// <summary>
            /// Only XML parse errors count as a format error.
            /// </summary>
            protected override bool NeedLogLoadingException(Exception e)
            {
                return e is System.Xml.XmlException;
            }
        }

        #endregion
    }
}
