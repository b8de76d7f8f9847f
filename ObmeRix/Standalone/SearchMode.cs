namespace BelraVex.ObmeRix.Standalone
{
	public enum SearchMode
	{
		/// <summary>
		/// Default is first and is also default(SearchMode).
		/// </summary>
		Default,
		/// <summary>
		/// Plain substring match, with no word boundaries.
		/// </summary>
		Substring,
		WholeWord,
		CppSymbol,
		CppDefinition,
	}
}
