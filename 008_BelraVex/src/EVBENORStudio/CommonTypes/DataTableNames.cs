/*
 * Constant names for the metadata table and the analysis message log table.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
	public static class DataTableNames
	{
		public const string MetaTableName = "Solution_Path";
		public const string MessageTableName = "EVBENOR-Studio_Analysis_Log";
	}
}
