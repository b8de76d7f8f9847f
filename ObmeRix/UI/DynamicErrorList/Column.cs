using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// The report window's columns by the names its column setup and row conditions use: the
    /// grid's column positions (GridColumnIndexes) and, for Suppressed, the report table's
    /// Retired column, which the row conditions read from the bound row.
    /// </summary>
    internal static class Column
    {
        public const int Type = GridColumnIndexes.Level;
        public const int FavIcon = GridColumnIndexes.FavIcon;
        public const int Order = GridColumnIndexes.Order;
        public const int ErrorCode = GridColumnIndexes.ErrorCode;
        public const int CWE = GridColumnIndexes.CWE;
        public const int SAST = GridColumnIndexes.SAST;
        public const int WarningText = GridColumnIndexes.Message;
        public const int ProjectName = GridColumnIndexes.Project;
        public const int FileName = GridColumnIndexes.ShortFile;
        public const int Line = GridColumnIndexes.Line;
        public const int FalseAlarm = GridColumnIndexes.FalseAlarm;
        public const int Suppressed = (int)ColumnIndex.Retired;
    }
}
