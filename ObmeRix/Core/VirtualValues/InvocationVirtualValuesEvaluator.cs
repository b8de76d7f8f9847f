using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// Evaluates the body of a called method (a property accessor, a local function) with the
    /// values of the call's arguments in its parameters: gives the values it returns, the values
    /// at each of its exits and at each of its throws, from which the caller learns what the call
    /// does to its arguments.
    /// </summary>
    public class InvocationVirtualValuesEvaluator : BlockVirtualValuesEvaluator
    {
        private readonly SyntaxNode _invocation;
        private readonly ITypeSymbol _returnType;
        private readonly VirtualValuesContainer _parameters;
        private readonly List<(ExpressionSyntax Expression, VirtualValuesContainer Values)> _returns = new();
        private readonly List<VirtualValuesContainer> _terminalStates = new();
        private readonly List<VirtualValuesContainer> _throwStates = new();

        /// <summary>
        /// The body evaluated (a block, or the expression of an expression-bodied member).
        /// </summary>
        public SyntaxNode MethodBody { get; }

        public ISymbol InvokedSymbol { get; }

        public bool IsLocalFunction { get; }

        /// <summary>
        /// The object the method is called on, with the member values known for it.
        /// </summary>
        public MemberContainingValue ThisValue { get; }

        public bool IgnoreInterprocCachesForTaintArgs { get; }

        /// <summary>
        /// The values at each exit of the body: at each return and at its end.
        /// </summary>
        public IEnumerable<VirtualValuesContainer> VirtualValueTerminalNodeStates => _terminalStates;

        /// <summary>
        /// The values at each throw of the body (what the caller may assume does not hold once the call returned).
        /// </summary>
        public IEnumerable<VirtualValuesContainer> ThrowNegatedVariables => _throwStates;

        public InvocationVirtualValuesEvaluator(SemanticModelAdapter model, SyntaxNode body, VirtualValuesContainer parameters,
            SyntaxNode invocation, ISymbol invokedSymbol, ITypeSymbol returnType, bool isLocalFunction,
            MemberContainingValue thisValue, CancellationToken cancellationToken, bool ignoreInterprocCachesForTaintArgs)
            : base(model, body, cancellationToken, parameters)
        {
            MethodBody = body;
            _invocation = invocation;
            _returnType = returnType;
            _parameters = parameters;
            InvokedSymbol = invokedSymbol;
            IsLocalFunction = isLocalFunction;
            ThisValue = thisValue;
            IgnoreInterprocCachesForTaintArgs = ignoreInterprocCachesForTaintArgs;
        }

        public override void VisitReturnStatement(ReturnStatementSyntax node)
        {
            base.VisitReturnStatement(node);
            var values = VirtualValuesProcessor.VirtualValuesFinder.GetVirtualValuesContainer(node).Clone(true);
            _terminalStates.Add(values);
            if (node.Expression != null)
                _returns.Add((node.Expression, values));
        }

        public override void VisitThrowStatement(ThrowStatementSyntax node)
        {
            base.VisitThrowStatement(node);
            _throwStates.Add(VirtualValuesProcessor.VirtualValuesFinder.GetVirtualValuesContainer(node).Clone(true));
        }

        /// <summary>
        /// Walks the body and gives the values it returns, as variables of the call. A body none of
        /// whose paths comes back (each throws) halts the caller.
        /// </summary>
        public VirtualValuesContainer Evaluate(out bool isHaltInvocation)
        {
            Evaluate(MethodBody);

            if (MethodBody is ExpressionSyntax expressionBody)
            {
                _returns.Add((expressionBody, _parameters));
                _terminalStates.Add(_parameters);
            }
            else if (!(MethodBody is BlockSyntax block && block.Statements.LastOrDefault() is ThrowStatementSyntax or ReturnStatementSyntax))
            {
                _terminalStates.Add(_parameters);
            }

            isHaltInvocation = _terminalStates.Count == 0 && _throwStates.Count > 0;

            var result = new VirtualValuesContainer();
            if (_returnType == null)
                return result;
            foreach (var (expression, values) in _returns)
            {
                foreach (var value in VirtualValuesUtils.GetVirtualValues(Model, values, expression, _returnType, true, TimeoutAndGlobalCancellationToken))
                {
                    var variable = VirtualValuesUtils.CreateVariablesForNode(_invocation, Model, value.Clone(true)).FirstOrDefault();
                    if (variable == null)
                        continue;
                    var existing = result.AllVariables.FirstOrDefault(known => known.GetType() == variable.GetType());
                    if (existing == null)
                        result.Add(variable);
                    else
                        existing.ReplaceValue(existing.GetValue().OrOperator(variable.GetValue()));
                }
            }
            return result;
        }
    }
}
