/*
 * Writes scoped function-entry and function-exit traces to a shared TraceSource. Each TraceGuard
 * logs an entry line and indents all listeners when it is created; Dispose removes the indent and
 * logs the matching exit line, so it should be used in a using block. SetTraceMode controls the
 * shared switch and a per-process log file. Every tracing path returns early while the switch is
 * Off.
 */
using System;
using System.Diagnostics;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    public sealed class TraceGuard : IDisposable
    {
        /// <summary>
        /// Shared event id. It advances after each entry or message and goes back to 0 instead of
        /// overflowing at int.MaxValue.
        /// </summary>
        public static volatile int GlobalTraceEventID = 0;
        /// <summary>
        /// Starts as Off, so nothing is traced until SetTraceMode sets another level.
        /// </summary>
        public static volatile SourceSwitch EVBENORDefaultTraceSwitch = new SourceSwitch("EVBENORTrace_enable", "Off");
        public static volatile TraceSource EVBENORTrace = new TraceSource("EVBENOR", SourceLevels.Off);
        public static volatile bool DefaultTraceListenerRemoved = false;
        /// <summary>
        /// The file listener created by SetTraceMode, registered under the name
        /// "EVBENORTextListener".
        /// </summary>
        public static volatile TextWriterTraceListener EVBENORTextTracer = null;
         
        /// <summary>
        /// These values are captured when the guard is created, so the exit line has the same
        /// function name, event type and id as the entry line.
        /// </summary>
        private string CurrentFunction;

        private TraceEventType EventType;
        private int EventId;
//--------------------------------------------------------------------------------------------------

        public TraceGuard(string FunctionName, string Params,  TraceEventType Event)
        {
            if (EVBENORDefaultTraceSwitch.Level == SourceLevels.Off) return;

            EventType = Event;
            EventId   = GlobalTraceEventID;

            // The entry line and the parameter text are two separate events that share one id. The
            // time is shown as HH:mm:ss.
            EVBENORTrace.TraceEvent(Event, EventId, FunctionName + ": Entering function with params  " + String.Format("{0:HH:mm:ss}", DateTime.Now));
            EVBENORTrace.TraceEvent(Event, EventId, Params);
            CurrentFunction = FunctionName;

            // Indenting all listeners makes nested guards appear nested in the log until their
            // Dispose calls.
            IndentListeners(true);
            EVBENORTrace.Flush();

            // If the id used was int.MaxValue, the counter is set to 0. Incrementing it would wrap
            // it to int.MinValue.
            if (EventId != Int32.MaxValue) System.Threading.Interlocked.Increment(ref GlobalTraceEventID);
            else GlobalTraceEventID = 0;
        }
//--------------------------------------------------------------------------------------------------

        public TraceGuard(string FunctionName, TraceEventType Event)
        {
            if (EVBENORDefaultTraceSwitch.Level == SourceLevels.Off) return;

            EventType = Event;
            EventId = GlobalTraceEventID;

            EVBENORTrace.TraceEvent(Event, GlobalTraceEventID, FunctionName + ": Entering function  " + String.Format("{0:HH:mm:ss}", DateTime.Now));
            CurrentFunction = FunctionName;

            IndentListeners(true);
            EVBENORTrace.Flush();

            if (EventId != Int32.MaxValue) System.Threading.Interlocked.Increment(ref GlobalTraceEventID);
            else GlobalTraceEventID = 0;
        }
//--------------------------------------------------------------------------------------------------

        public void Dispose()
        {
            if (EVBENORDefaultTraceSwitch.Level == SourceLevels.Off) return;

            // The indent is removed before the exit line is written, so that line lines up with
            // its entry line.
            IndentListeners(false);
            EVBENORTrace.TraceEvent(EventType, EventId, CurrentFunction + ": Leaving function  " + String.Format("{0:HH:mm:ss}", DateTime.Now));
            
            EVBENORTrace.Flush();
        }
//--------------------------------------------------------------------------------------------------

        public static void IndentListeners(bool Increase)
        {
            try
            {
                foreach (TraceListener Listener in EVBENORTrace.Listeners)
                {
                    if (Increase) Listener.IndentLevel++;
                    else
                    {
                        // The indent is never reduced below zero, even when there are more
                        // removals than additions.
                        if (Listener.IndentLevel > 0) Listener.IndentLevel--;
                    }
                }
            }
            catch (Exception ex2)
            {
                // Tracing errors are shown to the user in a message and are not thrown.
                Utility.ErrorMessage(ex2.Message, "EVBENOR-Studio Tracing Error");
            }
        }//IndentListeners
//--------------------------------------------------------------------------------------------------

        public static void SetTraceMode(TraceMode CurrentTraceMode)
        {
            try
            {
                if (EVBENORTrace == null) return;

                // The listener named "Default" is removed only once; the flag stops the lookup on
                // later calls.
                if (DefaultTraceListenerRemoved == false)
                {
                    DefaultTraceListener DefaultListener = EVBENORTrace.Listeners["Default"] as DefaultTraceListener;

                    if (DefaultListener != null)
                    {
                        EVBENORTrace.Listeners.Remove("Default");
                        DefaultTraceListenerRemoved = true;
                    }
                }

                if (CurrentTraceMode == TraceMode.Off)
                {
                    // If there are no listeners, or no file listener, the method returns and the
                    // switch level is not changed.
                    if (EVBENORTrace.Listeners.Count == 0) return;

                    TextWriterTraceListener CurrentTextListener;

                    CurrentTextListener = EVBENORTrace.Listeners["EVBENORTextListener"] as TextWriterTraceListener;
                    if (CurrentTextListener == null) return;

                    // The listener is flushed and closed before it is removed, so buffered lines
                    // reach the file.
                    CurrentTextListener.Flush();
                    CurrentTextListener.Close();
                    EVBENORTrace.Listeners.Remove("EVBENORTextListener");

                    EVBENORDefaultTraceSwitch.Level = SourceLevels.Off;
                    EVBENORTrace.Switch = EVBENORDefaultTraceSwitch;
                }
                else
                {
                    TextWriterTraceListener CurrentTextListener;

                    CurrentTextListener = EVBENORTrace.Listeners["EVBENORTextListener"] as TextWriterTraceListener;

                    // An existing file listener is reused. A new log file is created only when
                    // none is registered.
                    if (CurrentTextListener == null)
                    {
                        string current_user_folder = EnvironmentUtils.GetCurrentUserEVBENORDataFolder();
                        // The file name is the process id padded to four digits plus a three-digit
                        // number. For example, process 42 and number 7 give
                        // "EVBENORTrace0042_007.log".
                        string LogPath = current_user_folder + Path.DirectorySeparatorChar + "EVBENORTrace" + Process.GetCurrentProcess().Id.ToString("D4") + "_{0}.log";
                        string LogFileName = string.Empty;

                        // Numbers from 000 up are tried until an unused file name is found. For
                        // example, if _000 and _001 exist, _002 is chosen. At 1000 the user is
                        // told, tracing is turned off in the settings, and no listener is added.
                        int LogNumber = -1;
                        do
                        {
                            LogNumber++;
                            LogFileName = String.Format(LogPath, LogNumber.ToString("D3"));
                            if (LogNumber >= 1000)
                            {
                                Utility.InformationMessage(Resources.TracingLogsTooMany);
                                SettingsManager.Instance.Settings.TraceModeEVBENOR = TraceMode.Off;
                                return;
                            }

                        } while (File.Exists(LogFileName));


                        // The chosen name did not exist when it was checked, so Append opens a new
                        // file.
                        FileStream TraceLogFile = new FileStream(LogFileName, System.IO.FileMode.Append);

                        EVBENORTextTracer = new TextWriterTraceListener(TraceLogFile, "EVBENORTextListener");
                        EVBENORTrace.Listeners.Add(EVBENORTextTracer);
                    }

                    // Verbose and Information map to the matching levels. Any other mode sets the
                    // switch to Off but keeps the file listener.
                    if (CurrentTraceMode == TraceMode.Verbose) EVBENORDefaultTraceSwitch.Level = SourceLevels.Verbose;
                    else if (CurrentTraceMode == TraceMode.Information) EVBENORDefaultTraceSwitch.Level = SourceLevels.Information;
                    else EVBENORDefaultTraceSwitch.Level = SourceLevels.Off;

                    EVBENORTrace.Switch = EVBENORDefaultTraceSwitch;
                }
            }
            catch (System.IO.IOException ex)
            {
                // An IOException, such as a locked log file, turns tracing off in the settings and
                // is reported as information. Any other exception is reported as an error.
                SettingsManager.Instance.Settings.TraceModeEVBENOR = TraceMode.Off;
                Utility.InformationMessage(String.Format(Resources.TracingLogLocked, ex.Message));
            }
            catch (Exception ex)
            {
                SettingsManager.Instance.Settings.TraceModeEVBENOR = TraceMode.Off;
                Utility.ErrorMessage(ex.Message, "EVBENOR-Studio tracing error");
            }

        }//SetTraceMode
//--------------------------------------------------------------------------------------------------

        public static void TraceMessage(Func<string> traceMessageCallback, TraceEventType eventType)
        {
            // The callback is called only while tracing is on, so the message text is not built
            // when it would be thrown away.
            if (EVBENORDefaultTraceSwitch.Level != SourceLevels.Off)
                TraceMessage(traceMessageCallback(), eventType);
        }

        public static void TraceMessage(string message, TraceEventType eventType)
        {
            try
            {
                if (EVBENORDefaultTraceSwitch.Level == SourceLevels.Off) return;

                // A standalone message uses the current id and then advances it with the same wrap
                // rule as the guards.
                EVBENORTrace.TraceEvent(eventType, GlobalTraceEventID, message);
                EVBENORTrace.Flush();

                if (GlobalTraceEventID != Int32.MaxValue) System.Threading.Interlocked.Increment(ref GlobalTraceEventID);
                else GlobalTraceEventID = 0;
            }
            catch (Exception ex2)
            {
                Utility.ErrorMessage(ex2.Message, "EVBENOR-Studio Tracing Error");
            }
        }//TraceMessage
//--------------------------------------------------------------------------------------------------
    }
}
