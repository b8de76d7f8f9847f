/*
 * A task scheduler that runs queued tasks on dedicated threads, at most a fixed number at once,
 * can be paused, and skips tasks that report themselves blocked. QueueTask appends to a shared
 * linked list and starts a new worker only while fewer than the limit are active. Each worker
 * repeatedly removes the first unblocked task and runs it, exiting once the list is empty. While
 * paused, workers wait instead of taking tasks unless the cancellation token is set. The list and
 * the worker counter are only touched under lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelraVex.ObmeRix.CommonTypes {
    /// <summary>
    /// Pause and Continue only flip a flag; workers poll it on each loop, waiting up to one second
    /// between checks.
    /// </summary>
    public abstract class PausableTaskScheduler : TaskScheduler {
        private bool _isPaused;

        public void Pause() {
            this._isPaused = true;
        }

        public void Continue() {
            this._isPaused = false;
        }

        public bool IsPaused {
            get {
                return this._isPaused;
            }
        }
    }

    public class LimitedConcurrencyLevelTaskScheduler : PausableTaskScheduler {
        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism) {
            if(maxDegreeOfParallelism < 1) {
                // A limit below 1 is rejected, since no worker could ever start.
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            }

            this._maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        /// <summary>
        /// The token only affects pausing: once cancellation is requested, workers ignore the pause
        /// and keep taking tasks.
        /// </summary>
        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism, CancellationToken token)
            : this(maxDegreeOfParallelism) {
            this._cancellationToken = token;
        }

        public sealed override int MaximumConcurrencyLevel {
            get { return this._maxDegreeOfParallelism; }
        }

        protected sealed override void QueueTask(Task task) {
            lock(this._tasks) {
                this._tasks.AddLast(task);

                // At the limit the task only waits in the list; a running worker takes it on a
                // later loop.
                if(this._delegatesQueuedOrRunning >= this._maxDegreeOfParallelism) {
                    return;
                }

                // The counter rises under the lock before the thread starts, so concurrent
                // QueueTask calls cannot exceed the limit.
                ++this._delegatesQueuedOrRunning;
                CreateWorkerThread();
            }
        }

        private void CreateWorkerThread() {
            // Limit threads to 16 MiB of stack per thread
            const int maxStack = 64 * 64 * 4096; // 16777216

            var thread = new Thread(_ => {
                // The thread-static flag marks this thread as a worker, which is the only place
                // inlining is allowed.
                _currentThreadIsProcessingItems = true;
                try {
                    ProcessTasks();
                } finally {
                    _currentThreadIsProcessingItems = false;
                }
            }, maxStack) {
                Name = "EVBENOR-Studio Task Thread",
            };
            thread.Start();
        }

        private void ProcessTasks() {
            while(true) {
                Task item;

                lock(this._tasks) {
                    if(this._tasks.Count == 0) {
                        // If there's no more work to do, this thread can go away
                        --this._delegatesQueuedOrRunning;
                        break;
                    }

                    if(IsPaused) {
                        if(!this._cancellationToken.IsCancellationRequested) {
                            // Monitor.Wait releases the lock while waiting; with nothing pulsing
                            // it, the one-second timeout is what brings the recheck.
                            Monitor.Wait(this._tasks, 1000);
                            continue;
                        }
                    }

                    LinkedListNode<Task> node = this._tasks.First;

                    // Get the first non-blocked task.
                    while(node is not null && node.Value is IBlockable blockable && blockable.IsBlocked) {
                        node = node.Next;
                    }

                    if(node is null) {
                        // When every queued task is blocked the worker loops again at once,
                        // rechecking until a blocking task completes or new work arrives.
                        continue;
                    }

                    item = node.Value;
                    this._tasks.Remove(node);
                }

                // Runs outside the lock so other workers and QueueTask can use the list meanwhile.
                TryExecuteTask(item);
            }
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
            // If this thread isn't already processing a task, we don't support inlining
            if(!_currentThreadIsProcessingItems) {
                return false;
            }

            // If the task was previously queued, remove it from the queue
            if(taskWasPreviouslyQueued) {
                // Removes the task from the list so a worker does not pick it up again after it
                // runs inline here.
                TryDequeue(task);
            }

            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task) {
            lock(this._tasks) {
                return this._tasks.Remove(task);
            }
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks() {
            bool lockTaken = false;

            try {
                // Does not block; when the lock is held elsewhere no snapshot is returned and
                // NotSupportedException is thrown instead.
                Monitor.TryEnter(this._tasks, ref lockTaken);

                if(lockTaken) {
                    return this._tasks.ToArray();
                }

                throw new NotSupportedException();
            }
            finally {
                if(lockTaken) {
                    Monitor.Exit(this._tasks);
                }
            }
        }

        // Whether the current thread is processing work items.
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        // The maximum concurrency level allowed by this scheduler.
        private readonly int _maxDegreeOfParallelism;

        // The list of tasks to be executed
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>(); // protected by lock(_tasks)

        // Indicates whether the scheduler is currently processing work items.
        private int _delegatesQueuedOrRunning = 0; // protected by lock(_tasks)

        /// <summary>
        /// None is never cancelled, so without a token a paused scheduler always waits.
        /// </summary>
        private CancellationToken _cancellationToken = CancellationToken.None;
    }
}
