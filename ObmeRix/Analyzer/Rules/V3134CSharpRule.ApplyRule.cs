using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules {
	public partial class V3134CSharpRule {
		/// <summary>
		/// The range check: a shift of a 32-bit or 64-bit integer by a count that is always
		/// negative or not less than the size of the type. C# masks the count (by 31 or 63), so
		/// such a shift does not do what it says. A user-defined operator is not checked; the
		/// count is its constant or, else, the range the data flow knows for it.
		/// </summary>
		private void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax shifted, ExpressionSyntax count,
			IMethodSymbol shiftOperator, AnalysisResults results) {
			if (shiftOperator != null && shiftOperator.MethodKind != MethodKind.BuiltinOperator) { return; }

			// Smaller types are promoted to int: the built-in operator's operand type is the one shifted.
			var shiftedType = shiftOperator?.Parameters[0].Type ?? model.GetTypeSymbol(shifted);
			int bits;
			switch (shiftedType?.SpecialType) {
				case SpecialType.System_Int32:
				case SpecialType.System_UInt32:
					bits = 32;
					break;
				case SpecialType.System_Int64:
				case SpecialType.System_UInt64:
					bits = 64;
					break;
				default:
					return;
			}

			System.Numerics.BigInteger min, max;
			var constant = model.GetConstantValue(count);
			if (constant.HasValue) {
				// A shift count is an int (or converts to one implicitly).
				if (!constant.Value.HasIntegerType()) { return; }
				min = max = System.Convert.ToInt32(constant.Value);
			}
			else {
				var value = visitInfo?.ParentContainer == null ? null
					: VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, count, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
				if (value == null || value.Empty() || value.Undefined() || value.IsOneOfDefaultRanges()) { return; }
				min = value.GetMinValue();
				max = value.GetMaxValue();
			}

			if (max >= 0 && min < bits) { return; }

			var countText = min == max ? min.ToString() : count.GetNormalizedText();
			results.AppendError(this, count.Parent,
				string.Format(AnalyzerResources.V3134Message, countText, shiftedType.ToDisplayString(), shifted.GetNormalizedText()));
		}
	}
}
