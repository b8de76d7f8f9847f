namespace BelraVex.ObmeRix.Suppression
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using CommonTypes;
	using EvbenorReportsLibrary.AnalyzerReport.Enums;
	using BelraVex.ObmeRix.Plog;
	using BelraVex.ObmeRix.UI.DynamicErrorList;

	/// <summary> The suppress and unsuppress of one message that the report window's selection
	/// commands call (DynamicErrorListControl.ProcessSelectedMessages). </summary>
	public abstract partial class EVBENORMessageBase
	{
		/// <summary> Adds the message to (isSuppress) or removes it from each of the suppress files,
		/// and keeps the report's suppress-file cache in step, so that the report window's
		/// UpdateRetiredInPlog shows the new state. The message gets the Base mark when at least
		/// one file changed. Returns the action done (isSuppress). </summary>
		public bool AddOrRemoveRetiredMessageinSuppressFile(ErrorInfo errorInfo, bool isSuppress,
			IEnumerable<string> suppressFilesPaths, out ErrorInfo markedMessage, out bool isOneMessage,
			out bool isSpecialMessage, out bool wasMediumLevel)
		{
			return AddOrRemoveRetiredMessage(errorInfo, isSuppress, false, suppressFilesPaths,
				out markedMessage, out isOneMessage, out isSpecialMessage, out wasMediumLevel);
		}

		/// <summary> The same for the primary suppress files the user chose; with
		/// useOnlyPrimarySuppressFilesPaths the files that are not primary are left as they are. </summary>
		public bool AddOrRemoveRetiredMessageinPrimarySuppressFiles(ErrorInfo errorInfo, bool isSuppress,
			bool useOnlyPrimarySuppressFilesPaths, IEnumerable<string> selectedSuppressFilesPaths,
			out ErrorInfo markedMessage, out bool isOneMessage, out bool isSpecialMessage, out bool wasMediumLevel)
		{
			return AddOrRemoveRetiredMessage(errorInfo, isSuppress, useOnlyPrimarySuppressFilesPaths, selectedSuppressFilesPaths,
				out markedMessage, out isOneMessage, out isSpecialMessage, out wasMediumLevel);
		}

		private bool AddOrRemoveRetiredMessage(ErrorInfo errorInfo, bool isSuppress, bool useOnlyPrimarySuppressFiles,
			IEnumerable<string> suppressFilesPaths, out ErrorInfo markedMessage, out bool isOneMessage,
			out bool isSpecialMessage, out bool wasMediumLevel)
		{
			markedMessage = errorInfo;
			isSpecialMessage = PlogController.IsSpecialDiagnosticWithoutPositions(errorInfo.ErrorCode);
			wasMediumLevel = errorInfo.Level == 2;

			PlogController plog = DynamicErrorListControl.Instance?.Plog;
			var changedPaths = new List<string>();
			foreach (string path in (suppressFilesPaths ?? Enumerable.Empty<string>()).Distinct(EnvironmentUtils.OSDependentPathComparer))
			{
				if (string.IsNullOrWhiteSpace(path))
				{
					continue;
				}

				bool isPrimary = SuppressionUtils.UpdateAndGetIsPrimarySuppressFileInCache(path, this);
				if (useOnlyPrimarySuppressFiles && !isPrimary)
				{
					continue;
				}

				string projectName = GetProjectNameForSuppressFile(path, errorInfo);
				if (isSuppress ? AddMessage(path, errorInfo, projectName, isPrimary) : RemoveMessage(path, errorInfo, projectName))
				{
					changedPaths.Add(path);
				}
			}

			if (plog != null && changedPaths.Count > 0)
			{
				if (isSuppress)
				{
					plog.AddSuppressFilesForErrorInfoToCache(errorInfo, changedPaths.ToArray());
				}
				else
				{
					plog.RemoveSuppressFilesForErrorInfoFromCache(errorInfo, changedPaths.ToArray());
				}
			}

			errorInfo.RetiredPreprocessor = changedPaths.Count > 0 ? RetiredMark.Base : RetiredMark.None;
			isOneMessage = isSuppress && changedPaths.Count > 0;
			return isSuppress;
		}

		/// <summary> A suppress file holds one table, named after its project: that name when the
		/// file has one, else the message's (first) project, else the solution's. </summary>
		private string GetProjectNameForSuppressFile(string suppressPath, ErrorInfo errorInfo)
		{
			string tableName = GetFromCacheOrLoadCorrectExsistsNotEmptyEVBENORMessageTable(suppressPath)?.GetInternalTable().TableName;
			if (!string.IsNullOrEmpty(tableName) && tableName != EVBENORMessageTable.PrimarySuppressFileTemplateMessageTableName)
			{
				return tableName;
			}

			return errorInfo.ProjectNames.FirstOrDefault()
				?? Path.GetFileNameWithoutExtension(ProcessingEngine.PluginInstance?.GetProjectGroupFilename() ?? string.Empty);
		}
	}
}
