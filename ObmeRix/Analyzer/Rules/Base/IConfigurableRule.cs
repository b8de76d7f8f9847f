/*
 * Exposes a settable immutable map from string keys to boolean settings.
 */
using System.Collections.Immutable;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IConfigurableRule {
		ImmutableDictionary<string, bool> Config { get; set; }
	}
}
