/*
 * Tracks integer virtual values while walking a loop statement, using a container supplied by the
 * caller. The constructor points the first visit-info entry at that container and builds a
 * processor over the same visit info. Each prefix or postfix unary expression is visited by the
 * base class first; then an increment or decrement of an integer operand shifts that operand's
 * value by one in the container, and the operand's dependent properties are reset.
 */
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class ForVirtualValuesEvaluator : BlockVirtualValuesEvaluator
    {
        public VirtualValuesContainer Container { get; private set; }

		public ForVirtualValuesEvaluator(SemanticModelAdapter model, StatementSyntax loopStatement, VirtualValuesContainer container, CancellationToken cancellationToken = default)
            : base(model, loopStatement, cancellationToken)
        {
            Container = container;

            // First() throws if the base constructor left VisitInfoContainer empty; the processor
            // created next sees the same container that the increment handling updates.
            VisitInfoContainer.First().VirtualValues = this.Container;
            this.VirtualValuesProcessor = new VirtualValuesProcessor(model, VisitInfoContainer, true, this);
        }

		private void ProcessIncrementAndDecrement(ExpressionSyntax operand, SyntaxKind kind)
		{
			var symb = this.Model.GetSymbol(operand);
			var specType = this.Model.GetTypeSymbol(operand).GetSpecialType();

			if (specType.IsIntegerType())
			{
				IntegerVirtualValue one = new IntegerVirtualValue(specType);

				one.SetConstant(System.Numerics.BigInteger.One);

				// Reads the operand's current value from the shared container, so repeated updates
				// inside the loop build on one another.
				IntegerVirtualValue варс = VirtualValuesUtils.GetIntegerVirtualValue(this.Model, this.Container, operand, false,
					this.TimeoutAndGlobalCancellationToken, true, true);

				if (kind == SyntaxKind.PostIncrementExpression || kind == SyntaxKind.PreIncrementExpression)
				{
					// When the upper bound already sits at the type's maximum, that value is
					// removed before adding one, for example 255 for a byte.
					if (варс.GetMaxBound() == варс.GetMaxValue())
					{
						варс.ExcludeConstant(варс.GetMaxValue());
					}

					варс.CopyFrom(варс + one);
					варс.Assigned = true;
				}

				if (kind == SyntaxKind.PostDecrementExpression || kind == SyntaxKind.PreDecrementExpression)
				{
					// Mirror of the increment case: the type's minimum is removed before
					// subtracting one.
					if (варс.GetMinBound() == варс.GetMinValue())
					{
						варс.ExcludeConstant(варс.GetMinValue());
					}

					варс.CopyFrom(варс - one);
					варс.Assigned = true;
				}
			}

			// Runs for every operand, integer or not, so dependent properties are reset even when
			// no value was changed.
			VirtualValuesUtils.ResetDependentProperties(this.Model, operand, this.Container);
		}

		public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
		{
			// The base visit runs first, so nested expressions are handled before this operand is
			// updated.
			base.VisitPrefixUnaryExpression(node);

			ProcessIncrementAndDecrement(node.Operand, node.Kind());
		}

		public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
		{
			base.VisitPostfixUnaryExpression(node);

			ProcessIncrementAndDecrement(node.Operand, node.Kind());
		}
    }
}
