/*
 * Event contract: a settable originating node, optional site, and copying.
 */
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
	public interface IEvent
	{
		SyntaxNode OriginatingNode { get; set; }
		SyntaxNode? Site { get; }
		/// <summary>
		/// Returns an IEvent, letting callers hold a separate event instance.
		/// </summary>
		IEvent Clone();
	}
}
