/*
 * Builds and fills the DataTable that records suppressed analyzer messages. Its columns come from
 * the ProjectDataColumnNames values, each described by a single ProjectMetaDataAttribute giving
 * the type, the default and whether the column is optional; six of them form the primary key.
 * GetMessagePkValues produces key values from an ErrorInfo or from a row in that same key order,
 * and FillRecord writes those six fields into a row. IsSuitableErrorInfo decides which messages
 * carry enough data to be stored, and NormalizeMessage reduces the numbers and whitespace in
 * message text.
 */
using Microsoft.Build.Evaluation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.Suppression.Json;

namespace BelraVex.ObmeRix.Suppression
{
	/// <summary>
	/// Helper methods for building and filling the table of suppressed messages.
	/// </summary>
	public static class MessageBaseExtensions
	{
		/// <summary>
		/// A relative path is joined to Environment.CurrentDirectory and resolved by
		/// FileInfo.FullName, so with current directory C:\w, "a\..\b.txt" becomes "C:\w\b.txt". A
		/// rooted path is returned unchanged.
		/// </summary>
		public static string RestoreToCurrentDirectory(string path)
		{
			string fullPath;

			if (!Path.IsPathRooted(path))
			{
				var currentDir = Environment.CurrentDirectory;
				var sumCurrentDirAndPath = currentDir + Path.DirectorySeparatorChar + path;
				fullPath = new FileInfo(sumCurrentDirAndPath).FullName;
			}
			else
				fullPath = path;

			return fullPath;
		}

		/// <summary>
		/// Reads the attribute from the enum field through reflection. Exactly one attribute is
		/// required; otherwise a MessageBaseException is thrown that wraps an
		/// InvalidOperationException. The tuple holds the column type, the default value and the
		/// optional flag.
		/// </summary>
		private static Tuple<Type, Object, bool> GetProjectMetadata(ProjectDataColumnNames projectDataColumnNames)
		{
			var projectMetaDataAttributes = (ProjectMetaDataAttribute[])projectDataColumnNames.GetType()
			                                                                 .GetField(projectDataColumnNames.ToString())
			                                                                 .GetCustomAttributes(typeof(ProjectMetaDataAttribute), false);

			var metaDataItem = projectMetaDataAttributes.Length == 1 ? projectMetaDataAttributes[0] : null;
			if (metaDataItem != null)
				return new Tuple<Type, Object, bool>(metaDataItem.DataColumnType, metaDataItem.DefaultValue, metaDataItem.OptionalColumn);

			var invalidOperationException = new InvalidOperationException(string.Format("{0} has no ProjectMetaDataAttribute attrubute", projectDataColumnNames));
			throw new MessageBaseException("Must have ProjectMetaDataAttribute", invalidOperationException);
		}

		/// <summary>
		/// Adds a column for each enum value in the order Enum.GetValues returns, skipping optional
		/// columns unless withOptionalColumns is set. A null caseSensitivity leaves the DataTable
		/// default. The primary key is built last and expects all six key columns to be present.
		/// </summary>
		public static DataTable ManufactureProjectTable(string dataTableName, bool withOptionalColumns = false, Boolean? caseSensitivity = null)
		{
			var projectTable = new DataTable(dataTableName);
			if (caseSensitivity != null)
				projectTable.CaseSensitive = (bool)caseSensitivity;

			foreach (ProjectDataColumnNames columnDef in Enum.GetValues(typeof(ProjectDataColumnNames)))
			{
				var columnProperties = GetProjectMetadata(columnDef);
				if (!withOptionalColumns && columnProperties.Item3 == true)
					continue;

				var projectColumn = new DataColumn(Enum.GetName(typeof(ProjectDataColumnNames), columnDef), columnProperties.Item1)
				{
					DefaultValue = columnProperties.Item2
				};
				projectTable.Columns.Add(projectColumn);
			}

			ManufactureProjectPrimaryKey(projectTable);

			return projectTable;
		}

		private static void ManufactureProjectPrimaryKey(DataTable projectTable)
		{
			// This order must match the arrays from GetMessagePkValues, so that key values line up
			// with their key columns.
			var pkColumnNames = new[] // Do not change order!
			                    {
				                    ProjectDataColumnNames.FileName,
				                    ProjectDataColumnNames.ErrorCode,
				                    ProjectDataColumnNames.Message,
				                    ProjectDataColumnNames.CodePrev,
				                    ProjectDataColumnNames.CodeCurrent,
				                    ProjectDataColumnNames.CodeNext
			                    };

			var pkColumnNamesAsString = new List<string>(pkColumnNames.Length);
			for (var index = 0; index < pkColumnNames.Length; index++)
			{
				var itemName = pkColumnNames[index];
				var projectDataColumnName = Enum.GetName(typeof(ProjectDataColumnNames), itemName);
				pkColumnNamesAsString.Add(projectDataColumnName);
			}

			var pkColumns = new List<DataColumn>(pkColumnNames.Length);
			for (var index = 0; index < pkColumnNamesAsString.Count; index++)
			{
				string pkColumnName = pkColumnNamesAsString[index];
				pkColumns.Add(projectTable.Columns[pkColumnName]);
			}

			// Setting PrimaryKey adds a unique constraint, so no two rows can share all six key
			// values.
			projectTable.PrimaryKey = pkColumns.ToArray();
		}

		/// <summary>Gets primary key values from the analyzer message</summary>
		public static object[] GetMessagePkValues(ErrorInfo errorInfo)
		{
			// Same order as the primary key columns.
			return new object[]
			       {
				       errorInfo.FileName,
				       errorInfo.ErrorCode,
				       errorInfo.Message,
				       errorInfo.CodePrev,
				       errorInfo.CodeCurrent,
				       errorInfo.CodeNext
			       };
		}

		/// <summary>Gets primary key values from the message record</summary>
		public static object[] GetMessagePkValues(DataRow row)
		{
			// Reads by column name; an unset cell yields DBNull rather than null.
			return new object[]
			       {
				       row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName)],
				       row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.ErrorCode)],
				       row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message)],
				       row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodePrev)],
				       row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeCurrent)],
				       row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeNext)],
			       };
		}

		/// <summary>
		/// Only the six key columns are written; other columns keep whatever the row already holds.
		/// </summary>
		public static void FillRecord(ErrorInfo analyzerMessage, DataRow messageRecord)
		{
			string columnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName);
			if (columnName != null)
				messageRecord[columnName] = analyzerMessage.FileName;

			columnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.ErrorCode);
			if (columnName != null)
				messageRecord[columnName] = analyzerMessage.ErrorCode;
				
			columnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message);
			if (columnName != null)
				messageRecord[columnName] = analyzerMessage.Message;

			columnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodePrev);
			if (columnName != null)
				messageRecord[columnName] = analyzerMessage.CodePrev;

			columnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeCurrent);
			if (columnName != null)
				messageRecord[columnName] = analyzerMessage.CodeCurrent;

			columnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeNext);
			if (columnName != null)
				messageRecord[columnName] = analyzerMessage.CodeNext;
		}

		/// <summary>
		/// Check that ErrorInfo contains enough data to correctly suppress it.
		/// Mandatory fields are: ErrorCode, Message, FileName and CodeCurrent.
		/// Also, errors like "debug information is missing or outdated" should be skipped.
		/// </summary>
		/// <param name="anErrorInfo">Error information object to check.</param>
		public static Boolean IsSuitableErrorInfo(ErrorInfo anErrorInfo)
		{
			// The prefix check ignores case, so codes such as "V001" are also rejected.
			return
				   // Not null
				   anErrorInfo != null
				   // Mandatory ErrorInfo fields
				&& !string.IsNullOrEmpty(anErrorInfo.ErrorCode)
				&& !string.IsNullOrEmpty(anErrorInfo.Message)
				&& !string.IsNullOrEmpty(anErrorInfo.FileName)
				   // Not CodeCurrent == 0
				&& anErrorInfo.CodeCurrent != 0
				   // Not analyzer critical warning
				&& !anErrorInfo.ErrorCode.StartsWith("v00", true, CultureInfo.InvariantCulture);
		}

		/// <summary>Normalizes message replacing all numbers with specified symbol</summary>
		/// <param name="aString">String to normalize</param>
		/// <param name="replacementChar">Specified symbol</param>
		public static String NormalizeMessage(string aString, char replacementChar)
		{
			var appendedString = new System.Text.StringBuilder(aString.Length);

			for(int curPos = 0; curPos < aString.Length; ++curPos)
			{
				if (char.IsDigit(aString[curPos]))
				{
					int curDigitEnd = curPos;
					while(curDigitEnd < aString.Length && char.IsDigit(aString[curDigitEnd]))
						++curDigitEnd;
					// The position moves to the last digit of the run because the loop's increment
					// steps past it.
					curPos = curDigitEnd - 1;
					appendedString.Append(replacementChar);
				}
				else if (char.IsWhiteSpace(aString[curPos]))
				{
					var curCharEnd = curPos;
					while (curCharEnd < aString.Length && char.IsWhiteSpace(aString[curCharEnd]))
						++curCharEnd;
					curPos = curCharEnd - 1;
					appendedString.Append(' ');
				}
				else
					appendedString.Append(aString[curPos]);
			}

			return appendedString.ToString();
		}
	}
}
