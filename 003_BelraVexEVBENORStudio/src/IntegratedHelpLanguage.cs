/*
 * Help languages, with fixed values 0 for English and 1 for Russian.
 */
namespace BelraVex.ObmeRix
{
	public enum IntegratedHelpLanguage
	{
		English = 0,
		Russian = 1
	}
}
