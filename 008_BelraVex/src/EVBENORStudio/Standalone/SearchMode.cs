namespace BelraVex.ObmeRix.Standalone
{
	public enum SearchMode
	{
		/// <summary>
		/// Default is first and is also default(SearchMode).
		/// </summary>
		Default,
		WholeWord,
		CppSymbol,
		CppDefinition,
	}
}
