/*
 * Declares an internal marker attribute for assemblies, types and members; because of Conditional,
 * its applications are kept only where EMBED_ATTRIBUTE_DEFINITION is defined.
 */
namespace Microsoft.CodeAnalysis
{
	using System;
	using System.Diagnostics;

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
	[Conditional("EMBED_ATTRIBUTE_DEFINITION")]
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
