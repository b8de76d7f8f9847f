/*
 * Immutable value naming an assembly by name, target framework and version, all set once in the
 * constructor.
 */
using System;

namespace BelraVex.ObmeRix.SCA.Common
{
	public struct AssemblyKey
	{
		public string Name { get; }
		public string Framework { get; }
		public Version Version { get; }

		public AssemblyKey(string name, string framework, Version version)
		{
			this.Name = name;
			this.Framework = framework;
			this.Version = version;
		}
	}
}
