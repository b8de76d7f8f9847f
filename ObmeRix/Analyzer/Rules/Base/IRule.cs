namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Every rule: the walker picks the rules to call by the IVisit*Rule interfaces that derive
	/// from this one, and RulesContainer builds one instance of each rule type.
	/// </summary>
	public interface IRule {
	}
}
