/*
 * Immutable holder for a message, its verbose text and the verbose format, all fixed by the
 * constructor.
 */
namespace BelraVex.ObmeRix.Rules.Base;

internal readonly struct MessageInfo
{
	public string Message { get; }
	public string VerboseMessage { get; }
	public string VerboseMessageFormat { get; }

	public MessageInfo(
		string message, string verboseMessage, string verboseMessageFormat)
	{
		Message = message;
		VerboseMessage = verboseMessage;
		VerboseMessageFormat = verboseMessageFormat;
	}
}
