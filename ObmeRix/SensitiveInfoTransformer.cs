using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// The skip-sensitive logging option: environment variables are written with their values
	/// masked.
	/// </summary>
	public class SensitiveInfoTransformer : BackendTransformerBase
	{
		private const string Mask = "***";

		public override void Transform(EnvironmentEvent e) => e.variables = MaskValues(e.variables);

		public override void Transform(ProjectEvaluationContextEvent e) => e.environment = MaskValues(e.environment);

		public override void Transform(CppPreprocessingBeginEvent e) => e.environment = MaskValues(e.environment);

		/// <summary>
		/// Keeps every key but replaces each value with the mask; a null map stays null and an
		/// empty map stays empty.
		/// </summary>
		private static Dictionary<string, string> MaskValues(Dictionary<string, string> variables) =>
			variables?.ToDictionary(entry => entry.Key, entry => Mask);
	}
}
