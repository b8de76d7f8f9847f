/*
 * Holds constant names for a solution path metadata table and an analysis log message table.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
    public static class DataTableNames
    {
        public const string MetaTableName = "Solution_Path";

        public const string MessageTableName = "EVBENOR-Studio_Analysis_Log";
    }
}
