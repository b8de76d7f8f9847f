/*
 * Logger contract: output and error writers, a settable exit ErrorCode, and message methods.
 */
using System.IO;

namespace BelraVex.PlogConverter
{
    public interface ILogger
    {
        TextWriter Writer { get; }
        TextWriter ErrorWriter { get; }

        int ErrorCode { get; set; }

        void Log(string message);
        void LogError(string message);
    }
}
