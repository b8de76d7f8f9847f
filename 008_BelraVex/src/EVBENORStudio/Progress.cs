/*
 * Allows only one operation at a time through a process-wide flag, and declares the exception that
 * guard throws, an exception for an unreadable compiler version, and fixed compiler version
 * thresholds. Progress is meant for a using block: constructing it sets the flag and disposing it
 * clears it, so the next construction succeeds.
 */
using System;
using BelraVex.ObmeRix;

namespace BelraVex.ObmeRix
{
    public sealed class Progress : IDisposable
    {
        /// <summary>
        /// Static, so every Progress instance shares this one flag; a second construction before
        /// Dispose throws EVBENORStudioException.
        /// </summary>
        public static volatile bool InProgress = false;
        public Progress()
        {
            if (InProgress)
                throw new EVBENORStudioException("Progress was already started!");
            InProgress = true;
        }
        public void Dispose()
        {
            InProgress = false;
        }
    }

    [Serializable]
    public class EVBENORStudioException : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscode/html/csharp07192001.asp
        //

        protected EVBENORStudioException(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context
            ) : base(info, context) { }

        public EVBENORStudioException(string Message) : base(Message) { }

        public EVBENORStudioException(string Message, Exception innerException) : base(Message, innerException) { }
    }

    public class FailedToGetCompilerVersionException : System.Exception
    {
        public FailedToGetCompilerVersionException(string message) : base(message) { }
    }

    internal static class CompilerVersion
    {
        public static readonly Version Unknown = new Version();
        /// <summary>
        /// Parsed as major 19, minor 23; Unknown is 0.0, below every other threshold here.
        /// </summary>
        public static readonly Version CLVerWithCPP20Support = new Version("19.23");

        public static readonly Version GCC5 = new Version(5, 0);
        public static readonly Version GCC6 = new Version(6, 0);
        public static readonly Version GCC8 = new Version(8, 0);

        public static readonly Version Clang3_5 = new Version(3, 5);
    }
}
