/*
 * Groups a project path with four pch strings; unset fields stay null.
 */
using System.Xml.Serialization;
using BelraVex.ObmeRix.DBase;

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
