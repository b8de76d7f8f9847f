/*
 * Fixed positions into a block of GUI test data: the counts come first and the state flags after
 * them.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
	public static class GUITestDataIndexes
	{
		public const int ErrorsNum = 0;
		public const int FailsNum = 1;
		public const int L1Num = 2;
		public const int L2Num = 3;
		public const int L3Num = 4;
		public const int FANum = 5;
		public const int FailsState = 6;
		public const int L1State = 7;
		public const int L2State = 8;
		public const int L3State = 9;
		public const int FAState = 10;
		public const int _64State = 11;
		public const int GAState = 12;
		public const int OPState = 13;
		/// <summary>
		/// The indexes run from 0 through 18 with no gaps or repeats, so an array of 19 slots holds
		/// every entry, and a new index would take 19 to keep them contiguous.
		/// </summary>
		public const int SelectedMessageFilename = 14;
		public const int AUTOSARState = 15;
		public const int MISRAState = 16;
		public const int RetiredMessageNum = 17;
		public const int RetiredState = 18;
	}
}
