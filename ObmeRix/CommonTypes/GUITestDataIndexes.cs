/*
 * Defines consecutive integer indexes into GUI test data: counts first, then states, then the
 * selected message file name and the retired entries, each index one more than the one before it.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
    public static class GUITestDataIndexes
    {
        public const int ErrorsNum = 0;
        /// <summary>
        /// Each constant is derived from its predecessor, so inserting one here shifts every index
        /// that follows.
        /// </summary>
        public const int FailsNum = ErrorsNum + 1; //1
        public const int L1Num = FailsNum + 1; //2
        public const int L2Num = L1Num + 1; //3
        public const int L3Num = L2Num + 1; //4
        public const int FANum = L3Num + 1; //5
        public const int FailsState = FANum + 1; //6
        public const int L1State = FailsState + 1;
        public const int L2State = L1State + 1;
        public const int L3State = L2State + 1;
        public const int FAState = L3State + 1; 
        /// <summary>
        /// FAState is 10, which makes this 11.
        /// </summary>
        public const int _64State = FAState + 1;
        public const int GAState = _64State + 1; //12
        public const int OPState = GAState + 1; //13
        /// <summary>
        /// This is 14, which puts RetiredMessageNum at 15 and RetiredState at 16.
        /// </summary>
        public const int SelectedMessageFilename = OPState + 1;
        public const int RetiredMessageNum = SelectedMessageFilename + 1;
        public const int RetiredState = RetiredMessageNum + 1;
    }
}
