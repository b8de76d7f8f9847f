/*
 * Runs one analysis session over a set of project items and streams its messages into the dynamic
 * error list. It also parses text logs, loads and saves logs, resolves relative source paths and
 * checks for updates. ProcessFiles resets flags and caches and filters the items.
 * RunAnalyzerService then runs the session on a worker thread while the caller polls once a
 * second. The caller applies stop and pause requests and passes queued messages to
 * AppendNewMessages, which marks suppressed ones retired. Progress windows run on their own
 * threads and are mostly updated through BeginInvoke. PerformPostAnalysisActions ends a run by
 * setting log flags, clearing caches and saving the retired-message base.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.Globalization;
using PlogParser;
using Newtonsoft.Json;

namespace BelraVex.ObmeRix
{
  /// <summary>
  /// Several threads touch this object: the caller of ProcessFiles, the analyzer worker, the
  /// session's event threads and the dialog threads. The stop flag, the window flags and the
  /// suppress-error queue are volatile.
  /// </summary>
  sealed public class ProcessingEngine
  {
    //--------------------------- Private data, which is partially exposed to clients
    public static IObmeRixPlugin PluginInstance = null;
    //------------------------------------------------ public data and constructors
    public bool SuppressMessagesHaveErrors = false;
    //---------------------------
    public bool RunFromCommandLine;

    //---------------------------
    public bool CurrentLogIsIncremental;

    //---------------------------
    private Thread DialogThreadObject;
    private Thread ProjectProgressThread;

    /// <summary>
    /// Handed to the ExecutionDlg. CreateThreadAndProgressDialog blocks on it, so the caller
    /// continues only after the dialog sets it; each new dialog gets a fresh event.
    /// </summary>
    private ManualResetEvent initEvent;
    /// <summary>
    /// The same handshake, used for the ProjectsProgress window created by
    /// CreateThreadAndProjectProgressDialog.
    /// </summary>
    private ManualResetEvent initEvent_PrDlg;

    /// <summary>
    /// Assigned on the dialog thread and read from the polling and session threads. Helpers check
    /// null, IsDisposed and Visible before touching it, because the window may be closing or not
    /// yet shown.
    /// </summary>
    private ExecutionDlg _progressDialog;
    private ProjectsProgress _projectProgressDialog;

    /// <summary>
    /// Set by NeedUpdate before it contacts the server, so an automatic check happens at most once
    /// per engine; checks started from the menu ignore it.
    /// </summary>
    private bool AlreadyUpdateChecked;

    // this flag is set by UI thread and reset by entrypoint of analysis thread
    private volatile bool WantToStopAnalysisRun = false;
    /// <summary>
    /// Per-run cache from project name to its suppress file paths, used by AppendNewMessages and
    /// emptied by ClearChaches. Only the host call is cached: the Distinct and blank-path filters
    /// stored with it are deferred and run again on each enumeration.
    /// </summary>
    private Dictionary<string, IEnumerable<string>> _projectNamesToSuppressPaths = new Dictionary<string, IEnumerable<string>>();

    /// <summary>
    /// True while a process named SelfTester is open, as reported by Utility.IsProcessOpen; it is
    /// evaluated again on every read.
    /// </summary>
    public bool InSelfTestingMode
    {
      get
      {
        return Utility.IsProcessOpen("SelfTester");
      }
    }

    /// <summary>
    /// Empties the per-run caches and swaps in a fresh queue of suppress files with errors.
    /// ProcessFiles calls it before a run and PerformPostAnalysisActions after one, so anything
    /// wanted from DequeueSuppressFilesWithErrors must be drained before the post-analysis step.
    /// </summary>
    private void ClearChaches()
    {
      _projectNamesToSuppressPaths.Clear();
      _ruleConfigPathsCache.Clear();
      PrecompiledHeadersInCurrentRun.Clear();
      ResetSuppressFileErrors();
    }
    // the following collection contains indices of processes, started by us.
    private List<int> CurrentEVBENORProcesses = new List<int>();

    //---------------------------
    public static bool EVBENORWindowIsVisible
    {
      get
      {
        return EVBENORWindowIsVisible_Internal;
      }
      set
      {
        EVBENORWindowIsVisible_Internal = value;
      }
    }

    /// <summary>
    /// Per-run map emptied by ClearChaches at both ends of a run.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> PrecompiledHeadersInCurrentRun =
                                     new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Resolved at most once, on first use through CheckSettingsAndGetTfExePath, and then kept for
    /// the life of the process; the IDE version is read only at that moment.
    /// </summary>
    private static readonly Lazy<string> TfExePath = new Lazy<string>(GetTfExePath);

    //--------------------------- Private data and constructors
    
    private static volatile bool EVBENORWindowIsVisible_Internal = false;
    /// <summary>
    /// Set by AppendNewMessages and PerformPostAnalysisActions when visible rows appear while the
    /// EVBENOR window is hidden; nothing in this class clears it.
    /// </summary>
    public static volatile bool HasNewMessages = false;

    // static fields
    public static bool SafeToControlShutdown = false;
    /// <summary>
    /// Concurrent cache cleared together with the other per-run data by ClearChaches.
    /// </summary>
    private ConcurrentDictionary<string, List<string>> _ruleConfigPathsCache = new ConcurrentDictionary<string, List<string>>();
    private Hashtable AnalyzerDBFiles = new Hashtable();

    /// <summary>
    /// Shared store of retired messages. It is given two callbacks: one tells whether a suppress
    /// file path still belongs to the solution, the other returns the TF.exe path, which is empty
    /// while TFVC checkout is off in settings.
    /// </summary>
    public static readonly EVBENORMessageBase RetiredMessageBase =
      new SynchronousEVBENORMessageBase(
        SuppressFilePathIsPresentInSolution,
        CheckSettingsAndGetTfExePath);

    /// <summary>
    /// The setting is read on every call, but the path comes from the Lazy, so enabling checkout
    /// later still costs at most one lookup.
    /// </summary>
    private static string CheckSettingsAndGetTfExePath()
    {
      if (!SettingsManager.Instance.Settings.PerformTFVCCheckout)
      {
        return string.Empty;
      }

      return TfExePath.Value;
    }

    /// <summary>
    /// Builds the TF.exe path from the IDE version string. For example "14.0" parses to 14, so
    /// InstallDir is read from the registry key ending in 14.0 and TF.exe is appended. "16.0"
    /// instead asks VSSearchUtils for the version-16 IDE executable, takes its folder and appends
    /// the Team Explorer subfolder and TF.exe. A version that does not parse, or no folder found,
    /// gives an empty string.
    /// </summary>
    private static string GetTfExePath()
    {
      const string vsRoot = @"HKEY_LOCAL_MACHINE\Software\Microsoft\VisualStudio\";

      string result = string.Empty;

      // Needs PluginInstance to be set; because the Lazy defers this call, static initialization
      // does not reach it.
      string currentIDEVersion = PluginInstance.GetIDEVersion();

      double ideMajorVersion;

      // NumberStyles.Any with the invariant culture reads "16.0" the same on any system locale; an
      // empty or non-numeric version leaves result empty.
      if(!double.TryParse(currentIDEVersion, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out ideMajorVersion))
      {
        result = string.Empty;
      }
      else if (ideMajorVersion < 15)
      {
        // Only versions below 15 are looked up in the registry, for example "14.0" reads the
        // InstallDir value under the ...\VisualStudio\14.0 key. From 15 on, the directory of that
        // version's IDE executable is taken, if one is found.
        result = Registry.GetValue(vsRoot + currentIDEVersion, "InstallDir", string.Empty) as string;
      }
      else
      {
        // The cast drops the fraction, so a version string like "16.9" searches for major version
        // 16.
        string ideExePath = VSSearchUtils.GetVisualStudioExePath((uint)ideMajorVersion);
        result = string.IsNullOrEmpty(ideExePath) ? string.Empty : Path.GetDirectoryName(ideExePath);
      }

      // The subfolder and file name are appended only to a found folder, so a miss stays an empty
      // string rather than becoming a bare relative "TF.exe".
      if (!string.IsNullOrEmpty(result))
      {
        // From version 15 on, TF.exe sits in the Team Explorer extension folder below the IDE
        // directory instead of directly in it.
        if (ideMajorVersion > 14)
        {
          result = Path.Combine(result, @"CommonExtensions\Microsoft\TeamFoundation\Team Explorer");
        }

        result = Path.Combine(result, "TF.exe");
      }

      return result;
    }

    /// <summary>
    /// Case-insensitive comparison with each suppress file location the host reports. Paths are not
    /// normalized first, so differing separators or a relative form do not match.
    /// </summary>
    private static bool SuppressFilePathIsPresentInSolution(string suppressFilePath)
    {
      foreach (var p in PluginInstance.GetSuppressPaths())
      {
        if (suppressFilePath.Equals(p.SuppressFileLocation, StringComparison.InvariantCultureIgnoreCase))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Declared after RetiredMessageBase and TfExePath because static initializers run in textual
    /// order; the message base therefore already exists when the constructor subscribes to its
    /// events.
    /// </summary>
    public static ProcessingEngine Instance = new ProcessingEngine();

    /// <summary>
    /// Manifest address read by LoadSiteFile; NeedUpdate also uses it to ask the system proxy
    /// whether it applies.
    /// </summary>
    private static readonly Uri _versionXmlUri = new Uri("https://updates.example/version.xml");

    //--------------------------------
    private ProcessingEngine()
    {
      // The static Instance initializer is the expected caller. Instance is still null at that
      // moment, so this assigns it, and any later construction throws, keeping a single engine.
      if(Instance == null)
      {
        Instance = this;
      }
      else
      {
        throw new EVBENORStudioException(Resources.ProcessingEngineStartFailure);
      }

      // These subscriptions are on static objects. Since the engine is a singleton, each handler
      // is added once and never removed.
      RetiredMessageBase.SuppressMessageError += HandleSuppressedMessageError;
      RetiredMessageBase.SuppressMessageErrorCallback += HandleRetiredBaseRetryRequest;

      // Project evaluation failures are logged in the background with the target path and message.
      // Web notifications are shown as information boxes without an owner window.
      ProjectEvaluationCache.ErrorOnProjectEvaluation +=
        (sender, e) =>
          Utility.LogMessageFromExtensionInBackground(
            string.Empty,
            string.Format(
              Resources.ProjectEvaluationError,
              e.TargetPath,
              e.ErrorMessage),
            string.Empty);

      WebUtils.NotificationMessageGenerated +=
        (sender, e) =>
          Utility.InformationMessage(
            e.NotificationMessage,
            IntPtr.Zero);
    }

    /// <summary>
    /// Volatile because ResetSuppressFileErrors replaces the queue object rather than emptying it,
    /// and the handler and DequeueSuppressFilesWithErrors must see the new reference.
    /// </summary>
    private volatile ConcurrentQueue<string> _suppressFilesWithErrors = new ConcurrentQueue<string>();
    /// <summary>
    /// Marks that suppress handling failed and queues the file path for
    /// DequeueSuppressFilesWithErrors. Expected file and format failures (access, I/O, version
    /// mismatch, constraint, XML and JSON errors) are only logged, prefixed with the file name when
    /// it is known. Any other exception type goes to the internal-error handler.
    /// </summary>
    void HandleSuppressedMessageError(object sender, SuppressMessageErrorEventArgs e)
    {
      this.SuppressMessagesHaveErrors = true;
      // A blank file name is not queued, but it still sets SuppressMessagesHaveErrors and is still
      // logged or reported.
      if (!string.IsNullOrWhiteSpace(e.SuppressFile))
      {
        _suppressFilesWithErrors.Enqueue(e.SuppressFile);
      }

      if (e.SuppressMessageError is UnauthorizedAccessException
        || e.SuppressMessageError is IOException
        || e.SuppressMessageError is MismatchVersionException
        || e.SuppressMessageError is ConstraintException
        || e.SuppressMessageError is XmlException
        || e.SuppressMessageError is JsonSerializationException
        || e.SuppressMessageError is JsonReaderException)
      {
        Utility.LogMessageFromExtensionInBackground(
          string.Empty,
          string.IsNullOrWhiteSpace(e.SuppressFile) ?
          e.SuppressMessageError.Message :
          string.Format(Resources.SuppressFileError, e.SuppressFile) +
            e.SuppressMessageError.Message,
          string.Empty);
      }
      else
      {
        Utility.ProcessInternalError(e.SuppressMessageError);
      }

      return;
    }

    private volatile bool _ignoreRetiredBaseErrors = false;
    /// <summary>
    /// Re-enables the retry prompt of HandleRetiredBaseRetryRequest after the user chose Ignore.
    /// </summary>
    public void ResetIgnoreRiteredBaseErrorsFlag()
    {
      _ignoreRetiredBaseErrors = false;
    }

    /// <summary>
    /// Answers the message base's retry request and returns true only when the user picks Retry. No
    /// prompt appears when the file name is blank, during a normal or incremental run, or after
    /// Ignore was chosen. Ignore stays in force until ResetIgnoreRiteredBaseErrorsFlag, and any
    /// other answer returns false.
    /// </summary>
    private bool HandleRetiredBaseRetryRequest(object sender, SuppressMessageErrorEventArgs e)
    {
      if (string.IsNullOrWhiteSpace(e.SuppressFile)
          || ProcessingStarted.IsRunning
          || ProcessingStarted.IsRunningAndIncremental
          || _ignoreRetiredBaseErrors)
      {
        return false;
      }

      DialogResult dialogResult =
        Utility.QuestionMessageRetry(
          string.Format(Resources.RetryOnFileMessage, e.SuppressFile, e.SuppressMessageError.Message),
          EnvironmentUtils.GetAppName());

      if(dialogResult == DialogResult.Ignore)
      {
        _ignoreRetiredBaseErrors = true;
      }
      else if(dialogResult == DialogResult.Retry)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Drains the queue and returns the paths in arrival order, duplicates kept; an empty queue
    /// gives an empty list.
    /// </summary>
    public IEnumerable<string> DequeueSuppressFilesWithErrors()
    {
      var retLst = new List<string>();
      string item;
      while(_suppressFilesWithErrors.Count > 0)
      {
        if (_suppressFilesWithErrors.TryDequeue(out item))
          retLst.Add(item);
      }

      return retLst;
    }

    private void ResetSuppressFileErrors()
    {
      _suppressFilesWithErrors = new ConcurrentQueue<string>();
    }

    /// <summary>
    /// Only raises the flag. The polling loop of RunAnalyzerService sees it on its next pass and
    /// cancels the session, and FileAnalyzed ignores events from then on. ProcessFiles clears the
    /// flag at the start of the next run.
    /// </summary>
    public void StopAnalysis()
    {
      WantToStopAnalysisRun = true;
    }

    //--------------------------
    private void CreateThreadAndProgressDialog(bool isIncremental, string solutionName)
    {
      // The dialog runs on a dedicated thread with its own message loop so it stays responsive
      // while the caller works. The caller waits on the event until the dialog signals it, and
      // incremental runs start the window minimized.
      initEvent = new ManualResetEvent(false);
      DialogThreadObject = new Thread(
        delegate ()
        {
          // Written on the dialog thread; other threads read _progressDialog afterwards without a
          // lock, relying on the event wait below.
          _progressDialog = new ExecutionDlg(initEvent, solutionName);
          if(isIncremental)
          {
            _progressDialog.WindowState = FormWindowState.Minimized;
          }
          Application.Run(_progressDialog);
        });

      DialogThreadObject.Name = "EVBENOR-Studio Progress Dialog";
      DialogThreadObject.Start();
      initEvent.WaitOne();
    }

    internal void FinishProgressDialog()
    {
      FinishProgressDialog(false);
    }

    //--------------------------------
    private delegate void InvokeDelegate();
    /// <summary>
    /// Concrete delegate types for BeginInvoke, which takes a delegate instance rather than a
    /// method group; each shape matches the dialog method it wraps.
    /// </summary>
    public delegate void InvokeDelegateParam(int maximum);
    private delegate void InvokeDelegateDoubleParam(long ElapsTime, long EstTime);
    private delegate void InvokeDelegateTripleParam(int maximum, long ElapsTime, long EstTime);

    //--------------------------------
    private void ResetProgressBar(ref int filesProcessed, int sourceFileCount)
    {
      // Called on each stage change. The bar gets the stage's file count as its new maximum and
      // then a value reset, both queued to the dialog thread in that order. Without a visible
      // dialog nothing happens, the counter reset included.
      if(_progressDialog == null || _progressDialog.IsDisposed || !_progressDialog.Visible)
        return;

      // Reset interner counter. It also need for stop updating.
      Interlocked.Exchange(ref filesProcessed, 0);
      _progressDialog.BeginInvoke(new Action<int>(_progressDialog.SetFilesMaximum), new object[] { sourceFileCount });
      _progressDialog.BeginInvoke(new Action(_progressDialog.ResetProgressValue));
    }

    private void ChangeStageStyle(AnalysisStage analysisStage)
    {
      // Called from the stage event handler. It blocks that thread in 10 ms steps until the dialog
      // is visible, then posts the new stage together with the intermodular C++ setting.
      if(_progressDialog == null)
        return;

      while(!_progressDialog.Visible)
      {
        Thread.Sleep(10); // wait until modal dialog starts
      }

      bool isIntermodularCpp = SettingsManager.Instance.Settings.IntermodularAnalysisCpp;

      // Checked again because the window may have been closed during the wait.
      if (!_progressDialog.IsDisposed)
        _progressDialog.BeginInvoke(new Action<AnalysisStage, bool>(_progressDialog.ChangeStageStyle), new object[] { analysisStage, isIntermodularCpp });
    }

    //--------------------------------
    private void FinishProgressDialog(bool isShutDown)
    {
      // Posts CloseDialog to the dialog thread; isShutDown tells it whether the IDE is closing.
      if(_progressDialog == null || _progressDialog.IsDisposed || !_progressDialog.Visible)
        return;

      _progressDialog.BeginInvoke(new Action<bool>(_progressDialog.CloseDialog), new object[] { isShutDown });
    }

    //--------------------------------
    private void SetProgressDialogCount(int count, long ElapsTime, long EstTime)
    {
      // additionally we need to set up time estimating algorithm
      object[] paramArr = new object[3];
      paramArr[0] = count;
      paramArr[1] = ElapsTime;
      paramArr[2] = EstTime;

      // The boxed arguments follow SetCount's order: file count, elapsed ticks, estimated ticks.
      // Without a visible dialog they are dropped.
      if(_progressDialog == null || _progressDialog.IsDisposed || !_progressDialog.Visible)
        return;

      _progressDialog.BeginInvoke(new InvokeDelegateTripleParam(_progressDialog.SetCount), paramArr);
    }

    //--------------------------------
    private void SetPauseButtonVisibility(bool value, bool showProgressDialog)
    {
      // Does nothing unless a dialog was requested and is visible; the property is set from the
      // calling thread.
      if(!showProgressDialog || _progressDialog == null || _progressDialog.IsDisposed || !_progressDialog.Visible)
        return;

      _progressDialog.PauseIsVissible = value;
    }


    //------------------------------------------
    /// <summary>Returns true if progress dialog wants to break analysis process.</summary>
    private bool ProgressDialogWantToClose(bool ShowProgressDialog)
    {
      // Any non-zero WantStop means the user asked to stop. The dialog is consulted only when one
      // was requested for this run.
      return ((ShowProgressDialog && (_progressDialog != null)) && (_progressDialog.WantStop != 0));
    }

    //---------------------
    /// <summary>Returns true if progress dialog or error window want to pause analysis process.</summary>
    private bool WantToPause(bool showProgressDialog)
    {
      // Either source pauses on its own: the progress dialog with a WantPause above zero, or the
      // tray control of the error list.
      if(showProgressDialog && (_progressDialog != null) && (_progressDialog.WantPause > 0)
        || DynamicErrorListControl.Instance != null && DynamicErrorListControl.Instance.tray_EVBENOR.WantPause)
        return true;
      else
        return false;
    }

    private void UpdateTimeEstimates(long ElapsTime, long EstTime)
    {
      // additionally we need to set up time estimating algorithm
      object[] paramArr = new object[2];
      paramArr[0] = ElapsTime;
      paramArr[1] = EstTime;

      // Elapsed and remaining times travel as tick counts; without a visible dialog the update is
      // dropped.
      if(_progressDialog == null || _progressDialog.IsDisposed || !_progressDialog.Visible)
        return;

      _progressDialog.BeginInvoke(new InvokeDelegateDoubleParam(_progressDialog.UpdateTimeEstimates), paramArr);
    }


    //--------------------------------
    private void PerformProgressDialogStep(int step)
    {
      // step is the number of files finished in one event, so the bar may advance by several at
      // once.
      object[] paramArr = new object[1];
      paramArr[0] = step;

      if(_progressDialog == null || _progressDialog.IsDisposed || !_progressDialog.Visible)
        return;

      _progressDialog.BeginInvoke(new InvokeDelegateParam(_progressDialog.PerformStep), paramArr);
    }

    /// <summary>
    /// set Maximum of bar. ProjectsProgress
    /// </summary>
    /// <param name="count"></param>
    public void SetProjectProgressDialogCount(int count)
    {
      // Posts the new maximum to the project progress dialog, only while it is visible.
      object[] paramArr = new object[1];
      paramArr[0] = count;

      if(_projectProgressDialog == null || _projectProgressDialog.IsDisposed || !_projectProgressDialog.Visible)
        return;

      _projectProgressDialog.BeginInvoke(new InvokeDelegateParam(_projectProgressDialog.SetCountDelegate), paramArr);
    }

    public void PerformProjectProgressDialogStep(int step, string projectPath)
    {
      // Posts a step of the given size to the project progress dialog, only while it is visible.
      object[] paramArr = new object[1];
      paramArr[0] = step;

      if(_projectProgressDialog == null || _projectProgressDialog.IsDisposed || !_projectProgressDialog.Visible)
        return;

      _projectProgressDialog.BeginInvoke(new InvokeDelegateParam(_projectProgressDialog.PerformStepDelegate), paramArr);
    }


    public bool ProjectProgressDialogWantToClose()
    {
      // A missing dialog counts as no stop request; any non-zero WantStop counts as one.
      return (_projectProgressDialog != null) && (_projectProgressDialog.WantStop != 0);
    }

    public void FinishProjectProgressDialog()
    {
      // Posts MyClose to the project dialog's thread when the dialog is still visible.
      if(_projectProgressDialog == null || _projectProgressDialog.IsDisposed || !_projectProgressDialog.Visible)
        return;

      _projectProgressDialog.BeginInvoke(new InvokeDelegate(_projectProgressDialog.MyClose));
    }

    /// <summary>
    /// create projectprogress thread
    /// </summary>
    public void CreateThreadAndProjectProgressDialog(bool isIncremental)
    {
      // Follows the same pattern as the file progress dialog: own thread and message loop, with
      // the caller blocked until the dialog sets the event. The new thread first asks the file
      // progress dialog to close.
      initEvent_PrDlg = new ManualResetEvent(false);
      ProjectProgressThread = new Thread(
        delegate ()
        {
          // FinishProgressDialog only posts a close, so the file dialog may still be closing while
          // this one starts.
          FinishProgressDialog();
          _projectProgressDialog = new ProjectsProgress(initEvent_PrDlg);
          if(isIncremental)
          {
            _projectProgressDialog.WindowState = FormWindowState.Minimized;
          }
          Application.Run(_projectProgressDialog);
        }
        );
      ProjectProgressThread.Name = "EVBENOR-Studio Project Progress Dialog";
      ProjectProgressThread.Start();
      initEvent_PrDlg.WaitOne();
    }

    
    /// <summary>
    /// Performs one analysis run, and the order of steps matters. Flags and caches are reset, the
    /// inter-project suppress cache refreshed and licence data reloaded before filtering. The
    /// progress task and RunAnalyzerService then run the session, and post-analysis actions follow
    /// unless the IDE is shutting down. Once the session exists, the finally disposes it and
    /// re-enables best warnings on every exit, early returns included.
    /// </summary>
    public void ProcessFiles(List<IProcessableItem> allFiles, bool showProgressDialog, bool runFromCommandLine, bool isIncremental, bool dualPreprocessorMode, bool solutionAnalyzing)
    {
      // For runs that are not whole-solution analyses, with intermodular C++ analysis on, a V013
      // level-3 notice is added to the error list when any C/C++ source item is present; the run
      // still goes on.
      if(SettingsManager.Instance.Settings.IntermodularAnalysisCpp && !solutionAnalyzing)
      {
        // check on Cpp files, not headers.
        var hasSourceCppFiles = allFiles.Any(file => file is ICppSourceFileItem);

        if(hasSourceCppFiles)
        {
          var loglist = DynamicErrorListControl.Instance;
          var ei = new ErrorInfo();

          ei.TrialMode = false;
          ei.FileName = string.Empty;
          ei.ErrorCode = "V013";
          ei.Message = string.Format(Resources.V013ErrorMessage);
          ei.FalseAlarmMark = false;
          ei.Level = 3;
          ei.AnalyzerType = AnalyzerType.Unknown; // both C/CPP
          ei.ProjectNames = new List<string>();
          loglist.AppendErrorToErrorList(ei);
        }
      }

      // Analysis of UE solutions is not supported here.
      if(Utility.IsUnrealEngineSolution())
      {
        // The run ends before any state is reset. StopAnalysis leaves the stop flag raised until
        // the next ProcessFiles clears it.
        Utility.ShowEVBENORStudioPluginNotSuppportAnalysisUEProjectsMessage();
        StopAnalysis();
        return;
      }

      // Re-enabled in the finally below; the early return above happens before this call.
      DynamicErrorListControl.Instance.UnchekedBestWarnings(false);

      using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
      {
        // Obtained outside the try so the finally can dispose it. If this call itself throws, the
        // exception leaves ProcessFiles directly.
        var serviceSession = PluginInstance.GetAnalyzerServiceSession();
        try
        {
          // The polling loop and the event handlers read these flags to decide when to stop, so
          // they must be cleared before the session starts.
          SuppressMessagesHaveErrors = false;
          WantToStopAnalysisRun = false;
          Utility.ProcessInternalErrorFlag = false;

          // new solution is being processed, reset flag "log modified"
          DynamicErrorListControl.Instance.LogModified = false;

          // Private data must be cleared before new log file processing
          ClearChaches();

          // Distinct compares the objects the host returns, not their location strings, so
          // duplicate locations remain unless those objects are equal.
          var relevantSuppressPaths =
            PluginInstance.GetSuppressPaths()
            .Distinct()
            .Select(item => item.SuppressFileLocation)
            .ToList();

          // Refresh cache in order to detect possible outdated project information
          RetiredMessageBase.RefreshInterProjectCache(relevantSuppressPaths, PluginInstance.GetSolutionSuppressPaths());

          TraceGuard.TraceMessage("#D118DD8#-9 ProcessFiles: Number of files on enter: " + allFiles.Count, TraceEventType.Information);

          SettingsManager.Instance.LicenseInfo.Reload(SettingsManager.Instance.Settings); // Just to update information about licensing to handle manual changes in the configuration file

          #region Incremental analysis and intro overlay window initialization
          // Incremental runs never show the progress dialog, whatever the caller asked; the tray
          // animation takes its place.
          if(isIncremental)
          {
            showProgressDialog = false;
            DynamicErrorListControl.Instance.tray_EVBENOR.BeginAnimation();
          }
          #endregion

          // Kills processes still listed from an earlier run before this one starts.
          ChangeCurrentProcessesList(false, 0, true);

          #region Pre-analysis filtering (file and directory mask checking)

          FileFilteringStatus filteringStatus;

          // Items without individual files pass unchanged. File items are dropped when missing on
          // disk or matched by masks, and whole C# or C/C++ groups go when all their analyzers are
          // off. The counts land in filteringStatus for the empty-run warning.
          IEnumerable<IProcessableItem> filteredFiles = ApplyPreAnalysisFilters(allFiles, runFromCommandLine, out filteringStatus);

          if(filteredFiles == null)
          {
            return;
          }

          #endregion

          // Only items of the two project-containing kinds reach the session; they are merged
          // below with C/C++ items first.
          List<ICsProjectContainingItem> csprojConsumableItems =
            filteredFiles
            .Where(item => item is ICsProjectContainingItem)
            .Select(item => item as ICsProjectContainingItem)
            .ToList();
          List<ICppProjectContainingItem> cppprojConsumableItems =
            filteredFiles
            .Where(item => item is ICppProjectContainingItem)
            .Select(item => item as ICppProjectContainingItem)
            .ToList();

          //-----------------
          if(isIncremental)
          {
            // The tray icon is shown during incremental runs only.
            DynamicErrorListControl.Instance.tray_EVBENOR.ShowIcon();
          }
          else
          {
            DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();
          }

          //-------------
          bool analysisWasAborted = false;
          bool shutDownPending = false;
          List<IProjectContainingItem> mergedProjectContainingItems = new List<IProjectContainingItem>();
          mergedProjectContainingItems.AddRange(cppprojConsumableItems);
          mergedProjectContainingItems.AddRange(csprojConsumableItems);
          // The progress task starts on the thread pool and runs beside RunAnalyzerService.
          // Reading its Result blocks until the task has finished, including opening any dialog.
          Task<ProgressData> initializeProgressTask = this.InitializeProgressAsync(showProgressDialog, isIncremental, 0, serviceSession);
          // Blocks until the worker finishes or the loop breaks on a stop, a shutdown or an
          // internal error; the two ref flags report which.
          RunAnalyzerService(mergedProjectContainingItems, showProgressDialog, ref analysisWasAborted, ref shutDownPending, initializeProgressTask, serviceSession, isIncremental);
          // TotalFilesCount is live: each AnalysisStageChanged overwrites it. This is therefore
          // the file count of the last stage reached, not the first estimate.
          int totalFilesNumber = initializeProgressTask.Result.TotalFilesCount;

          // Zero means the last known stage had no files. Outside command-line runs the warning
          // appends the filter counts, for example that 3 files were excluded by masks.
          if(totalFilesNumber == 0)
          {
            if(!runFromCommandLine)
              Utility.WarningMessage(Resources.CheckableFilesWereFilteredOut + filteringStatus.StatusMessage);
            return;
          }

          // fill meta information only when log table is ready (after appenting messages from AnalyzerWorker)
          DynamicErrorListControl.Instance.Plog.FillMetadataTable(PluginInstance.GetProjectGroupFilename(), PluginInstance.GetIDEVersion());

          // Closes the dialog, telling it whether the IDE is shutting down.
          if(showProgressDialog)
          {
            FinishProgressDialog(shutDownPending);
          }

          GC.Collect();
          ChangeCurrentProcessesList(false, 0, true); // All external analysises must be nulled at this point!

          // A stop request hides the tray icon. The flag is then cleared so it cannot carry into
          // the next run.
          if(ProgressDialogWantToClose(showProgressDialog) || WantToStopAnalysisRun)
          {
            DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();
          }

          WantToStopAnalysisRun = false;

          // During IDE shutdown, post-analysis actions and the status bar update are skipped.
          if(!PluginInstance.IDEWantsShutDown())
          {
            PerformPostAnalysisActions(runFromCommandLine, totalFilesNumber, isIncremental, analysisWasAborted);

            PluginInstance.StatusBarMakeProgress(false, Resources.AnalysisFinished, totalFilesNumber, totalFilesNumber);
            PluginInstance.StatusBarClear();
          }
        }
        //----------------------
        catch(COMException ex)
        {
          // The IDE shut down
          TraceGuard.TraceMessage("COM interop exception was rethrown", TraceEventType.Information);
          TraceGuard.TraceMessage(ex.ToString(), TraceEventType.Verbose);

          if(showProgressDialog)
          {
            FinishProgressDialog();
          }

          // COM errors are swallowed only while the IDE is shutting down; otherwise they are
          // rethrown with their original stack.
          if(!PluginInstance.IDEWantsShutDown())
            throw;
        }
        catch(Exception e)
        {
          #region Timestamp handling

          if(showProgressDialog)
          {
            FinishProgressDialog();
          }

          // During shutdown any other exception is dropped silently.
          if(!PluginInstance.IDEWantsShutDown())
          {
            // An ObjectDisposedException can mean project items changed under the run. After a 500
            // ms pause, if ProjectItemsHaveBeenChanged is set, leftover processes are killed and
            // only an information message is shown.
            ObjectDisposedException odx = e as ObjectDisposedException;
            if(odx != null)
            {
              // Sometimes project files are modified by other application or configuration manager.
              System.Threading.Thread.Sleep(500);
              if(ProcessingStarted.ProjectItemsHaveBeenChanged)
              {
                ChangeCurrentProcessesList(false, 0, true);
                Utility.InformationMessage(Resources.ProjectItemChanged);
                return;
              }
            }
            // A Win32Exception thrown from Process.StartWithCreateProcess means an external
            // program could not be started. It is shown as an install error with the system
            // message rather than as an internal error.
            if(e is System.ComponentModel.Win32Exception &&
              e.TargetSite != null && e.TargetSite.Name.Equals("StartWithCreateProcess") &&
              e.TargetSite.DeclaringType != null && e.TargetSite.DeclaringType.Equals(typeof(System.Diagnostics.Process)))
            {
              Utility.ErrorMessage(
                string.Format(
                  Resources.InstallCorruptedState,
                  e.Message),
                EnvironmentUtils.GetAppName() + " falal error");
            }
            else
            {
              Utility.ProcessInternalError(e, PluginInstance.GetProjectGroupFilename());
            }
          }

          #endregion

        }
        finally
        {
          // Reached on every path out of the try, so the session is released even after early
          // returns and rethrown COM errors.
          if(serviceSession != null)
          {
            serviceSession.Dispose();
          }

          DynamicErrorListControl.Instance.UnchekedBestWarnings(true);
        }
      }
    }

    /// <summary>
    /// Runs the session on a worker thread and pumps its messages into the error list from the
    /// calling thread. Session events fill a concurrent queue. The loop joins the worker once a
    /// second, applies stop and pause requests, and drains the queue on an interval that grows with
    /// the list. Returns the shared processed-file counter.
    /// </summary>
    private int RunAnalyzerService(
      IEnumerable<IProjectContainingItem> items,
      bool showProgressDialog,
      ref bool analysisWasAborted,
      ref bool shutDownPending,
      Task<ProgressData> initializeProgressTask,
      IAnalyzerServiceSession serviceSession,
      bool incrementalAnalysisMode)
    {
      // The map built next is keyed by lower-cased project path. For example, a project item for
      // P1 and file items a.cpp and b.cpp in P2 give "p1" with an empty list and "p2" with both
      // files. Execute thus gets whole projects and single files in one shape.
      using(new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
      {
        // dictionary key is lower-cased before the keys comparison
        var projectFilesMap =
          items.Select(item => new { item, sourceFile = (item is IIndividualFileItem) ? (IIndividualFileItem)item : null })
               .GroupBy(a => a.item.GetProjectPath().ToLower(), a => a.sourceFile)
               .Select(projGroup => projGroup)
               .ToDictionary(
                   group => group.Key,
                   group =>
                   {
                     // a project without individual files is passed as an empty list
                     if (group.Count() == 1 && group.First() == null)
                       return new List<IIndividualFileItem>();
                     else
                       return (IEnumerable<IIndividualFileItem>)group;
                   });

        // Captured by the handlers below and updated through ref and Interlocked, so the stage and
        // file events share this one counter.
        int filesProcessed = 0;
        // Cancelled by the preparation dialog's cancel or by the polling loop; Execute receives
        // its token.
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        // Filled by FileAnalyzed on the session's threads and drained only on this thread, so the
        // error list is updated from one place.
        var messagesQueue = new ConcurrentQueue<ErrorInfo>();

        ProgressDialog projectProgressDialog = null;
        // The preparation dialog appears only when a dialog was requested and there are two or
        // more projects. Its action polls every 100 ms until analysis starts, the session finishes
        // or the IDE closes.
        if (showProgressDialog && projectFilesMap.Keys.Count > 1)
        {
          var t = new Thread(() =>
          {
            projectProgressDialog = new ProgressDialog(projectFilesMap.Keys.Count, "Preparing projects...", "projects", false, true);
            projectProgressDialog.PerformProgressAction((progressDialog, param) =>
            {
              bool CancelationRequested = false;
              while (!(serviceSession.AnalysisStarted || serviceSession.Status == SessionStatus.Finished || PluginInstance.IDEWantsShutDown()))
              {
                // A cancel click raises the stop flag and cancels the token once; the local flag
                // keeps later polls from repeating it.
                if (!CancelationRequested && progressDialog.CancelRequested)
                {
                  this.WantToStopAnalysisRun = true;
                  tokenSource.Cancel();
                  CancelationRequested = true;  // Prevent cancelling from same source twice.
                }

                Thread.Sleep(100);
              }

              return true;
            });
          });

          t.Name = "Analyzer Service Project Progress.";
          t.Start();
        }

        // Advances the preparation dialog by one for each opened project. After a stop it does
        // nothing, and exceptions are reported rather than passed into the session.
        serviceSession.ProjectOpened +=
          (sender, e) =>
          {
            try
            {
              if (WantToStopAnalysisRun)
                return;

              if (projectProgressDialog != null)
                projectProgressDialog.PerformProgress(1);
            }
            catch(Exception ex)
            {
              Utility.ProcessInternalError(ex);
            }
          };

        // Each stage change gives the shared ProgressData a new start time, file count and stage,
        // and restarts the bar when a dialog is shown, so time estimates cover the current stage
        // only. Reading Result waits for InitializeProgressAsync if it is still running.
        serviceSession.AnalysisStageChanged += (o, e) =>
        {
          var progData = initializeProgressTask.Result;

          // A stage with no source files leaves the dialog's stage display as it was.
          if(e.SourceFileCount > 0)
          {
            ChangeStageStyle(e.AnalysisStage);
          }

          ResetProgressBar(ref filesProcessed, e.SourceFileCount);

          progData.DateTime = DateTime.Now;
          progData.TotalFilesCount = e.SourceFileCount;
          progData.AnalysisStage = e.AnalysisStage;
        };

        // The lambda passes the captured counter by ref, so every event updates the same local.
        serviceSession.FileAnalyzed += (o, e) => ServiceSession_FileAnalyzed(initializeProgressTask, ref filesProcessed, showProgressDialog, messagesQueue, e);

        serviceSession.ErrorEncountered += (sender, e) =>
        {
          Utility.LogMessageFromExtensionInBackground(string.Empty, e.ErrorMessage, string.Empty);
        };

        // Execute runs the whole analysis on this thread. Exceptions are reported here, so the
        // polling loop just sees the thread end.
        var analyzerMainThread = new Thread(() =>
        {
          try
          {
            string activeConfig, activePlatform;

            // Configuration and platform are read on the worker thread when the run begins.
            PluginInstance.GetActiveConfigurationAndPlatform(out activeConfig, out activePlatform);

            var solutionName = PluginInstance.GetProjectGroupFilename();

            serviceSession.Execute(
              projectFilesMap,
              activeConfig,
              activePlatform,
              solutionName,
              tokenSource.Token,
              false,
              incrementalAnalysisMode);
          }
          catch(Exception ex)
          {
            Utility.ProcessInternalError(ex);
          }
        });

        analyzerMainThread.Name = "EVBENOR-Studio Analyzer Service Thread";
        analyzerMainThread.Start();

        // Moves queued messages into a local batch and passes it to AppendNewMessages on the
        // calling thread, forcing a collection after large batches.
        Action uiQueueProcessorAction = () =>
        {
          var TempProcessingQueueForUI = new Queue<ErrorInfo>();

          const int iMaxMessages = 500000; // Prevent overload of main thread during one turn.

          ErrorInfo ei;
          while(messagesQueue.TryDequeue(out ei) && TempProcessingQueueForUI.Count <= iMaxMessages)
          {
            TempProcessingQueueForUI.Enqueue(ei);
          }

          // add messages from concurrent queue to processing queue
          var TempProcessingQueueForUICount = TempProcessingQueueForUI.Count;
          if(TempProcessingQueueForUICount > 0)
          {
            AppendNewMessages(TempProcessingQueueForUI);
          }

          // each 10000 messages GC forced to prevent OOM exception.
          if(TempProcessingQueueForUICount >= 10000)
          {
            GC.Collect();
          }
        };

        // Measures the time since the last drain; it restarts after each one.
        var anTime = new Stopwatch();
        anTime.Start();
        // Join(1000) doubles as the one-second poll. Once the worker has ended, the loop runs only
        // while messages remain and drains them without waiting.
        while(!analyzerMainThread.Join(1000) || messagesQueue.Any())  // while thread is running or there still are messages in the queue
        {
          // If the IDE wants to shut down than update the corresponding flag and return immediately
          if(WantToBreakFromMainProcessingLoop(showProgressDialog, ref analysisWasAborted, ref shutDownPending))
          {
            // On a stop, the token is cancelled and the worker is awaited without a timeout;
            // messages still queued are handled by the final drain after the loop.
            tokenSource.Cancel();
            analyzerMainThread.Join();
            break;
          }

          // take care of analysis pausing
          if(WantToPause(showProgressDialog))
          {
            // Pause and resume toggle the session's activity state, and only when the state
            // actually changes.
            if(serviceSession.IsServiceActive)
            {
              serviceSession.SetServiceActivityState(false);
            }
          }
          else
          {
            if(!serviceSession.IsServiceActive)
            {
              serviceSession.SetServiceActivityState(true);
            }
          }

          // process new messages queue
          if(analyzerMainThread.IsAlive)
          {
            // While the worker runs, drains are spaced by list size. For example, with 50000 rows
            // CalculateUIUpdateInterval gives 30000 ms, so new messages wait up to 30 s before
            // they appear.
            int rowsCount = DynamicErrorListControl.Instance.Plog.NumberOfRows;
            int timeUpdateMessagesInMilliSeconds = (int)this.CalculateUIUpdateInterval(rowsCount);
            if(anTime.Elapsed.TotalMilliseconds < timeUpdateMessagesInMilliSeconds)
              continue;
          }

          uiQueueProcessorAction.Invoke();
          anTime.Reset();
          anTime.Start();
        };

        // One last drain follows the loop for messages queued after it ended, for example after a
        // break on stop.
        anTime.Stop();

        // process themselves (need in messages without the log!).
        uiQueueProcessorAction.Invoke();

        // The counter may have been reset at stage changes, so it reflects the last stage rather
        // than the whole run.
        return filesProcessed;
      }
    }

    /// <summary>
    /// Runs on whatever thread raises FileAnalyzed. It updates the status bar and, if shown, the
    /// dialog, then queues the file's messages for the polling loop. After a stop request the event
    /// is ignored entirely, messages included.
    /// </summary>
    private void ServiceSession_FileAnalyzed(Task<ProgressData> initializeProgressTask, ref int filesProcessed, bool showProgressDialog, ConcurrentQueue<ErrorInfo> messagesQueue, FileAnalyzedEventArgs e)
    {
      try
      {
        if (this.WantToStopAnalysisRun)
          return;

        var progData = initializeProgressTask.Result;
        var startDateTime = progData.DateTime;
        // A negative total is treated as zero, which turns off progress updates for this event.
        int estFilesCount = progData.TotalFilesCount >= 0 ? progData.TotalFilesCount : 0;

        #region update Progress bar
        // Files are counted only while a total is known; messages are queued either way.
        if(estFilesCount > 0 && e.AnalyzedFilesCount > 0)
        {
          // Interlocked keeps the count right when events arrive on several threads. The value
          // read afterwards may already include other threads' files.
          Interlocked.Add(ref filesProcessed, e.AnalyzedFilesCount);

          string message;

          if (progData.AnalysisStage == AnalysisStage.Analysis)
          {
            message = string.Format(Resources.AnalysisStarted, filesProcessed, estFilesCount);
          }
          else
          {
            message = string.Format (Resources.IntermodularStarted, filesProcessed, estFilesCount);
          }

          PluginInstance.StatusBarMakeProgress(true, message, filesProcessed, estFilesCount);

          if(showProgressDialog)
          {
            PerformProgressDialogStep(e.AnalyzedFilesCount);
            TimeSpan ElapsTime = DateTime.Now - startDateTime;
            // Remaining time is the remaining file count times the average ticks per finished
            // file. Example: 100 files with 25 done after 50 s gives 50 s / 25 = 2 s per file, and
            // 75 × 2 s = 150 s left.
            TimeSpan EstTime = new TimeSpan((estFilesCount - filesProcessed) * (ElapsTime.Ticks / filesProcessed));
            UpdateTimeEstimates(ElapsTime.Ticks, EstTime.Ticks);
          }
        }
        #endregion

        // fill the queue of new messages - this will be appended to EVBENOR dynamic list in the loop below.
        foreach(ErrorInfo ei in e.Messages)
        {
          ei.InternAllFields();
          messagesQueue.Enqueue(ei);
        }
      }
      catch(Exception ex)
      {
        // Exceptions are reported instead of passing back into the session.
        Utility.ProcessInternalError(ex);
      }
    }

    /// <summary>
    /// Picks the drain interval in milliseconds from the row count, so larger lists are refreshed
    /// less often. Example: 150000 rows is below 200000 but not below 100000, giving 60000.
    /// </summary>
    private uint CalculateUIUpdateInterval(int rowsCount)
    {
      uint result;
      if(rowsCount < 20000)
      {
        result = 15000; // 15 sec
      }
      else if(rowsCount < 100000)
      {
        result = 30000; // 30 sec
      }
      else if(rowsCount < 200000)
      {
        result = 60000; // 60 sec
      }
      else
      {
        result = 120000; // 120 sec
      }

      return result;
    }

    /// <summary>
    /// Checks each message against the suppress files of every project it belongs to and marks it
    /// retired on the first match. It then appends the whole batch, retired ones included, to the
    /// error list. The host is asked for a project's suppress paths once per run.
    /// </summary>
    private void AppendNewMessages(Queue<ErrorInfo> messagesToAppend)
    {
      using(new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Verbose))
      {
        foreach(ErrorInfo ei in messagesToAppend)
        {
          // In GUI test mode, a message whose file name contains this marker throws, so the whole
          // batch is abandoned before anything is appended.
          if(Utility.GUITestMode && ei.FileName.ToUpper().Contains("200DF32A-B2EC-435E-924F-39357D073364"))
          {
            throw new EVBENORStudioException("crash for testing purpose");
          }

          // A message with no project names is not checked. The break below leaves only the inner
          // loop, so later projects are still checked, which cannot clear IsRetired again.
          foreach(string projectName in ei.ProjectNames)
          {
            TraceGuard.TraceMessage(() => "Appending analyzer message: " + ei, TraceEventType.Verbose);
            IEnumerable<string> suppressPathsForCurrentProject;
            if(_projectNamesToSuppressPaths.ContainsKey(projectName))
            {
              suppressPathsForCurrentProject = _projectNamesToSuppressPaths[projectName];
            }
            else
            {
              // The host call happens once per project per run. The Distinct and blank-path
              // filters are deferred and run again whenever the cached sequence is enumerated.
              suppressPathsForCurrentProject = PluginInstance.GetSuppressFilePathsForProject(projectName).Distinct().Where(supr => !string.IsNullOrWhiteSpace(supr));
              _projectNamesToSuppressPaths.Add(projectName, suppressPathsForCurrentProject);
            }

            foreach(string sourceLocation in suppressPathsForCurrentProject)
            {
              EVBENORMessageBase baseActual = RetiredMessageBase;
              if(!string.IsNullOrEmpty(sourceLocation) && baseActual.ContainsMessage(sourceLocation, ei, projectName))
              {
                TraceGuard.TraceMessage("Marking analyzer message as suppressed.", TraceEventType.Verbose);
                ei.IsRetired = true;
                break;
              }
            }
          }
        }

        // The batch goes in as one call, so the list updates once per drain.
        DynamicErrorListControl.Instance.AppendMessagesToErrorList(messagesToAppend);

        // remember that there's something new to traceto
        if(!EVBENORWindowIsVisible && (DynamicErrorListControl.Instance.VisibleRowsCount > 0))
        {
          // The title and icon update only while the window is hidden and at least one visible row
          // exists.
          HasNewMessages = true;
          PluginInstance.UpdateEVBENORWindowPaneTitleAndIconForNewMessages();
        }
      }
    }

    //--------------------------
    private Task<ProgressData> InitializeProgressAsync(bool showProgressDialog, bool isIncremental, int knownFileCount, IAnalyzerServiceSession serviceSession = null)
    {
      // Runs on the thread pool so the caller can start the analyzer while the dialog opens. Any
      // earlier dialog is closed and forgotten, and the file count comes from the session plus
      // knownFileCount. A dialog appears only when asked for, no stop is pending and there is at
      // least one file. The returned ProgressData is shared and later rewritten by the stage
      // handler.
      return Task<ProgressData>.Factory.StartNew(() =>
      {
        FinishProgressDialog();
        _progressDialog = null;
        int allFilesCount = knownFileCount;
        if(serviceSession != null)
        {
          allFilesCount += serviceSession.SourceFileCount;
        }

        if(showProgressDialog && !WantToStopAnalysisRun && allFilesCount > 0)
        {
          // Show Progress dialog
          CreateThreadAndProgressDialog(isIncremental, Path.GetFileNameWithoutExtension(PluginInstance.GetProjectGroupFilename()));
          // The first estimate is 40 seconds per file divided by the thread count, with the count
          // capped for non-enterprise licences. Example: 120 files on 8 threads gives 4800 / 8 =
          // 600 s.
          int threadsForEstimation = SettingsManager.Instance.Settings.ThreadCount;
          if(SettingsManager.Instance.LicenseInfo.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense)
          {
            if(threadsForEstimation > LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount)
              threadsForEstimation = LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount;
          }

          var estimated = new TimeSpan(0, 0, (allFilesCount * 40) / threadsForEstimation);
          SetProgressDialogCount(allFilesCount, 0, estimated.Ticks);
          SetPauseButtonVisibility(true, showProgressDialog);
          // end progress dialog
        }

        // The starting stage is Preprocessing when intermodular C++ analysis is on, otherwise
        // Analysis; stage events replace it later.
        AnalysisStage analysisStage = SettingsManager.Instance.Settings.IntermodularAnalysisCpp ? AnalysisStage.Preprocessing : AnalysisStage.Analysis;

        return new ProgressData(DateTime.Now, allFilesCount, analysisStage);
      });
    }

    //-----------------------
    private bool WantToBreakFromMainProcessingLoop(bool showProgressDialog, ref bool AnalysisWasAborted, ref bool shutDownPending)
    {
      // A stop, a dialog close or an IDE shutdown marks the run aborted, and a shutdown also sets
      // shutDownPending. The internal-error flag breaks the loop too, but it is consumed and does
      // not count as an abort.
      if((PluginInstance.IDEWantsShutDown() || ProgressDialogWantToClose(showProgressDialog) || WantToStopAnalysisRun))
      {
        if(PluginInstance.IDEWantsShutDown())
          shutDownPending = true;

        AnalysisWasAborted = true;
        return true;
      }

      if(Utility.ProcessInternalErrorFlag)
      {
        Utility.ProcessInternalErrorFlag = false;
        return true;
      }

      return false;
    }

    //------------------------
    private void ChangeCurrentProcessesList(bool AddToList, int PID, bool MassacreAll)
    {
      // All access to the PID list happens under its lock. With MassacreAll, every running process
      // named after the app whose id is listed gets taskkill /T /F, and the list is cleared.
      // Otherwise PID is added once or removed.
      lock(CurrentEVBENORProcesses)
      {
        if(MassacreAll)
        {
          // An empty list skips the process enumeration.
          if(CurrentEVBENORProcesses.Count == 0)
            return;

          const string TaskKillPathToExe = "Taskkill.exe";
          const string TaskKillFlags = " /PID {0} /T /F";  // 0 - id of process. /F - for stop running, /T - for stop their childs
          // Only processes carrying the app's name are considered, so a listed id reused by
          // another program is left alone.
          foreach(Process proc in System.Diagnostics.Process.GetProcessesByName(EnvironmentUtils.GetAppName()))
          {
            if(CurrentEVBENORProcesses.Contains(proc.Id))
            {
              ProcessStartInfo taskKill = new System.Diagnostics.ProcessStartInfo(TaskKillPathToExe);
              taskKill.Arguments = String.Format(TaskKillFlags, proc.Id.ToString());
              taskKill.UseShellExecute = false;
              taskKill.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
              taskKill.CreateNoWindow = true; // no taskkill shows!

              // taskkill is started and not awaited; the list is cleared whether or not the kills
              // succeed.
              System.Diagnostics.Process.Start(taskKill);
            }
          }

          CurrentEVBENORProcesses.Clear();
          return;
        }
        if(AddToList)
        {
          if(!CurrentEVBENORProcesses.Contains(PID))
            CurrentEVBENORProcesses.Add(PID);
          else
            return;
        }
        else if(CurrentEVBENORProcesses.Contains(PID))
          CurrentEVBENORProcesses.Remove(PID);
      }
    }

    //---------------------
    internal sealed class FileFilteringStatus
    {
      /// <summary>
      /// Counts of items dropped per reason. StatusMessage turns the non-zero ones into the lines
      /// of the warning shown when nothing is left to analyze.
      /// </summary>
      public int FileDoesNotExists = 0;
      public int FileToolsetIsNotSupported = 0;
      public int FileExcludedByFilters = 0;
      public int CppAnalyzerDisabled = 0;
      public int CsAnalyzerDisabled = 0;

      /// <summary>
      /// Builds one line per non-zero counter, each on a new line, with bullets only when there are
      /// two or more. The text starts with a newline so it can be appended to another message.
      /// Example: 1 missing and 4 masked files give two bulleted lines carrying "1 file was" and "4
      /// files were"; all zeros give an empty string.
      /// </summary>
      public string StatusMessage
      {
        get
        {
          string result = string.Empty;
          List<string> messages = new List<string>();

          if(FileDoesNotExists > 0)
          {
            messages.Add(string.Format(Resources.CheckableFiles_FileDoesNotExist, FileDoesNotExists.ToString() + (FileDoesNotExists == 1 ? " file was" : " files were")));
          }
          if(FileToolsetIsNotSupported > 0)
          {
            messages.Add(string.Format(Resources.CheckableFiles_FileToolsetIsNotSupported, FileToolsetIsNotSupported.ToString() + (FileToolsetIsNotSupported == 1 ? " file" : " files")));
          }
          if(FileExcludedByFilters > 0)
          {
            messages.Add(string.Format(Resources.CheckableFiles_FileFileredOut, FileExcludedByFilters.ToString() + (FileExcludedByFilters == 1 ? " file was" : " files were")));
          }
          if(CppAnalyzerDisabled > 0)
          {
            messages.Add(string.Format(Resources.FilteredOutFiles, "C/C++", CppAnalyzerDisabled));
          }
          if(CsAnalyzerDisabled > 0)
          {
            messages.Add(string.Format(Resources.FilteredOutFiles, "C#", CsAnalyzerDisabled));
          }

          foreach(string message in messages)
          {
            result += Environment.NewLine + ((messages.Count > 1) ? "● " : "") + message;
          }

          return (string.IsNullOrEmpty(result)) ? result : Environment.NewLine + result;
        }
      }
    }

    /// <summary>
    /// Keeps items that are not individual files and drops C++ project files missing on disk and
    /// files matched by file or path masks. It then removes whole C# or C/C++ groups when all their
    /// analyzers are disabled, recording each count in status.
    /// </summary>
    private IEnumerable<IProcessableItem> ApplyPreAnalysisFilters(IEnumerable<IProcessableItem> allFiles, bool RunFromCommandLine, out FileFilteringStatus status)
    {
      // Per-call cache of mask decisions keyed by file name, so a file listed twice is checked
      // once.
      Hashtable FileExcludes = new Hashtable(); // key is sourcefile, value is bool "exclude?"

      status = new FileFilteringStatus();

      List<IProcessableItem> filteredFiles = new List<IProcessableItem>();

      foreach(IProcessableItem item in allFiles)
      {
        IIndividualFileItem file = item as IIndividualFileItem;
        if(file == null)
        {
          filteredFiles.Add(item);
          continue;
        }

        string sourceFileName = file.GetSourceFileName();

        // Only VSPkgCppProjectItem files are tested for existence; other file kinds go straight to
        // the mask check.
        if(file is VSPkgCppProjectItem && !NeedCreateCfgFiles((VSPkgCppProjectItem)file))
        {
          status.FileDoesNotExists++;
        }
        else if(NeedExcludeFileByFileAndDirMasks(sourceFileName, ref FileExcludes))
        {
          status.FileExcludedByFilters++;
        }
        else
        {
          filteredFiles.Add(file);
        }
      }

      // Checking CS analysis flag
      if(SettingsManager.Instance.Settings.DisableGAAnalysisCs
        && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs)
      {
        // C# items are dropped only when both C# groups are disabled. This removes every
        // ICsProjectContainingItem, project items included.
        int prevCsRelatedItemCount = filteredFiles.Count;
        filteredFiles = filteredFiles.Where(file => !(file is ICsProjectContainingItem)).ToList();
        int currCsRelatedItemCount = filteredFiles.Count;
        int disabledCsRelatedItemsCount = prevCsRelatedItemCount - currCsRelatedItemCount;
        if(disabledCsRelatedItemsCount > 0)
        {
          status.CsAnalyzerDisabled = disabledCsRelatedItemsCount;
        }
      }

      // Checking C/C++ analysis flag
      if(SettingsManager.Instance.Settings.Disable64BitAnalysis
        && SettingsManager.Instance.Settings.DisableCSAnalysis
        && SettingsManager.Instance.Settings.DisableGAAnalysis
        && SettingsManager.Instance.Settings.DisableOPAnalysis
        && SettingsManager.Instance.Settings.DisableMISRAAnalysis
        && SettingsManager.Instance.Settings.DisableOWASPAnalysis
        && SettingsManager.Instance.Settings.DisableAUTOSARAnalysis)
      {
        // C/C++ items go only when all seven C/C++ groups are disabled, and only those
        // implementing ICppSourceFileItem; other C++ project items stay.
        int prevCppRelatedItemCount = filteredFiles.Count;
        filteredFiles = filteredFiles.Where(file => !(file is ICppSourceFileItem)).ToList();
        int currCppRelatedItemCount = filteredFiles.Count;
        int disabledCppRelatedItemsCount = prevCppRelatedItemCount - currCppRelatedItemCount;
        if(disabledCppRelatedItemsCount > 0)
        {
          status.CppAnalyzerDisabled = disabledCppRelatedItemsCount;
        }
      }

      return filteredFiles;
    }

    /// <summary>
    /// Returns true when the item's source file exists on disk; ApplyPreAnalysisFilters counts
    /// false as a missing file.
    /// </summary>
    private bool NeedCreateCfgFiles(ICppSourceFileItem projectItem)
    {
      string fileName = projectItem.GetSourceFileName();

      if(File.Exists(fileName))
        return true;

      return false;
    }

    /// <summary>
    /// Decides exclusion from the settings' masks and caches the answer in pathExcludes. File masks
    /// test the file name and path masks the whole normalized path. An entry without wildcards
    /// matches as a case-insensitive prefix; otherwise FitsMask decides. Example: file mask "moc_"
    /// excludes "moc_main.cpp". The first match wins, and file masks are tried before path masks.
    /// </summary>
    private bool NeedExcludeFileByFileAndDirMasks(string fileName, ref Hashtable pathExcludes)
    {
      // A cached answer returns at once, before the trace scope is entered.
      if(pathExcludes.Contains(fileName))
        return (bool)pathExcludes[fileName];

      using(new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, fileName, TraceEventType.Verbose))
      {
        bool excludeFile = false;
        try
        {
          // An empty name is never excluded, and because it returns early it is not cached.
          if(string.IsNullOrEmpty(fileName))
          {
            excludeFile = false;
            return excludeFile;
          }

          string normalizedFileNamePath = PathUtils.NormalizePathMask(fileName);

          #region File Mask checking

          foreach(string fileMask in SettingsManager.Instance.Settings.FileMasks)
          {
            string normFileMask = PathUtils.NormalizePathMask(fileMask);
            string normalizedFilename = Path.GetFileName(normalizedFileNamePath);

            // Without this skip, an empty prefix would match every file name.
            if(string.IsNullOrEmpty(normFileMask))
              continue;

            if(!PathUtils.IsMask(normFileMask)
              && normalizedFilename.StartsWith(normFileMask, StringComparison.InvariantCultureIgnoreCase))
            {
              excludeFile = true;
              pathExcludes.Add(fileName, excludeFile);
              return excludeFile;
            }

            if(PathUtils.FitsMask(normalizedFilename, normFileMask))
            {
              excludeFile = true;
              pathExcludes.Add(fileName, excludeFile);
              return excludeFile;
            }
          }

          #endregion

          #region Path mask checking

          foreach(string pathMask in SettingsManager.Instance.Settings.PathMasks)
          {
            string normPathMask = PathUtils.NormalizePathMask(pathMask);

            if(string.IsNullOrEmpty(normPathMask))
              continue;

            if(!PathUtils.IsMask(normPathMask)
              && normalizedFileNamePath.StartsWith(normPathMask, StringComparison.InvariantCultureIgnoreCase))
            {
              excludeFile = true;
              pathExcludes.Add(fileName, excludeFile);
              return excludeFile;
            }

            // Asterisks are added on both sides, so a path mask can match anywhere in the path,
            // not just at its start.
            if(PathUtils.FitsMask(normalizedFileNamePath, "*" + normPathMask + "*"))
            {
              excludeFile = true;
              pathExcludes.Add(fileName, excludeFile);
              return excludeFile;
            }
          }

          #endregion

          // Keep decisions are cached too, so a kept file is not checked again.
          excludeFile = false;
          pathExcludes.Add(fileName, excludeFile);
          return excludeFile;
        }
        catch(Exception)
        {
          throw;
        }
        finally
        {
          // Traces the decision on every exit from the try; cached hits return earlier and are not
          // traced.
          TraceGuard.TraceMessage("#D118DD8#-7 NeedExcludeFileByFileAndDirMasks: returning with value", TraceEventType.Verbose);
          TraceGuard.TraceMessage("#D118DD8#-7 " + excludeFile, TraceEventType.Verbose);
        }
      }
    }

    //--------------------------------
    public void LoadUnparsedLogForUEProject(string logPath)
    {
      // Clears the list and parses the text log with the flag that also checks each batch against
      // the solution suppress files. Errors are reported, and best warnings are re-enabled in
      // every case.
      try
      {
        using(new ProcessingStarted(false))
        {
          DynamicErrorListControl.Instance.ClearErrorList();

          ProcessUnparsedOutput(logPath, true);
        }
      }
      catch(Exception e)
      {
        Utility.ProcessInternalError(e);
      }
      finally
      {
        DynamicErrorListControl.Instance.UnchekedBestWarnings(true);
      }
    }

    //--------------------------------
    public void LoadUnparsedLog(object param)
    {
      // Thread entry for LoadLog. param must be an object array holding the log path at index 0;
      // any other shape throws inside the try and is reported as an internal error.
      try
      {
        using(new ProcessingStarted(false))
        {
          object[] paramArr = (object[])param;
          string logPath = (string)paramArr[0];

          DynamicErrorListControl.Instance.ClearErrorList();

          ProcessUnparsedOutput(logPath);
        }
      }
      catch(Exception e)
      {
        Utility.ProcessInternalError(e);
      }
      finally
      {
        DynamicErrorListControl.Instance.UnchekedBestWarnings(true);
      }
    }

    //--------------------------------
    public void ProcessUnparsedOutput(string logFileName, bool isUnrealEngineProjectAutoLoadReport = false)
    {
      // Forwards with an empty project name, which stays in use until a Project: marker supplies
      // one.
      ProcessUnparsedOutput(logFileName, string.Empty, isUnrealEngineProjectAutoLoadReport);
    }

    /// <summary>
    /// Reads a text log line by line and parses it in batches. Blank lines and lines starting with
    /// # are skipped, and an encoding marker line turns on decoding for all later lines. Repeats
    /// already in the batch are dropped, except Project: lines. Each batch is split at Project:
    /// markers, and the first line of each piece names the project for the rest of it.
    /// </summary>
    public void ProcessUnparsedOutput(string logFileName, string projectName, bool isUnrealEngineProjectAutoLoadReport = false)
    {
      using(new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
      {
        try
        {
          // A null or empty name returns before the list is refreshed.
          if(string.IsNullOrEmpty(logFileName))
            return;

          // projectName is carried across pieces and batches: once a marker sets it, later text
          // without a marker is parsed under that name.
          if(projectName == null)
            projectName = string.Empty;

          DynamicErrorListControl.Instance.RefreshErrorList();

          var rawLines = new List<string>();

          var projectDirectoryPath = PluginInstance.GetProjectGroupDirectory();
          // The reader detects byte-order marks, so CurrentEncoding reflects the file's mark once
          // reading starts; decoding and parsing use that encoding.
          using(System.IO.StreamReader logfileStream = new StreamReader(logFileName))
          {
            bool hasEncodingMarker = false;
            string sourceLine = string.Empty;
            long lineBatchTotalLength = 0L;
            bool lineBatchHasProj = false;

            while((sourceLine = logfileStream.ReadLine()) != null)
            {
              // A skipped line is let through only when it is the last one, so the end-of-file
              // flush below still runs.
              bool lineIsSkipped = string.IsNullOrEmpty(sourceLine) || sourceLine.StartsWith("#");
              if(lineIsSkipped && !logfileStream.EndOfStream)
                continue;

              // The marker is looked for only on kept lines and is never added itself.
              if(!lineIsSkipped && sourceLine.StartsWith(CppAnalyzerDecoder.EncodeMarker))
              {
                hasEncodingMarker = true;
                lineIsSkipped = true;
                if(!logfileStream.EndOfStream)
                  continue;
              }

              if(hasEncodingMarker && !lineIsSkipped)
              {
                sourceLine = CppAnalyzerDecoder.DecodeString(sourceLine, logfileStream.CurrentEncoding);
              }

              bool currentSourceLineHasProjectName = sourceLine.StartsWith("Project:");
              // Repeats are found only within the current batch; after a flush the comparison
              // starts fresh.
              if(!lineIsSkipped && (currentSourceLineHasProjectName || !rawLines.Contains(sourceLine)))
              {
                if(currentSourceLineHasProjectName)
                {
                  lineBatchHasProj = true;
                }

                var trimmedLine = sourceLine.Trim();
                rawLines.Add(trimmedLine);
                lineBatchTotalLength += trimmedLine.Length;
              }

              // A batch is flushed at 20000 kept lines, 25000000 characters, or end of file. A
              // skipped last line still triggers the end-of-file flush.
              if(rawLines.Count == 20000 || lineBatchTotalLength >= 25000000L || logfileStream.EndOfStream)
              {
                // Records whether the first kept line holds a project marker; only then does the
                // first split piece begin with a project name.
                bool linebatchHasImplicitProjectName = rawLines.Count > 0 ? rawLines[0].Contains("Project:") : false;

                // Example: the kept lines "Project: App" and "a.cpp(10): message" join and split
                // into " App\r\na.cpp(10): message". The text before the first '\n' trims to
                // "App", and the rest is parsed under that name.
                var lineBatch = string.Join(Environment.NewLine, rawLines.ToArray());

                rawLines.Clear();
                var list = new List<ErrorInfo>();

                // Without any marker, the whole batch is one piece under the current project name.
                var lines = lineBatchHasProj
                              ? lineBatch.Split(new[] { "Project:" }, StringSplitOptions.RemoveEmptyEntries)
                              : new[] { lineBatch }; // test & MSBuild log always have "Project:" marks, incremental and from file doesn't always
                for(int index = 0; index < lines.Length; index++)
                {
                  var ind = lines[index].IndexOf('\n');
                  // A piece with no newline is skipped, such as a marker with nothing after it or
                  // a batch of a single kept line.
                  if(ind < 0) // separator not found, we don't want to parse this line then
                    continue;

                  // The first piece of a batch that did not start with a marker holds no name, and
                  // a piece starting with a newline has an empty name. Neither changes
                  // projectName.
                  if((index != 0 || linebatchHasImplicitProjectName) && ind > 0)
                  {
                    projectName = lines[index].Substring(0, ind).Trim();
                    if(lines[index].Length > ind + 1)
                    {
                      // The remainder is taken only when text follows the newline; otherwise the
                      // piece is parsed whole.
                      lines[index] = lines[index].Substring(ind + 1);
                    }
                  }

                  IList<string> compilerErrors;
                  Encoding currentEncoding = logfileStream.CurrentEncoding;
                  list.AddRange(
                      ErrorInfoExtentions.ProcessAnalyzerOutput(
                          string.Empty,
                          projectName,
                          string.Empty,
                          lines[index],
                          false,
                          currentEncoding,
                          SettingsManager.Instance.Settings,
                          out compilerErrors,
                          projectDirectoryPath));
                }

                // Suppression checks run only for auto-loaded UE reports; other loads append
                // messages unmarked.
                if(isUnrealEngineProjectAutoLoadReport)
                {
                  list = this.FilterMessagesFromSolutionSuppressFile(list);
                }

                if(list.Count > 0)
                {
                  // Each batch is appended as soon as it is parsed, so large logs fill the list
                  // step by step.
                  DynamicErrorListControl.Instance.AppendMessagesToErrorList(new Queue<ErrorInfo>(list));
                }

                // The batch counters restart; hasEncodingMarker and projectName carry over to the
                // next batch.
                lineBatchTotalLength = 0L;
                lineBatchHasProj = false;
              }
            }
          }

          TraceGuard.TraceMessage(string.Format("#D118DD8#-5 ProcessUnparsedOutput: number of messages in DataTable is {0}", DynamicErrorListControl.Instance.Plog.NumberOfRows),
                            TraceEventType.Information);
        }
        catch(Exception e)
        {
          Utility.ProcessInternalError(e, PluginInstance.GetProjectGroupFilename());
        }
      }
    }

    /// <summary>
    /// Marks each message as retired or not against every solution suppress file in turn. A message
    /// found in any of the files stays retired.
    /// </summary>
    public List<ErrorInfo> FilterMessagesFromSolutionSuppressFile(List<ErrorInfo> partialParsedOutput)
    {
      // Does nothing unless there are messages and the solution is a UE one. The project name
      // passed to the base is the solution file name without extension, so "Game.sln" is checked
      // as "Game". The list is updated in place and returned.
      var slnPath = PluginInstance.GetProjectGroupFilename();
      if(partialParsedOutput.Count > 0 && Utils.IsUnrealEngineSolution(slnPath))
      {
        var slnSuppressPaths = PluginInstance.GetSolutionSuppressPaths();
        foreach(var supprFilePath in slnSuppressPaths)
        {
          foreach(ErrorInfo ei in partialParsedOutput.ToList())
          {
            EVBENORMessageBase baseActual = RetiredMessageBase;
            ei.IsRetired = ei.IsRetired || baseActual.ContainsMessage(supprFilePath, ei, Path.GetFileNameWithoutExtension(slnPath));
          }
        }

      }
      return partialParsedOutput;
    }
    #region Internal stuff
    /// <summary>
    /// do all the necessary actions after analysis - annotations update, set flags, etc.
    /// </summary>
    public void PerformPostAnalysisActions(bool runFromCommandLine, int numberOfProcessedFiles, bool isIncremental, bool analysisWasAborted)
    {
      // Runs after a completed run that was not cut short by IDE shutdown. The window title and
      // icon change only while the window is hidden and visible rows exist.
      if(!EVBENORWindowIsVisible && DynamicErrorListControl.Instance.VisibleRowsCount > 0)
      {
        // remember that there's something new to trace to
        HasNewMessages = true;
        PluginInstance.UpdateEVBENORWindowPaneTitleAndIconForNewMessages();
      }

      // The filtered row count stands in for the number of messages in the decisions below.
      int MessageCount = DynamicErrorListControl.Instance.Plog.FilteredRowsCount;

      // fix log status, this log is full. logModified removing here.
      if(numberOfProcessedFiles == 1 || CurrentLogIsIncremental)
      {
        // A one-file run or an incremental log counts as saved. A multi-file run with messages is
        // marked modified, so LogModificationCheck offers saving later. A multi-file run without
        // messages keeps the current value.
        DynamicErrorListControl.Instance.LogModified = false;
      }
      else if(numberOfProcessedFiles > 1 && MessageCount > 0)
      {
        DynamicErrorListControl.Instance.LogModified = true;
      }

      // The incremental tray icon is hidden; the notification below still goes out when the
      // setting, the rows and the mode allow.
      DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();

      if(SettingsManager.Instance.Settings.ShowEVBENORTrayIcon
        && (DynamicErrorListControl.Instance.VisibleRowsCount > 0)
        && !runFromCommandLine
        && !Utility.GUITestMode)
      {
        if(!EVBENORWindowIsVisible)
        {
          DynamicErrorListControl.Instance.UpdateTrayNotification();
        }
      }

      // All nine groups, C/C++ and C#, must be off before the all-disabled note is logged; in that
      // case no empty-run notice is added.
      bool allChecksDisables = SettingsManager.Instance.Settings.Disable64BitAnalysis
                              && SettingsManager.Instance.Settings.DisableCSAnalysis
                              && SettingsManager.Instance.Settings.DisableOPAnalysis
                              && SettingsManager.Instance.Settings.DisableGAAnalysis
                              && SettingsManager.Instance.Settings.DisableGAAnalysisCs
                              && SettingsManager.Instance.Settings.DisableMISRAAnalysis
                              && SettingsManager.Instance.Settings.DisableOWASPAnalysis
                              && SettingsManager.Instance.Settings.DisableAUTOSARAnalysis
                              && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs;
      if(allChecksDisables)
      {
        Utility.LogMessageFromExtension(string.Empty, Resources.AllGroupsDisabled, string.Empty);
      }

      // A single row that is the renew notice, with a valid registration, counts as no real
      // messages, so the empty-run notice still appears.
      bool renewMessageIsShown = (MessageCount == 1 && DynamicErrorListControl.Instance.Plog.RenewMessageIsPresent && SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Valid);
      // show message "No messages found" in common error-log messages
      if(!runFromCommandLine
        && !isIncremental
        && (MessageCount == 0 || renewMessageIsShown)
        && !allChecksDisables)
      {
        // Aborted runs get the aborted notice instead of the no-messages notice.
        string msg = (analysisWasAborted) ? Resources.AnalysisWasAborted : Resources.NoMessagesFound;
        DynamicErrorListControl.Instance.AppendTransientMessageToErrorList(msg);
      }

      // Caches, including the queue of suppress files with errors, are dropped. The
      // retired-message base then saves all projects once the list is final.
      ClearChaches();
      RetiredMessageBase.SaveAllProjects();
    }

    /// <summary>
    /// Opens a log from the given path or from a file dialog. Plog and JSON extensions go to the
    /// error list's own loader, and any other extension picked in the dialog is parsed as text. A
    /// path passed in always goes to the plog loader. Loading runs on a separate STA thread.
    /// </summary>
    public void LoadLog(string logPath)
    {
      try
      {
        if(DynamicErrorListControl.Instance == null)
          return;

        #region get path to the file

        string fileToOpen;
        bool logIsUnparsed = false;

        if(string.IsNullOrEmpty(logPath))
        {
          // Only the dialog path first asks about saving a modified log; Cancel there aborts the
          // load.
          if(LogModificationCheck(LogModificationCheckType.OnLoad) == false)
            return;

          OpenFileDialog openDialog = new OpenFileDialog();
          openDialog.AddExtension = true;
          openDialog.DefaultExt = PlogFileExtensionUtils.PlogExtension.Substring(1);
          openDialog.Filter = PlogFileExtensionUtils.PlogOpenFileDialogFilter;

          if(SettingsManager.Instance.Settings.UseSolutionFolderAsInitial)
            openDialog.InitialDirectory = (string.IsNullOrEmpty(DynamicErrorListControl.Instance.CurrentLogDirectory)) ?
            PluginInstance.GetProjectGroupDirectory() : DynamicErrorListControl.Instance.CurrentLogDirectory;

          if(openDialog.ShowDialog() != DialogResult.OK)
            return;

          fileToOpen = openDialog.FileName;

          var fileExtension = Path.GetExtension(fileToOpen);

          // A file without an extension yields an empty string, not null, and is therefore parsed
          // as text as well.
          if(fileExtension != null && (!fileExtension.Equals(PlogFileExtensionUtils.PlogExtension, StringComparison.InvariantCultureIgnoreCase)
              && !fileExtension.Equals(PlogFileExtensionUtils.JsonLogExtension, StringComparison.InvariantCultureIgnoreCase)))
          {
            logIsUnparsed = true;
          }
        }
        else
        {
          fileToOpen = logPath;
        }

        // The license restriction is checked after the file is chosen, not before the open dialog.
        if(Utility.IsUnrealEngineSolution() &&
          !((SettingsManager.Instance.LicenseInfo.licenseType == LicenseInfoExtensions.LicenseTypes.EnterpriseLicense)
            || SettingsManager.Instance.LicenseInfo.IsFreeLicense()))
        {
          // Only enterprise or free licences may load logs while a UE solution is open; otherwise
          // a message with a link is shown and nothing loads.
          var msg = new MessageBoxLink(Resources.UnrealEngineRestrictionMessage,
                Resources.EvbenorDownloadTrialUrl, "here");
          msg.ShowDialog();
          return;
        }
        #endregion

        // For text logs, LoadUnparsedLog's finally turns best warnings back on after the load.
        DynamicErrorListControl.Instance.UnchekedBestWarnings(false);

        // The same file path goes to whichever loader is picked.
        Utility.RunCommandInThreadWithParam(!logIsUnparsed ? DynamicErrorListControl.Instance.LoadPLog : new ParameterizedThreadStart(LoadUnparsedLog),
          fileToOpen, false, ApartmentState.STA);
      }
      catch(Exception e)
      {
        Utility.ProcessInternalError(e, PluginInstance.GetProjectGroupFilename());
      }
    }

    /// <summary>
    /// When the control does not exist yet, the host is asked to show its window. This thread then
    /// polls once a second, without a timeout, until the control appears.
    /// </summary>
    public bool SaveLog(string param, SaveDialogType saveDialogType = SaveDialogType.File)
    {
      // If we still doesn't have table - activate window...

      if(DynamicErrorListControl.Instance == null)
      {
        PluginInstance.BringEVBENORToolWindowToFront();
        while(DynamicErrorListControl.Instance == null)
          Thread.Sleep(1000);
      }

      return DynamicErrorListControl.Instance.SaveXMLLog(param, saveDialogType);
    }

    /// <summary>
    /// Saves to the current log file; when the control does not exist yet, an empty path is passed.
    /// </summary>
    public bool SaveCurrentLog()
    {
      return SaveLog(DynamicErrorListControl.Instance == null ? string.Empty : DynamicErrorListControl.Instance.CurrentLogFile);
    }

    /// <summary>
    /// Returns false only when the user cancels the pending action. Nothing is asked when no log is
    /// loaded, the log is unmodified, or saving is set to No. For a normal log, OnFileProcessing
    /// with a known file and saving set to Yes saves without asking. OnLoad and other
    /// OnFileProcessing cases ask Yes, No or Cancel, and OnShutwown asks Yes or No. For an
    /// incremental log, only OnIncremental and MSBuild ask.
    /// </summary>
    public bool LogModificationCheck(LogModificationCheckType mode)
    {
      if(DynamicErrorListControl.Instance == null || !DynamicErrorListControl.Instance.LogModified)
        return true;

      if(SettingsManager.Instance.Settings.SaveModifiedLog == SaveModifiedLogStates.No)
        return true;

      if(!ProcessingEngine.Instance.CurrentLogIsIncremental)
      {
        if(mode == LogModificationCheckType.OnFileProcessing ||
            mode == LogModificationCheckType.OnLoad)
        {
          if(mode != LogModificationCheckType.OnLoad && !string.IsNullOrEmpty(DynamicErrorListControl.Instance.CurrentLogFile)
            && SettingsManager.Instance.Settings.SaveModifiedLog == SaveModifiedLogStates.Yes)
          {
            SaveCurrentLog();
            return true;
          }

          DialogResult dResult = Utility.QuestionMessage2(Resources.SaveModifiedLog);
          // No continues without saving.
          if(dResult == DialogResult.Cancel)
            return false;
          if(dResult == DialogResult.Yes)
          {
            SaveCurrentLog();
            return true;
          }
        }
        else if(mode == LogModificationCheckType.OnShutwown)
        {
          if(Utility.QuestionMessage(Resources.SaveModifiedLog) == DialogResult.Yes)
          {
            SaveCurrentLog();
            return true;
          }
        }
      }
      else if(mode == LogModificationCheckType.OnIncremental)
      {
        // Settings of incremental analysis have different user-friendly behavior.
        var resOfQuestion = Utility.QuestionMessageWithTitle(Resources.SaveModifiedLogIncremental, Resources.IncrementalStarting);
        if(resOfQuestion == DialogResult.Yes)
        {
          SaveCurrentLog();
        }
        else if(resOfQuestion == DialogResult.Cancel)
        {
          // disable incremental mode.
          SettingsManager.Instance.Settings.IncrementalAnalysis = false;
          // Cancel also saves the settings change and disables the incremental menu item, so the
          // setting stays off.
          SettingsManager.Instance.Save();
          PluginInstance.DisableIncrementalAnalysisMenuItem();
          return false;
        }
      }
      else if(mode == LogModificationCheckType.MSBuild)
      {
        // Settings of msbuild have different user-friendly behavior.
        var resOfQuestion = Utility.QuestionMessageWithTitle(Resources.SaveModifiedLogMSBuild, EnvironmentUtils.GetAppName());
        // Yes saves, No continues unsaved, and Cancel stops the action.
        if(resOfQuestion == DialogResult.Yes)
        {
          SaveCurrentLog();
        }

        if(resOfQuestion == DialogResult.Cancel)
        {
          return false;
        }
      }
      return true;
    }

    public enum LogModificationCheckType { OnFileProcessing, OnShutwown, OnIncremental, MSBuild, OnLoad };

    public enum SaveDialogType { Directory, File };

    /// <summary>
    /// One instance per run, created by InitializeProgressAsync and rewritten in place at each
    /// stage change; FileAnalyzed reads it for counts and time estimates.
    /// </summary>
    private class ProgressData
    {
      public DateTime DateTime;
      public int TotalFilesCount;
      public AnalysisStage AnalysisStage;

      public ProgressData(DateTime dateTime, int totalFilesCount, AnalysisStage analysisStage)
      {
        DateTime = dateTime;
        TotalFilesCount = totalFilesCount;
        this.AnalysisStage = analysisStage;
      }
    }

    /// <summary>
    /// Downloads and deserializes the update manifest, retrying when a proxy demands authentication
    /// (status 407). Any other web failure gives null silently; other exceptions show an error box
    /// and give null.
    /// </summary>
    private ApplicationUpdate LoadSiteFile()
    {

      ApplicationUpdate res = new ApplicationUpdate();

      XmlSerializer serializer = null;
      try
      {
        // If building the serializer throws, it stays null. Deserialize then fails inside the
        // attempt, and the general catch below turns that into null.
        serializer = new XmlSerializer(typeof(ApplicationUpdate));
      }
      catch(Exception)
      {
      }

      Uri versionXmlUri = _versionXmlUri;

      // Holds the retry state and stored proxy credentials; it is disposed when the method leaves.
      using(ProxyWithAuthenticationData requestContext = new ProxyWithAuthenticationData
      {
        RequestProcessed = false,
        CredentialsFromStoreObtained = false,
        NeedToSaveCredentials = false,
        ProxyUri = null
      })
      {
        // Loops until RequestProcessed is set. Success and every failure branch set it, except the
        // 407 path, where the outcome of HandleProxy and the context decide whether another
        // attempt follows.
        while(!requestContext.RequestProcessed)
        {
          try
          {
            var httpWebRequest = new WebClientWithTimeout(5000);
            // A proxy with credentials is set only when the context holds both a stored credential
            // and a proxy address.
            if(requestContext.CredentialInStore.Target != null && requestContext.ProxyUri != null) // If we have proxy credentials - use its.
            {
              httpWebRequest.Proxy = new WebProxy
              {
                Credentials =
                  new NetworkCredential(requestContext.CredentialInStore.Username, requestContext.CredentialInStore.Password),
                Address = requestContext.ProxyUri
              };
            }
            Stream siteFileStream = httpWebRequest.OpenRead(versionXmlUri);
            // DTD processing is ignored and no XmlResolver is given, so external references in the
            // manifest are not fetched.
            XmlReader siteFileReader = XmlReader.Create(siteFileStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
            res = (ApplicationUpdate)serializer.Deserialize(siteFileReader);

            // Credentials are saved only after a download that succeeded with them.
            if(requestContext.NeedToSaveCredentials)
            {
              requestContext.CredentialInStore.Save();
            }

            requestContext.RequestProcessed = true;
          }
          catch(WebException wex)
          {
            string statusExc = wex.Status.ToString();
            if(!string.IsNullOrWhiteSpace(statusExc))
            {
              // If proxy credentials need - ask this.
              if(wex.Message.Contains("(407)"))
              {
                // If credentials came from the store, DeleteAndResetState runs first. When
                // HandleProxy succeeds, the loop retries with what the context now holds. When it
                // fails, res is null and the loop ends only if the context marked the request
                // done.
                if(requestContext.CredentialsFromStoreObtained)
                {
                  requestContext.DeleteAndResetState();
                }

                if(!requestContext.HandleProxy(versionXmlUri, Utility.ProxyRequestHandler))
                {
                  res = null;
                }
              }
              else
              {
                // Any other web error marks the request done, so the loop ends with null and no
                // message.
                requestContext.RequestProcessed = true;
                res = null;
              }
            }
            else
            {
              res = null;
              requestContext.RequestProcessed = true;
            }
          }
          catch(Exception e)
          {
            // msg about connection problem.
            Utility.ErrorMessage(e.Message, "EVBENOR-Studio Updater");
            // The message is shown in an error box titled for the updater, and the result is null.
            res = null;
            requestContext.RequestProcessed = true;
          }
        }

        return res;
      }

    }

    /// <summary>
    /// Hard-coded local version, compared with the manifest in NeedUpdate.
    /// </summary>
    public static Version GetCurrentVersion()
    {
      return new Version("7.20.63382.3731");
    }

    /// <summary>
    /// Null means the manifest could not be read. A compatibility version other than "1" returns
    /// the local version, so NeedUpdate sees nothing newer. A malformed version text makes the
    /// Version constructor throw out of this method.
    /// </summary>
    private Version GetSiteVersion()
    {
      Version vers = GetCurrentVersion();

      ApplicationUpdate ccRes = LoadSiteFile();
      if(ccRes == null)
      {
        return null;
      }

      if(ccRes.CompatibilityVersion != "1")
      {
        return vers;
      }

      string versionString = ccRes.Version;
      vers = new Version(versionString);

      return vers;
    }

    /// <summary>
    /// Formats the major number, a two-digit minor and the build only when positive. Example: 3.4
    /// gives "3.04", and 3.12.7 gives "3.12.7".
    /// </summary>
    private string VersionToString(Version v)
    {
      string res = string.Empty;
      if(v.Build <= 0)
      {
        res = v.Major.ToString() + "." + v.Minor.ToString("00");
      }
      else
      {
        res = v.Major.ToString() + "." + v.Minor.ToString("00") + "." + v.Build.ToString();
      }

      return res;
    }

    /// <summary>
    /// Returns true only when a newer version exists, the user agrees and the updater process
    /// starts. Automatic checks honour the setting and run once per engine. Menu checks always run
    /// and report a missing connection or the current version.
    /// </summary>
    public bool NeedUpdate(bool CheckFromMenu)
    {
      if(!CheckFromMenu)
      {
        if(!SettingsManager.Instance.Settings.CheckForNewVersions)
          return false;

        if(AlreadyUpdateChecked)
          return false;
      }
      // Set before the network call, so a failed automatic check is not repeated.
      AlreadyUpdateChecked = true;

      Version localVersion = GetCurrentVersion();
      Version siteVersion = GetSiteVersion();

      if(siteVersion == null)
      {
        if(!CheckFromMenu)
          return false;

        Utility.InformationMessage(Resources.NoConnectionFound);
        return false;

      }

      // Versions compare component by component, so 7.3 is lower than 7.10.
      if(localVersion < siteVersion)
      {
        string questionMsg = string.Format(Resources.NeedForUpdate,
          VersionToString(localVersion), VersionToString(siteVersion));
        if(Utility.InformationMessageYesNo(questionMsg) == DialogResult.Yes)
        {
          string fileName = Resources.UpdaterFilename;

          // The updater is copied to the temp folder, overwriting any earlier copy, and started
          // from there.
          string startUpPath = EnvironmentUtils.GetModuleDirectory(null);

          string updaterName = startUpPath + Path.DirectorySeparatorChar + fileName;
          string tempDir = Path.GetTempPath() + Path.DirectorySeparatorChar + fileName;
          File.Copy(updaterName, tempDir, true);

          Process updaterProc = new Process();
          updaterProc.StartInfo.FileName = tempDir;

          // When the system proxy applies to the manifest address, its Authority (the host, plus
          // the port when not default) is passed to the updater as /proxy=.
          if(WebRequest.DefaultWebProxy != null && !WebRequest.DefaultWebProxy.IsBypassed(_versionXmlUri))
          {
            Uri webpUri = WebRequest.DefaultWebProxy.GetProxy(_versionXmlUri);
            updaterProc.StartInfo.Arguments = "/proxy=" + webpUri.Authority;
            updaterProc.StartInfo.UseShellExecute = false; // If true, exception "Cannot use proxy user-password which is >255 chars" will happen.
          }
          updaterProc.Start();
          return true;
        }
      }
      else
      {
        if(CheckFromMenu)
        {
          Utility.InformationMessage(string.Format(Resources.NoNeedForUpdate,
            VersionToString(localVersion)));
          return false;
        }
      }

      return false;
    }

    //-------------------------------
    public bool CheckRelativePathCorrectness(ref string path, string messageForDialog)
    {
      // Turns a stored path into an existing absolute file and writes it back through path. Paths
      // starting with the |?| marker are resolved against the source tree root. If that file is
      // missing, the user may open a project or pick a new root, and the result is checked again.
      // Returns false on blank input, a declined prompt, a cancelled folder pick or a
      // still-missing file.
      string newAbsolutePath = string.Empty;

      // path must not be null, since Trim is called on it directly.
      if(string.IsNullOrEmpty(path.Trim()))
      {
        return false;
      }

      var projectDir = PluginInstance.GetProjectGroupDirectory();
      if(path.StartsWith("|?|", StringComparison.InvariantCultureIgnoreCase))
      {
        newAbsolutePath = SettingsManager.Instance.Settings.TransformPathToAbsolute(path, projectDir);
        // A marker path that already resolves to an existing file returns at once.
        if(!File.Exists(newAbsolutePath))
        {
          string reqStr = string.Empty;
          var sourceTreeRoot = SettingsManager.Instance.Settings.GetActiveSourceTreeRoot(projectDir).Trim();
          if(SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot)
          {
            reqStr = Resources.RelativeMarkerAsSolutionIncorrect;
          }
          else if(string.IsNullOrEmpty(sourceTreeRoot))
          {
            // "Current directory to search source code" field is empty
            reqStr = Resources.RelativeMarkerAbsent;
          }
          else
          {
            // "Current directory to search source code" is not empty, but path is not correct
            reqStr = string.Format(Resources.RelativeMarkerIncorrect, sourceTreeRoot);
          }

          // You can manually change the location of source files OR change Current directory...
          string altQuestionMsg = messageForDialog + Environment.NewLine + reqStr;
          if(Utility.QuestionMessage(altQuestionMsg) == DialogResult.Yes)
          {
            // Trying to open project and use settings from the project.
            if(SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot)
            {
              // Runs the host's open-project command, then resolves again against the new solution
              // directory.
              ObmeRix.AppInstance.ExecuteDTECommand("File.OpenProject");
              projectDir = PluginInstance.GetProjectGroupDirectory();
              newAbsolutePath = SettingsManager.Instance.Settings.TransformPathToAbsolute(path, projectDir);
            }
            else
            {
              FolderBrowserDialog fbd = new FolderBrowserDialog();
              fbd.ShowNewFolderButton = false;
              // The host window owns the folder dialog unless EnableModeless(0) returns non-zero.
              // Modeless state is restored only when an owner was used.
              IWin32Window dialogOwner = PluginInstance.GetParent();
              if(ObmeRix.UIShell != null && ObmeRix.UIShell.EnableModeless(0) != 0)
              {
                dialogOwner = null;
              }
              DialogResult fbdResult = fbd.ShowDialog(dialogOwner);
              if(ObmeRix.UIShell != null && dialogOwner != null)
              {
                ObmeRix.UIShell.EnableModeless(1);
              }

              if(fbdResult == DialogResult.OK)
              {
                // The chosen folder, with a trailing separator, is saved as the source tree root
                // for all later lookups.
                SettingsManager.Instance.Settings.SourceTreeRoot = fbd.SelectedPath + Path.DirectorySeparatorChar;

                SettingsManager.Instance.Save();
                newAbsolutePath = SettingsManager.Instance.Settings.TransformPathToAbsolute(path, projectDir);
              }
              else
              {
                // Dialog is cancelled.
                return false;
              }
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          path = newAbsolutePath;
          return true;
        }
      }
      else
      {
        newAbsolutePath = path;
      }

      // Plain paths and re-resolved marker paths both get this final existence check.
      if(!File.Exists(newAbsolutePath))
      {
        int vredCodeCasted;
        string msgOpen = string.Format(Resources.FIleDoesNotExist, newAbsolutePath);
        // A path that parses as a whole number gets a different resource text in place of the
        // file-not-found message.
        if(Int32.TryParse(newAbsolutePath, out vredCodeCasted))
          msgOpen = Resources.TrialResultsObfuscated;
        Utility.InformationMessage(msgOpen);
        return false;
      }
      else
      {
        path = newAbsolutePath;
      }

      return true;
    }

    //-------------------------------
    public bool OpenRelativePathAndPerformNavigation(string path, int line, int column, int[] hightLightLines = null)
    {
      // The prompt shows the path with the |?| marker removed; the best-warnings tip appears
      // whether or not the file opened.
      bool opened = false;
      if(Instance.CheckRelativePathCorrectness(ref path,
        string.Format(Resources.RelativeMarkerPresent, "file", path.Replace("|?|", string.Empty))))
      {
        opened = PluginInstance.OpenFileInIDEAndNavigateTo(path, line, column, hightLightLines);
      }

      DynamicErrorListControl.Instance.ShowWindowBestWarningsTip();

      return opened;
    }
  }
  #endregion

}
