/*
 * Makes the suppression message store run its public operations and its file-change handler one at
 * a time. Each override passes a lambda that calls the base implementation to a helper, which
 * takes one of two static locks before running it. Because the locks are static, calls on
 * different instances also wait for each other. Adding and removing event handlers uses its own
 * lock, so those are ordered among themselves but not against method calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    public sealed class SynchronousEVBENORMessageBase: EVBENORMessageBase
    {
        /// <summary>
        /// Shared by every instance; guards all overridden methods, including the file-system
        /// change callback.
        /// </summary>
        private static readonly object _methodExecutionLocker = new();
        /// <summary>
        /// Kept apart from the method lock, so adding or removing a handler does not wait for a
        /// running operation.
        /// </summary>
        private static readonly object _eventAccessorLocker = new();

        public SynchronousEVBENORMessageBase(Func<string, bool> projectIsLoadedInIde, int maxThreadCount, Func<string> tfPath) 
            : base(projectIsLoadedInIde, maxThreadCount, tfPath) {}

        public SynchronousEVBENORMessageBase(Func<string, bool> projectIsLoadedInIde, Func<string> tfPath) 
            : base(projectIsLoadedInIde, tfPath) {}
        
        public SynchronousEVBENORMessageBase(int maxThreadCount) : base(maxThreadCount) {}
        
        public SynchronousEVBENORMessageBase() {}

        public override event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError
        {
            add => ExecuteEventAccessorSynchronously(() => base.SuppressMessageError += value);
            remove => ExecuteEventAccessorSynchronously(() => base.SuppressMessageError -= value);
        }
        public override event SuppressErrorCallbackHandler SuppressMessageErrorCallback
        {
            add => ExecuteEventAccessorSynchronously(() => base.SuppressMessageErrorCallback += value);
            remove => ExecuteEventAccessorSynchronously(() => base.SuppressMessageErrorCallback -= value);
        }

        public override bool AddMessage(string aSuppressPath, ErrorInfo anErrorInfo, string projectName) => ExecuteMethodSynchronously(() => base.AddMessage(aSuppressPath, anErrorInfo, projectName));

        public override bool ContainsMessage(string aSuppressPath, ErrorInfo anErrorInfo, string projectName) => ExecuteMethodSynchronously(() => base.ContainsMessage(aSuppressPath, anErrorInfo, projectName));

        public override bool ContainsProject(string aSuppressPath) => ExecuteMethodSynchronously(()=> base.ContainsProject(aSuppressPath));

        public override void RefreshInterProjectCache(IEnumerable<string> tablePaths, IEnumerable<string> solutionSuppressPaths) => ExecuteMethodSynchronously(() => base.RefreshInterProjectCache(tablePaths, solutionSuppressPaths));

        public override bool RemoveMessage(string aSuppressPath, ErrorInfo anErrorInfo, string projectName) => ExecuteMethodSynchronously(() => base.RemoveMessage(aSuppressPath, anErrorInfo, projectName));

        public override bool RemoveProject(string aSuppressPath) => ExecuteMethodSynchronously(() => base.RemoveProject(aSuppressPath));

        /// <summary>
        /// The method group converts to Func&lt;T&gt;, which picks the generic helper, so the
        /// result is produced while the lock is held.
        /// </summary>
        public override IEnumerable<string> SaveAllProjects() => ExecuteMethodSynchronously(base.SaveAllProjects);

        /// <summary>
        /// Shares the lock with the public methods, so a notification that arrives while another
        /// call is running waits until that call releases the lock.
        /// </summary>
        protected override void OnSuppressFileAffected(object sender, FileSystemEventArgs fileSystemEventArgs) => ExecuteMethodSynchronously(() => base.OnSuppressFileAffected(sender, fileSystemEventArgs));

        private void ExecuteEventAccessorSynchronously(Action action) => ExecuteSynchronously(action, _eventAccessorLocker);

        private void ExecuteMethodSynchronously(Action action) => ExecuteSynchronously(action, _methodExecutionLocker);

        private T ExecuteMethodSynchronously<T>(Func<T> action) => ExecuteSynchronously(action, _methodExecutionLocker);

        /// <summary>
        /// The lock statement is reentrant on one thread, so if a base method calls another
        /// overridden member, the nested call goes ahead instead of deadlocking.
        /// </summary>
        private static void ExecuteSynchronously(Action action, object locker)
        {
            lock (locker)
            {
                action();
            }
        }
        
        /// <summary>
        /// The lock is released after action returns its value; if action throws, the lock is still
        /// released and the exception reaches the caller.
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
