/*
 * Wraps the message base so each overridden operation runs under a lock, which makes calls from
 * different threads run one at a time. Method calls, including the suppress-file change handler,
 * share one lock. Event subscription and removal use another lock, so subscribing does not wait
 * for a running operation. Both locks are static, so all instances of this class are serialized
 * together. Because C# locks are reentrant, a base method that calls another overridden member on
 * the same thread does not block itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
  public sealed class SynchronousEVBENORMessageBase : EVBENORMessageBase
  {
    #region Constructors

    /// <summary>
    /// The constructors only pass their arguments on to the base class.
    /// </summary>
    public SynchronousEVBENORMessageBase(
      Func<string, bool> projectIsLoadedInIde,
      int maxThreadCount,
      Func<string> tfPath)
      : base(projectIsLoadedInIde, maxThreadCount, tfPath)
    {}

    public SynchronousEVBENORMessageBase(
      Func<string, bool> projectIsLoadedInIde,
      Func<string> tfPath)
      : base(projectIsLoadedInIde, tfPath)
    {}

    public SynchronousEVBENORMessageBase(int maxThreadCount)
      : base(maxThreadCount)
    {}

    public SynchronousEVBENORMessageBase()
    {}

    #endregion

    #region Events

    public override event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError
    {
      add
      {
        ExecuteEventAccessorSynchronously(
          () => base.SuppressMessageError += value
          );
      }
      remove
      {
        ExecuteEventAccessorSynchronously(
          () => base.SuppressMessageError -= value
          );
      }
    }

    public override event SuppressErrorCallbackHandler SuppressMessageErrorCallback
    {
      add
      {
        ExecuteEventAccessorSynchronously(
          () => base.SuppressMessageErrorCallback += value
          );
      }
      remove
      {
        ExecuteEventAccessorSynchronously(
          () => base.SuppressMessageErrorCallback -= value
          );
      }
    }

    #endregion

    #region Public methods

    public override bool AddMessage(
      string aSuppressPath,
      ErrorInfo anErrorInfo,
      string projectName)
    {
      return ExecuteMethodSynchronously(() => base.AddMessage(
        aSuppressPath,
        anErrorInfo,
        projectName));
    }

    public override bool ContainsMessage(
      string aSuppressPath,
      ErrorInfo anErrorInfo,
      string projectName)
    {
      return ExecuteMethodSynchronously(() => base.ContainsMessage(
        aSuppressPath,
        anErrorInfo,
        projectName));
    }

    public override bool ContainsProject(
      string aSuppressPath)
    {
      return ExecuteMethodSynchronously(() => base.ContainsProject(
        aSuppressPath));
    }

    public override void RefreshInterProjectCache(
      IEnumerable<string> tablePaths,
      IEnumerable<string> solutionSuppressPaths)
    {
      ExecuteMethodSynchronously(() => base.RefreshInterProjectCache(
        tablePaths,
        solutionSuppressPaths));
    }

    public override bool RemoveMessage(
      string aSuppressPath,
      ErrorInfo anErrorInfo,
      string projectName)
    {
      return ExecuteMethodSynchronously(() => base.RemoveMessage(
        aSuppressPath,
        anErrorInfo,
        projectName));
    }

    public override bool RemoveProject(
      string aSuppressPath)
    {
      return ExecuteMethodSynchronously(() => base.RemoveProject(
        aSuppressPath));
    }

    public override IEnumerable<string> SaveAllProjects()
    {
      return ExecuteMethodSynchronously(() =>
        base.SaveAllProjects());
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Takes the same lock as the public methods, so a file-change notification cannot interleave
    /// with an add, remove, save or refresh that is already running.
    /// </summary>
    protected override void OnSuppressFileAffected(
      object sender,
      FileSystemEventArgs fileSystemEventArgs)
    {
      ExecuteMethodSynchronously(() =>
        base.OnSuppressFileAffected(
          sender,
          fileSystemEventArgs));
    }

    private void ExecuteEventAccessorSynchronously(
      Action action)
    {
      ExecuteSynchronously(action, _eventAccessorLocker);
    }

    private void ExecuteMethodSynchronously(
      Action action)
    {
      ExecuteSynchronously(action, _methodExecutionLocker);
    }

    private T ExecuteMethodSynchronously<T>(
      Func<T> action)
    {
      return ExecuteSynchronously(action, _methodExecutionLocker);
    }

    /// <summary>
    /// Both overloads hold the lock for the whole action, and the lock statement releases it even
    /// when the action throws.
    /// </summary>
    private static void ExecuteSynchronously(
      Action action,
      object locker)
    {
      lock (locker)
      {
        action();
      }
    }

    private static T ExecuteSynchronously<T>(
      Func<T> action,
      object locker)
    {
      lock (locker)
      {
        return action();
      }
    }

    #endregion

    #region Data members

    /// <summary>
    /// Shared by every method override and by the file-change handler.
    /// </summary>
    private static readonly object
      _methodExecutionLocker = new object();

    private static readonly object
      _eventAccessorLocker = new object();

    #endregion
  }
}
