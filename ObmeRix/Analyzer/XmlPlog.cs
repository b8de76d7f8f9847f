/*
 * Writes the collected errors as XML plog files through DataSet, with a one-row metadata table and
 * a messages table built by DataTableUtils. AddError appends rows as the base class's thread
 * drains the queue. WritePlog stops that thread, fills the metadata, runs suppression on
 * non-retired rows and writes the main file. When retired rows exist, it also writes one file with
 * only those rows and one with every row, then clears the messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer {
  public class XmlPlog : Plog, IDisposable {
    private readonly DataTable _solutionPathTable;
    private readonly DataTable _allMessages;

    public XmlPlog(ApplicationSettings settings, CancellationToken cancellationToken) : base(settings, cancellationToken) {
      _solutionPathTable = new DataTable();
      _allMessages = new DataTable();

      // Both tables get their columns here; the same helper later builds empty tables with the
      // messages schema.
      DataTableUtils.CreateEVBENORDataTable(_allMessages, _solutionPathTable, _allMessages.DefaultView);

      StartWatcher();
    }

    public override bool AddError(ErrorInfo error) {
      return DataTableUtils.AppendErrorInfoToDataTable(_allMessages, error);
    }

    public override AnalysisRunState WritePlog(string plogPath, string solutionPath, string toolsVersion, bool suppressAll) {
      StopWatcher();
      FillMetadataTable(solutionPath, _settings, toolsVersion);

      DataSet dataSet = null;

      List<DataRow> retiredRowsList = new List<DataRow>();
      List<DataRow> notRetiredRowsList = new List<DataRow>();

      foreach (DataRow row in _allMessages.Rows) {
        ((bool)row["Retired"] ? retiredRowsList : notRetiredRowsList).Add(row);
      }

      WriteAdditionalData(suppressAll, notRetiredRowsList, solutionPath);

      dataSet = new DataSet();
      DataTable preparedTable;
      // With retired rows present, the main file gets a fresh table holding only rows whose
      // Retired is not true; otherwise the live table is written as is.
      if (retiredRowsList.Count > 0) {
        preparedTable = new DataTable();
        DataTableUtils.CreateEVBENORDataTable(preparedTable, null, preparedTable.DefaultView);
        _allMessages.Select("(Retired) <> true").CopyToDataTable(preparedTable, LoadOption.OverwriteChanges);
      } else {
        preparedTable = _allMessages;
      }

      var res = AnalysisRunState.Success;

      if (notRetiredRowsList.Count > 0) {
        foreach (var notRetiredRow in notRetiredRowsList) {
          // A non-retired, non-false-alarm row with a nonzero level and a numeric code above 100
          // after stripping leading 'V's makes the result AnalysisDiff, as in the JSON writer.
          if (!((bool)notRetiredRow.ItemArray[(int)ColumnIndex.FalseAlarm]) &&
              Convert.ToInt32(notRetiredRow.ItemArray[(int)ColumnIndex.Level]) != 0) {
            string errorCode = (string)notRetiredRow.ItemArray[(int)ColumnIndex.ErrorCode];
            if (!string.IsNullOrWhiteSpace(errorCode)) {
              int.TryParse(errorCode.TrimStart('V'), out int errorId);
              if (errorId > 100) {
                res = AnalysisRunState.AnalysisDiff;
                break;
              }
            }
          }
        }
      }

      dataSet.Tables.Add(_solutionPathTable);

      dataSet.Tables.Add(preparedTable);
      dataSet.WriteXml(plogPath, XmlWriteMode.WriteSchema);

      // A DataTable can belong to only one DataSet, so clearing the tables lets them be added to
      // the next DataSet.
      dataSet.Tables.Clear();

      if (retiredRowsList.Count > 0) {
        dataSet = new DataSet();
        dataSet.Tables.Add(_solutionPathTable);
        var suppressedMessages = new DataTable();
        DataTableUtils.CreateEVBENORDataTable(suppressedMessages, null, suppressedMessages.DefaultView);
        _allMessages.Select("(Retired) = true").CopyToDataTable(suppressedMessages, LoadOption.OverwriteChanges);
        dataSet.Tables.Add(suppressedMessages);
        // For 'out/report.plog' this writes 'out/report_OnlySuppressedMessages.plog' beside it.
        var newPlogPath = Path.Combine(Path.GetDirectoryName(plogPath), (Path.GetFileNameWithoutExtension(plogPath) + "_OnlySuppressedMessages" + Path.GetExtension(plogPath)));
        dataSet.WriteXml(newPlogPath, XmlWriteMode.WriteSchema);
        dataSet.Tables.Clear();

        dataSet = new DataSet();
        dataSet.Tables.Add(_solutionPathTable);
        dataSet.Tables.Add(_allMessages);
        // Retired flags are reset so the combined file lists every message as not retired; this
        // changes the live rows.
        foreach (DataRow row in retiredRowsList) {
          row["Retired"] = false;
        }

        newPlogPath = Path.Combine(Path.GetDirectoryName(plogPath), (Path.GetFileNameWithoutExtension(plogPath) + "_WithSuppressedMessages" + Path.GetExtension(plogPath)));
        dataSet.WriteXml(newPlogPath, XmlWriteMode.WriteSchema);
        dataSet.Tables.Clear();

        retiredRowsList.Clear();
        notRetiredRowsList.Clear();
#pragma warning disable GCop140
        // Messages are cleared only on this branch; without retired rows they stay in the table.
        _allMessages.Clear();
#pragma warning restore GCop140
      }
      return res;
    }

    private void WriteAdditionalData(bool suppressAll, List<DataRow> notSuppressedRows, string solutionPath) {
      // Rows are converted lazily, as suppression enumerates them.
      IEnumerable<ErrorInfo> notSuppressedErrorInfos = notSuppressedRows.Cast<DataRow>().Select(row => DataTableUtils.ConvertDataRowtoErrorInfo(row));
      WriteAdditional(suppressAll, notSuppressedErrorInfos, solutionPath);
    }

    private void FillMetadataTable(string solutionPath, ApplicationSettings settings, string toolsVersion) {
      // Clearing first keeps the table at one row across repeated calls.
      _solutionPathTable.Rows.Clear();
      DataRow newRow = _solutionPathTable.NewRow();
      // The solution path is stored relative to its own directory; a blank path passes an empty
      // base.
      newRow["SolutionPath"] = settings.TransformPathToRelative(
          solutionPath,
          string.IsNullOrWhiteSpace(solutionPath) ? string.Empty : Path.GetDirectoryName(solutionPath));
      newRow["SolutionVersion"] = toolsVersion;
      newRow["PlogVersion"] = 7u;
      newRow["ModificationDate"] = DateTime.UtcNow;
      _solutionPathTable.Rows.Add(newRow);
    }

    public void Dispose() {
      _solutionPathTable.Dispose();
      _allMessages.Dispose();
    }
  }
}
