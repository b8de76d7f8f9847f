/*
 * Fixed grid column positions, from Level at 0 to FalseAlarm at 10; code that accesses cells by
 * index relies on this order.
 */
namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	internal class GridColumnIndexes
	{
		public const int Level = 0;
		public const int FavIcon = 1;
		public const int Order = 2;
		public const int ErrorCode = 3;
		public const int CWE = 4;
		public const int SAST = 5;
		public const int Message = 6;
		public const int Project = 7;
		public const int ShortFile = 8;
		public const int Line = 9;
		public const int FalseAlarm = 10;
	}
}
