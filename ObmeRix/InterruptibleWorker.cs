/*
 * Runs BackgroundWorker work on a thread that another caller can stop with Abort. OnDoWork records
 * the running thread. It turns a thread abort or any other exception into a cancelled result, so
 * RunWorkerCompleted reports cancellation instead of an error.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix
{
    [ComVisible(false)]
    public class InterruptibleWorker : BackgroundWorker
    {
        private delegate void WorkerCompletedInternalHandler(RunWorkerCompletedEventArgs e);

        private Thread workerThread = null;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException) // tread abort exception
            {
                e.Cancel = true; //We must set Cancel property to true! 
                // Without ResetAbort, the abort exception would be raised again at the end of this
                // catch block.
                Thread.ResetAbort(); //Prevents ThreadAbortException propagation
            }
            catch (Exception ex)
            {
                // Other failures go to the internal error handler and do not reach
                // BackgroundWorker's error result.
                Utility.ProcessInternalError(ex);
                e.Cancel = true; //We must set Cancel property to true!
            }
            finally
            {
                workerThread = null;
            }
        }

        public void Abort()
        {
            // workerThread is null when no work is running, and then the call does nothing.
            if (workerThread != null)
            {
                try
                {
                    workerThread.Abort();
                }
                catch (ThreadAbortException)
                {
                }
                workerThread = null;
            }
        }

        public InterruptibleWorker() { }
    }
}
