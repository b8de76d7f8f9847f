/*
 * Incremental analysis timeouts in seconds, where 999999 means no timeout, and result depth
 * levels.
 */
namespace BelraVex.ObmeRix
{
	public enum IncrementalAnalysisTimeout
	{
		No_timeout = 999999,
		After_10_minutes = 600,
		After_5_minutes = 300,
		After_2_minutes = 120,
		After_1_minute = 60
	}

	public enum IncrementalDepthLevels
	{
		Preserve_Current_Levels = 0,
		Show_Level1_Only = 1,
		Show_Level1_and_Level2 = 2,
		Show_All_Levels = 0x03
	}
}
