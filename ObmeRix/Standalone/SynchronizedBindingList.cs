/*
 * A BindingList that raises AddingNew and ListChanged through the SynchronizationContext current
 * when the list was constructed, using a blocking Send. A list filled from a worker thread
 * therefore notifies bound controls on the creating thread; with no captured context, events fire
 * on the calling thread.
 */
using System.Threading;
using System.ComponentModel;

namespace BelraVex.ObmeRix.Standalone {
    public class SynchronizedBindingList<T> : BindingList<T> {
        private SynchronizationContext ctx = SynchronizationContext.Current;

        protected override void OnAddingNew(AddingNewEventArgs e) {
            if (ctx != null)
                ctx.Send(a => BaseAddingNew(e), null);
            else
                BaseAddingNew(e);
        }

        private void BaseAddingNew(AddingNewEventArgs e) {
            base.OnAddingNew(e);
        }

        protected override void OnListChanged(ListChangedEventArgs e) {
            if (ctx != null)
                ctx.Send(a => BaseListChanged(e), null);
            else
                BaseListChanged(e);
        }

        private void BaseListChanged(ListChangedEventArgs e) {
            base.OnListChanged(e);
        }
    }
}
