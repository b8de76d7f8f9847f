/*
 * Writes scoped trace entries to one shared TraceSource. Creating a TraceGuard logs an "Entering"
 * line and indents every listener; disposing it unindents and logs the matching "Leaving" line, so
 * it belongs in a using block. Each entry is gated by one shared SourceSwitch. SetTraceMode sets
 * that switch from a TraceMode and opens or closes a per-process log file listener. A static
 * counter gives each entry an ID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix
{
	public sealed class TraceGuard : IDisposable
	{
		/// <summary>
		/// Each entry takes the current value and then advances it. At Int32.MaxValue it resets to
		/// 0 instead of overflowing.
		/// </summary>
		public static volatile int GlobalTraceEventID = 0;

		private string CurrentFunction;
		private TraceEventType EventType;
		private int EventId;

		public static volatile SourceSwitch PVSDefaultTraceSwitch = new SourceSwitch( "PVSTrace_enable", "Off" );

		public static volatile TraceSource PVSTrace = new TraceSource( "PVS", SourceLevels.Off );

		public static volatile TextWriterTraceListener PVSTextTracer;

		public static volatile bool DefaultTraceListenerRemoved = false;

		public TraceGuard( string FunctionName, string Params, TraceEventType Event )
		{
			// When tracing is off the guard does nothing and its fields keep their defaults.
			if( PVSDefaultTraceSwitch.Level == SourceLevels.Off ) return;

			EventType = Event;
			EventId = GlobalTraceEventID;
			PVSTrace.TraceEvent( Event, EventId, FunctionName + ": Entering function with params  " + String.Format( "{0:HH:mm:ss}", DateTime.Now ) );
			PVSTrace.TraceEvent( Event, EventId, Params );
			CurrentFunction = FunctionName;

			// Indenting after the entry lines nests everything traced inside the scope one level
			// under them.
			IndentListeners( true );
			PVSTrace.Flush();

			if( EventId == Int32.MaxValue )
				GlobalTraceEventID = 0;
			else
				Interlocked.Increment( ref GlobalTraceEventID );
		}

		public TraceGuard( string FunctionName, TraceEventType Event )
		{
			if( PVSDefaultTraceSwitch.Level == SourceLevels.Off )
				return;

			EventType = Event;
			EventId = GlobalTraceEventID;
			PVSTrace.TraceEvent( Event, GlobalTraceEventID, FunctionName + ": Entering function  " + String.Format( "{0:HH:mm:ss}", DateTime.Now ) );
			CurrentFunction = FunctionName;

			IndentListeners( true );
			PVSTrace.Flush();

			if( EventId == Int32.MaxValue )
				GlobalTraceEventID = 0;
			else
				Interlocked.Increment( ref GlobalTraceEventID );
		}

		public void Dispose()
		{
			if( PVSDefaultTraceSwitch.Level == SourceLevels.Off )
				return;

			// Unindenting first aligns the "Leaving" line with its "Entering" line, and both lines
			// share the EventId this guard took.
			IndentListeners( false );
			PVSTrace.TraceEvent( EventType, EventId, CurrentFunction + ": Leaving function  " + String.Format( "{0:HH:mm:ss}", DateTime.Now ) );
			PVSTrace.Flush();
		}

		public static void IndentListeners( bool Increase )
		{
			try
			{
				foreach( TraceListener Listener in PVSTrace.Listeners )
				{
					// Decreasing stops at zero.
					if( Increase )
						Listener.IndentLevel++;
					else if( Listener.IndentLevel > 0 )
						Listener.IndentLevel--;
				}
			}
			catch( Exception e )
			{
				Utility.ErrorMessage( e.Message, "PVS-Studio Tracing Error" );
			}
		}

		public static void SetTraceMode( TraceMode CurrentTraceMode )
		{
			try
			{
				if( PVSTrace == null ) return;

				// Removing the default listener once per process keeps trace output away from it.
				if( !DefaultTraceListenerRemoved && ( PVSTrace.Listeners[ "Default" ] as DefaultTraceListener ) != null )
				{
					PVSTrace.Listeners.Remove( "Default" );
					DefaultTraceListenerRemoved = true;
				}

				if( CurrentTraceMode == TraceMode.NoTracing )
				{
					// Only when the named log file listener exists is it flushed, closed and
					// removed and the switch set to Off. Otherwise the method returns and the
					// switch keeps its level.
					if( PVSTrace.Listeners.Count == 0 ) return;

					var pvsTextListener = PVSTrace.Listeners[ "PVSTextListener" ] as TextWriterTraceListener;

					if( pvsTextListener == null )
						return;

					pvsTextListener.Flush();
					pvsTextListener.Close();
					PVSTrace.Listeners.Remove( "PVSTextListener" );
					PVSDefaultTraceSwitch.Level = SourceLevels.Off;
					PVSTrace.Switch = PVSDefaultTraceSwitch;

					return;
				}

				if( ( PVSTrace.Listeners[ "PVSTextListener" ] as TextWriterTraceListener ) == null )
				{
					string TraceLogFilesDir = EnvironmentUtilsSpecific.GetCurrentUserEVBENORDataFolder() + Path.DirectorySeparatorChar + @"PVSTrace";
					// The path is a format string. For process 42 it ends "PVSTrace0042_{0}.log",
					// and slot 0 fills it as "PVSTrace0042_000.log".
					TraceLogFilesDir += Process.GetCurrentProcess().Id.ToString( "D4" ) + "_{0}.log";
					int i = -1;
					string FileName = string.Empty;

					// Slots are tried from 000 upward until a name is free. Reaching 1000 informs
					// the user and stores NoTracing without touching the switch.
					do
					{
						i++;
						FileName = string.Format( TraceLogFilesDir, i.ToString( "D3" ) );

						if( i >= 1000 )
						{
							Utility.InformationMessage( Resources.TracingLogsTooMany );
							SettingsManager.Instance.Settings.TraceModeEVBENOR = TraceMode.NoTracing;
							return;
						}
					} while( File.Exists( FileName ) );

					PVSTextTracer = new TextWriterTraceListener( new FileStream( FileName, FileMode.Append ), "PVSTextListener" );
					PVSTrace.Listeners.Add( PVSTextTracer );
				}

				// This runs whether the listener was just created or already existed, so changing
				// between tracing modes only changes the level.
				if( CurrentTraceMode == TraceMode.Full )
					PVSDefaultTraceSwitch.Level = SourceLevels.Verbose;
				else if( CurrentTraceMode == TraceMode.BriefTracing )
					PVSDefaultTraceSwitch.Level = SourceLevels.Information;
				else
					PVSDefaultTraceSwitch.Level = SourceLevels.Off;

				PVSTrace.Switch = PVSDefaultTraceSwitch;
			}
			catch( IOException e )
			{
				// An IOException while opening or closing the log stores NoTracing and shows its
				// message.
				SettingsManager.Instance.Settings.TraceModeEVBENOR = TraceMode.NoTracing;
				Utility.InformationMessage( string.Format( Resources.TracingLogLocked, e.Message ) );
			}
			catch( Exception e )
			{
				SettingsManager.Instance.Settings.TraceModeEVBENOR = TraceMode.NoTracing;
				Utility.ErrorMessage( e.Message, "PVS-Studio tracing error" );
			}
		}

		public static void TraceMessage( Func<string> traceMessageCallback, TraceEventType eventType )
		{
			// The callback runs only when tracing is on, so the message is never built otherwise.
			if( PVSDefaultTraceSwitch.Level != SourceLevels.Off )
				TraceMessage( traceMessageCallback(), eventType );
		}


		public static void TraceMessage( string message, TraceEventType eventType )
		{
			try
			{
				if( PVSDefaultTraceSwitch.Level == SourceLevels.Off ) return;

				PVSTrace.TraceEvent( eventType, GlobalTraceEventID, message );
				PVSTrace.Flush();

				if( GlobalTraceEventID == Int32.MaxValue )
					GlobalTraceEventID = 0;
				else
					Interlocked.Increment( ref GlobalTraceEventID );
			}
			catch( Exception e )
			{
				Utility.ErrorMessage( e.Message, "PVS-Studio Tracing Error" );
			}
		}

	}
}
