namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A rule that reports under one error code, with its level, CWE id and analyzer group.
	/// </summary>
	public interface ISingleErrorCodeRule : IRule, IRuleInfo {
	}
}
