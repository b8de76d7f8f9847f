/*
 * Writes trace events to a TraceSource when it has at least one listener, and otherwise to
 * standard error as text. Messages longer than MAX_MESSAGE_LENGTH characters are cut into
 * consecutive pieces, each sent as its own event with the same type and id.
 */
using System.Diagnostics;
using System.Linq;

namespace BelraVex.ObmeRix
{
    public class TraceSourceWrapper
    {
        public const int MAX_MESSAGE_LENGTH = 0x7c7b;

        public TraceSource TraceSource { get; private set; }

        public TraceSourceWrapper(TraceSource logger)
        {
            TraceSource = logger;
        }

        public void TraceEvent(TraceEventType eventType, int id)
        {
            // The listener count is checked on every call, so listeners added later take over from
            // the console.
            if (TraceSource.Listeners.Count > 0)
            {
                TraceSource.TraceEvent(eventType, id);
            }
            else
            {
                ConsoleOut(eventType, id);
            }
        }

        public void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            TraceEvent(eventType, id, string.Format(format, args));
        }

        public void TraceEvent(TraceEventType eventType, int id, string message)
        {
            bool listenersExist = TraceSource.Listeners.Count > 0;
            // A message exactly at the limit still goes out in one piece.
            if (message.Length <= MAX_MESSAGE_LENGTH)
            {
                if (listenersExist)
                {
                    TraceSource.TraceEvent(eventType, id, message);
                }
                else
                {
                    ConsoleOut(eventType, id, message);
                }
                return;
            }

            // The piece count is the length divided by the limit, rounded up; with limit L and
            // length 2L+5 this gives 3 pieces: two of L characters and a last one of 5.
            foreach (var s in Enumerable.Range(0, (int)System.Math.Ceiling(message.Length / (double)MAX_MESSAGE_LENGTH))
                .Select(i => message.Length - ((i + 1) * MAX_MESSAGE_LENGTH) >= 0 ? message.Substring(i * MAX_MESSAGE_LENGTH, MAX_MESSAGE_LENGTH) : message.Substring(i * MAX_MESSAGE_LENGTH)))
            {
                if (listenersExist)
                    TraceSource.TraceEvent(eventType, id, s);
                else
                    ConsoleOut(eventType, id, s);
            }
        }

        private void ConsoleOut(TraceEventType eventType, int id, string message = null)
        {
            System.Console.Error.WriteLine($"{TraceSource.Name} {eventType}: {id} : {message}");
        }
    }
}
