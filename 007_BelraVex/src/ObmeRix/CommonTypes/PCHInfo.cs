/*
 * A mutable value type grouping a project path with four pch-related strings.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
	public struct PCHInfo
	{
		public string projectPath;
		public string pchCpp;
		public string pchUsage;
		public string pchHeader;
		public string pchOutput;
	}
}
