/*
 * Immutable record of one line's text, its line number and its file path, all fixed by the
 * constructor.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer
{
    class RawInfo
    {
        internal readonly String Line;
        internal readonly Int32 LineNumber;
        internal readonly String FilePath;

        internal RawInfo(String line, Int32 lineNumber, String filePath)
        {
            Line = line;
            LineNumber = lineNumber;
            FilePath = filePath;
        }
    }
}
