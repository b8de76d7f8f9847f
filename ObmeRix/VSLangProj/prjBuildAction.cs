/*
 * Embedded interop enum whose Guid and TypeIdentifier attributes mark it as equivalent to
 * VSLangProj.prjBuildAction.
 */
using System;
using System.Runtime.InteropServices;

namespace VSLangProj
{
	[Guid("D399129C-23CC-4301-81B0-5A60DC52E67D"), TypeIdentifier("49a1950e-3e35-4595-8cb9-920c64c44d67", "VSLangProj.prjBuildAction")]
	public enum prjBuildAction
	{
		prjBuildActionNone,
		prjBuildActionCompile,
		prjBuildActionContent,
		prjBuildActionEmbeddedResource,
	}
}
