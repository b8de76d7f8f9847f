/*
 * Names the operating system families, and is visible only inside this assembly.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
	internal enum OSFamily
	{
		Windows,
		Linux,
		OSX,
	}
}
