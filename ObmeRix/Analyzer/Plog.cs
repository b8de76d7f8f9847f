/*
 * Base for report writers that gather errors from analysis workers on a background thread. Workers
 * call EnqueueErrors with batches, and the thread dequeues them and passes each error to the
 * subclass's AddError. Subclasses start the thread in their constructors and stop it at the start
 * of WritePlog. Create picks the JSON writer for a '.json' extension in any case and the XML
 * writer otherwise.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer {
  public abstract class Plog {
    /// <summary>
    /// Keyed by project name; read by suppression when WritePlog runs with suppressAll.
    /// </summary>
    protected readonly ConcurrentDictionary<string, (string projectPath, IDictionary<string, string> properties)> _projectPathsMap = new ConcurrentDictionary<string, (string projectPath, IDictionary<string, string> properties)>();

    protected readonly ConcurrentQueue<List<ErrorInfo>> _errorsQueue = new ConcurrentQueue<List<ErrorInfo>>();
    protected readonly Thread _errorSetWriter;
    protected bool _stopWatch;
    protected readonly ApplicationSettings _settings;


    public abstract bool AddError(ErrorInfo error);
    public abstract AnalysisRunState WritePlog(string plogPath, string solutionPath, string toolsVersion, bool suppressAll);

    
    public static Plog Create(string plogPath, ApplicationSettings settings, CancellationToken cancellationToken) {
      string fileExtension = Path.GetExtension(plogPath);

      if (fileExtension?.Equals(".json", StringComparison.InvariantCultureIgnoreCase) == true) {
        return new JsonPlog(settings, cancellationToken);
      }

      return new XmlPlog(settings, cancellationToken);
    }

    protected Plog(ApplicationSettings settings, CancellationToken cancellationToken) {
      _settings = settings;
      _errorSetWriter = new Thread(() => WriteToErrorSet(cancellationToken));
      _stopWatch = false;
    }

    protected void WriteToErrorSet(CancellationToken cancellationToken) {
      // After a stop or cancellation the loop still runs until the queue is empty, so batches
      // enqueued before StopWatcher are not lost; it polls every 500 ms.
      while ((_stopWatch == false && cancellationToken.IsCancellationRequested == false) || _errorsQueue.IsEmpty == false) {
        while (_errorsQueue.IsEmpty == false) {
          if (_errorsQueue.TryDequeue(out var errors) == true) {
            AddErrors(errors);
          }
        }

        Thread.Sleep(500);
      }
    }

    protected void WriteAdditional(bool suppressAll, IEnumerable<ErrorInfo> notSuppressedErrorInfos, string solutionPath) {
      if (suppressAll) {
        SuppressionBaseHelper.SuppressMessages(notSuppressedErrorInfos, _projectPathsMap, solutionPath);
      }
    }

    public void AddErrors(IEnumerable<ErrorInfo> errors) {
      foreach (var error in errors) {
        AddError(error);
      }
    }

    public void StartWatcher() {
      _stopWatch = false;
      // A Thread can be started only once, so this runs once per instance.
      _errorSetWriter.Start();
    }

    public void StopWatcher() {
      if (_stopWatch == false) {
        _stopWatch = true;
        // Join blocks until the last batches are added, making the error set final before a report
        // is written; the flag turns repeat calls into no-ops.
        _errorSetWriter.Join();
      }
    }

    public void EnqueueErrors(string projectPath, string projectName, List<ErrorInfo> errors, IDictionary<string, string> properties = null) {
      _errorsQueue.Enqueue(errors);
      if (properties != null) {
        // For a duplicate project name the first entry is kept.
        _ = _projectPathsMap.TryAdd(projectName, (projectPath, properties));
      }
    }
  }
}
