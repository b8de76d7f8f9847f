using System;
using System.Text;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Stands in for the decoder of the native analyzer core's encoded output. The core is not
    /// here, and its encoded lines are not decoded: an encoded line is refused.
    /// </summary>
    public static class CppAnalyzerDecoder
    {
        /// <summary>
        /// The line that opens the core's encoded output. The core's own marker is not known here:
        /// this stand-in value (a control character no plain report line starts with) only lets a
        /// log that carries it be refused.
        /// </summary>
        public const string EncodeMarker = "\u0001ENCODED";

        public static string DecodeString(string line, Encoding encoding)
        {
            throw new NotSupportedException("Encoded analyzer output is not decoded here.");
        }
    }
}
