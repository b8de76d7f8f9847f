/*
 * Collects analyzer errors into a deduplicated set and serializes them as an indented JSON report.
 * The base class's background thread feeds AddError, so WritePlog first stops that thread to make
 * the set final. It then splits errors by their retired flag, runs suppression on the non-retired
 * ones, decides the run result and writes the file. Duplicates are detected by comparing code,
 * CWE, level, file, message, line and positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer {
  public class JsonPlog : Plog {

    private readonly JsonEvbenorReport _JsonEvbenorReport = new JsonEvbenorReport();

    private readonly HashSet<ErrorInfo> _ErrorInfosSet = new HashSet<ErrorInfo>(new ErrorInfoEqualityComparer());
    private readonly JsonSerializer _jsonSerializer = new JsonSerializer {
      Formatting = Formatting.Indented,
      ContractResolver = new SastPropertyExcludeResolver()
    };

    public JsonPlog(ApplicationSettings settings, CancellationToken cancellationToken): base(settings, cancellationToken) {
      StartWatcher();
    }
    /// <summary>
    /// Interning runs only for the first copy of an error; a duplicate under the comparer is
    /// rejected and leaves the stored one untouched.
    /// </summary>
    public override bool AddError(ErrorInfo error) {
      var isAdded = _ErrorInfosSet.Add(error);

      if (isAdded) {
        error.InternAllFields();
      }

      return isAdded;
    }

    private void WriteAdditionalData(bool suppressAll, List<ErrorInfo> notSuppressedErrorInfos, string solutionPath) {
      WriteAdditional(suppressAll, notSuppressedErrorInfos, solutionPath);
    }

    public override AnalysisRunState WritePlog(string plogPath, string solutionPath, string toolsVersion, bool suppressAll) {
      StopWatcher();

      List<ErrorInfo> retiredErrorInfos = new List<ErrorInfo>();
      List<ErrorInfo> notRetiredErrorInfos = new List<ErrorInfo>();

      foreach (var error in _ErrorInfosSet) {
        (error.IsRetired ? retiredErrorInfos : notRetiredErrorInfos).Add(error);
      }

      
      WriteAdditionalData(suppressAll, notRetiredErrorInfos, solutionPath);

      // When any error is retired, the report holds only the non-retired ones; otherwise it holds
      // the whole set.
      if(retiredErrorInfos.Count > 0) {
        _JsonEvbenorReport.AddRange(notRetiredErrorInfos);
      } else {
        _JsonEvbenorReport.AddRange(_ErrorInfosSet);
      }

      var res = AnalysisRunState.Success;
      if (notRetiredErrorInfos.Count > 0) {
        foreach (var item in notRetiredErrorInfos) {
          if (!item.FalseAlarmMark && item.Level != 0) {
            string errorCode = item.ErrorCode;
            if (!string.IsNullOrWhiteSpace(errorCode)) {
              // TrimStart removes every leading 'V' and a failed parse leaves 0, so 'V3022' gives
              // 3022 and AnalysisDiff, while 'V051' or a non-numeric code does not count.
              int.TryParse(errorCode.TrimStart('V'), out int errorId);
              if (errorId > 100) {
                res = AnalysisRunState.AnalysisDiff;
                break;
              }
            }
          }
        }
      }

      using (var writer = new StreamWriter(plogPath)) {
          _jsonSerializer.Serialize(writer, _JsonEvbenorReport);
        }

      return res;
    }

    private class ErrorInfoEqualityComparer : IEqualityComparer<ErrorInfo> {
      public bool Equals(ErrorInfo left, ErrorInfo right) {
        if (left == null || right == null) {
          return false;
        }

        // Returns true early when == holds, before any field is compared.
        if (left == right) {
          return true;
        }

        return
          left.ErrorCode.Equals(right.ErrorCode) &&
          left.CweId == right.CweId &&
          left.Level == right.Level &&
          left.FileName.Equals(right.FileName) &&
          left.Message.Equals(right.Message) &&
          left.LineNumber == right.LineNumber &&
          left.Positions.SequenceEqual(right.Positions);
      }

      /// <summary>
      /// Combines hashes as 31*res + h from a seed of 1, with null elements adding 0. Only code,
      /// level and message are hashed, a subset of what Equals compares, so errors that compare
      /// equal hash alike.
      /// </summary>
      private static int HashCode(params object[] elements) {
        if (elements == null) {
          return 0;
        }

        var res = 1;

        foreach (var element in elements) {
          res = 31 * res + (element == null ? 0 : element.GetHashCode());
        }

        return res;
      }

      public int GetHashCode(ErrorInfo obj) {
        return HashCode(obj.ErrorCode, obj.Level, obj.Message);
      }
    }
  }
}
