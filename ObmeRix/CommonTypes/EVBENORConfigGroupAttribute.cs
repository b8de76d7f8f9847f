/*
 * Attribute that tags a single field with one group name, read back through GroupName.
 */
using System;

namespace BelraVex.ObmeRix.CommonTypes
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	internal class EVBENORConfigGroupAttribute
		: Attribute
	{
		public string GroupName { get; private set; }
		public EVBENORConfigGroupAttribute(string groupName)
		{
			GroupName = groupName;
		}
	}
}
