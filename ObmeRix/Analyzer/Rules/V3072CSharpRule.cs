/*
 * Checks class declarations that implement neither IDisposable nor IAsyncDisposable against the
 * variable declarators GetAllVariableDeclarators collects for them. VisitClassDeclaration builds a
 * BoxDisposableCSharp with GetInfoClass, and CheckFieldsDeclaration records the declarators that
 * remain into the box's Accumulate list and ResultLevel. AppendError is called only after the box
 * has been filled.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3072CSharpRule : DisposeFunctionCSharpRuleBase, IVisitClassDeclarationRule
    {
        public const string errorCode = "V3072";

        public override AnalyzerType AnalyzerType => AnalyzerType.General;

        public override string ErrorCode => errorCode;

        public override uint Level => 0;

        public override uint CWEId => 0;

        public void VisitClassDeclaration(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            var currentSymbol = model.GetSymbol(node) as ITypeSymbol;

            // A null symbol ends the visit, and so does a type that is IDisposable or
            // IAsyncDisposable.
            if (currentSymbol == null || currentSymbol.IsSubclassOf(model, "System", "IDisposable")
                || currentSymbol.IsSubclassOf(model, "System", "IAsyncDisposable"))
                return;

            var box = GetInfoClass(model, node, currentSymbol);

            CheckFieldsDeclaration(box, results);

            AppendError(box, AnalyzerResources.V3072Message, results);
        }

        private void CheckFieldsDeclaration(BoxDisposableCSharp box, AnalysisResults results)
        {
            var varDeclarators = GetAllVariableDeclarators(box);

            // A declarator is dropped when CheckInvocationAndUsing accepts at least one invocation
            // in box.AllInvocations. Every declarator left over is recorded.
            varDeclarators.RemoveAll(vd => box.AllInvocations.Value.Any(id => CheckInvocationAndUsing(box, vd, id)));

            foreach (var variableDeclaratorInfo in varDeclarators)
            {
                // Initialized members get HelpLevel.Default and uninitialized ones get
                // HelpLevel.Exp.
                var level = variableDeclaratorInfo.IsInitialized
                    ? HelpLevel.Default
                    : HelpLevel.Exp;
                AccumulatedError(box, variableDeclaratorInfo, results, (uint)level);
            }
        }

        private void AccumulatedError(BoxDisposableCSharp box, VariableDeclaratorInfo variableDeclaratorInfo, AnalysisResults results, uint level)
        {
            // If the info holds neither a variable declarator nor a property declaration, the
            // default token is added.
            SyntaxToken token = default;

            if (variableDeclaratorInfo.VariableDeclarator != null)
                token = variableDeclaratorInfo.VariableDeclarator.Identifier;
            else if (variableDeclaratorInfo.PropertyDeclaration != null)
                token = variableDeclaratorInfo.PropertyDeclaration.Identifier;

            box.Accumulate.Add(token);
            // Math.Min keeps the smallest level passed so far, so one lower-level member lowers
            // the level for the whole class. For example, a current value of 1 and a level of 0
            // give 0.
            box.ResultLevel = Math.Min(box.ResultLevel, level);
        }
    }
}
