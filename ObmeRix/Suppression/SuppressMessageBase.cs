using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    /// <summary>
    /// Put on ProjectDataColumnNames members to give each column its data type, default value and
    /// whether it is optional.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class ProjectMetaDataAttribute : Attribute
    {
        private Type _dataColumnType;
        private object _defaultValue;
        private bool _optionalColumn;

        public Type DataColumnType { get { return _dataColumnType; } set { _dataColumnType = value; } }
        public object DefaultValue { get { return _defaultValue; } set { _defaultValue = value; } }
        public bool OptionalColumn { get { return _optionalColumn; } set { _optionalColumn = value; } }

        /// <summary>
        /// Only the parameterless constructor is public, so metadata is set through the named
        /// properties.
        /// </summary>
        public ProjectMetaDataAttribute() : this(null) { }
        private ProjectMetaDataAttribute(Type dataColumnType) : this(dataColumnType, null) { }
        private ProjectMetaDataAttribute(Type dataColumnType, object defaultValue)
        {
            _dataColumnType = dataColumnType;
            _defaultValue = defaultValue;
        }
        private ProjectMetaDataAttribute(Type dataColumnType, object defaultValue, bool optionalColumn)
        {
            _dataColumnType = dataColumnType;
            _defaultValue = defaultValue;
            _optionalColumn = optionalColumn;
        }
    }

    public abstract class SuppressFileCreatedOrModifiedEventArgs : EventArgs
    {
        public abstract string SuppressFilePath { get; }
    }

    public class ModifiedSuppressFileSavedEventArgs : SuppressFileCreatedOrModifiedEventArgs
    {
        private readonly string _suppressFilePath;

        public ModifiedSuppressFileSavedEventArgs(string suppressFilePath)
        {
            _suppressFilePath = suppressFilePath;
        }

        public override string SuppressFilePath
        {
            get
            {
                return _suppressFilePath;
            }
        }
    }

    public class ExistsSuppressFileDeletedEventArgs : SuppressFileCreatedOrModifiedEventArgs
    {
        private readonly string _suppressFilePath;

        public ExistsSuppressFileDeletedEventArgs(string suppressFilePath)
        {
            _suppressFilePath = suppressFilePath;
        }

        public override string SuppressFilePath
        {
            get
            {
                return _suppressFilePath;
            }
        }
    }


    public class SuppressMessageErrorEventArgs : EventArgs
    {
        private readonly Exception _suppressMessageError;
        private readonly string _suppressFile;
        private readonly bool _uniqueError;
        public string SuppressFile
        {
            get { return _suppressFile; }
        }
        public Exception SuppressMessageError
        {
            get { return _suppressMessageError; }
        }
        public bool UniqueError
        {
            get { return _uniqueError; }
        }
        /// <summary>
        /// A null exception is rejected; the error handler reads its Message and StackTrace without
        /// checking.
        /// </summary>
        public SuppressMessageErrorEventArgs(Exception suppressMessageError, string suppressFile, bool uniqueError = false)
        {
            if (suppressMessageError == null)
            {
                throw new ArgumentNullException();
            }
            _suppressMessageError = suppressMessageError;
            _suppressFile = suppressFile;
            _uniqueError = uniqueError;
        }
    }

    public static class MessageBaseExtensions
    {
        /// <summary>
        /// Relative paths are resolved against the process current directory; rooted paths are
        /// returned unchanged.
        /// </summary>
        public static string RestoreToCurrentDirectory(this string path)
        {
            if (!Path.IsPathRooted(path))
            {
                var currentDirectory = Environment.CurrentDirectory;
                return new FileInfo(currentDirectory + Path.DirectorySeparatorChar + path).FullName;
            }
            return path;
        }

        /// <summary>
        /// Reads the ProjectMetaDataAttribute on the enum field. Throws MessageBaseException when
        /// the field has none.
        /// </summary>
        private static Tuple<Type, object, bool> GetProjectMetadata(ProjectDataColumnNames projectDataColumnNames)
        {
            var attributes = (ProjectMetaDataAttribute[])projectDataColumnNames.GetType()
                      .GetField(projectDataColumnNames.ToString())
                      .GetCustomAttributes(typeof(ProjectMetaDataAttribute), false);

            // Exactly one attribute is expected, and AllowMultiple = false means there is at most
            // one.
            if (attributes.Length == 1)
            {
                return new Tuple<Type, object, bool>(attributes[0].DataColumnType, attributes[0].DefaultValue, attributes[0].OptionalColumn);
            }
            var invalidOperationException = new InvalidOperationException(String.Format("{0} has no ProjectMetaDataAttribute attrubute", projectDataColumnNames));
            throw new MessageBaseException("Must have ProjectMetaDataAttribute", invalidOperationException);
        }

        
        /// <summary>
        /// Builds a table with one column per ProjectDataColumnNames member. Optional columns are
        /// left out unless withOptionalColumns is true. The six-column primary key is set at the
        /// end.
        /// </summary>
        public static DataTable ManufactureProjectTable(this string dataTableName, bool withOptionalColumns=false, bool? caseSensitivity = null)
        {
            var dataTable = new DataTable(dataTableName);
            // When caseSensitivity is null the DataTable default is kept, which decides whether
            // key values that differ only in case collide.
            if (caseSensitivity.HasValue)
            {
                dataTable.CaseSensitive = caseSensitivity.Value;
            }

            foreach (ProjectDataColumnNames val in Enum.GetValues(typeof(ProjectDataColumnNames)))
            {
                var metadata = GetProjectMetadata(val);
                if (withOptionalColumns || !metadata.Item3)
                {

                    var dataColumn = new DataColumn(GetSuppressFileColumnName(val), metadata.Item1) { DefaultValue = metadata.Item2 };
                    dataTable.Columns.Add(dataColumn);
                }
            }
            ManufactureProjectPrimaryKey(dataTable);
            return dataTable;
        }

        public static ProjectDataColumnNames[] GetPrimaryKeyColumnNames()
        {
            // Order matters: every GetMessagePkValues overload must list its values in this same
            // order for Rows.Find to match.
            return new[]
            {
                ProjectDataColumnNames.FileName, ProjectDataColumnNames.ErrorCode, ProjectDataColumnNames.Message,
                ProjectDataColumnNames.CodePrev, ProjectDataColumnNames.CodeCurrent, ProjectDataColumnNames.CodeNext
            };
        }

        public static string GetSuppressFileColumnName(ProjectDataColumnNames projectDataColumnName)
        {
            return Enum.GetName(typeof(ProjectDataColumnNames), projectDataColumnName);
        }

        /// <summary>
        /// Requires all key columns to be present. A missing column gives a null entry and setting
        /// PrimaryKey then fails.
        /// </summary>
        public static void ManufactureProjectPrimaryKey(this DataTable projectTable)
        {
            var primaryKeyColumnNames = GetPrimaryKeyColumnNames();
            var primaryKeyColumnNameStrings = new List<string>(primaryKeyColumnNames.Length);
            foreach (var val in primaryKeyColumnNames)
            {
                primaryKeyColumnNameStrings.Add(GetSuppressFileColumnName(val));
            }

            var primaryKeyColumns = new List<DataColumn>(primaryKeyColumnNames.Length);
            for (int i = 0; i < primaryKeyColumnNameStrings.Count; i++)
            {
                var primaryKeyColumnName = primaryKeyColumnNameStrings[i];
                primaryKeyColumns.Add(projectTable.Columns[primaryKeyColumnName]);
            }

            projectTable.PrimaryKey = primaryKeyColumns.ToArray();
        }

        /// <summary> 
        /// Retrieves prime key values from error information
        /// </summary>
        /// <param name="errorInfo">error information</param>
        /// <returns>array of suppress message primary key values</returns>
        public static object[] GetMessagePkValues(this ErrorInfo errorInfo)
        {
            return new object[]
            {
                errorInfo.FileName, errorInfo.ErrorCode, errorInfo.Message, errorInfo.CodePrev, errorInfo.CodeCurrent,
                errorInfo.CodeNext
            };
        }

        /// <summary> 
        /// Retrieves prime key values from suppress message
        /// </summary>
        /// <param name="suppresssMessage">suppress message</param>
        /// <returns>array of suppress message primary key values</returns>
        public static object[] GetMessagePkValues(this JsonSuppressFile.SuppressMessage suppresssMessage)
        {
            return new object[]
                   {
                       suppresssMessage.FileName, suppresssMessage.ErrorCode, suppresssMessage.Message,
                       suppresssMessage.CodePrev, suppresssMessage.CodeCurrent, suppresssMessage.CodeNext
                   };
        }

        public static object[] GetMessagePkValues(this DataRow row)
        {
            return new[]
            {
                row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName)],
                row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.ErrorCode)],
                row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message)],
                row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodePrev)],
                row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeCurrent)],
                row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeNext)]
            };
        }

        /// <summary>
        /// Fill table values from analyzer message
        /// </summary>
        /// <param name="analyzerMessage">analyzer message</param>
        /// <param name="messageRecord">message record</param>
        public static void FillRecord(this ErrorInfo analyzerMessage, DataRow messageRecord)
        {
            string columnName = GetSuppressFileColumnName(ProjectDataColumnNames.FileName);
            if (columnName != null) messageRecord[columnName] = analyzerMessage.FileName;

            columnName = GetSuppressFileColumnName(ProjectDataColumnNames.ErrorCode);
            if (columnName != null) messageRecord[columnName] = analyzerMessage.ErrorCode;

            columnName = GetSuppressFileColumnName(ProjectDataColumnNames.Message);
            if (columnName != null) messageRecord[columnName] = analyzerMessage.Message;

            columnName = GetSuppressFileColumnName(ProjectDataColumnNames.CodePrev);
            if (columnName != null) messageRecord[columnName] = analyzerMessage.CodePrev;

            columnName = GetSuppressFileColumnName(ProjectDataColumnNames.CodeCurrent);
            if (columnName != null) messageRecord[columnName] = analyzerMessage.CodeCurrent;

            columnName = GetSuppressFileColumnName(ProjectDataColumnNames.CodeNext);
            if (columnName != null) messageRecord[columnName] = analyzerMessage.CodeNext;
        }

        /// <summary>
        /// Check is suitable ErrorInfo object to use it for fill suppress table
        /// </summary>
        /// <param name="anErrorInfo"></param>
        /// <returns></returns>
        public static bool IsSuitableErrorInfo(this ErrorInfo anErrorInfo)
        {
            // Possible Description is empty Or Code is Empty
            return (anErrorInfo != null)
                && (!string.IsNullOrEmpty(anErrorInfo.ErrorCode) 
                    && !anErrorInfo.ErrorCode.StartsWith("v00", true, System.Globalization.CultureInfo.InvariantCulture)
                && (!string.IsNullOrEmpty(anErrorInfo.Message))
                && (!string.IsNullOrEmpty(anErrorInfo.FileName))
                && (anErrorInfo.CodeCurrent != 0));
        }

        /// <summary>
        /// Normalize a message to be saved in a *.plog or a *.suppress file, 
        /// replacing all digits with X availably.
        /// </summary>
        /// <param name="aString">a message string to be normalized</param>
		/// <param name="replacementChar">a character that replaces numbers in a message string</param>
        /// <returns>a normalized message string</returns>
		public static string NormalizeMessageForSuppressFile(this string aString, char replacementChar)
        {
            StringBuilder resultStr = new StringBuilder(aString.Length);
            for (int i = 0; i < aString.Length; i++)
            {
                if (Char.IsDigit(aString[i]))
                {
                    int j = i;
                    // Get through all the consequent digits
                    for (; (j < aString.Length) && (Char.IsDigit(aString[j])); j++)
                    {
                        // Left the loop right away
                    }
                    // Set to the last character of the run so the loop's i++ lands on the first
                    // character after it.
                    i = j - 1;
                    // Replace all the consequent digits by an X as represent a number
                    resultStr.Append(replacementChar);
                }
                else if (Char.IsWhiteSpace(aString[i]))
                {
                    int j = i;
                    // Get through all the consequent whitespaces
                    for (; (j < aString.Length) && (Char.IsWhiteSpace(aString[j])); j++)
                    {
                        // Left the loop right away
                    }
                    i = j - 1;
                    // Replace all the consequent whitespaces by only ONE whitespace
                    resultStr.Append(' ');
                }
                else
                    resultStr.Append(aString[i]);
            }
            return resultStr.ToString();
        }
    }

	/// <summary>
    /// Represents an exception that is thrown when an error occurs during 
    /// the suppression message handling. 
    /// </summary>
    [Serializable]
    public sealed class MessageBaseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the MessageBaseException class 
        /// that holds a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public MessageBaseException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the MessageBaseException class 
        /// that holds a specified error message and nested exception 
        /// that caused this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference</param>
        public MessageBaseException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Initialize a new instance of the MessageBaseException class 
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        private MessageBaseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    };
}
