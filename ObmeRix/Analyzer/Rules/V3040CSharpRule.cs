/*
 * Reports V3040 when an equality or relational comparison sets an integral operand against a
 * float, double or decimal operand whose compile-time constant value has a fractional part, such
 * as count == 2.5. ApplyRuleV3040 unwraps parentheses, classifies both operand types by full name,
 * reads the real side's constant, and fills the four message parts. GetStringNodeView names the
 * constant's syntax form for the message. Non-constant real operands and whole-valued constants
 * like 3.0 produce no warning.
 */
using System;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

using AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType;

namespace BelraVex.ObmeRix.Analyzer.Rules {
  /// <summary>
  /// Comparison of an integer value with a real constant that has a fractional part.
  /// </summary>
  public class V3040CSharpRule :
    ISingleErrorCodeRule,
    IVisitBinaryExpressionRule {
    public const string errorCode = "V3040";

    private const uint defaultLevel = 1u;

    private uint level = defaultLevel;

    public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

    public string ErrorCode => errorCode;

    public uint Level => level;

    public uint CWEId { get; } = 682u;

    public void VisitBinaryExpression(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      BinaryExpressionSyntax node,
      AnalysisResults results
    ) {
      if (ApplyRuleV3040(model, node, out string litValOrConstName, out string litOrConstKeyword,
            out string litOrConstType, out string varType)) {
        // The error is attached to the whole comparison node.
        results.AppendError(this, node,
          string.Format(AnalyzerResources.V3040Message, litOrConstKeyword, litOrConstType, varType),
          string.Format(AnalyzerResources.V3040VerboseMessage, litValOrConstName, litOrConstKeyword, litOrConstType,
            varType));
      }
    }

    /// <summary>
    /// Returns false unless every condition holds, leaving all outputs empty in that case.
    /// </summary>
    private bool ApplyRuleV3040(SemanticModelAdapter model, BinaryExpressionSyntax node,
      out string litValOrConstName, out string litOrConstKeyword, out string litOrConstType, out string varType) {
        litValOrConstName = litOrConstKeyword = litOrConstType = varType = string.Empty;
        if (!(node.IsKind(SyntaxKind.EqualsExpression) ||
              node.IsKind(SyntaxKind.NotEqualsExpression) ||
              node.IsKind(SyntaxKind.LessThanExpression) ||
              node.IsKind(SyntaxKind.LessThanOrEqualExpression) ||
              node.IsKind(SyntaxKind.GreaterThanExpression) ||
              node.IsKind(SyntaxKind.GreaterThanOrEqualExpression))) {
          return false;
        }
        // Parentheses are removed so (x) == (1.5) is judged by its inner operands.
        var leftExpr = node.Left.SkipParenthesize();
        var rightExpr = node.Right.SkipParenthesize();
        var leftType = model.GetTypeSymbol(leftExpr);
        var rightType = model.GetTypeSymbol(rightExpr);

        if (leftType == null || rightType == null) {
          return false;
        }

        var isLeftReal = IsRealType(leftType);
        var isRightReal = IsRealType(rightType);
        var isLeftInt = IsIntegerType(leftType);
        var isRightInt = IsIntegerType(rightType);

        // Exactly one side must be integral and the other real; int-to-int or double-to-double
        // comparisons do not qualify.
        if ((isLeftInt && isRightReal) || (isRightInt && isLeftReal)) {
          var constCandidate = isLeftReal ? leftExpr : rightExpr;
          if (TryGetRealConstValue(model, constCandidate, out double realConstVal)) {
            // The fractional part is the distance from the truncated value: 2.5 gives 0.5 and
            // continues, while 2.0 gives 0 and returns false. Truncation goes toward zero, so -1.5
            // also gives 0.5.
            if ((Math.Abs(realConstVal - Math.Truncate(realConstVal)) < double.Epsilon)) {
              return false;
            }
            litOrConstKeyword = GetStringNodeView(constCandidate);
            if (litOrConstKeyword == null) {
              return false;
            }
            litValOrConstName = constCandidate.GetNormalizedText();
            // For i < 0.5 with int i, litOrConstType comes from the double side and varType from
            // the int side.
            litOrConstType = (isLeftReal ? leftType : rightType).GetCachedSymbolString();
            varType = (isLeftInt ? leftType : rightType).GetCachedSymbolString();
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Compares the symbol's full name with the runtime full names of float, decimal and double.
      /// </summary>
      private bool IsRealType(ITypeSymbol exprType) {
        var type = exprType.FullName();
        return (string.Equals(type, typeof (float).FullName) ||
                string.Equals(type, typeof (decimal).FullName) ||
                string.Equals(type, typeof (double).FullName));
      }

      /// <summary>
      /// Accepts the eight listed fixed-size integral types, matched by full name.
      /// </summary>
      private bool IsIntegerType(ITypeSymbol exprType) {
        var type = exprType.FullName();
        return (string.Equals(type, typeof(short).FullName) ||
                string.Equals(type, typeof(int).FullName) ||
                string.Equals(type, typeof(long).FullName) ||
                string.Equals(type, typeof(ushort).FullName) ||
                string.Equals(type, typeof(uint).FullName) ||
                string.Equals(type, typeof(ulong).FullName) ||
                string.Equals(type, typeof(byte).FullName) ||
                string.Equals(type, typeof(sbyte).FullName));
      }

      /// <summary>
      /// Only compile-time constants count; the constant is converted to double, so a decimal 0.5m
      /// becomes 0.5 for the fraction test.
      /// </summary>
      private bool TryGetRealConstValue(SemanticModelAdapter model, ExpressionSyntax expr, out double realConstValue) {
        realConstValue = 0;
        var constVal = model.GetConstantValue(expr);
        if (constVal.HasValue) {
          realConstValue = Convert.ToDouble(constVal.Value);
          return true;
        }
        return false;
      }

      /// <summary>
      /// Numeric literals are literal and plain identifiers constant; signed operands and member
      /// accesses use their inner part, e.g. -1.5 is literal and Limits.Half is constant. Anything
      /// else, such as 1.0 / 3, is expression.
      /// </summary>
      private string GetStringNodeView(ExpressionSyntax expr) {
        if (expr == null) {
          return null;
        }

        switch (expr.Kind()) {
          case SyntaxKind.NumericLiteralExpression:
            return "literal";
          case SyntaxKind.IdentifierName:
            return "constant";
          case SyntaxKind.UnaryPlusExpression:
          case SyntaxKind.UnaryMinusExpression:
            return GetStringNodeView((expr as PrefixUnaryExpressionSyntax).Operand);
          case SyntaxKind.SimpleMemberAccessExpression:
            return GetStringNodeView((expr as MemberAccessExpressionSyntax).Name);
          default:
            return "expression";
        }
      }
    }
}
