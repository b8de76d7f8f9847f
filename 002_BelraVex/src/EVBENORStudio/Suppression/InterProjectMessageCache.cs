/*
 * Keeps one merged table of suppressed messages gathered from many project suppress files, so a
 * single lookup by message key answers for all of them. Each row's Projects column holds the
 * '|'-joined paths of the files that contain that message. A per-path status records whether a
 * file's rows are current: Invalidate strips a path out of the table and marks it out of date, and
 * Refresh reloads only unknown or out-of-date paths through the message base manager. Paths
 * registered as solution suppress files are skipped by both. A load failure is raised as
 * SuppressMessageError after invalidating the file named in the event data, if any.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
  internal sealed class InterProjectMessageCache : IDisposable
  {
    #region fields

    private DataTable _messageBase = MessageBaseExtensions.ManufactureProjectTable("MessageBase", true, EnvironmentUtils.IsUnix);

    private readonly EVBENORMessageBase _messageBaseManager;

    /// <summary>
    /// Keyed by suppress path under the OS path comparer; Refresh treats a path missing from this
    /// map the same as one marked OutOfDate.
    /// </summary>
    private Dictionary<string, TableStatus> _tableStatuses = new Dictionary<string, TableStatus>(EnvironmentUtils.OSDependentPathComparer);

    /// <summary>
    /// Replaced as a whole by Refresh when it gets a non-null list; these paths are never loaded or
    /// invalidated by this cache.
    /// </summary>
    private ISet<string> _slnSuppressPaths = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);

    /// <summary>
    /// Guards only Dispose.
    /// </summary>
    private readonly object _locker = new object();

    #endregion

    #region ctor

    public InterProjectMessageCache(EVBENORMessageBase messageBaseManager)
    {
      _messageBaseManager = messageBaseManager;
    }

    #endregion

    #region properties

    public bool IsEmpty => _messageBase.Rows.Count == 0;

    #endregion

    #region events

    public event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError;

    private void OnSuppressMessageError(SuppressMessageErrorEventArgs suppressMessageErrorEventArgs)
    {
      if (!string.IsNullOrWhiteSpace(suppressMessageErrorEventArgs.SuppressFile))
      {
        Invalidate(suppressMessageErrorEventArgs.SuppressFile);
      }

      SuppressMessageError?.Invoke(this, suppressMessageErrorEventArgs);
    }

    #endregion

    #region public methods

    public bool IsSolutionSuppressFile(string suppressFilePath)
    {
      return _slnSuppressPaths.Contains(suppressFilePath);
    }

    public void Clear()
    {
      _slnSuppressPaths.Clear();
      _tableStatuses.Clear();
      _messageBase.Clear();
    }

    /// <summary>
    /// A path already out of date returns at once, so repeated calls do no work, and a path never
    /// seen is just recorded as out of date. For a current path, the LIKE filter finds candidate
    /// rows by substring, then the exact path is taken out of each row's list and a row left with
    /// no owners is dropped. Example: a row listing 'A|B' becomes 'A' when B is invalidated, while
    /// a row listing only 'B' is deleted.
    /// </summary>
    public void Invalidate(string suppressPath)
    {
      if (_slnSuppressPaths.Contains(suppressPath))
        return;

      TableStatus status;
      var containsPath = _tableStatuses.TryGetValue(suppressPath, out status);
      if (containsPath)
      {
        if (status == TableStatus.OutOfDate)
          return;
        _tableStatuses[suppressPath] = TableStatus.OutOfDate;

        var colName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Projects);
        // Rows hold the restored form that LoadProjectIntoBase writes, so the same conversion is
        // needed for them to match.
        var ownerPath = suppressPath.RestoreToCurrentDirectory();
        var rows = _messageBase.Select(string.Concat(colName, " LIKE '*", ownerPath.EscapeLikeExpression(), "*'"));

        foreach (var row in rows)
        {
          var projects = new HashSet<string>(
            ((string) row[colName]).Split('|'),
            EnvironmentUtils.OSDependentPathComparer);
          // The substring match can also catch rows owned by other paths that contain this one;
          // removing only the exact entry leaves those owners in place.
          projects.Remove(ownerPath);
          if (projects.Count > 0)
          {
            row[colName] = string.Join("|", projects);
          }
          else
          {
            _messageBase.Rows.Remove(row);
          }
        }
      }
      else
      {
        _tableStatuses.Add(suppressPath, TableStatus.OutOfDate);
      }
    }

    public void Refresh(string tableToRefresh)
    {
      Refresh(
        new List<string> {tableToRefresh},
        null);
    }

    /// <summary>
    /// A null slnSuppressPaths keeps the previous set. After a load the path is marked UpToDate
    /// even when its file was missing or empty and nothing was read. An exception leaves the status
    /// as it was, is reported through OnSuppressMessageError, and the loop goes on to the next
    /// path.
    /// </summary>
    public void Refresh(IEnumerable<string> tablesToRefresh, IEnumerable<string> slnSuppressPaths = null)
    {
      if (slnSuppressPaths != null)
      {
        _slnSuppressPaths = new HashSet<string>(slnSuppressPaths, EnvironmentUtils.OSDependentPathComparer);
      }
      foreach (var tablePath in tablesToRefresh)
      {
        if (_slnSuppressPaths.Contains(tablePath))
          continue;
        try
        {
          TableStatus status;
          var containsElement = _tableStatuses.TryGetValue(tablePath, out status);
          if (!containsElement || status == TableStatus.OutOfDate)
          {
            LoadProjectIntoBase(tablePath);
            containsElement = _tableStatuses.TryGetValue(tablePath, out status);
            if (containsElement)
            {
              _tableStatuses[tablePath] = TableStatus.UpToDate;
            }
            else
            {
              _tableStatuses.Add(tablePath, TableStatus.UpToDate);
            }
          }
        }
        catch (Exception ex)
        {
          OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, tablePath));
        }
      }
    }

    public bool Contains(object[] key)
    {
      return _messageBase.Rows.Contains(key);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Rows without a FileName are skipped. A key not yet in the base is imported with its FileName
    /// and Message interned, so text repeated across files shares one string instance, and its
    /// Projects is set to this file alone. A key already present gets this file appended unless it
    /// is already listed under the OS path comparison. Example: an existing 'A.suppress' plus a
    /// load of 'B.suppress' gives 'A.suppress|B.suppress'.
    /// </summary>
    private void LoadProjectIntoBase(string aSuppressPath)
    {
      aSuppressPath = aSuppressPath.RestoreToCurrentDirectory();
      if (!PathUtils.TextFileExistsAndNotEmpty(aSuppressPath)) return;

      var newSuppressTable = _messageBaseManager.LoadSuppressMessages(aSuppressPath);
      if (newSuppressTable == null) return;
      var filenameColName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName);
      var messageColName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message);
      var projectColName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Projects);

      foreach (var dr in newSuppressTable.InternalTable.Rows.Cast<DataRow>())
      {
        var fileName = dr[filenameColName] as string;
        if (String.IsNullOrEmpty(fileName))
          continue;

        var pkVals = dr.GetMessagePkValues();
        var existingDr = _messageBase.Rows.Find(pkVals);
        if (existingDr == null)
        {
          _messageBase.ImportRow(dr);
          var newDr = _messageBase.Rows.Find(pkVals);
          newDr[filenameColName] = string.Intern((string)newDr[filenameColName]);
          newDr[messageColName] = string.Intern((string)newDr[messageColName]);
          newDr[projectColName] = aSuppressPath;
        }
        else
        {
          var projects = ((string) existingDr[projectColName]).Split('|').ToList();
          if (!projects.Any(name => name.Equals(aSuppressPath, EnvironmentUtils.OSDependentPathComparisonOption)))
          {
            projects.Add(aSuppressPath);
            existingDr[projectColName] = string.Join("|", projects);
          }
        }
      }
    }

    #endregion

    #region Dispose

    private bool disposed;

    /// <summary>
    /// The lock and the flag make a second call return at once.
    /// </summary>
    private void Dispose(bool disposing)
    {
      lock (_locker)
      {
        if (disposed)
        {
          return;
        }

        if (disposing)
        {
          _messageBase.Dispose();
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
  }
}
