/*
 * Reports == and != comparisons in which at least one side is typed double or float, unless the
 * comparison matches a pattern that ApplyRuleV3024 lets through. The filters run in this order: a
 * self-comparison or a comparison with the same value times 0.5 (IsNaNCheck); a double cast
 * through an integer type whose inner value matches the other side (IsIntRealCast, GetCastedExpr);
 * member access to NaN or the infinities; calls of Math.Round, Truncate or Floor; and a constant
 * equal to a variable's own initializer, found through IsConst and GetAllDeclarators. Casts
 * removed in the cast step stay removed for every later step. operatorSmb carries '<' or '>' into
 * both messages.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3024CSharpRule :
          ISingleErrorCodeRule
        , IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3024";
        const uint defaultLevel = 3;
        uint level = defaultLevel;
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => level;
        public uint CWEId => 682;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3024(model, node, out char operatorSmb))
                results.AppendError(this, node, string.Format(AnalyzerResources.V3024Message, operatorSmb),
                    string.Format(AnalyzerResources.V3024VerboseMessage, node.GetNormalizedText(), operatorSmb));
        }

        private bool ApplyRuleV3024(SemanticModelAdapter model, BinaryExpressionSyntax node, out char operatorSmb)
        {
            operatorSmb = ' ';
            bool isEquals = node.IsKind(SyntaxKind.EqualsExpression);
            bool isNotEquals = node.IsKind(SyntaxKind.NotEqualsExpression);
            if (!isEquals && !isNotEquals)
                return false;

            var lExpr = node.Left.SkipParenthesize();
            var rExpr = node.Right.SkipParenthesize();

            var lSymb = model.GetTypeSymbol(lExpr);
            var rSymb = model.GetTypeSymbol(rExpr);
            if (lSymb == null || rSymb == null)
                return false;

            // One double or float side is enough, so float compared with int is checked, while
            // decimal compared with decimal is never reported.
            if (!IsRealType(lSymb) && !IsRealType(rSymb))
                return false;

            // Пропускаем проверки на NaN вида t == t (t != t), а также сравнения с t * 0.5.
            if (IsNaNCheck(model, lExpr, rExpr, node.OperatorToken))
                return false;

            bool lIsExpr = lExpr.IsKind(SyntaxKind.CastExpression);
            bool rIsExpr = rExpr.IsKind(SyntaxKind.CastExpression);
            // (double)(int)x == x becomes x and x once the casts are removed, and it is skipped.
            // (double)x == y becomes x and y and goes on to the next checks with the cast gone.
            if (lIsExpr || rIsExpr)
            {
                bool lIsExprIntRealCast = false;
                bool rIsExprIntRealCast = false;
                if (lIsExpr)
                {
                    lIsExprIntRealCast = IsIntRealCast(model, lExpr as CastExpressionSyntax);
                    lExpr = GetCastedExpr(lExpr);
                }
                if (rIsExpr)
                {
                    rIsExprIntRealCast = IsIntRealCast(model, rExpr as CastExpressionSyntax);
                    rExpr = GetCastedExpr(rExpr);
                }
                // The pair is skipped only when at least one side had the integer round trip and
                // the uncast sides compare equal.
                if ((lIsExprIntRealCast || rIsExprIntRealCast) &&
                    SyntaxNodeUtils.CompareExpressions(model, lExpr, rExpr, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    return false;
            }
            bool lIsMemAcc = lExpr.IsKind(SyntaxKind.SimpleMemberAccessExpression);
            bool rIsMemAcc = rExpr.IsKind(SyntaxKind.SimpleMemberAccessExpression);
            // Each helper gives null for a side that is not a member access or cannot be resolved.
            // When both sides give null, the comparison is not reported.
            if (lIsMemAcc || rIsMemAcc)
            {
                var lMemAcc = IsNaNOrInfinityCheck(model, lExpr as MemberAccessExpressionSyntax);
                var rMemAcc = IsNaNOrInfinityCheck(model, rExpr as MemberAccessExpressionSyntax);
                if (!lMemAcc.HasValue && !rMemAcc.HasValue)
                    return false;
                // A side naming double.NaN, PositiveInfinity or NegativeInfinity is skipped; for
                // example, x == double.PositiveInfinity is not reported.
                if (lMemAcc.HasValue && lMemAcc.Value || rMemAcc.HasValue && rMemAcc.Value)
                    return false;
            }
            bool lIsInvocExpr = lExpr.IsKind(SyntaxKind.InvocationExpression);
            bool rIsInvocExpr = rExpr.IsKind(SyntaxKind.InvocationExpression);
            if (lIsInvocExpr || rIsInvocExpr)
            {
                var isLUseMethod = IsUseMathRoundedMethod(model, lExpr as InvocationExpressionSyntax);
                var isRUseMethod = IsUseMathRoundedMethod(model, rExpr as InvocationExpressionSyntax);
                // As with member access, null from both sides ends the check. Foo() == 1.0 is not
                // reported because Foo() is not called through a member access. Math.Round,
                // Truncate and Floor results are skipped.
                if (!isLUseMethod.HasValue && !isRUseMethod.HasValue)
                    return false;
                if (isLUseMethod.HasValue && isLUseMethod.Value ||
                   isRUseMethod.HasValue && isRUseMethod.Value)
                    return false;
            }

            bool? lIsConst = IsConst(model, lExpr);
            bool? rIsConst = IsConst(model, rExpr);
            // This step runs only when both sides give a definite answer and at least one is
            // constant. If either side gives null, the comparison is reported without the
            // declarator search. When both sides are constant, the left side is taken as the
            // constant.
            if (lIsConst != null && rIsConst != null &&
                (lIsConst.Value || rIsConst.Value))
            {
                var constExpr = lIsConst.Value ? lExpr : rExpr;
                var notConstExpr = lIsConst.Value ? rExpr : lExpr;

                var decls = new List<VariableDeclaratorSyntax>();
                var symb = model.GetSymbol(notConstExpr);
                if (symb == null)
                    return false;

                // A field or property is looked up among declarators anywhere in the enclosing
                // class, or in the enclosing struct when there is no class. A local is looked up
                // in its nearest enclosing block. Other symbols, such as parameters, keep the
                // empty list and are reported.
                if (symb.Kind == SymbolKind.Property || symb.Kind == SymbolKind.Field)
                {
                    decls = GetAllDeclarators(node, SyntaxKind.ClassDeclaration);
                    if (decls == null)
                        decls = GetAllDeclarators(node, SyntaxKind.StructDeclaration);
                }
                else if (symb.Kind == SymbolKind.Local)
                    decls = GetAllDeclarators(node, SyntaxKind.Block);

                if (decls == null)
                    return false;

                foreach (var decl in decls)
                {
                    if (decl.Initializer == null)
                        continue;
                    if (!SyntaxNodeUtils.CompareExpressions(model, decl.Initializer.Value, constExpr,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        continue;
                    // The declarator name is matched against the whole text of the other side. So
                    // with double x = 0.0, the comparison x == 0.0 is skipped.
                    if (decl.Identifier.ValueText.Equals(notConstExpr.ToString()))
                        return false;
                }
            }
            // == maps to '<' and != maps to '>'.
            operatorSmb = isEquals ? '<' : '>';
            return true;
        }

        private bool IsNaNCheck(SemanticModelAdapter model, ExpressionSyntax lExpr, ExpressionSyntax rExpr, SyntaxToken op)
        {
            // Проверяем операцию на равенство или неравенство.
            if (!op.IsOperatorEqual(new[] { "==", "!=" }))
                return false;

            // Одинаковые операнды означают проверку на NaN.
            if (SyntaxNodeUtils.CompareExpressions(model, lExpr, rExpr, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                return true;

            // Otherwise one side must be a multiplication. If both sides are, the left one is
            // examined and the right one is the value to match.
            bool isLBinExpr = lExpr.IsKind(SyntaxKind.MultiplyExpression);
            bool isRBinExpr = rExpr.IsKind(SyntaxKind.MultiplyExpression);
            if (!isLBinExpr && !isRBinExpr)
                return false;

            var binExpr = (isLBinExpr ? lExpr : rExpr) as BinaryExpressionSyntax;
            bool isLLitExpr = binExpr.Left.IsKind(SyntaxKind.NumericLiteralExpression);
            bool isRLitExpr = binExpr.Right.IsKind(SyntaxKind.NumericLiteralExpression);
            // One factor must be a numeric literal; if both factors are literals, the left one is
            // taken.
            if (!isLLitExpr && !isRLitExpr)
                return false;

            var litExpr = (isLLitExpr ? binExpr.Left : binExpr.Right) as LiteralExpressionSyntax;
            // The literal's value, converted to double, must equal 0.5 to within double.Epsilon,
            // which in practice means exactly. So 0.5 and 0.5f pass, while 0.25 does not.
            if (Math.Abs(0.5 - Convert.ToDouble(model.GetConstantValue(litExpr).Value)) > double.Epsilon)
                return false;

            var lAnotherExpr = isLLitExpr ? binExpr.Right : binExpr.Left;
            var rAnotherExpr = isLBinExpr ? rExpr : lExpr;
            // The other factor must match the opposite side, as in t == t * 0.5 or 0.5 * t != t.
            return SyntaxNodeUtils.CompareExpressions(model, lAnotherExpr, rAnotherExpr, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);
        }

        private bool IsIntRealCast(SemanticModelAdapter model, CastExpressionSyntax castExpr)
        {
            // Only a cast applied directly to another cast counts, as in (double)(int)x. (double)x
            // and (double)((int)x) both give false. Both cast types must be predefined keywords,
            // the outer one double or float and the inner one an integer type.
            var castExpr2 = castExpr.Expression as CastExpressionSyntax;
            var predefType1 = castExpr.Type as PredefinedTypeSyntax;
            var predefType2 = (castExpr2 == null ? castExpr.Type : castExpr2.Type) as PredefinedTypeSyntax;
            if (castExpr2 != null && predefType1 != null && predefType2 != null)
            {
                var typeSmb1 = model.GetTypeSymbol(predefType1);
                var typeSmb2 = model.GetTypeSymbol(predefType2);
                return typeSmb1 != null && typeSmb2 != null &&
                    IsRealType(typeSmb1) && IsIntegerType(typeSmb2);
            }
            return false;
        }

        private bool IsRealType(ITypeSymbol smb)
        {
            string typeName = smb.FullName();
            return typeName.Equals(typeof(double).FullName) || typeName.Equals(typeof(float).FullName);
        }

        private bool IsIntegerType(ITypeSymbol smb)
        {
            string typeName = smb.FullName();
            // char and decimal are not counted as integer types here.
            return typeName.Equals(typeof(short).FullName) || typeName.Equals(typeof(int).FullName) ||
                typeName.Equals(typeof(long).FullName) || typeName.Equals(typeof(ushort).FullName) ||
                typeName.Equals(typeof(uint).FullName) || typeName.Equals(typeof(ulong).FullName) ||
                typeName.Equals(typeof(byte).FullName) || typeName.Equals(typeof(sbyte).FullName);
        }

        private ExpressionSyntax GetCastedExpr(ExpressionSyntax expr)
        {
            if (!expr.IsKind(SyntaxKind.CastExpression))
                return expr;

            var castExpr = expr as CastExpressionSyntax;
            // Every nested cast is removed, so (double)(int)x yields x.
            while (castExpr.Expression.IsKind(SyntaxKind.CastExpression))
                castExpr = castExpr.Expression as CastExpressionSyntax;

            return castExpr.Expression;
        }

        private bool? IsNaNOrInfinityCheck(SemanticModelAdapter model, MemberAccessExpressionSyntax node)
        {
            if (node == null)
                return null;

            var exprSmb = model.GetTypeSymbol(node.Expression);
            if (exprSmb == null)
                return null;
            // false means the receiver type is known but is neither double nor float. A false side
            // never suppresses the report by itself.
            if (!IsRealType(exprSmb))
                return false;

            var memAccSmb = model.GetSymbol(node.Name) as IFieldSymbol;
            // Only fields qualify, so a property access gives null.
            if (memAccSmb == null)
                return null;

            return memAccSmb.Name.Equals("NaN") || memAccSmb.Name.Equals("PositiveInfinity") ||
                memAccSmb.Name.Equals("NegativeInfinity");
        }

        private bool? IsUseMathRoundedMethod(SemanticModelAdapter model, InvocationExpressionSyntax node)
        {
            if (node == null)
                return null;

            var memAccExpr = node.Expression as MemberAccessExpressionSyntax;
            if (memAccExpr == null)
                return null;

            var typeSmb = model.GetTypeSymbol(memAccExpr.Expression);
            if (typeSmb == null)
                return null;
            // The receiver is matched only by the simple type name Math, and the method by its
            // written name, so any overload of Round, Truncate or Floor qualifies.
            if (!typeSmb.Name.Equals(@"Math"))
                return false;

            var methodSmb = memAccExpr.Name.ToString();
            return methodSmb.Equals(@"Round") || methodSmb.Equals(@"Truncate") || methodSmb.Equals(@"Floor");
        }

        private List<VariableDeclaratorSyntax> GetAllDeclarators(SyntaxNode node, SyntaxKind upToKind)
        {
            // The walk starts at node itself and stops at the first node of upToKind. It returns
            // null when there is none; otherwise it returns every variable declarator inside that
            // node, nested ones included.
            while (node != null && !node.IsKind(upToKind))
                node = node.Parent;

            return node == null ?
                null :
                node.DescendantNodes().OfType<VariableDeclaratorSyntax>().ToList();
        }

        private bool? IsConst(SemanticModelAdapter model, SyntaxNode node)
        {
            // A numeric literal counts as constant without a symbol lookup. Any other node needs a
            // resolvable symbol, and otherwise gives null.
            if (node.IsKind(SyntaxKind.NumericLiteralExpression))
                return true;

            var smb = model.GetSymbol(node);
            if (smb == null)
                return null;

            bool isConst = false;
            // Only const locals and const fields give true. Readonly fields, properties and other
            // symbols give false.
            if (smb.Kind == SymbolKind.Local)
                isConst = (smb as ILocalSymbol).IsConst;
            else if (smb.Kind == SymbolKind.Field)
                isConst = (smb as IFieldSymbol).IsConst;

            return isConst;
        }
    }
}
