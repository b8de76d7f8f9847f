/*
 * Contract exposing an unsigned Weight value that callers can only read.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
	public interface IWeighted
	{
		uint Weight { get; }
	}
}
