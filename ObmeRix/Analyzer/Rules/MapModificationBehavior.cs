/*
 * Three ways to change a map; Add is the default value, 0.
 */
namespace BelraVex.ObmeRix.
		Analyzer.Rules {
	public enum MapModificationBehavior {
		Add,
		Remove,
		Clear,
	}
}
