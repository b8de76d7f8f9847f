/*
 * Exposes a read-only Disable flag; this interface does not extend IRule.
 */
namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IDisableableRule {
		bool Disable { get; }
	}
}
