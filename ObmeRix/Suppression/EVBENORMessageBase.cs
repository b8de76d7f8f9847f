namespace BelraVex.ObmeRix.Suppression
{
	using System;
	using System.IO;
	using System.Data;
	using System.Linq;
	using System.Xml.Linq;
	using System.Xml.Schema;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Xml;
	using System.Xml.XPath;
	using System.Runtime;
	using CommonTypes;
	using BelraVex.ObmeRix.UI.DynamicErrorList;
	

	/// <summary> A evbenor message base. </summary>
	public abstract partial class EVBENORMessageBase : IDisposable
	{
		#region Constructors

		/// <summary> Opens instance of Message Base. </summary>
		/// <param name="projectIsLoadedInIde"> Function which is triggered on a suppress file change
		/// and returns 'true' if the .suppress file is loaded into the IDE, or 'false' if not.
		/// By default, it is 'null'. </param>
		/// <param name="maxThreadCount"> The number of threads to be used for parallel operations.
		/// By default, it uses 'Environment.ProcessorCount' of threads.
		/// However, you can set it manually. For example, to '1', so there will be no thread. </param>
		/// <param name="tfPath"> The function which returns path to the file (tf.exe). </param>
		public EVBENORMessageBase(Func<string, bool> projectIsLoadedInIde, int maxThreadCount, Func<string> tfPath)
		{
			_tfExePath = tfPath;
			_projectIsLoadedInIde = projectIsLoadedInIde;

			_interProjectCache = new InterProjectMessageCache(this);
			MaxLoadedProjectsInMemoryCount = maxThreadCount;
		}

		/// <summary> Opens instance of Message Base. </summary>
		/// <param name="projectIsLoadedInIde"> Function which is triggered on a suppress file change
		/// and returns 'true' if the .suppress file is loaded into the IDE, or 'false' if not.
		/// By default, it is 'null'. </param>
		/// <param name="tfPath"> The function which returns path to the file (tf.exe). </param>
		public EVBENORMessageBase(Func<string, bool> projectIsLoadedInIde, Func<string> tfPath) 
			: this(projectIsLoadedInIde, 0, tfPath)
		{
		}

		/// <summary> Opens instance of Message Base. </summary>
		/// <param name="maxThreadCount"> The number of threads to be used for parallel operations.
		/// By default, it uses 'Environment.ProcessorCount' of threads.
		/// However, you can set it manually. For example, to '1', so there will be no thread. </param>
		public EVBENORMessageBase(int maxThreadCount)
			: this(null, maxThreadCount, () => string.Empty)
		{
		}

		/// <summary> Opens instance of Message Base. </summary>
		public EVBENORMessageBase()
			: this(0)
		{
		}

		#endregion
		#region Helper Methods

		/// <summary> Resets the interProjectCache </summary>
		public void ResetInterProjectCache()
		{
			lock(_locker)
			{
				_suppressWatchers.Clear();
			}
			_interProjectCache.Clear();
			GC.Collect();
		}

		/// <summary> Indicates whether or not the specified primary suppress file has already
		/// have been added into the cache. </summary>
		/// <param name="suppressPath"> The path to the primary suppress file. </param>
		/// <returns> True if it is already in the cache, false otherwise. </returns>
		public virtual bool ContainsProject(string suppressPath)
		{
			// Paths are normalised first so cache keys match the keys stored by the load and save
			// paths. A path that is not cached still counts when the file exists, is not empty and
			// is not already marked missing or incorrect.
			suppressPath = suppressPath.RestoreToCurrentDirectory();
			lock(_locker)
			{
				return _tablesCache.ContainsKey(suppressPath) || CheckSuppressFileExistsOrIncorrect(suppressPath);
			}
		}

		/// <summary> Indicates whether the specified suppress file is primary by marker in the attached version
		/// of file or file is already in cache </summary>
		/// <param name="suppressPath"> The path to the suppress file. </param>
		/// <returns> True if it is already in the cache, false otherwise. </returns>
		public virtual bool IsPrimarySuppressFile(string suppressPath)
		{
			suppressPath = suppressPath.RestoreToCurrentDirectory();
			lock(_locker)
			{
				if(_tablesCache.ContainsKey(suppressPath))
				{
					return _tablesCache[suppressPath].IsPrimarySuppressFile;
				}

				// Loading here does not put the table in the cache. A file that fails to load gives
				// null, so the comparison with true makes it count as not primary.
				return CheckSuppressFileExistsOrIncorrect(suppressPath) && LoadSuppressMessages(suppressPath)?.IsPrimarySuppressFile == true;
			}
		}

		/// <summary> Indicates whether or not a specified suppressed message exists 
		/// in a specified suppress file for a spefied project. </summary>
		/// <param name="suppressPath"> The path to the suppress file. </param>
		/// <param name="anErrorInfo"> An erroe information. </param>
		/// <param name="projectName"> The name of project which we use for checking error's existence. </param>
		/// <returns> True if it does, false otherwise. </returns>
		/// 
		/// Use this method only to check availability of concrete error in the specified suppress file.
		/// When call this method on big amount of entries, you can get significant slowdown of your application.
		/// Instead use methods sequence for a specified suppress file: GetFromCacheOrLoadCorrectExsistsNotEmptyEVBENORMessageTable + EmptyCommonSuppressTable.GetInternalTable().
		/// Or simply use methods ContainsMessage. 
		public virtual bool ContainsMessageInSuppressFile(string suppressPath, ErrorInfo anErrorInfo, string projectName)
		{
			if(!Validate(anErrorInfo))
			{
				return false;
			}

			EVBENORMessageTable messageTable = GetFromCacheOrLoadCorrectExsistsNotEmptyEVBENORMessageTable(suppressPath);
			if(messageTable == null)
			{
				return false;
			}

			// The caller's ErrorInfo is cloned so that normalising the message and cutting the
			// file name to its last segment never changes the caller's object.
			ErrorInfo clonedErrorInfo = anErrorInfo.Clone();
			clonedErrorInfo.Message = clonedErrorInfo.Message.NormalizeMessageForSuppressFile(ReplaceDigitChar);
			// The "|?|" marker is taken out before Path.GetFileName, so the key matches rows
			// stored with a bare file name.
			clonedErrorInfo.FileName = Path.GetFileName(clonedErrorInfo.FileName.Replace("|?|", string.Empty));
			object[] projectPk = clonedErrorInfo.GetMessagePkValues();
			return messageTable.GetInternalTable(projectName).Rows.Contains(projectPk);
		}

		/// <summary> Replaces the specified message in supress file with a new one. </summary>
		/// <param name="suppressPath"> The path to the suppress file which we want to modify. </param>
		/// <returns> True if message was replaced successfully, false otherwise. </returns>
		public bool SetModifiedSuppressFile(string suppressPath)
		{
			EVBENORMessageTable messageTable = GetFromCacheOrLoadCorrectExsistsNotEmptyEVBENORMessageTable(suppressPath);
			if(messageTable == null)
			{
				return false;
			}

			messageTable.IsModified = true;

			return true;
		}

		/// <summary>
		/// Indicates whether or not a specified suppressed message exists in a specified suppress file 
		/// for a spefied project, with checking via inter-project cache (by default).
		/// </summary>
		/// <param name="suppressPath"> The path to the suppress file. </param>
		/// <param name="anErrorInfo"> An erroe information. </param>
		/// <param name="projectName"> The name of project which we use for checking error's existence. </param>
		/// <param name="disableSyncSuppress"> If true, inter-project syncornization will be disabled for current check. </param>
		/// <returns> True if it does or if it is contained in inter-project cache, false otherwise. </returns>
		public virtual bool ContainsMessage(string suppressPath, ErrorInfo anErrorInfo, string projectName,
			bool disableSyncSuppress)
		{
			if(!Validate(anErrorInfo))
			{
				return false;
			}

			EVBENORMessageTable tbl = GetFromCacheOrLoadCorrectExsistsNotEmptyEVBENORMessageTable(suppressPath);
			// There is nothing to check only when both the per-file table and the inter-project
			// cache are missing or empty. If another project's cache holds the message, the check
			// still goes on without a table.
			if(tbl == null && _interProjectCache.IsEmpty)
			{
				return false;
			}

			ErrorInfo clonedErrorInfo = anErrorInfo.Clone();
			clonedErrorInfo.Message = clonedErrorInfo.Message.NormalizeMessageForSuppressFile(ReplaceDigitChar);
			clonedErrorInfo.FileName = Path.GetFileName(clonedErrorInfo.FileName.Replace("|?|", string.Empty));
						
			object[] projectPk = clonedErrorInfo.GetMessagePkValues();
			bool messageExistsInProject = false;
			if(tbl != null)
			{
				messageExistsInProject = tbl.GetInternalTable(projectName).Rows.Contains(projectPk);
			}

			// The message is unknown both in this project and in every cached project, so it is
			// not suppressed.
			if(!_interProjectCache.Contains(projectPk) && !messageExistsInProject)
			{
				return false;
			}
			
			if(messageExistsInProject)
			{
				return true;
			}
			
			// A message that only the inter-project cache holds is copied into this project's
			// table. A solution suppress file is left unchanged, although the message still counts
			// as suppressed there.
			if(!_interProjectCache.IsSolutionSuppressFile(suppressPath))
			{
				if(disableSyncSuppress)
				{
					return false;
				}

				// When no table exists for this file, an empty one is created and cached as
				// non-primary. The copied row then lives in memory until a save writes it out.
				if(tbl == null)
				{
					DataTable emptyProjectTable = projectName.ManufactureProjectTable(false, null);

					tbl = new EVBENORMessageTable(emptyProjectTable, false);

					lock(_locker)
					{
						AppendTableToCache(tbl, suppressPath);
					}
				}

				DataTable projectTable = tbl.GetInternalTable(projectName);

				DataRow rowToAdd = projectTable.NewRow();
				clonedErrorInfo.FillRecord(rowToAdd);
				// The row is added without checking for an existing key. That is only reached when
				// the project table does not already contain the key, as checked above.
				projectTable.Rows.Add(rowToAdd);
			}
			
			return true;
		}

		/// <summary>
		/// Returns paths to the suppress file loaded in IDE without loading them from the disk.
		/// </summary>
		/// <param name="anErrorInfo"> An erroe information. </param>
		/// <returns> A list of suppress file paths if there is a message in inter-project cache,
		/// otherwise an empty list. </returns>
		public IEnumerable<string> GetSuppressFilesForMessageFromInterProjectCache(ErrorInfo anErrorInfo)
		{
			ErrorInfo clonedErrorInfo = anErrorInfo.Clone();
			clonedErrorInfo.Message = clonedErrorInfo.Message.NormalizeMessageForSuppressFile(ReplaceDigitChar);
			clonedErrorInfo.FileName = Path.GetFileName(clonedErrorInfo.FileName.Replace("|?|", string.Empty));
						
			object[] projectPk = clonedErrorInfo.GetMessagePkValues();

			DataRow interProjectRow = _interProjectCache.Find(projectPk);
			if(interProjectRow == null)
			{
				return Enumerable.Empty<string>();
			}

			string interProjectColumnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Projects);
			// The inter-project row keeps the owning suppress file paths joined by '|'. For
			// example, "a.suppress|b.suppress" gives two paths.
			return ((string)interProjectRow[interProjectColumnName]).Split('|').ToList();
		}

		/// <summary> Adds a specified error message to a specified suppress file. </summary>
		/// <param name="suppressPath"> The path to the suppress file. </param>
		/// <param name="anErrorInfo"> An erroe information. </param>
		/// <param name="projectName"> The name of project. </param>
		/// <param name="markSuppressFileAsPrimary"> the updated primary mark value. </param>
		/// <returns> True if message was added successfully, false otherwise. </returns>
		public virtual bool AddMessage(string suppressPath, ErrorInfo anErrorInfo, string projectName, bool markSuppressFileAsPrimary)
		{
			if(!Validate(anErrorInfo))
			{
				return false;
			}

			// The watcher is switched off so the save that follows does not come back as an
			// outside change and reload the table. This method never switches it on again. That
			// happens when SaveAllProjects turns monitoring on for all watchers.
			TurnOnOffProjectWatcher(suppressPath, false);

			// Exists cached project
			EVBENORMessageTable messageTable = GetFromCacheOrLoadOrCreateCorrectExsistsNotEmptyEVBENORMessageTable(suppressPath, projectName, markSuppressFileAsPrimary);
			if(messageTable == null)
			{
				return false;
			}

			//update message table primary mark due we build project on IDE
			messageTable.UpdatePrimarySuppressFileMark(markSuppressFileAsPrimary);

			ErrorInfo clonedErrorInfo = anErrorInfo.Clone();
			string fileName = clonedErrorInfo.FileName.Replace("|?|", string.Empty);
			// On platforms where '/' is a valid path character, backslashes are turned into '/'
			// first. GetFileName then cuts at either separator, so "dir\\a.cs" becomes "a.cs".
			if(!Path.GetInvalidPathChars().Contains('/'))
			{
				clonedErrorInfo.FileName = Path.GetFileName(fileName.Replace(@"\", "/"));
			}
			else
			{
				clonedErrorInfo.FileName = Path.GetFileName(fileName);
			}

			clonedErrorInfo.Message = clonedErrorInfo.Message.NormalizeMessageForSuppressFile(ReplaceDigitChar);

			object[] projectPk = clonedErrorInfo.GetMessagePkValues();
			DataTable projectTable = messageTable.GetInternalTable(projectName);
			DataRow projectRow = projectTable.Rows.Find(projectPk);
			// Adding is idempotent. A message already present by primary key leaves the table
			// unchanged and still returns true.
			if(projectRow == null)
			{
				projectRow = projectTable.NewRow();
				clonedErrorInfo.FillRecord(projectRow);
				projectTable.Rows.Add(projectRow);
			}

			return true;
		}

		/// <summary> Removes a specified message from a specified suppress file. </summary>
		/// <param name="suppressPath"> The path to the suppress file. </param>
		/// <param name="anErrorInfo"> An erroe information. </param>
		/// <param name="projectName"> The name of project which we use for project messages controlling. </param>
		/// <returns> True if message was removed successfully, false otherwise. </returns>
		public virtual bool RemoveMessage(string suppressPath, ErrorInfo anErrorInfo, string projectName)
		{
			suppressPath = suppressPath.RestoreToCurrentDirectory();

			if(!Validate(anErrorInfo))
			{
				return false;
			}

			TurnOnOffProjectWatcher(suppressPath, false);

			EVBENORMessageTable suppressTable;
			lock(_locker)
			{
				if(!_tablesCache.ContainsKey(suppressPath))
				{
					// A file that is missing or empty holds nothing to remove, so this counts as
					// success.
					if(!PathUtils.TextFileExistsAndNotEmpty(suppressPath))
					{
						return true;
					}

					suppressTable = LoadSuppressMessages(suppressPath);
					if(suppressTable == null)
						return true;
					AppendTableToCache(suppressTable, suppressPath);
				}
				else
				{
					suppressTable = _tablesCache[suppressPath];
				}
			}

			ErrorInfo clonedErrorInfo = anErrorInfo.Clone();
			clonedErrorInfo.FileName = Path.GetFileName(clonedErrorInfo.FileName.Replace("|?|", string.Empty));
			clonedErrorInfo.Message = clonedErrorInfo.Message.NormalizeMessageForSuppressFile(ReplaceDigitChar);

			object[] projectPk = clonedErrorInfo.GetMessagePkValues();
			DataTable projectTable = suppressTable.GetInternalTable(projectName);
			DataRow projectRow = projectTable.Rows.Find(projectPk);
			if(projectRow == null)
			{
				return true;
			}
			projectTable.Rows.Remove(projectRow);

			// Saving every modified table, not just this one, also switches file monitoring back
			// on.
			SaveAllProjects();

			return true;
		}

		/// <summary> Removes not exists entities to a specified suppress file. </summary>
		/// <param name="suppressPath"> The path to the suppress file. </param>
		/// <param name="dtErroors"> Actual analysis data. </param>
		/// <returns> Count removed rth entitys </returns>
		public virtual int RemoveNotExistsMessages(string suppressPath, DataTable dtErroors)
		{
			suppressPath = suppressPath.RestoreToCurrentDirectory();
			TurnOnOffProjectWatcher(suppressPath, false);

			EVBENORMessageTable suppressTable;
			lock(_locker)
			{
				if(!_tablesCache.ContainsKey(suppressPath))
				{
					if(!PathUtils.TextFileExistsAndNotEmpty(suppressPath))
						return 0;

					suppressTable = LoadSuppressMessages(suppressPath);
					if(suppressTable == null)
						return 0;
					AppendTableToCache(suppressTable, suppressPath);
				}
				else
				{
					suppressTable = _tablesCache[suppressPath];
				}
			}

			// Rows are compared as whole item arrays against the primary key of dtErroors. For
			// this to work, dtErroors must have a primary key whose columns match, in order, the
			// suppress table's columns.
			DataTable suppressedTable = suppressTable.GetInternalTable("PrimarySuppressFileTemplateMessageTableName");
			List<DataRow> deleteForRow = new List<DataRow>();
			foreach(DataRow suppressedRow in suppressedTable.Rows.Cast<DataRow>())
			{
				if(!dtErroors.Rows.Contains(suppressedRow.ItemArray))
				{
					deleteForRow.Add(suppressedRow);
				}
			}
			// Rows are deleted after the loop because changing Rows while looping over it would
			// throw.
			foreach(DataRow row in deleteForRow)
			{
				row.Delete();
			}
			// AcceptChanges drops the deleted rows for good but does not set IsModified, so this
			// method alone never causes a save.
			suppressedTable.AcceptChanges();
			TurnOnOffProjectWatcher(suppressPath, true);
			return deleteForRow.Count;
		}

		public virtual List<InternalSuppressMessage> GetUniqueMessages(string suppressPath)
		{
			suppressPath = suppressPath.RestoreToCurrentDirectory();
			EVBENORMessageTable suppressTable;
			List<InternalSuppressMessage> messages = new List<InternalSuppressMessage>();
			lock(_locker)
			{
				if(!_tablesCache.ContainsKey(suppressPath))
				{
					if(!PathUtils.TextFileExistsAndNotEmpty(suppressPath))
						return messages;

					suppressTable = LoadSuppressMessages(suppressPath);
					if(suppressTable == null)
						return messages;
					AppendTableToCache(suppressTable, suppressPath);
					TurnOnOffProjectWatcher(suppressPath, true);
				}
				else
				{
					suppressTable = _tablesCache[suppressPath];
				}
			}


			DataTable suppressedTable = suppressTable.GetInternalTable("PrimarySuppressFileTemplateMessageTableName");
			foreach(DataRow suppressedRow in suppressedTable.Rows)
			{
				InternalSuppressMessage message;
				// A row that cannot be turned into a message is reported and skipped, and the rest
				// are still returned.
				try
				{
					message = new InternalSuppressMessage(suppressedRow);
				}
				catch(Exception exc)
				{
					OnSuppressMessageError(new SuppressMessageErrorEventArgs(exc, suppressPath, true));
					continue;
				}

				messages.Add(message);
			}

			return messages;
		}

		/// <summary> Saves all modified suppress files. </summary>
		/// <returns> Saved suppress files. </returns>
		public virtual IEnumerable<string> SaveAllProjects()
		{
			// Monitoring is switched off for the whole save, so our own writes do not trigger
			// reloads through OnSuppressFileAffected.
			TurnOnOffSuppressFileMonitoring(false);

			List<string> result = new List<string>();
			lock(_locker)
			{
				// ToList takes a snapshot first because a failed save raises OnSuppressMessageError,
				// which removes that path from _tablesCache while the loop is running.
				foreach(var _ in _tablesCache.ToList())
				{
					string savedFilePath = SaveProject(_.Key);

					if(!string.IsNullOrEmpty(savedFilePath))
					{
						result.Add(savedFilePath);
					}
				}

				// Files just written may now exist, so earlier missing or incorrect verdicts are
				// dropped.
				_suppressMissingAndIncorrectCache.Clear();
			}
			TurnOnOffSuppressFileMonitoring(true);

			return result;
		}

		public virtual EVBENORMessageTable GetSuppressFileTable(string suppressPath, string projectName, bool markSuppressFileAsPrimary)
		{
			EVBENORMessageTable retrievedTable = null;
			try
			{
				TurnOnOffProjectWatcher(suppressPath, false);
				retrievedTable = GetFromCacheOrLoadOrCreateCorrectExsistsNotEmptyEVBENORMessageTable(suppressPath, projectName, markSuppressFileAsPrimary);
			}
			finally
			{
				TurnOnOffProjectWatcher(suppressPath, true);
			}

			return retrievedTable;
		}

		/// <summary>
		/// Removes project from cache and deletes suppress file associated with it from disk.
		/// </summary>
		/// <param name="suppressPath">
		/// Path to suppress file.
		/// </param>
		/// <returns>
		/// True if project has been removed, false otherwise.
		/// </returns>
		public virtual bool RemoveProject(string suppressPath)
		{
			bool result;

			// The loop runs again only when an access error is retried through the interactive
			// callback. Every other way out breaks.
			while(true)
			{
				try
				{
					suppressPath = suppressPath.RestoreToCurrentDirectory();

					result = false;

					lock(_locker)
					{
						if(_tablesCache.ContainsKey(suppressPath))
						{
							_tablesCache.Remove(suppressPath);

							result = true;
						}
					}

					// The file is deleted even when it was not cached, and either deletion counts
					// as removed.
					if(DeleteIfExistsSuppressFile(suppressPath))
					{
						result = true;
					}

					_interProjectCache.Invalidate(suppressPath);
				}
				catch(UnauthorizedAccessException exc)
				{
					var args = new SuppressMessageErrorEventArgs(exc, suppressPath);
					if(RequestRetryOnSuppressionMessageError(args))
					{
						continue;
					}

					OnSuppressMessageError(args);
					result = false;
					break;
				}
				catch(Exception exc)
				{
					OnSuppressMessageError(new SuppressMessageErrorEventArgs(exc, suppressPath));

					result = false;
				}

				break;
			}

			return result;
		}

		public virtual void RefreshInterProjectCache(IEnumerable<string> tablePaths, IEnumerable<string> solutionSuppressPaths)
		{
			// The cache is refreshed before watchers are added, so a change event arriving during
			// the refresh does not find a watcher and start a reload.
			_interProjectCache.Refresh(tablePaths, solutionSuppressPaths);

			foreach(string path in tablePaths)
			{
				AddSuppressFileMonitoring(path);
			}
		}
		
		#endregion

		#region Properties

		/// <summary>
		/// This character replaces digits when messages are normalised, so messages that differ
		/// only in numbers share one key.
		/// </summary>
		public const char ReplaceDigitChar = '_';
		private readonly IDictionary<string, EVBENORMessageTable> _tablesCache = new Dictionary<string, EVBENORMessageTable>(EnvironmentUtils.OSDependentPathComparer);
		private readonly HashSet<string> _suppressMissingAndIncorrectCache = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);

		private readonly Func<string, bool> _projectIsLoadedInIde;
		private readonly Dictionary<string, FileSystemWatcher> _suppressWatchers = new Dictionary<string, FileSystemWatcher>(EnvironmentUtils.OSDependentPathComparer);
		private readonly InterProjectMessageCache _interProjectCache;
		/// <summary>
		/// This is the lowest number of tables kept in memory before AppendTableToCache saves and
		/// flushes everything.
		/// </summary>
		private const int MinLoadedProjectsInMemoryCount = 10;
		private int _maxLoadedProjectsInMemoryCount;

		private readonly Func<string> _tfExePath;

		private readonly object _locker = new object();

		private bool disposed;
		
		/// <summary>
		/// The number of threads to be used for parallel operations. By default, it uses 
		/// 'Environment.ProcessorCount' of threads. However, you can set it manually. For 
		/// example, to '1', so there will be no thread.
		/// </summary>
		public int MaxLoadedProjectsInMemoryCount
		{
			get { return _maxLoadedProjectsInMemoryCount; }
			// The assigned value is ignored, and the limit is always
			// MinLoadedProjectsInMemoryCount, that is 10, whatever maxThreadCount the constructors
			// pass.
			set { _maxLoadedProjectsInMemoryCount = MinLoadedProjectsInMemoryCount; }
		}
		
		public event EventHandler<ExistsSuppressFileDeletedEventArgs> ExistsSuppressFileDeleted;

		public event EventHandler<ModifiedSuppressFileSavedEventArgs> ModifiedSuppressFileSaved;

		private EventHandler<SuppressMessageErrorEventArgs> _suppressMessageError;

		/// <summary>
		/// Occurs when object detects errors while performing other operations.
		/// </summary>
		public virtual event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError
		{
			add
			{
				_suppressMessageError += value;
				// Handlers are also added to the inter-project cache, so its errors reach the same
				// subscribers.
				_interProjectCache.SuppressMessageError += value;
			}
			remove
			{
				_suppressMessageError -= value;
				_interProjectCache.SuppressMessageError -= value;
			}
		}

		private SuppressErrorCallbackHandler _suppressMessageErrorCallback;

		/// <summary>
		/// Occurs when object needs to resolve suppression error using interactive mode.
		/// </summary>
		public virtual event SuppressErrorCallbackHandler SuppressMessageErrorCallback
		{
			add
			{
				// Only one retry handler is allowed, because its bool result decides whether an
				// access error is retried.
				if(_suppressMessageErrorCallback != null
					&& _suppressMessageErrorCallback.GetInvocationList().Length > 0)
				{
					throw new MessageBaseException(Resources.RetiredBaseMoreThanOneHandler);
				}
				_suppressMessageErrorCallback += value;
			}
			remove
			{
				_suppressMessageErrorCallback -= value;
			}
		}

		public event EventHandler<EventArgs> ClearSuppressCache;
		
		#endregion

		#region Inner Methods

		private EVBENORMessageTable GetFromCacheOrLoadCorrectExsistsNotEmptyEVBENORMessageTable(string suppressPath)
		{
			suppressPath = suppressPath.RestoreToCurrentDirectory();
			lock(_locker)
			{
				if(_tablesCache.ContainsKey(suppressPath))
				{
					return _tablesCache[suppressPath];
				}

				EVBENORMessageTable retrievedTable = null;

				// This returns false and adds the path to the missing or incorrect cache, so a missing
				// file is probed on disk only once until a save clears that cache.
				if(CheckSuppressFileExistsOrIncorrect(suppressPath))
				{
					try
					{
						TurnOnOffProjectWatcher(suppressPath, false);
						retrievedTable = LoadSuppressMessages(suppressPath);
						if(retrievedTable != null)
						{
							AppendTableToCache(retrievedTable, suppressPath);
						}
					}
					finally
					{
						TurnOnOffProjectWatcher(suppressPath, true);
					}
				}
				return retrievedTable;
			}
		}

		private EVBENORMessageTable GetFromCacheOrLoadOrCreateCorrectExsistsNotEmptyEVBENORMessageTable(string suppressPath, string projectName, bool markSuppressFileAsPrimary)
		{
			string fullFilePath = suppressPath.RestoreToCurrentDirectory();
			EVBENORMessageTable suppressTable;

			lock(_locker)
			{
				if(_tablesCache.ContainsKey(fullFilePath))
				{
					suppressTable = _tablesCache[fullFilePath];
				}
				else
				{
					// A missing or empty file gets a fresh in-memory table, so a first AddMessage can
					// create the file on save. A file that exists but fails to load returns null and
					// is not cached.
					if(PathUtils.TextFileExistsAndNotEmpty(fullFilePath))
					{
						suppressTable = LoadSuppressMessages(fullFilePath);
					}
					else
					{
						DataTable emptyProjectTable = projectName.ManufactureProjectTable(false, null);

						suppressTable = new EVBENORMessageTable(emptyProjectTable, markSuppressFileAsPrimary);
					}

					if(suppressTable == null) 
						return null;

					AppendTableToCache(suppressTable, fullFilePath);
				}
			}
			return suppressTable;
		}
		
		private bool DeleteIfExistsSuppressFile(string suppressProjectPath)
		{
			if(File.Exists(suppressProjectPath))
			{
				File.Delete(suppressProjectPath);

				OnExistsSuppressFileDeleted(suppressProjectPath);

				return true;
			}

			return false;
		}
		
		private void OnModifiedSuppressFileSaved(string suppressProjectPath)
		{
			var eventHandler = ModifiedSuppressFileSaved;
			if(eventHandler != null)
			{
				eventHandler(this, new ModifiedSuppressFileSavedEventArgs(suppressProjectPath));
			}
		}

		private void OnExistsSuppressFileDeleted(string suppressProjectPath)
		{
			var eventHandler = ExistsSuppressFileDeleted;
			if(eventHandler != null)
			{
				eventHandler(this, new ExistsSuppressFileDeletedEventArgs(suppressProjectPath));
			}
		}


		private static bool Validate(ErrorInfo anErrorInfo)
		{
			return anErrorInfo.IsSuitableErrorInfo();
		}

		private string SaveProject(string suppressPath)
		{
			if(_tablesCache.ContainsKey(suppressPath))
			{
				EVBENORMessageTable masterTable = _tablesCache[suppressPath];
				// A table that has not been modified is not written, but its path is still
				// returned as saved.
				if(masterTable.IsModified)
				{
					if(!SaveSuppressMessages(masterTable, suppressPath))
					{
						return string.Empty;
					}

					// The inter-project entries for this file are invalidated, then rebuilt from
					// the file just written.
					_interProjectCache.Invalidate(suppressPath);
					_interProjectCache.Refresh(suppressPath);
				}

				return suppressPath;
			}

			return string.Empty;
		}

		/// <summary>
		/// Use to remove Write lock on remote .suppress file
		/// </summary>
		private void ResetCaches()
		{
			_tablesCache.Clear();
			_suppressMissingAndIncorrectCache.Clear();
			// Watchers are only disabled, not removed, and they stay in _suppressWatchers.
			TurnOnOffSuppressFileMonitoring(false);

			OnClearSuppressCache(EventArgs.Empty);
		}

		public EVBENORMessageTable LoadSuppressMessages(string suppressFilePath) => SuppressFileLoader.LoadSuppressMessages(this, suppressFilePath);

		private void AddSuppressFileMonitoring(string suppressProjectPath)
		{
			// Only files that exist get a watcher. CheckSuppressFileExistsOrIncorrect calls this
			// for files known to be missing, in which case nothing happens.
			if(!File.Exists(suppressProjectPath))
			{
				return;
			}

			string directoryPath = Path.GetDirectoryName(suppressProjectPath);
			if(!string.IsNullOrEmpty(suppressProjectPath) && 
				!string.IsNullOrEmpty(directoryPath) &&
				!_suppressWatchers.ContainsKey(suppressProjectPath))
			{
				FileSystemWatcher watcher = new FileSystemWatcher(directoryPath, Path.GetFileName(suppressProjectPath));

				// LastWrite is not in the filter, so a rewrite is mainly noticed through a change
				// in size.
				watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.CreationTime;

				// New watchers start switched off. TurnOnOffProjectWatcher or
				// TurnOnOffSuppressFileMonitoring switches them on.
				watcher.EnableRaisingEvents = false;
				watcher.InternalBufferSize = 16384;
				watcher.IncludeSubdirectories = false;
				watcher.Created += OnSuppressFileAffected;
				watcher.Renamed += OnSuppressFileAffected;
				watcher.Changed += OnSuppressFileAffected;
				watcher.Deleted += OnSuppressFileAffected;
				watcher.Error += OnSuppressWatcherError;

				lock(_locker)
				{
					_suppressWatchers.Add(suppressProjectPath, watcher);
				}
			}
		}

		private void OnSuppressWatcherError(object sender, ErrorEventArgs e)
		{
			Exception exc = e.GetException();
			// A buffer overflow only means some events were lost, and it is ignored rather than
			// reported.
			if(exc != null && exc.GetType() == typeof(InternalBufferOverflowException))
			{
				return;
			}
			OnSuppressMessageError(new SuppressMessageErrorEventArgs(exc, string.Empty));
		}
		
		protected virtual void OnSuppressFileAffected(object sender, FileSystemEventArgs fileSystemEventArgs)
		{
			// Without the callback from the host, outside edits are never handled.
			if(_projectIsLoadedInIde == null)
				return;

			var watcher = sender as FileSystemWatcher;
			// Events already queued may arrive after the watcher was switched off around our own
			// write, and they are dropped here.
			if(watcher != null && !watcher.EnableRaisingEvents)
			{
				return;
			}

			string affectedFilePath = string.Empty;

			try
			{
				var renamedArgs = fileSystemEventArgs as RenamedEventArgs;
				if(renamedArgs != null)
				{
					string oldFullPath = renamedArgs.OldFullPath;
					string fullPath = renamedArgs.FullPath;

					// For a rename, the old path is used when the IDE has it loaded, otherwise the
					// new path. When neither is loaded, the event is ignored.
					if(_projectIsLoadedInIde(oldFullPath))
					{
						affectedFilePath = oldFullPath;
					}
					else if(_projectIsLoadedInIde(fullPath))
					{
						affectedFilePath = fullPath;
					}
					else
					{
						return;
					}
				}
				else
				{
					affectedFilePath = fileSystemEventArgs.FullPath;
				}

				lock(_locker)
				{
					if(_suppressWatchers.ContainsKey(affectedFilePath))
					{
						_interProjectCache.Invalidate(affectedFilePath);

						// Only files that are cached are reloaded. The table is removed first, so a
						// file that is now empty or broken stays out of the cache.
						if(_tablesCache.ContainsKey(affectedFilePath))
						{
							_tablesCache.Remove(affectedFilePath);

							if(PathUtils.TextFileExistsAndNotEmpty(affectedFilePath))
							{
								_suppressMissingAndIncorrectCache.Remove(affectedFilePath);

								EVBENORMessageTable suppressTable = LoadSuppressMessages(affectedFilePath);
								if (suppressTable != null)
								{
									// The table is added directly instead of through
									// AppendTableToCache, which skips the size limit and the duplicate
									// check and does not add a watcher.
									_tablesCache.Add(affectedFilePath, suppressTable);
									_interProjectCache.Refresh(affectedFilePath);
								}
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
				OnSuppressMessageError(new SuppressMessageErrorEventArgs(exc, string.Empty));
			}
		}

		private void SaveSuppressMessagesToFile(DataSet projectDataSet, string suppressProjectPath, EVBENORMessageTable suppressEvbenorMessageTable)
		{
			if(suppressProjectPath.EndsWith(".suppress.json", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					JsonSuppressFile.WriteSuppressJSONFile(suppressProjectPath, projectDataSet);
				}
				catch(ArgumentException exc)
				{
					var info = new ErrorInfo
					{
						FileName = suppressProjectPath,
						Message = exc.Message,
						Level = 0
					};
					DynamicErrorListControl.Instance.AppendErrorToErrorList(info);
				}
			}
			else
			{
				projectDataSet.WriteXml(suppressProjectPath, XmlWriteMode.WriteSchema);
			}

			// This runs before the caller clears IsModified, so the event fires only for tables
			// that really changed.
			if(suppressEvbenorMessageTable.IsModified)
			{
				OnModifiedSuppressFileSaved(suppressProjectPath);
			}
		}

		internal bool SaveSuppressMessages(EVBENORMessageTable suppressEvbenorMessageTable, string suppressProjectPath)
		{
			while(true)
			{
				try
				{
					// The file is checked out through tf.exe first, so it can be written under
					// version control. A message back is reported, but the save goes on.
					string message = TeamFoundationWorker.Checkout(_tfExePath(), suppressProjectPath);
					if(!string.IsNullOrWhiteSpace(message))
					{
						OnSuppressMessageError(
							new SuppressMessageErrorEventArgs(new ConstraintException(message), string.Empty, false));
					}

					var projectDataSet = new DataSet();
					// The version table is added first, so on load Tables[0] is the version info
					// and the last table holds the messages.
					SuppressFileAdditionalInfoHelper.AddSuppressVersionAndPrimaryMark(projectDataSet, suppressProjectPath, suppressEvbenorMessageTable.IsPrimarySuppressFile);

					DataTable templateTable = suppressEvbenorMessageTable.GetInternalTable("PrimarySuppressFileTemplateMessageTableName");
					if(!SuppressionUtils.GetDisableSuppressFileSorting())
					{
						DataView tableDataView = templateTable.DefaultView;
						// Sorting keeps the saved file in a stable order, so the same set of
						// messages always gives the same file.
						tableDataView.Sort = "FileName ASC, ErrorCode ASC, CodeCurrent ASC, Message ASC";
						DataTable emptyPrj_table = tableDataView.ToTable();
						// A null Locale makes the copy use the current culture, as it was before
						// the workaround.
						emptyPrj_table.Locale = null; // Workaround https://connect.microsoft.com/VisualStudio/feedback/details/650550/datatable-with-selected-culture-created-by-createtable-method-serialize-incorectly
						// ToTable drops the primary key, which loading needs (Rows.Contains throws
						// MissingPrimaryKeyException without it), so it is set again.
						emptyPrj_table.ManufactureProjectPrimaryKey();
						projectDataSet.Tables.Add(emptyPrj_table);
					}
					else
					{
						projectDataSet.Tables.Add(templateTable.Copy());
					}
					SaveSuppressMessagesToFile(projectDataSet, suppressProjectPath, suppressEvbenorMessageTable);

					AddSuppressFileMonitoring(suppressProjectPath);

					suppressEvbenorMessageTable.IsModified = false;
				}
				catch(UnauthorizedAccessException exc)
				{
					var args = new SuppressMessageErrorEventArgs(exc, suppressProjectPath);
					if(RequestRetryOnSuppressionMessageError(args))
					{
						continue;
					}

					OnSuppressMessageError(args);

					return false;
				}
				catch(Exception exc)
				{
					OnSuppressMessageError(new SuppressMessageErrorEventArgs(exc, suppressProjectPath));

					return false;
				}

				break;
			}

			return true;
		}

		private void AppendTableToCache(EVBENORMessageTable projectTable, string suppressProjectPath)
		{
			// When the limit is reached, everything is saved and the whole cache is flushed before
			// the new table is added. Tables held by callers then become separate from the cache.
			if(_tablesCache.Count >= MaxLoadedProjectsInMemoryCount)
			{
				SaveAllProjects();
				ResetCaches();
				// The large object heap is compacted on the next collection, because big DataSets
				// end up there.
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
				GC.Collect();
			}

			if(_tablesCache.ContainsKey(suppressProjectPath))
			{
				// Adding the same path twice is a programming error, since callers check
				// _tablesCache first.
				throw new InvalidOperationException(string.Format(Resources.TableAlreadyInCache, suppressProjectPath, suppressProjectPath));
			}
			
			AddSuppressFileMonitoring(suppressProjectPath);
			_tablesCache.Add(suppressProjectPath, projectTable);
		}
		
		private void TurnOnOffSuppressFileMonitoring(bool turnOn)
		{
			foreach(var _ in _suppressWatchers)
			{
				FileSystemWatcher watcher = _.Value;
				// Turning on a watcher whose file is gone would fail, so those are skipped.
				if(watcher != null && File.Exists($@"{watcher.Path}{Path.DirectorySeparatorChar}{watcher.Filter}"))
				{
					watcher.EnableRaisingEvents = turnOn;
				}
			}
		}

		private void OnSuppressMessageError(SuppressMessageErrorEventArgs suppressMessageErrorEventArgs)
		{
			if(!string.IsNullOrWhiteSpace(suppressMessageErrorEventArgs.SuppressFile))
			{
				lock(_locker)
				{
					if(_tablesCache.ContainsKey(suppressMessageErrorEventArgs.SuppressFile))
					{
						// A file that failed is removed from the cache and the inter-project cache, so
						// the next access reads it from disk again.
						_tablesCache.Remove(suppressMessageErrorEventArgs.SuppressFile);
					}
				}
				_interProjectCache.Invalidate(suppressMessageErrorEventArgs.SuppressFile);
			}

			_suppressMessageError?.Invoke(this, suppressMessageErrorEventArgs);
		}

		private bool RequestRetryOnSuppressionMessageError(SuppressMessageErrorEventArgs args)
		{
			var handler = _suppressMessageErrorCallback;
			// Without a handler the answer is no retry, and the caller reports the error instead.
			return handler != null && handler(this, args);
		}

		private void OnClearSuppressCache(EventArgs e)
		{
			var handler = ClearSuppressCache;
			if(handler != null)
			{
				handler(this, e);
			}
		}

		private void TurnOnOffProjectWatcher(string suppressPath, bool turnOn)
		{
			if(_suppressWatchers.ContainsKey(suppressPath))
			{
				FileSystemWatcher watcher = _suppressWatchers[suppressPath];
				if(watcher != null)
				{
					watcher.EnableRaisingEvents = turnOn;
				}
			}
		}

		private bool CheckSuppressFileExistsOrIncorrect(string suppressProjectPath)
		{
			// This returns true only for a file that exists and is not empty, so it is an
			// existence check despite its name. Known missing or incorrect paths return false
			// without touching the disk.
			if(_suppressMissingAndIncorrectCache.Contains(suppressProjectPath))
			{
				return false;
			}
			if(PathUtils.TextFileExistsAndNotEmpty(suppressProjectPath))
			{
				return true;
			}

			_suppressMissingAndIncorrectCache.Add(suppressProjectPath);
			AddSuppressFileMonitoring(suppressProjectPath);
			TurnOnOffProjectWatcher(suppressProjectPath, true);

			return false;
		}

		private void Dispose(bool disposing)
		{
			lock(_locker)
			{
				if(disposed)
				{
					return;
				}

				if(disposing)
				{
					_interProjectCache.Dispose();
				}

				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		public abstract partial class SuppressFileLoader
		{
			public static EVBENORMessageTable LoadSuppressMessages(EVBENORMessageBase evbenorMessageBase, string suppressFilePath) =>
				GetSuppressFileLoader(suppressFilePath, evbenorMessageBase).LoadSuppressMessagesInternal(suppressFilePath);

			private static SuppressFileLoader GetSuppressFileLoader(string suppressFilePath, EVBENORMessageBase evbenorMessageBase)
			{
				// This match is case-sensitive, while the save path matches ".suppress.json"
				// case-insensitively.
				if (suppressFilePath.EndsWith(".suppress.json"))
				{
					return new JsonSuppressFileLoader(evbenorMessageBase);
				}
				return new XmlSuppressFileLoader(evbenorMessageBase);
			}

			protected EVBENORMessageBase EvbenorMessageBase { get; }

			protected int SuppressFileCurrentVersion { get; }
			
			protected SuppressFileLoader(EVBENORMessageBase evbenorMessageBase, int suppressFileCurrentVersion)
			{
				EvbenorMessageBase = evbenorMessageBase;
				SuppressFileCurrentVersion = suppressFileCurrentVersion;
			}
			
			private void OnSuppressMessageError(Exception suppressMessageError, string suppressFile, bool needAddSuppressFilePathToMissingAndIncorrectCache = true, bool uniqueError = false)
			{
				EvbenorMessageBase.OnSuppressMessageError(new SuppressMessageErrorEventArgs(suppressMessageError, suppressFile, uniqueError));
				if(needAddSuppressFilePathToMissingAndIncorrectCache)
				{
					lock(EvbenorMessageBase._locker)
					{
						EvbenorMessageBase._suppressMissingAndIncorrectCache.Add(suppressFile);
					}
				}
			}
			
			private EVBENORMessageTable LoadSuppressMessagesInternal(string suppressFilePath)
			{
				var sourceDataSet = TryReadSuppressFile(suppressFilePath, out var exc);
				if(exc != null)
				{
					// XML parse and schema errors are already in the error list, so they just give
					// null, and the path is not marked incorrect.
					if(!(exc is XmlSchemaException || exc is XmlException))
					{
						OnSuppressMessageError(exc, suppressFilePath, true, true);
					}

					return null;
				}

				int? validSprVersion = null;

				string resultMessage = string.Empty;
				DataTable retrievedAddInformationTable = null;
				switch(sourceDataSet.Tables.Count)
				{
				// One table means a file without version info, which counts as version 0. Two
				// tables means version info followed by the messages.
				case 1:
					validSprVersion = (int?) 0;
					break;
				case 2:
					retrievedAddInformationTable = sourceDataSet.Tables[0];
					int tableRowsCount = retrievedAddInformationTable.Rows.Count;
					if(tableRowsCount == 1)
					{
						var validSprVersionValue = retrievedAddInformationTable.Rows[0][SuppressFileAdditionalInfoHelper.VersionColumnName];
						if(IsValidSuppressFileVersion(validSprVersionValue))
						{
							// The unboxing cast works only because IsValidSuppressFileVersion has
							// already cast the value to int. A value of another type throws there.
							validSprVersion = (int?) validSprVersionValue;
						}
						else
						{
							resultMessage = Resources.VersionIncompatible;
						}
					}
					else if(tableRowsCount < 1)
					{
						resultMessage = Resources.NoVersion;
					}
					else
					{
						resultMessage = Resources.MultipleVersions;
					}

					break;
				default:
					throw new MessageBaseException(string.Format(Resources.IncorrectFormat, suppressFilePath));
				}

				if(!string.IsNullOrWhiteSpace(resultMessage))
				{
					var exception = new MismatchVersionException(resultMessage, SuppressFileCurrentVersion, validSprVersion, Path.GetFileNameWithoutExtension(suppressFilePath));
					OnSuppressMessageError(exception, suppressFilePath);
					return null;
				}

				int suppressTableId = sourceDataSet.Tables.Count - 1;
				try
				{
					// This probe throws MissingPrimaryKeyException when the message table has no
					// key, before any copy is made. The six values give the expected key shape.
					sourceDataSet.Tables[suppressTableId].Rows.Contains(
						new object[]
						{ string.Empty, string.Empty, string.Empty, 0, 0, 0 });
					return
						CreateAndUpgradeSuppressTable(validSprVersion.Value, sourceDataSet.Tables[suppressTableId].Copy(),
							SuppressFileAdditionalInfoHelper.GetIsPrimarySuppressFileValue(retrievedAddInformationTable?.Rows[0]));
				}
				catch(MissingPrimaryKeyException mpExc)
				{
					var info = new ErrorInfo
					{
						FileName = suppressFilePath,
						Message = mpExc.Message,
						Level = 0
					};
					DynamicErrorListControl.Instance.AppendErrorToErrorList(info);
					return null;
				}
				catch(Exception exc2)
				{
					// Other errors here do not mark the path as incorrect, so a later call tries
					// loading again.
					OnSuppressMessageError(exc2, suppressFilePath, false);
					return null;
				}
			}

			private EVBENORMessageTable CreateAndUpgradeSuppressTable(int validSprVersion, DataTable messageTable, bool isPrimarySuppressFile) =>
				UpgradeSuppressTable(validSprVersion, new EVBENORMessageTable(messageTable, isPrimarySuppressFile));
			
			private bool IsValidSuppressFileVersion(object suppressFileVersion) => 
				suppressFileVersion != null && suppressFileVersion != DBNull.Value && IsValidSuppressFileVersion((int) suppressFileVersion);

			protected abstract EVBENORMessageTable UpgradeSuppressTable(int validSprVersion, EVBENORMessageTable messageTable);

			protected abstract DataSet ReadSuppressFile(string suppressProjectPath);
			
			protected abstract bool IsValidSuppressFileVersion(int suppressFileVersion);

			private class XmlSuppressFileLoader : SuppressFileLoader
			{
				internal XmlSuppressFileLoader(EVBENORMessageBase evbenorMessageBase) : base(evbenorMessageBase, SuppressFileAdditionalInfoHelper.XMLCurrentVersion)
				{
				}
				
				/// <summary>
				/// XML accepts every version up to the current one, 3, and older ones are upgraded.
				/// JSON below accepts only versions at or above its own, 2.
				/// </summary>
				protected override bool IsValidSuppressFileVersion(int suppressFileVersion) => suppressFileVersion <= SuppressFileCurrentVersion;

			
				protected override DataSet ReadSuppressFile(string suppressFilePath)
				{
					var retrievedDataSet = new DataSet();

					XDocument xDocument;
					try
					{
						xDocument = XDocument.Load(suppressFilePath, LoadOptions.SetLineInfo);
					}
					catch(XmlException exc)
					{
						var info = new ErrorInfo
						{
							FileName = suppressFilePath,
							LineNumber = exc.LineNumber,
							Message = exc.Message,
							Level = 0
						};
						DynamicErrorListControl.Instance.AppendErrorToErrorList(info);
						// The error was already shown, so a bare XmlException is rethrown for
						// LoadSuppressMessagesInternal to filter out.
						throw new XmlException(string.Empty, exc, exc.LineNumber, exc.LinePosition);
					}

					XmlNamespaceManager xmlNsMan = new XmlNamespaceManager(new NameTable());
					xmlNsMan.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");

					// The schema inside the file drives both validation and the DataSet columns.
					// It is removed before reading, so it does not turn into data.
					var xmlSchemaElement = xDocument.XPathSelectElement("/NewDataSet/xs:schema", xmlNsMan);
					string xmlSchemaText = xmlSchemaElement.ToString();
					var xmlSchemaSet = new XmlSchemaSet();
					xmlSchemaSet.Add(XmlSchema.Read(new StringReader(xmlSchemaText), null));
					retrievedDataSet.ReadXmlSchema(new StringReader(xmlSchemaText));
					xmlSchemaElement.Remove();

					xDocument.Validate(xmlSchemaSet,
						(oXml, veh) =>
						{
							var exc = veh.Exception;
							var oXmlLine = (IXmlLineInfo) oXml;
							var info = new ErrorInfo
							{
								FileName = suppressFilePath,
								LineNumber = oXmlLine.LineNumber,
								Message = veh.Message,
								Level = 0
							};
							DynamicErrorListControl.Instance.AppendErrorToErrorList(info);

							// Throwing ends validation at the first error, which is then already
							// in the error list.
							throw new XmlSchemaValidationException(veh.Message, exc, oXmlLine.LineNumber, oXmlLine.LinePosition);
						});

					using(var reader = xDocument.CreateReader())
					{
						// The schema comes from ReadXmlSchema above, so reading ignores any inline
						// one.
						retrievedDataSet.ReadXml(reader, XmlReadMode.IgnoreSchema);
					}

					return retrievedDataSet;
				}

				protected override EVBENORMessageTable UpgradeSuppressTable(int validSprVersion, EVBENORMessageTable retrievedTable)
				{
					DataTable table = retrievedTable?.GetInternalTable("PrimarySuppressFileTemplateMessageTableName");

					if(table == null || table.Rows.Count == 0)
						return retrievedTable;

					// Files of version 1 or older kept full paths. They are cut to file names, and
					// a row whose short key already exists is dropped as a duplicate. For example,
					// "c:\\p\\a.cs" becomes "a.cs".
					if(validSprVersion <= 1)
					{
						retrievedTable.IsModified = true;

						var columnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName);
						// The loop goes backwards, so RemoveAt does not shift rows that are still
						// to be visited.
						for(int i = table.Rows.Count - 1; i >= 0; i--)
						{
							var currentRow = table.Rows[i];
							var path = currentRow[columnName] as string;

							var fileName = Path.GetFileName(path); // support old version
							if(!fileName.Equals(path, EnvironmentUtils.OSDependentPathComparisonOption))
							{
								var key = currentRow.GetMessagePkValues();
								key[0] = fileName;

								if(table.Rows.Contains(key))
								{
									table.Rows.RemoveAt(i);
								}
								else
								{
									currentRow[columnName] = fileName;
								}
							}
						}
					}

					return retrievedTable;
				}
			}

			private class JsonSuppressFileLoader : SuppressFileLoader
			{
				internal JsonSuppressFileLoader(EVBENORMessageBase evbenorMessageBase) : base(evbenorMessageBase, SuppressFileAdditionalInfoHelper.JSONCurrentVersion)
				{
				}

				protected override bool IsValidSuppressFileVersion(int suppressFileVersion) => suppressFileVersion >= SuppressFileCurrentVersion;

				protected override DataSet ReadSuppressFile(string suppressProjectPath) => JsonSuppressFile.ReadSuppressJSONFile(suppressProjectPath);

				protected override EVBENORMessageTable UpgradeSuppressTable(int validSprVersion, EVBENORMessageTable retrievedTable) => retrievedTable;
			}
		}
		
		internal static class SuppressFileAdditionalInfoHelper
		{
			internal const string AdditionalTableName = "SuppressVersion";
			public const string VersionColumnName = "CurrentVersion";
			public const string PrimaryColumnName = "IsPrimary";
			public const int XMLCurrentVersion = 3;
			public const int JSONCurrentVersion = 2;

			internal static void AddSuppressVersionAndPrimaryMark(DataSet projectSet, string suppressProjectPath, bool isPrimarySuppressFile)
			{
				var versionTable = new DataTable(AdditionalTableName);
				versionTable.Columns.Add(new DataColumn(VersionColumnName, typeof(int)));
				versionTable.Columns.Add(new DataColumn(PrimaryColumnName, typeof(bool)));

				DataRow mySuppresVersionRow = versionTable.NewRow();

				if(suppressProjectPath.EndsWith(".suppress.json", StringComparison.OrdinalIgnoreCase))
				{
					mySuppresVersionRow[VersionColumnName] = JSONCurrentVersion;
				}
				else
				{
					mySuppresVersionRow[VersionColumnName] = XMLCurrentVersion;
				}

				mySuppresVersionRow[PrimaryColumnName] = isPrimarySuppressFile;

				versionTable.Rows.Add(mySuppresVersionRow);

				projectSet.Tables.Add(versionTable);
			}

			public static bool GetIsPrimarySuppressFileValue(DataRow versionTableRow)
			{

				// Files without the IsPrimary column, or with no version table at all, count as
				// not primary.
				if(versionTableRow?.Table.Columns.Contains(PrimaryColumnName) != true)
				{
					return false;
				}

				object retrievedValue = versionTableRow[PrimaryColumnName];
				bool value = false;
				bool isValueNotNull = retrievedValue != null && retrievedValue != DBNull.Value;
				bool isValueBoolean = false;

				if(isValueNotNull)
				{
					isValueBoolean = retrievedValue is bool;
					if(isValueBoolean)
					{
						value = (bool) retrievedValue;
					}
				}

				// The result is true only for a stored boolean true. DBNull or values of any other
				// type give false.
				return isValueNotNull & isValueBoolean & value;
			}
		}
	}
}
