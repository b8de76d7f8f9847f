/*
 * Reports, within one method, constructor or accessor body, data that an OutputDataReceived or
 * ErrorDataReceived handler of a Process writes and that the surrounding code then uses before an
 * untimed wait on that process. A += subscription creates or extends a ProcessInstanceAnalyzer for
 * the process expression. A later BeginOutputReadLine or BeginErrorReadLine makes HandlerProcessor
 * walk each stored handler and turn its writes into error generators. The rule then feeds every
 * identifier, member access, invocation and return statement it visits to every analyzer, and each
 * analyzer records at most one error. All of this state is dropped when the body ends, and it is
 * paused inside nested lambdas and local functions.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// CWEId: https://cwe.mitre.org/data/definitions/366
    /// </summary>
    public class V3193CSharpRule : ISingleErrorCodeRule,
        IVisitMethodDeclarationRule,
        IVisitConstructorDeclarationRule,
        IVisitMemberAccessExpressionRule,
        IVisitInvocationExpressionRule,
        IVisitAccessorDeclarationRule,
        IVisitIdentifierNameRule,
        IVisitLocalFunctionStatementRule,
        IVisitSimpleLambdaExpressionRule,
        IVisitParenthesizedLambdaExpressionRule,
        IVisitReturnStatementRule
    {
        public string ErrorCode => "V3193";

        public uint Level => 1;

        public uint CWEId => 366;
        public AnalyzerType AnalyzerType => AnalyzerType.Common;

        /// <summary>
        /// True while the visitor is inside a method, constructor or accessor body and not inside a
        /// nested lambda or local function; every node callback below does nothing while it is
        /// false.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Tracks one process variable: the handlers subscribed to it, the wait calls seen on it
        /// and the error generators built once reading starts. Because only DefaultVisit is
        /// overridden, Visit sends every kind of node there.
        /// </summary>
        private class ProcessInstanceAnalyzer : CSharpSyntaxVisitor
        {
            private readonly ExpressionSyntax _processExpression;
            private readonly ISymbol _processInstanceSymbol;
            /// <summary>
            /// Shared with every generator built for this instance, so a wait call seen after the
            /// generators were created still changes the level of the errors they report.
            /// </summary>
            private ProcessErrorsGenerationContext _context;

            /// <summary>
            /// Set after the first reported error so that each process variable produces at most
            /// one report.
            /// </summary>
            private bool _errorIsAddedToResults;

            /// <summary>
            /// Handlers are kept in subscription order and only become generators when reading is
            /// started on the process.
            /// </summary>
            private readonly List<ExpressionSyntax> _outputDataReceivedHandlers = new List<ExpressionSyntax>(2);
            private List<CSharpSyntaxVisitor<bool>> _errorGenerators = new List<CSharpSyntaxVisitor<bool>>();

            public ProcessInstanceAnalyzer(ExpressionSyntax processInstanceExpression,
                ISymbol processInstanceSymbol,
                SemanticModelAdapter model,
                AnalysisResults results,
                IRuleInfo rule)
            {
                _processExpression = processInstanceExpression;
                _processInstanceSymbol = processInstanceSymbol;
                _context = new ProcessErrorsGenerationContext(model, results, rule);
            }

            public void ProcessOutputHandlerExpression(ExpressionSyntax handlerExpression)
            {
                _outputDataReceivedHandlers.Add(handlerExpression);
            }

            /// <summary>
            /// The rule uses this match to route wait calls, BeginOutputReadLine calls and further
            /// subscriptions to the analyzer of the same variable.
            /// </summary>
            public bool IsCorrespondingInstance(ExpressionSyntax someExpression)
            {
                return SyntaxNodeUtils.AreNodesTheSameVariable(_context.Model, _processExpression, someExpression);
            }

            internal void ProcessWaitForExitWithNoTimeout()
            {
                _context.ExitWithoutTimeoutCalled = true;
            }

            internal void ProcessBeginOutputReadLine()
            {
                // Once an untimed wait has been seen, all handler output has arrived before
                // anything that follows, so no generators are built.
                if (_context.ExitWithoutTimeoutCalled)
                    return;

                foreach (var handlerExpression in _outputDataReceivedHandlers)
                {
                    AppendGeneratorsFromHandler(handlerExpression);
                }
            }

            private void AppendGeneratorsFromHandler(ExpressionSyntax handlerExpression)
            {
                var handlerProcessor = new HandlerProcessor(_context, _processInstanceSymbol);
                _errorGenerators.AddRange(handlerProcessor.CreateErrorGeneratorsFromHandler(handlerExpression));
            }

            /// <summary>
            /// Checks each node the rule forwards. It returns at once after an untimed wait or
            /// after the first error. Otherwise it tries the generators in creation order and stops
            /// at the first one that reports.
            /// </summary>
            public override void DefaultVisit(SyntaxNode node)
            {
                if (_context.ExitWithoutTimeoutCalled)
                    return;

                if (_errorIsAddedToResults)
                    return;

                foreach (var errorGenerator in _errorGenerators)
                {
                    if (errorGenerator.Visit(node))
                    {
                        _errorIsAddedToResults = true;
                        break;
                    }
                }
            }

            /// <summary>
            /// A timed wait does not stop reports. It only lets AppendError keep the level the
            /// caller passed instead of forcing level 3.
            /// </summary>
            internal void ProcessWaitForExitWithTimeout()
            {
                _context.ExitWithTimeoutCalled = true;
            }
        }

        /// <summary>
        /// Walks the code a handler runs and collects a generator for each variable it writes that
        /// the origin method could read. It follows lambdas, DataReceivedEventHandler
        /// constructions, method groups, locals initialized with a handler and methods called from
        /// the handler. Ordinary methods are entered only one level deep; local functions are
        /// entered at any depth.
        /// </summary>
        private class HandlerProcessor : CSharpSyntaxWalker
        {
            private readonly ProcessErrorsGenerationContext _context;
            private readonly ISymbol _processInstanceSymbol;

            /// <summary>
            /// True while walking a method other than the one holding the handler. Captured locals
            /// cannot be written there, so only fields count as shared data.
            /// </summary>
            private bool _isOutsideOriginMethodContext;
            /// <summary>
            /// True when the method being walked runs on an object other than this, so its instance
            /// fields are not the ones the origin code reads.
            /// </summary>
            private bool _isOutsideOriginInstance;
            private ExpressionSyntax _originHandler;

            private List<CSharpSyntaxVisitor<bool>> _result = new List<CSharpSyntaxVisitor<bool>>();
            /// <summary>
            /// Holds the methods and locals already entered, which stops endless recursion through
            /// mutual calls and repeated references.
            /// </summary>
            private HashSet<ISymbol> _processedMethods = new HashSet<ISymbol>(SymbolEqualityComparer.Default);

            public HandlerProcessor(ProcessErrorsGenerationContext context, ISymbol processInstanceSymbol)
                : base(SyntaxWalkerDepth.Node)
            {
                _context = context;
                _processInstanceSymbol = processInstanceSymbol;
            }

            /// <summary>
            /// Each HandlerProcessor serves one handler; _originHandler becomes the handler
            /// position attached to every error from the returned generators.
            /// </summary>
            public List<CSharpSyntaxVisitor<bool>> CreateErrorGeneratorsFromHandler(ExpressionSyntax handler)
            {
                _originHandler = handler;
                ProcessHandler(handler);
                return _result;
            }

            private void ProcessHandler(ExpressionSyntax handler)
            {
                // Handlers of any other shape, such as a call that returns a delegate, produce no
                // generators.
                if (handler is AnonymousFunctionExpressionSyntax anonymousFunctionHandler)
                {
                    ProcessAnonymousFunctionHandler(anonymousFunctionHandler);
                }
                else if (handler is BaseObjectCreationExpressionSyntax objectCreation)
                {
                    ProcessHandlerObjectCreation(objectCreation);
                }
                else if (handler.Kind() == SyntaxKind.IdentifierName || handler.Kind() == SyntaxKind.SimpleMemberAccessExpression)
                {
                    ProcessCalledMethod(handler);
                }
            }

            private void ProcessHandlerObjectCreation(BaseObjectCreationExpressionSyntax objectCreation)
            {
                // Only a DataReceivedEventHandler construction with exactly one argument is
                // unwrapped; that argument is then handled like a direct handler.
                if (TypeUtils.AreTypesEqual(_context.Model.GetTypeSymbol(objectCreation), typeof(System.Diagnostics.DataReceivedEventHandler)))
                {
                    var arguments = objectCreation.ArgumentList.Arguments;
                    if (arguments.Count == 1)
                    {
                        ProcessHandler(arguments[0].Expression);
                    }
                }
            }

            private void ProcessCalledMethod(ExpressionSyntax handler)
            {
                // Example: for `other.OnData` naming an instance method the result is true. For
                // `OnData`, `this.OnData` or any static method it is false.
                bool IsCalledWithAnotherInstance(ExpressionSyntax e, IMethodSymbol method)
                {
                    return !method.IsStatic &&
                           e is MemberAccessExpressionSyntax memberAccessExpressionSyntax &&
                           memberAccessExpressionSyntax.Expression.Kind() != SyntaxKind.ThisExpression;
                }

                var symbol = _context.Model.GetSymbol(handler);
                if (symbol is IMethodSymbol methodSymbol)
                {
                    // The flag is saved and restored so that, after a nested call returns, fields
                    // are again judged by the instance of the outer method.
                    var isOutsideOriginInstanceBackup = _isOutsideOriginInstance;
                    _isOutsideOriginInstance = IsCalledWithAnotherInstance(handler, methodSymbol);

                    ProcessFunction(methodSymbol);

                    _isOutsideOriginInstance = isOutsideOriginInstanceBackup;
                }
                else if (symbol is ILocalSymbol localSymbol)
                {
                    // A local holding a delegate is followed to its declarator's initializer;
                    // locals declared without one produce nothing.
                    ProcessLocal(localSymbol);
                }
            }

            private void ProcessFunction(IMethodSymbol methodSymbol)
            {
                // Add returns false for a symbol already seen, which also ends recursive call
                // chains.
                if (!_processedMethods.Add(methodSymbol))
                    return;

                var oldIsOutsideOriginMethodContext = _isOutsideOriginMethodContext;

                // Local functions keep the current context, because they can write the origin
                // method's locals. Any other method switches to outside mode, and a further
                // ordinary method reached from inside one is not entered.
                if (methodSymbol.MethodKind != MethodKind.LocalFunction)
                {
                    if (_isOutsideOriginMethodContext)
                        return;

                    _isOutsideOriginMethodContext = true;
                }

                // Methods with no source declaration yield no syntax and are skipped.
                var methodDeclaration = methodSymbol.DeclaringSyntaxReferences
                    .FirstOrDefault()?
                    .GetSyntax();
                if (methodDeclaration != null)
                    Visit(methodDeclaration);

                // Restoring the flag lets sibling calls made from the origin method again enter
                // ordinary methods.
                _isOutsideOriginMethodContext = oldIsOutsideOriginMethodContext;
            }

            private void ProcessLocal(ILocalSymbol local)
            {
                if (!_processedMethods.Add(local))
                    return;

                var declaratorSyntax = local
                                           .DeclaringSyntaxReferences
                                           .FirstOrDefault()
                                           ?.GetSyntax()
                                       as VariableDeclaratorSyntax;
                if (declaratorSyntax?.Initializer != null)
                {
                    ProcessHandler(declaratorSyntax.Initializer.Value);
                }
            }

            private void ProcessAnonymousFunctionHandler(AnonymousFunctionExpressionSyntax anonymousFunction)
            {
                // Only the body is walked, since writes can only appear there.
                Visit(anonymousFunction.Body);
            }

            /// <summary>
            /// Each write target that the origin code could read gets a generator that reports its
            /// next read. Compound assignments such as += are assignment expressions too, so they
            /// count as writes. The base call keeps walking the right side so that nested
            /// assignments and calls are seen.
            /// </summary>
            public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
            {
                if (CanBeReadInOriginMethodContext(node.Left))
                {
                    _result.Add(new VariableReadErrorsGenerator(_originHandler, node.Left, _context));
                }
                base.VisitAssignmentExpression(node);
            }

            public override void VisitInvocationExpression(InvocationExpressionSyntax node)
            {
                // A call whose annotation says it adds data to its caller counts as a write to
                // that caller. Any other call is followed into the method it calls, where shared
                // fields may be written.
                if (_context.Model.GetMethodAnnotation(node)?.AddsDataToCaller == true)
                {
                    var caller = SyntaxNodeUtils.GetCaller(node);
                    if (CanBeReadInOriginMethodContext(caller))
                    {
                        // The last argument tells the generator whether the process is held in a
                        // field, which decides whether returning the variable is reported.
                        _result.Add(new SnapshotGeneratedErrorsGenerator(_originHandler, caller, _context,
                            _processInstanceSymbol?.Kind == SymbolKind.Field));
                    }
                }
                else
                {
                    ProcessCalledMethod(node.Expression);
                }

                base.VisitInvocationExpression(node);
            }

            /// <summary>
            /// Example: in the handler's own lambda, `count` or `obj.Items` qualifies. In another
            /// method a static field qualifies. An instance field qualifies only as `items` or
            /// `this.items`, and only when that method runs on the same object. Locals and
            /// parameters there never qualify.
            /// </summary>
            private bool CanBeReadInOriginMethodContext(ExpressionSyntax expression)
            {
                if (expression.Kind() != SyntaxKind.IdentifierName &&
                    expression.Kind() != SyntaxKind.SimpleMemberAccessExpression)
                    return false;
                if (_isOutsideOriginMethodContext)
                {
                    if (!_context.Model.TryGetSymbol(expression, out IFieldSymbol symbol))
                        return false;

                    if (symbol.IsStatic)
                        return true;

                    if (_isOutsideOriginInstance)
                        return false;

                    if (expression is MemberAccessExpressionSyntax memberAccessExpressionSyntax &&
                        memberAccessExpressionSyntax.Expression.Kind() != SyntaxKind.ThisExpression)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Reports the first read of one variable written by the handler. Only identifiers and
        /// member accesses are checked; every other node returns false through the default visitor.
        /// </summary>
        private class VariableReadErrorsGenerator : CSharpSyntaxVisitor<bool>
        {
            private readonly ExpressionSyntax _originHandler;
            private ExpressionSyntax _targetVariable;
            private readonly ProcessErrorsGenerationContext _context;

            public VariableReadErrorsGenerator(ExpressionSyntax originHandler, ExpressionSyntax targetVariable,
                ProcessErrorsGenerationContext context)
            {
                _originHandler = originHandler;
                _targetVariable = targetVariable;
                _context = context;
            }

            public override bool VisitIdentifierName(IdentifierNameSyntax node)
            {
                // An occurrence on the left of an assignment is a write, not a read. So `x = 1`
                // and `x += 1` are both skipped.
                if (IsLeftPartOfAssignment(node))
                    return false;

                if (!SyntaxNodeUtils.AreNodesTheSameVariable(_context.Model, node, _targetVariable))
                    return false;

                // The error points at the read, the handler and the written variable, in that
                // order.
                _context.AppendError(node, _originHandler, _targetVariable);
                return true;
            }

            public override bool VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
            {
                if (IsLeftPartOfAssignment(node))
                    return false;

                if (!SyntaxNodeUtils.AreNodesTheSameVariable(_context.Model, node, _targetVariable))
                    return false;

                _context.AppendError(node, _originHandler, _targetVariable);
                return true;
            }

            private bool IsLeftPartOfAssignment(ExpressionSyntax expression)
            {
                return expression.Parent is AssignmentExpressionSyntax assignmentExpression
                       && assignmentExpression.Left == expression;
            }
        }

        /// <summary>
        /// Reports uses of a variable the handler adds data to: a call on it that is annotated as
        /// creating a snapshot of its data, passing it as an argument annotated as a snapshot
        /// target, or returning it.
        /// </summary>
        private class SnapshotGeneratedErrorsGenerator : CSharpSyntaxVisitor<bool>
        {
            private ExpressionSyntax _targetVariable;
            private readonly ProcessErrorsGenerationContext _context;
            private readonly bool _processInstanceIsField;
            private readonly ExpressionSyntax _originHandler;

            public SnapshotGeneratedErrorsGenerator(
                ExpressionSyntax originHandler,
                ExpressionSyntax targetVariable,
                ProcessErrorsGenerationContext context,
                bool processInstanceIsField)
            {
                _targetVariable = targetVariable;
                _context = context;
                _processInstanceIsField = processInstanceIsField;
                _originHandler = originHandler;
            }

            public override bool VisitInvocationExpression(InvocationExpressionSyntax node)
            {
                var memberAccessExpression = SyntaxNodeUtils.GetCaller(node);
                var annotation = _context.Model.GetMethodAnnotation(node);
                if (annotation == null)
                    return false;

                // Only a plain or dotted variable receiver counts; a call on the result of another
                // call does not.
                var isVariableCaller = memberAccessExpression?.Kind() == SyntaxKind.IdentifierName ||
                                       memberAccessExpression?.Kind() == SyntaxKind.SimpleMemberAccessExpression;

                if (isVariableCaller &&
                    annotation.CreatesInternalDataSnapshot &&
                    SyntaxNodeUtils.AreNodesTheSameVariable(_context.Model, memberAccessExpression, _targetVariable))
                {
                    _context.AppendError(node, _originHandler, _targetVariable);
                    return true;
                }

                // GetAnnotatedArgsIndices yields the positions of arguments annotated with
                // TargetObjectForSnapshot. Of those, the ones naming the target variable match,
                // and the first match is the reported node.
                var matchingArg =
                    SyntaxNodeUtils.GetAnnotatedArgsIndices(
                            node.ArgumentList.Arguments.Select(argument => argument.Expression).ToList(),
                            annotation.Arguments,
                            argAnnotation => argAnnotation.TargetObjectForSnapshot,
                            out _)
                        .Select(index => node.ArgumentList.Arguments[index].Expression)
                        .Where(argExpr => SyntaxNodeUtils.AreNodesTheSameVariable(_context.Model, argExpr, _targetVariable))
                        .ToArray();
                if (matchingArg.Any())
                {
                    _context.AppendError(matchingArg.FirstOrDefault(), _originHandler, _targetVariable);
                    return true;
                }

                return false;
            }

            public override bool VisitReturnStatement(ReturnStatementSyntax node)
            {
                // Returning the variable hands it to a caller while the handler may still add to
                // it. This is reported only when the process is not a field, including when its
                // symbol is unknown.
                if (!_processInstanceIsField)
                {
                    // SkipParenthesize lets `return (items);` match as well as `return items;`.
                    if (node.Expression != null &&
                        SyntaxNodeUtils.AreNodesTheSameVariable(
                            _context.Model,
                            node.Expression.SkipParenthesize(),
                            _targetVariable))
                    {
                        _context.AppendError(
                            node.Expression,
                            _originHandler,
                            _targetVariable,
                            2);
                        return true;
                    }
                }

                return false;
            }
        }

        public void VisitMethodDeclaration(SemanticModelAdapter model,
            VisitInfo visitInfo,
            MethodDeclarationSyntax node,
            AnalysisResults results)
        {
            EnterAnalysisContext(visitInfo);
        }

        public void VisitConstructorDeclaration(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ConstructorDeclarationSyntax node,
            AnalysisResults results)
        {
            EnterAnalysisContext(visitInfo);
        }

        public void VisitAccessorDeclaration(SemanticModelAdapter model,
            VisitInfo visitInfo,
            AccessorDeclarationSyntax node,
            AnalysisResults results)
        {
            EnterAnalysisContext(visitInfo);
        }

        /// <summary>
        /// Starts a new context for a method, constructor or accessor. The AfterNodeVisit handler
        /// ends it when that node's visit finishes.
        /// </summary>
        private void EnterAnalysisContext(VisitInfo visitInfo)
        {
            _isActive = true;
            visitInfo.AfterNodeVisit += ExitAnalysisContext;
        }

        /// <summary>
        /// Clearing the analyzers keeps process variables and handlers from one body out of the
        /// next.
        /// </summary>
        private void ExitAnalysisContext(object sender, AfterBlockVisitEventArgs e)
        {
            _isActive = false;
            _analyzers.Clear();
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            MemberAccessExpressionSyntax node,
            AnalysisResults results)
        {
            if (!_isActive) return;

            // Existing analyzers test the node first; only then is it checked for a new handler
            // subscription.
            InvokeAnalyzers(node);

            UpdateAnalyzersIfOutputHandlerAdded(model, node, results);
        }

        /// <summary>
        /// Example: `proc.OutputDataReceived += OnData;` passes `proc`, its symbol and `OnData`. A
        /// `-=` or plain `=` is ignored, as is any other event name or a containing type that fails
        /// the IsSubclassOf check against Process.
        /// </summary>
        private void UpdateAnalyzersIfOutputHandlerAdded(SemanticModelAdapter model, MemberAccessExpressionSyntax node,
            AnalysisResults results)
        {
            if (!model.TryGetSymbol(node, out IEventSymbol symbol))
                return;
            if (symbol.Name != "OutputDataReceived" && symbol.Name != "ErrorDataReceived" ||
                !(symbol.ContainingType?.IsSubclassOf(model, typeof(System.Diagnostics.Process)) ?? false))
                return;
            if (node.Parent is AssignmentExpressionSyntax assignment && assignment.Left == node &&
                assignment.IsKind(SyntaxKind.AddAssignmentExpression))
            {
                AddOrUpdateCorrespondingAnalyzer(
                    node.Expression.SkipParenthesize(),
                    model.GetSymbol(node.Expression),
                    assignment.Right.SkipParenthesize(),
                    model,
                    results);
            }
        }


        public void VisitInvocationExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            if (!_isActive) return;

            InvokeAnalyzers(node);

            UpdateAnalyzerIfProcessMethodsAreCalled(model, node);
        }

        /// <summary>
        /// Example: `p.WaitForExit()` records an untimed wait and `p.WaitForExit(5000)` a timed
        /// one. Every WaitForExitAsync overload counts as untimed. Calls not written as member
        /// access, or on an instance with no analyzer, change nothing.
        /// </summary>
        private void UpdateAnalyzerIfProcessMethodsAreCalled(SemanticModelAdapter model,
            InvocationExpressionSyntax node)
        {
            if (!model.TryGetSymbol(node, out IMethodSymbol symbol))
                return;

            if (!(node.Expression is MemberAccessExpressionSyntax memberAccessExpression))
                return;

            if (symbol.Name == "WaitForExit")
            {
                if (symbol.Parameters.Length == 0)
                {
                    FindAnalyzerForProcessInstance(memberAccessExpression.Expression)
                        ?.ProcessWaitForExitWithNoTimeout();
                }
                else
                {
                    FindAnalyzerForProcessInstance(memberAccessExpression.Expression)
                        ?.ProcessWaitForExitWithTimeout();
                }
            }
            else if (symbol.Name == "WaitForExitAsync")
            {
                FindAnalyzerForProcessInstance(memberAccessExpression.Expression)
                    ?.ProcessWaitForExitWithNoTimeout();
            }
            else if (symbol.Name == "BeginOutputReadLine" || symbol.Name == "BeginErrorReadLine")
            {
                // Reading starts here, so the handlers stored so far become generators. Handlers
                // subscribed afterwards are only included if reading is started again.
                FindAnalyzerForProcessInstance(memberAccessExpression.Expression)?.ProcessBeginOutputReadLine();
            }
        }

        public void VisitIdentifierName(SemanticModelAdapter model,
            VisitInfo visitInfo,
            IdentifierNameSyntax node,
            AnalysisResults results)
        {
            if (!_isActive) return;

            InvokeAnalyzers(node);
        }

        public void VisitReturnStatement(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ReturnStatementSyntax node,
            AnalysisResults results)
        {
            if (!_isActive) return;

            InvokeAnalyzers(node);
        }

        /// <summary>
        /// Code in a nested local function or lambda runs at another time than the body around it,
        /// so the rule ignores it until that node's visit ends.
        /// </summary>
        public void VisitLocalFunctionStatement(SemanticModelAdapter model,
            VisitInfo visitInfo,
            LocalFunctionStatementSyntax node,
            AnalysisResults results)
        {
            if (!_isActive) return;

            DeactivateForCurrentNode(visitInfo);
        }

        public void VisitSimpleLambdaExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            SimpleLambdaExpressionSyntax node,
            AnalysisResults results)
        {
            if (!_isActive) return;

            DeactivateForCurrentNode(visitInfo);
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ParenthesizedLambdaExpressionSyntax node,
            AnalysisResults results)
        {
            if (!_isActive) return;

            DeactivateForCurrentNode(visitInfo);
        }

        private void DeactivateForCurrentNode(VisitInfo visitInfo)
        {
            // The AfterNodeVisit handler sets _isActive back to true once the nested node's visit
            // finishes.
            _isActive = false;
            visitInfo.AfterNodeVisit += (_, _) => _isActive = true;
        }

        private void InvokeAnalyzers(SyntaxNode node)
        {
            foreach (var analyzer in _analyzers)
            {
                analyzer.Visit(node);
            }
        }

        /// <summary>
        /// Holds one analyzer per distinct process variable in the current body;
        /// ExitAnalysisContext empties it.
        /// </summary>
        private List<ProcessInstanceAnalyzer> _analyzers = new List<ProcessInstanceAnalyzer>(2);

        /// <summary>
        /// A second subscription on the same variable reuses its analyzer, so all its handlers
        /// share one context and one error latch.
        /// </summary>
        private void AddOrUpdateCorrespondingAnalyzer(ExpressionSyntax processInstanceExpression,
            ISymbol processInstanceSymbol,
            ExpressionSyntax handlerExpression,
            SemanticModelAdapter model,
            AnalysisResults results)
        {
            var analyzer = FindAnalyzerForProcessInstance(processInstanceExpression);
            if (analyzer == null)
            {
                analyzer = new ProcessInstanceAnalyzer(processInstanceExpression, processInstanceSymbol, model,
                    results, this);
                _analyzers.Add(analyzer);
            }

            analyzer.ProcessOutputHandlerExpression(handlerExpression);
        }

        private ProcessInstanceAnalyzer FindAnalyzerForProcessInstance(ExpressionSyntax instanceExpression)
        {
            // Returns the first analyzer whose variable matches, or null when none does.
            return _analyzers.Find(analyzer => analyzer.IsCorrespondingInstance(instanceExpression));
        }

        /// <summary>
        /// Shared by one instance's analyzer and all generators built for it: the wait flags, the
        /// semantic model and the results that receive errors.
        /// </summary>
        private class ProcessErrorsGenerationContext
        {
            private AnalysisResults _results;
            private IRuleInfo _rule;
            public bool ExitWithTimeoutCalled { get; set; }
            public bool ExitWithoutTimeoutCalled { get; set; }
            public SemanticModelAdapter Model { get; }

            public ProcessErrorsGenerationContext(SemanticModelAdapter model,
                AnalysisResults results,
                IRuleInfo rule)
            {
                Model = model;
                _results = results;
                _rule = rule;
            }

            /// <summary>
            /// Without a timed wait the given level is replaced by 3. With one it is kept, so a
            /// return statement reports level 2 and other reports pass null. The three nodes become
            /// the positions attached to the error.
            /// </summary>
            public void AppendError(SyntaxNode dataReadNode, SyntaxNode originHandlerNode, SyntaxNode dataWriteNode, uint? maxLevel = null)
            {
                if (!ExitWithTimeoutCalled)
                    maxLevel = 3;
                _results.AppendError(_rule,
                    AnalysisResults.GetPositionsOfNodes(new[] { dataReadNode, originHandlerNode, dataWriteNode }),
                    AnalyzerResources.V3193Message,
                    "",
                    maxLevel,
                    null,
                    "",
                    null);
            }
        }
    }
}
