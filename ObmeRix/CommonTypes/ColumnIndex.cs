namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// The position of each column of the report's message table, as DataTableUtils creates it.
    /// </summary>
    public enum ColumnIndex
    {
        FavIcon = 0,
        Level = 1,
        Order = 2,
        ErrorCode = 3,
        Message = 4,
        Project = 5,
        ShortFile = 6,
        Line = 7,
        FalseAlarm = 8,
        FileRow = 9,
        /// <summary>
        /// The three hashes of the lines before, at and after the warning (CodePrev, CodeCurrent,
        /// CodeNext).
        /// </summary>
        Position = 10,
        PositionEnd = 11,
        RangeCharactersCount = 12,
        TrialMode = 13,
        Analyzer = 14,
        LineExtension = 15,
        Retired = 16,
        AnalyzedSourceFiles = 17,
        CWECode = 18,
        SAST = 19,
        RelatedPositions = 20,
        ErrorCodeNumeric = 21,
        CWECodeNumeric = 22,
        RetiredPreprocessor = 23,
        SuppressFilesHashCodes = 24
    }
}
