/*
 * Reports a switch statement whose governing expression has a fixed value: a compile-time constant
 * not written as a literal, or a value that virtual-value analysis narrows to one integer, one
 * string or a known boolean. VisitSwitchStatement passes only the switch expression to
 * ApplyRuleV3136 and appends one error on the whole statement when it returns true.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3136CSharpRule : ISingleErrorCodeRule, IVisitSwitchStatementRule
    {
        public const string errorCode = "V3136";

        public uint Level { get; private set; } = V3136CSharpRule.DefaultLevel;
        public const uint DefaultLevel = 2u;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint CWEId => 691;

        void IVisitSwitchStatementRule.VisitSwitchStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            SwitchStatementSyntax node,
            AnalysisResults results
        )
        {
            if (ApplyRuleV3136(model, visitInfo, node.Expression, results)) {
                results.AppendError(
                  this,
                  node,
                  string.Format(
                          AnalyzerResources.V3136Message
                      )
                );
            }
        }


        /// <summary>
        /// Checks run in order and the first decisive one wins: a null expression, a literal, or a
        /// constant null gives false. Any other compile-time constant gives true, e.g. switch
        /// (Limit) with const int Limit = 5. A missing type symbol gives false. After that,
        /// integer, string and boolean virtual values are tried in turn.
        /// </summary>
        private bool ApplyRuleV3136(
                 SemanticModelAdapter model,
                 VisitInfo visitInfo,
                 ExpressionSyntax node,
                 AnalysisResults results
             )
        {
            if (node == null) {
                return false;
            }
            var constVar = visitInfo.Model.GetSymbol(node);
            Optional<object> constVariableValue =  model.GetConstantValue(node);
            // A literal such as switch (3) or a constant null is not reported.
            if ((constVariableValue.HasValue && constVariableValue.Value == null) || node.IsLiteral()) {
                return false;
            }
            if (constVariableValue.HasValue && !node.IsLiteral()) {
                return true;
            }
            // Without a type symbol the virtual-value queries are not attempted.
            var symbol = model.GetTypeSymbol(node);
            if (symbol == null)
            {
                return false;
            }

            var value = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, node, default, true);
            if (value.IsConstant)
            {
                return true;
            }
            else
            {
                // When the integer value is not constant, a string value with exactly one possible
                // value counts as fixed; zero or several possible strings fall through to the
                // boolean check.
                var value1 = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, node, default, true).Values;
                if (value1.Count() == 1){
                    return true;
                }
                else{
                    var boolvalue = VirtualValuesUtils.GetBooleanVirtualValue(model, visitInfo.ParentContainer, node, true);
                    // A boolean value that is known (not Unknown, where it may be either) means
                    // the expression is fixed to one value.
                    if (boolvalue.State != VirtualState.Unknown)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            
        }
    }
}
