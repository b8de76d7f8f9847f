/*
 * Flags finalizers that let the object being finalized escape, by finding `this` stored or passed
 * out from the destructor body or from methods it calls directly. ApplyRule collects the blocks to
 * search, then tests them in order. First, any call to GC.ReRegisterForFinalize suppresses the
 * report. Next come right-hand sides of assignments and local initializers. Last come call
 * arguments. VisitDestructorDeclaration reports error V3101 with the collected lines only when
 * ApplyRule returns true.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3101CSharpRule : ISingleErrorCodeRule, IVisitDestructorDeclarationRule
	{
		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => "V3101";
		public uint Level => 2;
		public uint CWEId => 0;

		public void VisitDestructorDeclaration(Core.SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, DestructorDeclarationSyntax node, AnalysisResults results)
		{
			// ApplyRule fills lines even when it returns false, so the list is used only on a true
			// result.
			if (ApplyRule(model, node, out var lines))
			{
				results.AppendError(this, lines, AnalyzerResources.V3101Message);
			}
		}

		private bool ApplyRule(Core.SemanticModelAdapter model, DestructorDeclarationSyntax destructor, out List<int> lines)
		{
			lines = new List<int>();
			// The destructor's own line always comes first, so the report points at the destructor
			// even when the escaping reference is in another file.
			lines.Add(destructor.GetLineNumber());

			var blocks = new List<BlockSyntax>();

			if (destructor.Body != null)
			{
				blocks.Add(destructor.Body);
				// Only one level of calls is followed: plain names, this.M() and base.M(),
				// excluding methods named Dispose. Methods those callees invoke are not searched.
				blocks.AddRange(
					(from invocation in destructor.Body.DescendantNodes().OfType<InvocationExpressionSyntax>()
					 where invocation.Expression is IdentifierNameSyntax ||
						   (invocation.Expression as MemberAccessExpressionSyntax)?.Expression is ThisExpressionSyntax ||
						   (invocation.Expression as MemberAccessExpressionSyntax)?.Expression is BaseExpressionSyntax
					 select new
					 {
						 invocation,
						 symbol = model.GetSymbol(invocation)
					 } into a
					 where a.symbol != null &&
						   a.symbol.Name != "Dispose"
					 select new
					 {
						 a.invocation,
						 a.symbol,
						 declaration = a.symbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax()
					 } into a
					 where a.declaration != null
						   && a.declaration is MethodDeclarationSyntax
					 select new
					 {
						 a.invocation,
						 a.symbol,
						 a.declaration,
						 body = ((MethodDeclarationSyntax)a.declaration).Body
					 } into a
					 where a.body != null
					 select a.body));
			}

			// Re-registration means resurrection is treated as intended, so no warning is given
			// even if `this` escapes.
			if (blocks.Any(block => ContainsFinalizerRegistration(block, model)))
			{
				return false;
			}

			var assignmentsInTargetMethodWithAllDescendants = new List<ExpressionSyntax>();

			assignmentsInTargetMethodWithAllDescendants.AddRange(
				from block in blocks
				from assignment in block.DescendantNodes().OfType<AssignmentExpressionSyntax>()
				select assignment.Right);

			assignmentsInTargetMethodWithAllDescendants.AddRange(
				from block in blocks
				from declaration in block.DescendantNodes().OfType<LocalDeclarationStatementSyntax>()
				from variable in declaration.Declaration.Variables
				where variable.Initializer != null
				select variable.Initializer.Value);

			// Descent stops at member accesses, so `x = this.y` matches nothing, while `x = this`
			// and `list = new[] { this }` match.
			var referenceToThisObj =
				from assignment in assignmentsInTargetMethodWithAllDescendants
				from desc in assignment.DescendantNodesAndSelf(desc => !(desc is MemberAccessExpressionSyntax))
				where desc is ThisExpressionSyntax
				select desc;

			var reference = referenceToThisObj.FirstOrDefault();
			if (reference != null)
			{
				// A reference inside a called method may sit in another syntax tree. Its line is
				// then omitted, but the rule still reports.
				if (reference.SyntaxTree == destructor.SyntaxTree)
				{
					lines.Add(reference.GetLineNumber());
				}
				return true;
			}

			// Calls accepted by IsIgnoredInvocation do not count, so GC.SuppressFinalize(this) or
			// Monitor.Enter(this) do not trigger the rule.
			var argumentsWithThisReference =
				from invocation in blocks.SelectMany(block => block.DescendantNodes().OfType<InvocationExpressionSyntax>())
				where !IsIgnoredInvocation(model, invocation)
				where invocation?.ArgumentList != null
				from argument in invocation.ArgumentList.Arguments
				from desc in argument.Expression?.DescendantNodesAndSelf(desc => !(desc is MemberAccessExpressionSyntax))
				where desc is ThisExpressionSyntax
				select desc;

			reference = argumentsWithThisReference.FirstOrDefault();
			if (reference != null)
			{
				if (reference.SyntaxTree == destructor.SyntaxTree)
				{
					lines.Add(reference.GetLineNumber());
				}
				return true;
			}

			return false;
		}

		private bool IsIgnoredInvocation(Core.SemanticModelAdapter model, InvocationExpressionSyntax invocation)
		{
			var symbol = model.GetSymbol(invocation);
			if (symbol == null)
			{
				return false;
			}

			// Matching is by containing type's full name plus method name, so any overload of
			// these methods counts.
			var typeName = symbol.ContainingType.FullName();
			return (typeName.Equals(typeof(System.GC).FullName) && symbol.Name.Equals("SuppressFinalize"))
				|| (typeName.Equals(typeof(System.Threading.Monitor).FullName) && symbol.Name.Equals("Enter"))
				|| (typeName.Equals(typeof(System.Threading.Monitor).FullName) && symbol.Name.Equals("Exit"))
				|| symbol.Name.Equals("Dispose");
		}

		private bool ContainsFinalizerRegistration(BlockSyntax block, Core.SemanticModelAdapter model)
		{
			return block
				.DescendantNodes()
				.OfType<InvocationExpressionSyntax>()
				.Any(invocation =>
				{
					var symbol = model.GetSymbol(invocation);
					if (symbol == null)
					{
						return false;
					}

					return symbol.ContainingType.FullName().Equals(typeof(System.GC).FullName)
						&& symbol.Name.Equals("ReRegisterForFinalize");
				});
		}
	}
}
