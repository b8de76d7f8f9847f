/*
 * Reports a local lazy LINQ query whose lambda arguments captured a variable that gets a different
 * value before the query is later used. After a local is assigned or initialized from a lazy LINQ
 * invocation (also through ?.), the rule stores an AssignmentInfo. It holds the invocation's
 * virtual value and a cloned virtual value for each captured local or parameter. When a lazy or
 * status-resetting LINQ call is made on a local, or a foreach walks an expression, the rule
 * matches stored assignments by the Site of their LazyLinqCallResult annotation. It then compares
 * each captured variable's current origins with the stored ones. Both collections are shared rule
 * state and are emptied after each compilation unit, method, constructor or property visit.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public partial class V3219CSharpRule :
        ISingleErrorCodeRule,
        IVisitAssignmentExpressionRule,
        IVisitVariableDeclaratorRule,
        IVisitCompilationUnitRule,
        IVisitMethodDeclarationRule,
        IVisitConstructorDeclarationRule,
        IVisitPropertyDeclarationRule,
        IVisitInvocationExpressionRule,
        IVisitForEachStatementRule
    {
        /// <summary>
        /// Lazy LINQ assignments recorded in the current scope; filled by
        /// AddIdentifiersFromLambdaArguments and read by ProcessCapturedVariablesInternal.
        /// </summary>
        private List<AssignmentInfo> _assignmentsInfo = new List<AssignmentInfo>();
        /// <summary>
        /// Expressions already processed or reported. They are compared by AreNodesTheSameVariable,
        /// not by node identity, so a later use of the same variable is skipped until
        /// ClearCollections runs.
        /// </summary>
        private HashSet<ExpressionSyntax> _excludedNodes = new HashSet<ExpressionSyntax>();
        public string ErrorCode => "V3219";

        public uint Level => 1;
        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.PrivateRule;

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax assignment, AnalysisResults results)
        {
            // Recording is deferred until after the assignment node is visited, so its right-hand
            // side has been walked first.
            visitInfo.AfterNodeVisit += AfterNodeVisitAssigment;
        }

        public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax variableDeclarator, AnalysisResults results)
        {
            var value = variableDeclarator?.Initializer?.Value;
            
            if (value == null)
                return;

            // Handled after the declarator is visited, so the initializer has been walked first.
            visitInfo.AfterNodeVisit += AfterNodeVisitDeclarator;
        }

        public void VisitCompilationUnit(SemanticModelAdapter model, VisitInfo visitInfo, CompilationUnitSyntax node, AnalysisResults results)
        {
            // Each of these scope visits ends by emptying the shared state, so records from one
            // body are not matched against uses in the next.
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        public void VisitConstructorDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ConstructorDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, PropertyDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ClearCollections;
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var method = node.GetCaller();

            if (method == null)
                return;

            // A caller that is the same variable as an excluded node is skipped. Otherwise, after
            // a lazy or status-resetting LINQ call, it is checked and then excluded, whether or
            // not a message was issued.
            if (_excludedNodes.Any(x => model.AreNodesTheSameVariable(x, method)))
                return;

            if(model.IsMethodResetLazyLinqStatus(node) || model.IsLazyLinqCall(node))
            { 
                ProcessCapturedVariables(model, visitInfo, method, results);
                _excludedNodes.Add(method);
            }
        }

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            // The iterated expression, such as query in foreach (var v in query), is checked once
            // per variable in the current scope.
            if (_excludedNodes.Any(x => model.AreNodesTheSameVariable(x, node.Expression)))
                return;

            ProcessCapturedVariables(model, visitInfo, node.Expression, results);
            _excludedNodes.Add(node.Expression);
        }

        public void ProcessCapturedVariables(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax identifier, AnalysisResults results)
        {
            // Only locals are checked, matching ProcessAssignment, which records assignments to
            // locals only.
            if (!model.TryGetSymbol(identifier, out ILocalSymbol _))
                return;

            // An expression that sits directly in a method argument, such as Use(query), is not
            // treated as a use of the query here.
            if (identifier.SkipParenthesize().Parent is ArgumentSyntax)
                return;
            
            // The LazyLinqCallResult annotation of the referenced value identifies which lazy
            // invocation the variable currently holds. Without one there is no stored assignment
            // to match.
            var virtualValue = VirtualValuesUtils
                               .GetReferenceVirtualValue(model, visitInfo.ParentContainer, identifier, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken, true)
                               .FindAnnotation(UtilizationEventType.LazyLinqCallResult);

            if (virtualValue == null)
                return;
            
            if(_excludedNodes.Any(x => model.AreNodesTheSameVariable(x, identifier)))
                return;

            ProcessCapturedVariablesInternal(model, visitInfo, identifier, virtualValue, results);
        }

        private void ProcessCapturedVariablesInternal(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax identifier,
                                                      VariableAnnotation<UtilizationEventType> currentLazyLinqCallAnnotation, AnalysisResults results)
        {
            foreach (var assignmentInfo in _assignmentsInfo)
            {
                // Only captured entries that have a stored value can be compared with the current
                // one.
                var validCapturedVariables = assignmentInfo.CapturedVariableInfo.Where(x => x.VirtualValue != null);

                if (validCapturedVariables.Any() == false)
                    continue;

                var assigmentLazyLinqCallAnnotation = assignmentInfo.AssigmentVirtualValue.FindAnnotation(UtilizationEventType.LazyLinqCallResult);

                if (assigmentLazyLinqCallAnnotation == null)
                    continue;

                //Mesage should be issued only there there is enumeration after the capture or after the call with the lambda parameters
                if (assigmentLazyLinqCallAnnotation.Site != currentLazyLinqCallAnnotation.Site)
                    continue;

                foreach (var validCapturedVariableInfo in validCapturedVariables)
                { 
                    var validCapturedVariableTypeSymbol = model.GetTypeSymbol(validCapturedVariableInfo.CapturedVariable);

                    if (validCapturedVariableTypeSymbol == null)
                        continue;

                    // The current value is taken at the point of use and compared with the one
                    // stored when the lambda captured the variable.
                    if (TryGetVirtualValue(model, visitInfo, validCapturedVariableInfo.CapturedVariable, validCapturedVariableTypeSymbol, out var virtualValue) == false)
                        continue;
                    
                    if (CapturedVariableChanged(model, virtualValue, validCapturedVariableInfo.VirtualValue, out var changedNode) == false)
                        continue;

                    // Excluding the used expression stops later visits of the same variable in
                    // this scope from being processed again. The remaining captured variables in
                    // this loop are still reported.
                    _excludedNodes.Add(identifier);
                    // The message points at the captured identifier, the node where its current
                    // value originated, and the expression that uses the query.
                    results.AppendError(this, new[] {validCapturedVariableInfo.CapturedVariable, changedNode, identifier}, AnalyzerResources.V3219Message, string.Format(AnalyzerResources.V3219MessageVerbose, validCapturedVariableInfo.CapturedVariable.GetNormalizedText()), Level, null, AnalyzerResources.V3219MessageVerbose);
                }
            }
        }
        
        /// <summary>
        /// Detects a change by comparing OriginType.Value annotations. If a current origin is
        /// absent from the captured set, it is returned as the changing node. Example: int x = 1;
        /// var q = list.Where(a =&gt; a &gt; x); x = 2; foreach (var v in q) — the current origin
        /// is x = 2, which is not among the captured origins, so the result is true with that node.
        /// </summary>
        private bool CapturedVariableChanged(SemanticModelAdapter model, IVirtualValue currentIdentifierValue,
                                             IVirtualValue valueInsideLambda, out SyntaxNode assignetNode)
        {
            assignetNode = null;
            
            var currentIdentifierValueOriginTypeAnnotations = currentIdentifierValue.FindAnnotations(OriginType.Value);

            var lambdasValuesOriginTypeAnnotations = valueInsideLambda.FindAnnotations(OriginType.Value);

            // Without origin information on either side nothing can be compared, so no change is
            // reported.
            if (lambdasValuesOriginTypeAnnotations.Any() == false || currentIdentifierValueOriginTypeAnnotations.Any() == false)
                return false;

            // With exactly one origin on each side, origins at the same variable count as
            // unchanged even when the annotations are not Equal.
            if (currentIdentifierValueOriginTypeAnnotations.Count() == 1 && lambdasValuesOriginTypeAnnotations.Count() == 1)
            {
                var currentIdentifierValueOriginTypeAnnotation = currentIdentifierValueOriginTypeAnnotations.First();
                var lambdasValuesOriginTypeAnnotation = lambdasValuesOriginTypeAnnotations.First();

                if (model.AreNodesTheSameVariable(currentIdentifierValueOriginTypeAnnotation.OriginatingNode, lambdasValuesOriginTypeAnnotation.OriginatingNode))
                    return false;
            }
            
            // With several origins, for example from branches, the first current origin missing
            // from the captured set is reported. A current set contained in the captured one
            // counts as unchanged.
            foreach (var currentAnnotation in currentIdentifierValueOriginTypeAnnotations)
            {
                if (lambdasValuesOriginTypeAnnotations.Any(lambdsAnnotation => lambdsAnnotation.Equals(currentAnnotation)) == false)
                {
                    assignetNode = currentAnnotation.OriginatingNode;
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Records only when the right side is an invocation, or a conditional access whose
        /// WhenNotNull part is one (x = src?.Where(...)), and the target is a local. Assignments to
        /// fields or properties are ignored.
        /// </summary>
        private void ProcessAssignment(SemanticModelAdapter model, VisitInfo visitInfo,
                                       SyntaxNode left, ExpressionSyntax right)
        {
            SyntaxNode maybeInvocation = right;
            if (maybeInvocation is ConditionalAccessExpressionSyntax conditionalAccess)
                maybeInvocation = conditionalAccess.WhenNotNull;
            if (!(maybeInvocation is InvocationExpressionSyntax invocation))
                return;

            var leftNodeSymbol = model.GetSymbol(left);
            if (leftNodeSymbol == null || leftNodeSymbol is ILocalSymbol == false)
                return;

            AddIdentifiersFromLambdaArguments(model, visitInfo, left, invocation);
        }
        
        private void AfterNodeVisitAssigment(object sender, AfterBlockVisitEventArgs e)
        {
            if (!(e.Node is AssignmentExpressionSyntax assignment))
                return;

            ProcessAssignment(e.Model, e.VisitInfo, assignment.Left, assignment.Right);
        }

        private void AfterNodeVisitDeclarator(object sender, AfterBlockVisitEventArgs e)
        {
            if (!(e.Node is VariableDeclaratorSyntax variableDeclarator) || variableDeclarator.Initializer?.Value == null)
                return;

            ProcessAssignment(e.Model, e.VisitInfo, variableDeclarator, variableDeclarator.Initializer.Value);
        }

        /// <summary>
        /// Empties both collections in place; the same instances go on being used by later visits.
        /// </summary>
        private void ClearCollections(object sender, AfterBlockVisitEventArgs e)
        {
            _assignmentsInfo.Clear();
            _excludedNodes.Clear();
        }
        
        /// <summary>
        /// Builds or extends the AssignmentInfo for a lazy LINQ invocation assigned to a local,
        /// storing a value for each variable that its lambda arguments capture.
        /// </summary>
        private void AddIdentifiersFromLambdaArguments(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode assigmentResult, InvocationExpressionSyntax invocation)
        {
            if (model.IsLazyLinqCall(invocation) == false)
                return;

            var arguments = invocation.ArgumentList?.Arguments;
            if (arguments == null)
                return;

            var capturedIdentifiers = GetCapturedIdentifiersFromLambdaArguments(model, arguments);

            if (capturedIdentifiers.Count == 0)
                return;

            var capturedVariableInfos = new List<CapturedVariableInfo>();
            
            foreach (var capturedIdentifier in capturedIdentifiers)
            {
                var capturedIdentifierCapturedIdentifierType = model.GetTypeSymbol(capturedIdentifier);
                // If any captured variable has no value, the whole assignment is left unrecorded,
                // not just that variable.
                if(TryGetVirtualValue(model, visitInfo, capturedIdentifier, capturedIdentifierCapturedIdentifierType, out var virtualValue) == false)
                    return;
                capturedVariableInfos.Add(new CapturedVariableInfo(capturedIdentifier, virtualValue));
            }

            // Matching uses reference equality of syntax nodes. Only a revisit of the very same
            // assignment or declarator extends an existing record, which keeps its first
            // invocation value.
            var existingAssignedIndetifier = _assignmentsInfo.FirstOrDefault(x => x.AssigmentNode == assigmentResult);

            if (existingAssignedIndetifier == null)
            {
                var assigmentVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, invocation, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken, true);
                _assignmentsInfo.Add(new AssignmentInfo(assigmentResult, assigmentVirtualValue, capturedVariableInfos));
                return;
            }
            
            existingAssignedIndetifier.CapturedVariableInfo.AddRange(capturedVariableInfos);
        }
        
        /// <summary>
        /// The locals and parameters declared outside the lambdas passed as arguments and read
        /// inside them: one identifier for each captured variable.
        /// </summary>
        private static List<IdentifierNameSyntax> GetCapturedIdentifiersFromLambdaArguments(SemanticModelAdapter model, SeparatedSyntaxList<ArgumentSyntax>? arguments)
        {
            var captured = new List<IdentifierNameSyntax>();
            // Deduplicates by symbol, so only the first identifier found for each variable is
            // kept.
            var symbols = new HashSet<ISymbol>(SymbolEqualityComparer.Default);
            // Only anonymous functions passed directly as arguments are scanned; a lambda passed
            // through a variable is not. For list.Where(a => a > x && a < x + y) the result holds
            // x and y once each, and a is skipped. arguments.Value relies on the caller's null
            // check.
            foreach (var lambda in arguments.Value.Select(argument => argument.Expression).OfType<AnonymousFunctionExpressionSyntax>())
            {
                foreach (var identifier in lambda.DescendantNodes().OfType<IdentifierNameSyntax>())
                {
                    var symbol = model.GetSymbol(identifier);
                    if (!(symbol is ILocalSymbol || symbol is IParameterSymbol))
                        continue;
                    // A variable declared inside the lambda (its parameters included) is not captured.
                    if (symbol.DeclaringSyntaxReferences.Any(reference => lambda.Span.Contains(reference.Span)))
                        continue;
                    if (symbols.Add(symbol))
                        captured.Add(identifier);
                }
            }
            return captured;
        }

        /// <summary>
        /// Looks up the identifier's virtual values at its position and returns the Clone of the
        /// first one. Returns false when none is found or that clone is null.
        /// </summary>
        private bool TryGetVirtualValue(SemanticModelAdapter model, VisitInfo visitInfo, IdentifierNameSyntax identifier,
                                        ITypeSymbol typeSymbol, out IVirtualValue result)
        {
            result = null;
            
            var virtualValuesContainer = VirtualValuesFinder
                                         .Create(model, visitInfo.ParentContainer, identifier, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                                         .GetVirtualValuesContainer(identifier);

            var virtualValues = VirtualValuesUtils.GetVirtualValues(model, virtualValuesContainer, identifier,
                                                                    typeSymbol, true, default, true, true);

            if (virtualValues.Count == 0)
                return false;

            result = virtualValues.First()?.Clone();

            return result != null;
        }
    }

    /// <summary>
    /// One recorded lazy LINQ assignment: the target node, the invocation's virtual value, and the
    /// captured variables with their values at that point.
    /// </summary>
    internal class AssignmentInfo
    {
        public SyntaxNode AssigmentNode { get; private set; }
        public IVirtualValue AssigmentVirtualValue { get; private set; }
        /// <summary>
        /// The constructor replaces this initial list, so the caller's list is the one later
        /// extended in place by AddRange.
        /// </summary>
        public List<CapturedVariableInfo> CapturedVariableInfo { get; private set; } = new List<CapturedVariableInfo>();

        public AssignmentInfo(SyntaxNode assigmentNode, IVirtualValue assigmentVirtualValue, List<CapturedVariableInfo> capturedVariableInfo)
        {
            AssigmentNode = assigmentNode;
            CapturedVariableInfo = capturedVariableInfo;
            AssigmentVirtualValue = assigmentVirtualValue;
        }
    }

    /// <summary>
    /// One variable read inside a lambda argument, paired with the value it had when the assignment
    /// was recorded.
    /// </summary>
    internal class CapturedVariableInfo
    {
        public IdentifierNameSyntax CapturedVariable { get; private set; }
        public IVirtualValue VirtualValue { get; set; }

        public CapturedVariableInfo(IdentifierNameSyntax capturedVariable, IVirtualValue virtualValue)
        {
            CapturedVariable = capturedVariable;
            VirtualValue = virtualValue;
        }
    }
}
