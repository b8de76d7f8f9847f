/*
 * Builds the report's message and metadata tables and moves warnings between ErrorInfo objects and
 * their rows. CreateEVBENORDataTable adds the message columns in the order of MessageColumns, so
 * each column's position equals its ColumnIndex value, then sets the four-column primary key.
 * AppendErrorInfoToDataTable uses that key to merge a repeated warning into its existing row and
 * otherwise fills a new row through FillDataRow. ConvertDataRowtoErrorInfo reads a row back and
 * tolerates tables with fewer columns. UpgradePlog and RemoveTFFromProjectName rewrite rows of a
 * loaded report, and the escape helpers build DataView filter text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// The report's tables: the message table (one row a warning, columns in the order of
    /// ColumnIndex) and the metadata table (solution path, IDE version, report version, date), and
    /// the conversions between a row and an ErrorInfo. A report file (.plog) is the XML that a
    /// DataSet holding these two tables writes.
    /// </summary>
    public static class DataTableUtils
    {
        /// <summary>
        /// These strings become the column names, and a DataSet writes its XML under its column
        /// names, so reports only match columns whose names stay the same.
        /// </summary>
        public const string ReportHeaderFavIcon = "FavIcon";
        public const string ReportHeaderLevel = "Level";
        /// <summary>
        /// The order column is named "DefaultOrder", not "Order", although it sits at
        /// ColumnIndex.Order.
        /// </summary>
        public const string FullTableOrderColumn = "DefaultOrder";
        public const string ReportHeaderErrorCode = "ErrorCode";
        public const string ReportHeaderMessage = "Message";
        public const string ReportHeaderProject = "Project";
        public const string ReportHeaderShortFile = "ShortFile";
        public const string ReportHeaderLine = "Line";
        public const string ReportHeaderFalseAlarm = "FalseAlarm";
        public const string ReportHeaderFile = "File";
        /// <summary>
        /// The three line hashes are stored at ColumnIndex Position, PositionEnd and
        /// RangeCharactersCount (10 to 12), so those index names do not say what the columns hold.
        /// </summary>
        public const string ReportHeaderCodePrev = "CodePrev";
        public const string ReportHeaderCodeCurrent = "CodeCurrent";
        public const string ReportHeaderCodeNext = "CodeNext";
        public const string ReportHeaderTrialMode = "TrialMode";
        public const string ReportHeaderAnalyzer = "Analyzer";
        public const string ReportHeaderLineExtension = "LineExtension";
        public const string ReportHeaderRetired = "Retired";
        public const string ReportHeaderAnalyzedSourceFiles = "AnalyzedSourceFiles";
        public const string ReportHeaderCWECode = "CWECode";
        public const string ReportHeaderSAST = "SAST";
        public const string ReportHeaderPositions = "Positions";
        public const string ReportHeaderErrorCodeNumeric = "ErrorCodeNumeric";
        public const string ReportHeaderCWECodeNumeric = "CWECodeNumeric";
        public const string ReportHeaderRetiredPreprocessor = "RetiredPreprocessor";
        public const string ReportHeaderSuppressFilesHashCodes = "SuppressFilesContainingMessage";

        /// <summary>
        /// The metadata columns are added only by CreateEVBENORDataTable and are looked up by name,
        /// not by index.
        /// </summary>
        public const string ReportHeaderSolutionPath = "SolutionPath";
        public const string ReportHeaderSolutionVersion = "SolutionVersion";
        public const string ReportHeaderPlogVersion = "PlogVersion";
        public const string ReportHeaderModificationDate = "ModificationDate";

        /// <summary>
        /// The version of the report format these tables make.
        /// </summary>
        public const uint CurrentPlogVersion = 9u;

        /// <summary>
        /// Separates the analyzed source files in their column, and the hash codes of the suppress
        /// files in theirs.
        /// </summary>
        private const char ListSeparator = '|';

        // The message table's columns, in the order of ColumnIndex.
        private static readonly (string Name, Type Type, object Default)[] MessageColumns =
        {
            (ReportHeaderFavIcon, typeof(bool), false),
            (ReportHeaderLevel, typeof(uint), 0u),
            (FullTableOrderColumn, typeof(int), 0),
            (ReportHeaderErrorCode, typeof(string), string.Empty),
            (ReportHeaderMessage, typeof(string), string.Empty),
            (ReportHeaderProject, typeof(string), string.Empty),
            (ReportHeaderShortFile, typeof(string), string.Empty),
            (ReportHeaderLine, typeof(int), 0),
            (ReportHeaderFalseAlarm, typeof(bool), false),
            (ReportHeaderFile, typeof(string), string.Empty),
            (ReportHeaderCodePrev, typeof(uint), 0u),
            (ReportHeaderCodeCurrent, typeof(uint), 0u),
            (ReportHeaderCodeNext, typeof(uint), 0u),
            (ReportHeaderTrialMode, typeof(bool), false),
            (ReportHeaderAnalyzer, typeof(int), (int)AnalyzerType.Unknown),
            (ReportHeaderLineExtension, typeof(string), string.Empty),
            (ReportHeaderRetired, typeof(bool), false),
            (ReportHeaderAnalyzedSourceFiles, typeof(string), string.Empty),
            (ReportHeaderCWECode, typeof(string), string.Empty),
            (ReportHeaderSAST, typeof(string), string.Empty),
            (ReportHeaderPositions, typeof(SourceFilePositions), DBNull.Value),
            (ReportHeaderErrorCodeNumeric, typeof(uint), 0u),
            (ReportHeaderCWECodeNumeric, typeof(uint), 0u),
            (ReportHeaderRetiredPreprocessor, typeof(int), (int)RetiredMark.None),
            (ReportHeaderSuppressFilesHashCodes, typeof(string), string.Empty),
        };

        // The columns that tell one warning from another: they never change once the row is in the
        // table (the marks, the line hash and the retired state do).
        private static readonly ColumnIndex[] PrimaryKeyColumns =
        {
            ColumnIndex.ErrorCode, ColumnIndex.Message, ColumnIndex.FileRow, ColumnIndex.Line
        };

        /// <summary>
        /// Gives the message table (and the metadata table, when one is passed) the report schema.
        /// Tables that already have columns are left as they are.
        /// </summary>
        public static void CreateEVBENORDataTable(this DataTable errorsTable, DataTable metaTable, DataView view)
        {
            // Only an empty table gets the schema. A table that already has columns keeps them
            // even if it has fewer, which is why ConvertDataRowtoErrorInfo checks the column count
            // before reading.
            if (errorsTable != null && errorsTable.Columns.Count == 0)
            {
                errorsTable.TableName = DataTableNames.MessageTableName;
                // Column i of the table is the i-th tuple, so inserting a tuple anywhere but at
                // the end would shift every later ColumnIndex.
                foreach (var (name, type, defaultValue) in MessageColumns)
                {
                    var column = errorsTable.Columns.Add(name, type);
                    // A new row starts with these defaults. The positions column's default is
                    // DBNull, not an empty list.
                    column.DefaultValue = defaultValue;
                }
                // The key is set after every column exists, because SetPrimaryKey picks the
                // columns by position.
                SetPrimaryKey(errorsTable);
            }

            if (metaTable != null && metaTable.Columns.Count == 0)
            {
                metaTable.TableName = DataTableNames.MetaTableName;
                metaTable.Columns.Add(ReportHeaderSolutionPath, typeof(string));
                metaTable.Columns.Add(ReportHeaderSolutionVersion, typeof(string));
                metaTable.Columns.Add(ReportHeaderPlogVersion, typeof(uint));
                metaTable.Columns.Add(ReportHeaderModificationDate, typeof(DateTime));
            }
        }

        /// <summary>
        /// Columns are taken by index, so the table needs at least ten columns (up to FileRow) or
        /// the indexer throws.
        /// </summary>
        public static void SetPrimaryKey(this DataTable table)
        {
            table.PrimaryKey = PrimaryKeyColumns.Select(index => table.Columns[(int)index]).ToArray();
        }

        public static object[] GetPrimaryKey(ErrorInfo errorInfo)
        {
            // The values must come in the order of PrimaryKeyColumns (code, message, file, line).
            // Nulls become empty strings, as FillDataRow stores them, so a warning with a null
            // code still finds its row.
            return new object[] { errorInfo.ErrorCode ?? string.Empty, errorInfo.Message ?? string.Empty, errorInfo.FileName ?? string.Empty, errorInfo.LineNumber };
        }

        public static object[] GetPrimaryKey(DataRow row)
        {
            return PrimaryKeyColumns.Select(index => row[(int)index]).ToArray();
        }

        public static object[] GetPrimaryKey(DataRowView rowView)
        {
            return GetPrimaryKey(rowView.Row);
        }

        /// <summary>
        /// Adds the warning as a row. A warning that is already in the table (same primary key)
        /// is not added again: its project names join those of the row. Returns whether a row was
        /// added.
        /// </summary>
        public static bool AppendErrorInfoToDataTable(this DataTable table, ErrorInfo errorInfo, uint[] suppressFilesHashCodes = null)
        {
            // Without a primary key Rows.Find cannot be used, so nothing is merged and every
            // warning is added as a new row.
            if (table.PrimaryKey.Length > 0)
            {
                DataRow existingRow = table.Rows.Find(GetPrimaryKey(errorInfo));
                if (existingRow != null)
                {
                    // For example, a row listing project A and a warning from A and B give
                    // newProjects [B], and the cell lists A then B. The row's other columns and
                    // the suppress-file hashes are left unchanged.
                    var projects = ErrorInfo.SplitProjectNames(existingRow[(int)ColumnIndex.Project] as string);
                    var newProjects = errorInfo.ProjectNames.Where(project => !projects.Contains(project)).ToList();
                    // The cell is written only when there is something new, so a merge that adds
                    // nothing leaves the row unmodified.
                    if (newProjects.Count > 0)
                        existingRow[(int)ColumnIndex.Project] = string.Join(ErrorInfo.ProjectNamesSeparator.ToString(), projects.Concat(newProjects));
                    return false;
                }
            }

            // FillDataRow sets every column, so the defaults of NewRow only matter for rows
            // created elsewhere.
            DataRow row = table.NewRow();
            FillDataRow(row, errorInfo, suppressFilesHashCodes);
            table.Rows.Add(row);
            return true;
        }

        private static void FillDataRow(DataRow row, ErrorInfo errorInfo, uint[] suppressFilesHashCodes)
        {
            // A warning without positions is stored with an empty list, so LineExtension is empty
            // and the positions cell is not DBNull.
            var positions = errorInfo.Positions ?? new SourceFilePositions();

            row[(int)ColumnIndex.FavIcon] = errorInfo.FavIcon;
            row[(int)ColumnIndex.Level] = errorInfo.Level;
            row[(int)ColumnIndex.Order] = errorInfo.DefaultOrder;
            row[(int)ColumnIndex.ErrorCode] = errorInfo.ErrorCode ?? string.Empty;
            row[(int)ColumnIndex.Message] = errorInfo.Message ?? string.Empty;
            row[(int)ColumnIndex.Project] = errorInfo.GetProjectsString();
            row[(int)ColumnIndex.ShortFile] = GetShortFileName(errorInfo.FileName);
            row[(int)ColumnIndex.Line] = errorInfo.LineNumber;
            row[(int)ColumnIndex.FalseAlarm] = errorInfo.FalseAlarmMark;
            row[(int)ColumnIndex.FileRow] = errorInfo.FileName ?? string.Empty;
            row[(int)ColumnIndex.Position] = errorInfo.CodePrev;
            row[(int)ColumnIndex.PositionEnd] = errorInfo.CodeCurrent;
            row[(int)ColumnIndex.RangeCharactersCount] = errorInfo.CodeNext;
            row[(int)ColumnIndex.TrialMode] = errorInfo.TrialMode;
            row[(int)ColumnIndex.Analyzer] = (int)errorInfo.AnalyzerType;
            // A warning with more than one position is shown as "line (...)".
            row[(int)ColumnIndex.LineExtension] = positions.Count > 1 ? "(...)" : string.Empty;
            row[(int)ColumnIndex.Retired] = errorInfo.IsRetired;
            // For example, files "a.cpp" and "b.h" are stored as "a.cpp|b.h".
            // ConvertDataRowtoErrorInfo splits on the same character and drops empty entries.
            row[(int)ColumnIndex.AnalyzedSourceFiles] = string.Join(ListSeparator.ToString(), errorInfo.AnalyzedSourceFiles ?? new List<string>());
            row[(int)ColumnIndex.CWECode] = errorInfo.ToCWEString();
            row[(int)ColumnIndex.SAST] = errorInfo.SastId ?? string.Empty;
            row[(int)ColumnIndex.RelatedPositions] = new SourceFilePositions(positions);
            // The numeric columns are derived from the text code and CWE id, which lets them be
            // sorted as numbers.
            row[(int)ColumnIndex.ErrorCodeNumeric] = GetNumericErrorCode(errorInfo.ErrorCode);
            row[(int)ColumnIndex.CWECodeNumeric] = errorInfo.CweId;
            row[(int)ColumnIndex.RetiredPreprocessor] = (int)errorInfo.RetiredPreprocessor;
            // A null array gives an empty cell.
            row[(int)ColumnIndex.SuppressFilesHashCodes] = GetAllSuppressFilesHashCodesAsString(suppressFilesHashCodes);
        }

        public static ErrorInfo ConvertDataRowtoErrorInfo(DataRowView rowView)
        {
            return ConvertDataRowtoErrorInfo(rowView.Row);
        }

        /// <summary>
        /// The warning of a row. Empty cells (DBNull, e.g. of columns an older report lacks) give the
        /// default values.
        /// </summary>
        public static ErrorInfo ConvertDataRowtoErrorInfo(DataRow row)
        {
            // A column beyond the table's count gives the default, so a row from a narrower, older
            // table still converts. Non-null cells are converted with the invariant culture and
            // then cast to T.
            T Value<T>(ColumnIndex index, T defaultValue)
            {
                if ((int)index >= row.Table.Columns.Count)
                    return defaultValue;
                object value = row[(int)index];
                return value == null || value == DBNull.Value ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            // ShortFile, LineExtension, the two numeric columns and the suppress-file hashes are
            // not read back. CweId is parsed from the CWE text column, not taken from
            // CWECodeNumeric.
            var errorInfo = new ErrorInfo
            {
                FavIcon = Value(ColumnIndex.FavIcon, false),
                Level = Value(ColumnIndex.Level, 0u),
                DefaultOrder = Value(ColumnIndex.Order, 0),
                ErrorCode = Value(ColumnIndex.ErrorCode, string.Empty),
                Message = Value(ColumnIndex.Message, string.Empty),
                ProjectNames = ErrorInfo.SplitProjectNames(Value(ColumnIndex.Project, string.Empty)),
                LineNumber = Value(ColumnIndex.Line, 0),
                FalseAlarmMark = Value(ColumnIndex.FalseAlarm, false),
                FileName = Value(ColumnIndex.FileRow, string.Empty),
                CodePrev = Value(ColumnIndex.Position, 0u),
                CodeCurrent = Value(ColumnIndex.PositionEnd, 0u),
                CodeNext = Value(ColumnIndex.RangeCharactersCount, 0u),
                TrialMode = Value(ColumnIndex.TrialMode, false),
                AnalyzerType = (AnalyzerType)Value(ColumnIndex.Analyzer, (int)AnalyzerType.Unknown),
                IsRetired = Value(ColumnIndex.Retired, false),
                AnalyzedSourceFiles = Value(ColumnIndex.AnalyzedSourceFiles, string.Empty)
                    .Split(new[] { ListSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                CweId = ParseCweId(Value(ColumnIndex.CWECode, string.Empty)),
                SastId = Value(ColumnIndex.SAST, string.Empty),
                RetiredPreprocessor = (RetiredMark)Value(ColumnIndex.RetiredPreprocessor, (int)RetiredMark.None),
            };

            // Positions bypass Value because the cell holds an object, not a convertible value.
            // "as" turns DBNull into null, which then gives an empty list.
            var positions = (int)ColumnIndex.RelatedPositions < row.Table.Columns.Count
                ? row[(int)ColumnIndex.RelatedPositions] as SourceFilePositions
                : null;
            errorInfo.Positions = positions != null ? new SourceFilePositions(positions) : new SourceFilePositions();

            return errorInfo;
        }

        public static List<ErrorInfo> TransformTableToList(this DataTable table, bool excludeFalseAlarms = false)
        {
            var result = new List<ErrorInfo>(table.Rows.Count);
            foreach (DataRow row in table.Rows)
            {
                // The values of a deleted row cannot be read, so deleted rows are skipped here and
                // in the rewriting methods below.
                if (row.RowState == DataRowState.Deleted)
                    continue;

                var errorInfo = ConvertDataRowtoErrorInfo(row);
                if (excludeFalseAlarms && errorInfo.FalseAlarmMark)
                    continue;

                result.Add(errorInfo);
            }
            return result;
        }

        /// <summary>
        /// Brings the rows of a report of an older version up to the current schema: the columns
        /// that older reports did not write (and that are derived from the others) are filled, and
        /// the metadata gets the current version.
        /// </summary>
        public static void UpgradePlog(DataTable errorsTable, DataTable metaTable, string plogPath)
        {
            // Unlike ConvertDataRowtoErrorInfo, the writes below do not check the column count, so
            // the table must already have every column of the current schema. Each derived cell is
            // filled only when empty, and existing values are kept.
            foreach (DataRow row in errorsTable.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                    continue;

                var errorInfo = ConvertDataRowtoErrorInfo(row);
                if (errorInfo.Positions.Count == 0)
                {
                    errorInfo.Positions.Add(new SourceFilePosition(errorInfo.FileName, errorInfo.LineNumber));
                    row[(int)ColumnIndex.RelatedPositions] = errorInfo.Positions;
                }
                // Both DBNull and an empty string count as missing.
                if (row.IsNull((int)ColumnIndex.ShortFile) || string.IsNullOrEmpty(row[(int)ColumnIndex.ShortFile] as string))
                    row[(int)ColumnIndex.ShortFile] = GetShortFileName(errorInfo.FileName);
                if (row.IsNull((int)ColumnIndex.ErrorCodeNumeric))
                    row[(int)ColumnIndex.ErrorCodeNumeric] = GetNumericErrorCode(errorInfo.ErrorCode);
                if (row.IsNull((int)ColumnIndex.CWECodeNumeric))
                    row[(int)ColumnIndex.CWECodeNumeric] = errorInfo.CweId;
                if (row.IsNull((int)ColumnIndex.LineExtension))
                    row[(int)ColumnIndex.LineExtension] = errorInfo.Positions.Count > 1 ? "(...)" : string.Empty;
            }

            // Only the first metadata row gets the version, and only when that column exists.
            if (metaTable != null && metaTable.Rows.Count > 0 && metaTable.Columns.Contains(ReportHeaderPlogVersion))
                metaTable.Rows[0][ReportHeaderPlogVersion] = CurrentPlogVersion;
        }

        /// <summary>
        /// Project names that older reports wrote with their target framework, "Name (net48)", get
        /// the plain project name.
        /// </summary>
        public static void RemoveTFFromProjectName(DataTable errorsTable)
        {
            foreach (DataRow row in errorsTable.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                    continue;

                // For example, "App (net48)" and "App (net6.0)" both become "App", and Distinct
                // keeps one of them.
                var projects = ErrorInfo.SplitProjectNames(row[(int)ColumnIndex.Project] as string);
                var plainProjects = projects.Select(RemoveTargetFramework).Distinct().ToList();
                row[(int)ColumnIndex.Project] = string.Join(ErrorInfo.ProjectNamesSeparator.ToString(), plainProjects);
            }
        }

        private static string RemoveTargetFramework(string projectName)
        {
            // Any trailing part in parentheses after a space is cut, for example "Tool (x64)"
            // becomes "Tool". The check open > 0 keeps a name that starts with " (".
            int open = projectName.LastIndexOf(" (", StringComparison.Ordinal);
            return open > 0 && projectName.EndsWith(")", StringComparison.Ordinal) ? projectName.Substring(0, open) : projectName;
        }

        public static string GetAllSuppressFilesHashCodesAsString(uint[] hashCodes)
        {
            // For example, {12, 34} gives "12|34". Both null and an empty array give an empty
            // string.
            return hashCodes == null ? string.Empty : string.Join(ListSeparator.ToString(), hashCodes);
        }

        /// <summary>
        /// Escapes a text for a DataView filter ("Column LIKE '*text*'" or "Column = 'text'"):
        /// quotes are doubled, and the LIKE wildcards and brackets are put in brackets. A leading
        /// '!' (the "not" of a quick filter, see RevertLikeExpression) is not part of the text.
        /// </summary>
        public static string EscapeLikeExpression(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Only one leading '!' is dropped. For example, "!a*b's" gives "a[*]b''s".
            if (value[0] == NotMarker)
                value = value.Substring(1);

            var builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '*':
                    case '%':
                    case '[':
                    case ']':
                        // Brackets are wrapped too: '[' becomes "[[]" and ']' becomes "[]]".
                        builder.Append('[').Append(c).Append(']');
                        break;
                    case '\'':
                        // A doubled quote keeps the text inside the quoted literal of the filter.
                        builder.Append("''");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        private const char NotMarker = '!';

        /// <summary>
        /// The operator put before LIKE for a quick filter text: "NOT" when the text begins with '!',
        /// otherwise nothing.
        /// </summary>
        public static string RevertLikeExpression(string value)
        {
            // The caller combines this with EscapeLikeExpression: "!foo" gives "NOT" together with
            // the text "foo", and "foo" gives an empty operator.
            return !string.IsNullOrEmpty(value) && value[0] == NotMarker ? "NOT" : string.Empty;
        }

        private static string GetShortFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return string.Empty;
            // Both separators count. For example, "C:\src\a.cpp" gives "a.cpp", a bare name is
            // returned unchanged, and a trailing separator gives an empty string.
            int separator = fileName.LastIndexOfAny(new[] { '\\', '/' });
            return separator >= 0 ? fileName.Substring(separator + 1) : fileName;
        }

        /// <summary>
        /// The number of a code like "V501" (501), 0 when it has none.
        /// </summary>
        private static uint GetNumericErrorCode(string errorCode)
        {
            if (string.IsNullOrEmpty(errorCode))
                return 0;
            // Only the first run of digits is used: "V501" gives 501 and "V3022A5" gives 3022. A
            // code without digits, or with digits beyond the uint range, fails TryParse and gives
            // 0.
            uint.TryParse(new string(errorCode.SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray()), out uint code);
            return code;
        }

        private static uint ParseCweId(string cweCode)
        {
            if (string.IsNullOrEmpty(cweCode))
                return 0;
            // The prefix is optional and matched in any case: "CWE-476", "cwe-476" and "476" all
            // give 476, while "CWE-x" gives 0.
            uint.TryParse(cweCode.StartsWith("CWE-", StringComparison.OrdinalIgnoreCase) ? cweCode.Substring(4) : cweCode, out uint id);
            return id;
        }
    }
}
