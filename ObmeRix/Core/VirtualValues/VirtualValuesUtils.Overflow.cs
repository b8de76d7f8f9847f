using System.Threading;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// A cast to an integer type wraps its operand into the target's domain: the operand's
        /// exact ranges are checked against that domain, on a copy of the cast's value, so a cast
        /// records its overflow as arithmetic does. Other expressions keep the record their
        /// evaluation gave.
        /// </summary>
        private static IntegerVirtualValue CheckConversionOverflow(SemanticModelAdapter model, VisitInfoContainer visitInfoContainer,
            ExpressionSyntax expression, IntegerVirtualValue value, CancellationToken cancellationToken)
        {
            if (!(expression.SkipParenthesize() is CastExpressionSyntax cast) ||
                !model.GetTypeSymbol(cast.Expression).GetSpecialType().IsIntegerType())
                return value;

            var operand = GetIntegerVirtualValue(model, visitInfoContainer, cast.Expression, cancellationToken);
            var result = value.Clone();
            result.MarkOverflow(operand.GetRanges());
            return result;
        }
    }
}
