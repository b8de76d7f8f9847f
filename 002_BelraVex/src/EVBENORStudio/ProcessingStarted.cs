/*
 * Marks one analysis run as active for as long as the object lives. The constructor waits for any
 * earlier run to end, sets the shared static flags and registers this object as the thread's COM
 * message filter. Dispose puts the earlier filter back, updates the UI and clears the flags. The
 * filter accepts every incoming COM call. It retries a call rejected with retry-later after 150 ms
 * and cancels any other rejected call.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Tracks the spirit of check start. Prohibit re-starting. Do post-processing after analysing (inform the dll that the work had been done).
    /// </summary>
    public sealed class ProcessingStarted : MarshalByRefObject, IDisposable, IMessageFilter
    {
        const int PENDINGMSG_WAITNOPROCESS = 2;
        const int SERVERCALL_RETRYLATER = 2;

        const int SERVERCALL_ISHANDLED = 0;
        /// <summary>
        /// Holds the filter that was registered before this one, so that Dispose can register it
        /// again.
        /// </summary>
        private IMessageFilter oldFilter;
        [DllImport("ole32.dll", EntryPoint = "CoRegisterMessageFilter")]
        private static extern int CoRegisterMessageFilter(IMessageFilter lpMessageFilter, out IMessageFilter lplpMessageFilter);

        /// <summary>
        /// These flags are read by other classes. The C++ project events handler sets
        /// ProjectItemsHaveBeenChanged during a run, and Initialize resets it when each run starts.
        /// </summary>
        public static volatile bool IsRunning;
        public static volatile bool IsRunningAndIncremental;
        public static volatile bool ProjectItemsHaveBeenChanged; //If there was deleted file. 

        public ProcessingStarted(bool IsIncremental = false)
        {
            Initialize(IsIncremental);
        }

        public void Initialize(bool IsIncremental)
        {
            // Checks every 100 ms until the previous run's Dispose clears IsRunning.
            while (IsRunning)
                Thread.Sleep(100);

            IsRunning = true;
            IsRunningAndIncremental = IsIncremental;
            ProjectItemsHaveBeenChanged = false;

            int dwRet = CoRegisterMessageFilter(this, out oldFilter);

            // IsRunning was just set to true, so this call passes false.
            ProcessingEngine.PluginInstance.EnableCommands(!IsRunning);
        }

        public void Dispose()
        {
            // While the IDE is shutting down, only the flags are cleared. The old filter is not
            // registered again and the UI is not touched.
            if (ProcessingEngine.PluginInstance.IDEWantsShutDown())
            {
                IsRunning = false;
                IsRunningAndIncremental = false;
                return;
            }

            IMessageFilter pOldFilter;
            int dwDummy = CoRegisterMessageFilter(oldFilter, out pOldFilter);

            if (DynamicErrorListControl.Instance != null)
            {
                DynamicErrorListControl.Instance.DumpTestData();
            }

            if (!ProcessingEngine.PluginInstance.IDEWantsShutDown())
            {
                // IsRunning is not cleared until the end of this method, so this call passes its
                // value from before the clear.
                ProcessingEngine.PluginInstance.EnableCommands(IsRunning);
            }

            if (!ProcessingEngine.PluginInstance.IDEWantsShutDown())
            {
                if (DynamicErrorListControl.Instance != null)
                {
                    DynamicErrorListControl.Instance.tray_EVBENOR.EndAnimation();
                }
            }

            IsRunning = false;
            IsRunningAndIncremental = false;
        }

        int IMessageFilter.HandleInComingCall(int dwCallType, System.IntPtr threadIdCaller, int dwTickCount, System.IntPtr
        lpInterfaceInfo)
        {
            return SERVERCALL_ISHANDLED;
        }

        int IMessageFilter.RetryRejectedCall(System.IntPtr threadIDCallee, int dwTickCount, int dwRejectType)
        {
            if (dwRejectType == SERVERCALL_RETRYLATER)
            {
                return 150; // Retry after 0.15 seconds
            }
            return -1; // Cancel the call
        }

        int IMessageFilter.MessagePending(System.IntPtr threadIDCallee, int dwTickCount, int dwPendingType)
        {
            return PENDINGMSG_WAITNOPROCESS;
        }
    }
}
