using System;
using System.Runtime.InteropServices;
using System.Threading;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using System.Windows.Forms;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Marks a check as running for its lifetime. It also installs itself as the calling thread's
	/// COM message filter; Dispose restores the previous filter.
	/// </summary>
	public sealed class ProcessingStarted : MarshalByRefObject, IDisposable , IMessageFilter
	{
		[DllImport( "ole32.dll" )]
		private static extern int CoRegisterMessageFilter( IMessageFilter lpMessageFilter, out IMessageFilter lplpMessageFilter );

		private IMessageFilter oldFilter = null;

		/// <summary>
		/// Means that "pre-build check" is running (All Projects by Default)
		/// </summary>
		public static volatile bool IsRunning = false;

		/// <summary>
		/// Means that "pre-build check" is running only in modified files
		/// </summary>
		public static volatile bool IsRunningAndIncremental;

		/// <summary>
		/// The ProjectItemsHaveBeenChanged property is set value to true 
		/// if after starting pre-build check the .cpp file has been changed, created or deleted
		/// </summary>
		public static volatile bool ProjectItemsHaveBeenChanged = false;

		#region ============================ IMessageFilter implement

		private const int SERVERCALL_ISHANDLED = 0;
		private const int PENDINGMSG_WAITNOPROCESS = 2;
		private const int SERVERCALL_RETRYLATER = 2;

		int IMessageFilter.HandleInComingCall( int dwCallType, IntPtr threadIdCaller, int dwTickCount, IntPtr lpInterfaceInfo )
		{
			// Accepts every incoming COM call.
			return SERVERCALL_ISHANDLED;
		}

		int IMessageFilter.RetryRejectedCall( IntPtr threadIDCallee, int dwTickCount, int dwRejectType )
		{
			// A call rejected with retry-later is retried after 150 ms. Any other rejection
			// returns -1, which cancels the call.
			if( dwRejectType == SERVERCALL_RETRYLATER )
				return 150;

			return -1;
		}

		int IMessageFilter.MessagePending( IntPtr threadIDCallee, int dwTickCount, int dwPendingType )
		{
			// Keeps waiting without dispatching the pending message.
			return PENDINGMSG_WAITNOPROCESS;
		}

		#endregion
		
		/// <summary>
		/// The original class constructor
		/// If you want to create the "incremental" context that is using in only one cpp file,
		/// please set appropriate flag to "true".
		/// </summary>
		/// <param name="IsIncremental">
		///		Incremental check is checking of only those files which is modified 
		///		since the last check
		/// </param>
		public ProcessingStarted( bool IsIncremental = false )
		{
			Initialize( IsIncremental );
		}

		/// <summary>
		/// Set the initial state of ProcessingStarted object. 
		/// </summary>
		/// <param name="IsIncremental">
		/// Mode of processing initialized as a single cpp file
		/// </param>
		public void Initialize( bool IsIncremental )
		{
			// Blocks the caller, polling every 100 ms, until the previous instance has been
			// disposed.
			while( IsRunning )
				Thread.Sleep( 100 );

			IsRunning = true;
			IsRunningAndIncremental = IsIncremental;
			ProjectItemsHaveBeenChanged = false;
			// The COM message filter (ole32) is Windows' own; elsewhere there is none to register.
			if( CommonTypes.EnvironmentUtils.IsWindows )
				CoRegisterMessageFilter( this, out oldFilter );

			ProcessingEngine.PluginInstance.EnableCommands( !IsRunning );
		}

		/// <summary>
		/// Call the end of Processing
		/// </summary>
		public void Dispose()
		{
			// During IDE shutdown only the flags are reset. The old message filter is not restored
			// and no UI is touched.
			if( ProcessingEngine.PluginInstance.IDEWantsShutDown() )
			{
				IsRunning = false;
				IsRunningAndIncremental = false;

				return;
			}
			IMessageFilter f;
			if( CommonTypes.EnvironmentUtils.IsWindows )
				CoRegisterMessageFilter( oldFilter, out f );
			if( DynamicErrorListControl.Instance != null )
				DynamicErrorListControl.Instance.DumpTestData();

			if( !ProcessingEngine.PluginInstance.IDEWantsShutDown() )
				ProcessingEngine.PluginInstance.EnableCommands( IsRunning );

			if( !ProcessingEngine.PluginInstance.IDEWantsShutDown() && DynamicErrorListControl.Instance != null )
				DynamicErrorListControl.Instance.tray_EVBENOR.EndAnimation();

			// The flags are cleared last, so a waiting Initialize proceeds only after the UI
			// updates above have finished.
			IsRunning = false;
			IsRunningAndIncremental = false;
		}
	}
}
