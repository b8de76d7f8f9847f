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
        public static string DecodeString(string line, Encoding encoding)
        {
            throw new NotSupportedException("Encoded analyzer output is not decoded here.");
        }
    }
}
