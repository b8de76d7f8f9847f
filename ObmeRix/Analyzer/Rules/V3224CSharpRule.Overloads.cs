using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public partial class V3224CSharpRule
	{
		/// <summary>
		/// Whether the method or constructor a call binds to has an overload (itself included) that
		/// takes an IEqualityComparer&lt;T&gt;: only such calls can pass a comparer.
		/// </summary>
		private bool HasOverloadWithIEqualityComparerParameter(ExpressionSyntax call, SemanticModelAdapter model)
		{
			var callModel = model.GetModelAdapter(call);
			if (!(callModel?.GetSymbol(call) is IMethodSymbol method) || method.ContainingType == null)
			{
				return false;
			}

			var overloads = method.MethodKind == MethodKind.Constructor
				? method.ContainingType.InstanceConstructors
				: method.ContainingType.GetMembers(method.Name).OfType<IMethodSymbol>();

			return overloads.Any(overload => overload.Parameters.Any(parameter =>
				IsIEqualityComparerInterface(parameter.Type) || parameter.Type.AllInterfaces.Any(IsIEqualityComparerInterface)));
		}
	}
}
