using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// One place of a warning: a file and a line in it.
    /// </summary>
    [Serializable]
    public class SourceFilePosition
    {
        public string FilePath { get; set; }

        public int LineNumber { get; set; }

        public SourceFilePosition() { }

        public SourceFilePosition(string filePath, int lineNumber)
        {
            FilePath = filePath;
            LineNumber = lineNumber;
        }

        public override bool Equals(object obj)
            => obj is SourceFilePosition other && LineNumber == other.LineNumber && string.Equals(FilePath, other.FilePath);

        public override int GetHashCode()
            => (FilePath?.GetHashCode() ?? 0) ^ LineNumber;

        public override string ToString()
            => FilePath + "(" + LineNumber + ")";
    }

    /// <summary>
    /// All places of a warning, in the order the analyzer gave them; the report table keeps it in
    /// its Positions column.
    /// </summary>
    [Serializable]
    public class SourceFilePositions : List<SourceFilePosition>
    {
        public SourceFilePositions() { }

        public SourceFilePositions(IEnumerable<SourceFilePosition> positions) : base(positions) { }

        /// <summary>
        /// Groups the positions by file, keeping the order in which each file first appears, with
        /// the lines of each file in their order.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, List<int>>> GetCompactPositions(IEnumerable<SourceFilePosition> positions)
        {
            return positions.GroupBy(position => position.FilePath)
                            .Select(group => new KeyValuePair<string, List<int>>(group.Key, group.Select(position => position.LineNumber).ToList()))
                            .ToList();
        }
    }
}
