/*
 * Reports shift expressions (<<, >>, >>>) in which the left or right operand is another binary
 * expression that is not itself a shift, such as an addition, the pattern behind CWE 783 operator
 * precedence errors. VisitBinaryExpression is called per binary expression and returns early for a
 * few recognised idioms. Otherwise it appends one V3227 error that names the other operator and
 * the shift operator.
 */
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;
using System.Numerics;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Diagnostic rule for checking C# code.
    /// </summary>
    public class V3227CSharpRule : ISingleErrorCodeRule, IRule, IRuleInfo, IVisitBinaryExpressionRule
    {
        /// <summary>
        /// Level 3 by default; a report whose other operand is a constant expression is raised to
        /// 2.
        /// </summary>
        public uint _level = 3;

        /// <summary>
        /// Bit widths of integer types, used to recognise a rotation-style shift count such as 32 -
        /// n on an int. A type not listed gives a width of 0, which turns that exemption off.
        /// </summary>
        public Dictionary<SpecialType, int> sizesOfSpecialTypes = new Dictionary<SpecialType, int>
        {
            { SpecialType.System_Int64, 64 },
            { SpecialType.System_Int32, 32 },
            { SpecialType.System_Int16, 16 },
            { SpecialType.System_Byte, 8 },
            { SpecialType.System_UInt64, 64 },
            { SpecialType.System_UInt32, 32 },
            { SpecialType.System_UInt16, 16}
        };

        public string ErrorCode
        {
            get { return "V3227"; }
        }
        public uint Level
        {
            get { return _level; }
        }
        public uint CWEId
        {
            get { return 783; }
        }
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType
        {
            get
            {
                return EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.CSharp;
            }
        }

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            var operatorToken = node.Kind();
            // Only the three shift kinds are examined; every other binary expression is ignored.
            if (operatorToken != SyntaxKind.LeftShiftExpression && operatorToken != SyntaxKind.RightShiftExpression && operatorToken != SyntaxKind.UnsignedRightShiftExpression)
                return;
            // A product or quotient on the left, e.g. a * b << 2, is never reported.
            if (node.Left.Kind() == SyntaxKind.MultiplyExpression || node.Left.Kind() == SyntaxKind.DivideExpression)
                return;
            var right = model.GetConstantValue(node.Right);
            if (right.HasValue)
            {
                var integerRight = right.Value.ConvertToInteger();
                // x >> 1 with a constant count of exactly 1 is accepted; x >>> 1 and x << 1 still
                // go on to the checks below.
                if (integerRight.HasValue && integerRight.Value == BigInteger.One && operatorToken == SyntaxKind.RightShiftExpression)
                    return;
            }


            var left = model.GetConstantValue(node.Left);
            var integerLeft = left.HasValue ? left.Value.ConvertToInteger() : default;
            // 1 << (n % 32) is accepted: constant 1 on the left, a modulo as the count, left shift
            // only.
            if (integerLeft.HasValue && integerLeft.Value == BigInteger.One && node.Right.Kind() == SyntaxKind.ModuloExpression && operatorToken == SyntaxKind.LeftShiftExpression)
                return;

            if (node.Right is BinaryExpressionSyntax rightBinaryExpr)
            {
                var leftConstant = model.GetConstantValue(rightBinaryExpr.Left);
                if (leftConstant.HasValue)
                {
                    // For x >> (64 - n) with x a long, the constant 64 equals the width looked up
                    // for the left operand's type, so the shift is taken as a rotation and not
                    // reported.
                    int len = sizesOfSpecialTypes.TryGetValue(model.GetTypeSymbol(node.Left).GetSpecialType(), out var size) ? size : 0;
                    var leftValue = leftConstant!.Value.ConvertToInteger();
                    BigInteger value = leftValue!.Value;
                    if (len != 0 && len == value)
                    {
                        return;
                    }
                }
            }

            // Report when either operand is a binary expression other than a shift; a << b >> c
            // alone is not reported.
            if (node.Right is BinaryExpressionSyntax && node.Right.Kind() != SyntaxKind.LeftShiftExpression && node.Right.Kind() != SyntaxKind.RightShiftExpression
                || node.Left is BinaryExpressionSyntax && node.Left.Kind() != SyntaxKind.LeftShiftExpression && node.Left.Kind() != SyntaxKind.RightShiftExpression)
            {
                // The operator shown in the message comes from the right operand whenever it is
                // any binary expression, otherwise from the left.
                var operatorOtherExpression = node.Right is BinaryExpressionSyntax ? (node.Right as BinaryExpressionSyntax)!.OperatorToken : (node.Left as BinaryExpressionSyntax)!.OperatorToken;
                var expressionWithConstant = node.Right as BinaryExpressionSyntax;
                var level = _level;
                // The level drops from the default 3 to 2 when a nested binary operand folds to a
                // compile-time constant, e.g. x << 1 + 2.
                if ((expressionWithConstant != null && model.GetConstantValue(expressionWithConstant).HasValue) 
                    || (node.Left is BinaryExpressionSyntax expr_ && model.GetConstantValue(expr_).HasValue))
                    level = 2;
                results.AppendError(this, node, AnalyzerResources.V3227Message,
                    string.Format(AnalyzerResources.V3227MessageVerbose, operatorOtherExpression.Text, node.OperatorToken.Text), level: level, verboseMessageTemplate: AnalyzerResources.V3227MessageVerbose);
            }
        }

    }
}
