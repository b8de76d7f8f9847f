/*
 * A Task that reports itself blocked while any task in a given set is still incomplete, and that
 * carries a weight. It does not wait on those tasks itself; a scheduler that checks IBlockable,
 * such as LimitedConcurrencyLevelTaskScheduler, skips it until IsBlocked turns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraVex.ObmeRix.CommonTypes {
    public class BlockableTask : Task, IBlockable, IWeighted {

        private IEnumerable<Task> BlockingTasks { get; set; } = Enumerable.Empty<Task>();

        /// <summary>
        /// Computed on every read, so a lazy sequence is enumerated again each time; an empty set
        /// means never blocked.
        /// </summary>
        public bool IsBlocked { get { return BlockingTasks.Any(bt => !bt.IsCompleted); } }

        public uint Weight { get; }

        public BlockableTask(Action action, uint weight = 0)
            : base(action.Invoke) {

            this.Weight = weight;
        }

        public BlockableTask(Action action, IEnumerable<Task> blockingTasks, uint weight = 0)
            : this(action, weight) {

            if (blockingTasks is null) {
                throw new ArgumentException("Blocking task list shouldn't be null");
            }

            this.BlockingTasks = blockingTasks;
        }

        /// <summary>
        /// This overload leaves Weight at 0.
        /// </summary>
        public BlockableTask(Action<object> action, object state, IEnumerable<Task> blockingTasks)
            : base(action, state) {

            if (blockingTasks is null) {
                throw new ArgumentException("Blocking task list shouldn't be null");
            }

            this.BlockingTasks = blockingTasks;
        }
    }
}
