/*
 * Wraps the base suppression-file class so that each overridden operation, including the
 * file-change handler, runs while holding one shared lock, and only one thread at a time works on
 * the cached suppression data. Each override passes its arguments unchanged to the base method
 * through a lambda, and the helpers run that lambda inside the lock. Event subscribe and
 * unsubscribe use a second lock. Both lock objects are static, so all instances in the process
 * share them, not just calls on one object.
 */
namespace BelraVex.ObmeRix.Suppression
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.IO;

  using CommonTypes;

  /// <summary>
  /// Sealed, so no subclass can add an override that skips the locking wrappers.
  /// </summary>
  public sealed class SynchronousEVBENORMessageBase : EVBENORMessageBase
  {
/// <summary>
    /// Synchronize the execution of methods that access the cache of the project's suppression file between different threads.

    /// </summary>

    static readonly object _methodExecutionLocker = new object();


    /// <summary>

    /// Synchronize accessing the cache to the project suppression file between different threads

    /// </summary>

    static readonly object _eventAccessorLocker = new object();
    
    /// <summary>
    /// Constructors only forward to the matching base constructor and add no state.
    /// </summary>
    public SynchronousEVBENORMessageBase(Func<string, bool> projectIsLoadedInIde, int maxThreadCount, Func<string> tfPath) : base(projectIsLoadedInIde, maxThreadCount, tfPath)
    {
    }

    public SynchronousEVBENORMessageBase(Func<string, bool> projectIsLoadedInIde, Func<string> tfPath) : base(projectIsLoadedInIde, tfPath)
    {
    }

    public SynchronousEVBENORMessageBase(int maxThreadCount) : base(maxThreadCount)
    {
    }

    public SynchronousEVBENORMessageBase()
    {
    }

    /// <summary>
    /// Subscribing uses the event lock, not the method lock. A thread can therefore add or remove a
    /// handler while another thread is inside a long-running locked method, without waiting for it.
    /// </summary>
    public override event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError
    {
      add { ExecuteEventAccessorSynchronously(() => base.SuppressMessageError += value); }
      remove { ExecuteEventAccessorSynchronously(() => base.SuppressMessageError -= value); }
    }

    public override event SuppressErrorCallbackHandler SuppressMessageErrorCallback
    {
      add { ExecuteEventAccessorSynchronously(() => base.SuppressMessageErrorCallback += value); }
      remove { ExecuteEventAccessorSynchronously(() => base.SuppressMessageErrorCallback -= value); }
    }

    /// <summary>
    /// Read-only queries are serialized as well. A lookup then never sees the cache halfway through
    /// an add, remove or refresh on another thread.
    /// </summary>
    public override bool IsPrimarySuppressFile(string aSuppressPath)
    {
      return ExecuteMethodSynchronously(() => base.IsPrimarySuppressFile(aSuppressPath));
    }

    public override bool AddMessage(string aSuppressPath, ErrorInfo anErrorInfo, string projectName, bool markCreatedSuppressFileAsPrimary)
    {
      return ExecuteMethodSynchronously(() => base.AddMessage(aSuppressPath, anErrorInfo, projectName, markCreatedSuppressFileAsPrimary));
    }


    public override bool ContainsMessageInSuppressFile(string aSuppressPath, ErrorInfo anErrorInfo, string projectName)
    {
      return ExecuteMethodSynchronously(() => base.ContainsMessageInSuppressFile(aSuppressPath, anErrorInfo, projectName));
    }

    public override bool ContainsMessage(string aSuppressPath, ErrorInfo anErrorInfo, string projectName, bool disbaleSyncSuppress)
    {
      return ExecuteMethodSynchronously(() => base.ContainsMessage(aSuppressPath, anErrorInfo, projectName, disbaleSyncSuppress));
    }

    public override bool ContainsProject(string aSuppressPath)
    {
      return ExecuteMethodSynchronously(() => base.ContainsProject(aSuppressPath));
    }

    /// <summary>
    /// Has no result, so it goes through the void overload of the method wrapper.
    /// </summary>
    public override void RefreshInterProjectCache(IEnumerable<string> tablePaths, IEnumerable<string> solutionSuppressPaths)
    {
      ExecuteMethodSynchronously(() => base.RefreshInterProjectCache(tablePaths, solutionSuppressPaths));
    }

    public override bool RemoveMessage(string aSuppressPath, ErrorInfo anErrorInfo, string projectName)
    {
      return ExecuteMethodSynchronously(() => base.RemoveMessage(aSuppressPath, anErrorInfo, projectName));
    }

    public override int RemoveNotExistsMessages(string aSuppressPath, DataTable messages)
    {
      return ExecuteMethodSynchronously(() => base.RemoveNotExistsMessages(aSuppressPath, messages));
    }

    public override List<InternalSuppressMessage> GetUniqueMessages(string aSuppressPath)
    {
      return ExecuteMethodSynchronously(() => base.GetUniqueMessages(aSuppressPath));
    }

    public override EVBENORMessageTable GetSuppressFileTable(string aSuppressPath, string projectName, bool markSuppressFileAsPrimary)
    {
      return ExecuteMethodSynchronously(() => base.GetSuppressFileTable(aSuppressPath, projectName, markSuppressFileAsPrimary));
    }

    public override bool RemoveProject(string aSuppressPath)
    {
      return ExecuteMethodSynchronously(() => base.RemoveProject(aSuppressPath));
    }

    public override IEnumerable<string> SaveAllProjects()
    {
      return ExecuteMethodSynchronously(() => base.SaveAllProjects());
    }

    /// <summary>
    /// Change notifications can arrive on whatever thread raises them. Running them under the
    /// method lock keeps them from interleaving with reads or writes of the cache.
    /// </summary>
    protected override void OnSuppressFileAffected(object sender, FileSystemEventArgs fileSystemEventArgs)
    {
      ExecuteMethodSynchronously(() => base.OnSuppressFileAffected(sender, fileSystemEventArgs));
    }

    private void ExecuteEventAccessorSynchronously(Action action)
    {
      ExecuteSynchronously(action, _eventAccessorLocker);
    }

    /// <summary>
    /// The void and value-returning overloads both use the same method lock, so they exclude each
    /// other.
    /// </summary>
    private void ExecuteMethodSynchronously(Action action)
    {
      ExecuteSynchronously(action, _methodExecutionLocker);
    }

    private T ExecuteMethodSynchronously<T>(Func<T> action)
    {
      return ExecuteSynchronously(action, _methodExecutionLocker);
    }

    /// <summary>
    /// C# lock is re-entrant for the thread that holds it. If a base method calls another
    /// overridden member on this instance, it enters again without deadlock. If the action throws,
    /// the lock is released and the exception propagates to the caller.
    /// </summary>
    private static void ExecuteSynchronously(Action action, object locker)
    {
      lock (locker)
      {
        action();
      }
    }

    /// <summary>
    /// The result is computed while the lock is held and then returned after the lock is released.
    /// </summary>
    private static T ExecuteSynchronously<T>(Func<T> action, object locker)
    {
      lock (locker)
      {
        return action();
      }
    }
  
  }
}
