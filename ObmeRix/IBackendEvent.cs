namespace BelraVex.ObmeRix
{
	/// <summary>
	/// An event of the analyzer's back end (category Backend); BackendTransformerBase handles them.
	/// </summary>
	public interface IBackendEvent
	{
	}
}
