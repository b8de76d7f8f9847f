/*
 * Two plain enums; a default value is each enum's first member.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public enum UnityDestroyStateSourceType
	{
		Unknown,
		Expression,
		DestroyInvocation
	}

	public enum UnityObjectDestroyState
	{
		UnknownOrNotDestroyed,
		Destroyed,
		PotentialDestroyed
	}
}
