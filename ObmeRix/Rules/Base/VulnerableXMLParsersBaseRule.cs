/*
 * Flags XML parsers that read tainted data while their reader settings leave them open to a
 * vulnerability class that a subclass defines. Object creations, assignments and invocations
 * outside unit-test-marked code are checked. Invocations of annotated methods are checked straight
 * from the method annotation. Every other node goes through an interprocedural pass that scans its
 * arguments for a parser-annotated value and a tainted value. Each hit is confirmed by the
 * abstract reader-state check, then becomes navigation nodes, resource-based messages and a
 * warning level appended to the results. A per-instance dictionary keyed by enclosing function
 * suppresses repeated parser reports for the same reader symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Rules.Base
{
    /// <summary>
    /// Subclasses supply the severity, identifiers, message acronym, utilization type and the
    /// reader-state test. All of the detection and reporting flow lives here.
    /// </summary>
    public abstract class VulnerableXMLParsersBaseRule : ISASTRuleInfo, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule, IVisitAssignmentExpressionRule
    {
        /// <summary>
        /// Returns the position of the first annotated argument marked as the XML source to parse.
        /// For flags [false, true, true] it yields 1. With no arguments, or none marked, the index
        /// stays -1 and the method returns false.
        /// </summary>
        internal static bool TryGetXmlSourceToParseIndex(CSharpMethodAnnotation annotation, out int targetIndex)
        {
            targetIndex = -1;
            for (int i = 0; i < annotation.Arguments.Count; i++)
            {
                if (annotation.Arguments[i].XMLSourceToParse)
                {
                    targetIndex = i;
                    break;
                }
            }
            return targetIndex != -1;
        }
        
        /// <summary>
        /// Base severity handed to TaintRoom.GetWarningLevel, which derives the level reported with
        /// each error.
        /// </summary>
        public abstract uint Level { get; }

        /// <summary>
        /// Inserted as the first format argument of every message and verbose message built below.
        /// </summary>
        protected abstract string VulnerabilityAcronymForMessage { get; }
        
        /// <summary>
        /// Utilization type used by the second interprocedural loop to find arguments that feed a
        /// vulnerable parser inside the callee.
        /// </summary>
        protected abstract UtilizationEventType VulnerableXMLParserType { get; }
        
        public abstract string ErrorCode { get; }

        /// <summary>
        /// Passed unchanged to every AppendError call.
        /// </summary>
        public abstract uint CWEId { get; }

        public AnalyzerType AnalyzerType => AnalyzerType.OWASP;
        
        public abstract IEnumerable<string> SASTIds { get; }

        public void VisitObjectCreationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            // Code inside unit-test-marked regions is never analyzed by this rule; the same guard
            // opens each visitor.
            if (node.IsInsideUnitTestMarked(model))
            {
                return;
            }
            
            ApplyRuleInterprocedural(node, model, visitInfo, results);
        }

        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results)
        {
            if (node.IsInsideUnitTestMarked(model))
            {
                return;
            }
            
            ApplyRuleInterprocedural(node, model, visitInfo, results);
        }

        public void VisitInvocationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            if (node.IsInsideUnitTestMarked(model))
            {
                return;
            }
            
            // A method with an annotation is judged from that annotation alone. An unannotated
            // call falls back to the interprocedural pass, which relies on argument annotations
            // instead.
            var annotation = model.GetMethodAnnotation(node);
            if (annotation == null)
            {
                ApplyRuleInterprocedural(node, model, visitInfo, results);
                return;
            }
            
            // Only the expressions actually written at the call site are kept, so an index from
            // the annotation may point past them when trailing parameters are omitted.
            var providedArgs = node.ArgumentList.Arguments.Select(arg => arg.Expression).ToArray();

            ExpressionSyntax xmlParserInvocation = null;
            ExpressionSyntax taintedArgument = null;
            
            // When the receiver is the parser, the receiver is the object whose reader state is
            // checked. With no arguments, the receiver also serves as the expression whose taint
            // is checked. With arguments, the marked source argument is used for the taint check,
            // as long as it was supplied. For example, index 1 with a single supplied argument
            // fails the length test, so nothing is reported.
            if (annotation.CallerIsXMLParser)
            {
                taintedArgument = node.GetCaller();
                var args = node.ArgumentList.Arguments;
                
                if (args.Count == 0)
                {
                    xmlParserInvocation = taintedArgument;
                }
                else if (
                    TryGetXmlSourceToParseIndex(annotation, out var xmlToRead) && 
                    providedArgs.Length > xmlToRead)
                {
                    xmlParserInvocation = providedArgs[xmlToRead];
                }
            }
            else if (
                TryGetXmlSourceToParseIndex(annotation, out var xmlProducingArg) && 
                providedArgs.Length > xmlProducingArg)
            {
                xmlParserInvocation = providedArgs[xmlProducingArg];
                taintedArgument = providedArgs[xmlProducingArg];
            }

            // All four conditions must hold. Short-circuiting means taint is only looked up after
            // the reader state has been judged vulnerable.
            if (xmlParserInvocation != null && 
                taintedArgument != null && 
                IsXmlReaderStateVulnerable(taintedArgument, model, visitInfo, out var xmlReaderStateInfo) &&
                TryGetTaintAnnotation(xmlParserInvocation, model, visitInfo, out var taintAnnotation))
            {
                // Argument order maps taintedArgument to the xmlParserNode parameter and
                // xmlParserInvocation to taintedExpr, so the receiver or marked argument is
                // treated as the parser in messages.
                ReportError(results, model, visitInfo, node, taintedArgument,
                    xmlParserInvocation, taintAnnotation.Site, xmlReaderStateInfo);
            }
        }

        private void ApplyRuleInterprocedural(
            ExpressionSyntax invocation, 
            SemanticModelAdapter model, 
            VisitInfo visitInfo,
            AnalysisResults results)
        {
            // Nodes with no argument expressions produce no report at all.
            var arguments = invocation.GetArgumentExpressions(model, true);

            if (arguments.Count == 0)
            {
                return;
            }

            // One virtual-values container for this node is built up front and shared by both
            // argument loops.
            var thisContainer = VirtualValuesFinder
                .Create(model, visitInfo.ParentContainer, invocation, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .GetVirtualValuesContainer(invocation);

            // These locals track the first parser-annotated argument and the first argument with
            // suitable taint. The combined report after the loop needs both.
            int xmlParserArgIndex = 0;
            int taintedDataArgIndex = 0;
            ExpressionSyntax xmlParserArg = null;
            SyntaxNode taintSourceNode = null;
            ExpressionSyntax taintedData = null;
            SyntaxNode taintedAccessNode = null;

            VariableAnnotation<UtilizationEventType> xmlParserAnnotation = null;
            // Indexes of processed arguments
            var processedArgs = new HashSet<int>();

            // First pass: searches for a single parser argument and a single taint source,
            // stopping at the start of the next iteration once both are found.
            for (int i = 0; i < arguments.Count; ++i)
            {
                if (xmlParserAnnotation != null && taintSourceNode != null)
                {
                    break;
                }

                var argument = arguments[i];

                if (xmlParserAnnotation == null)
                {
                    // Only the first reference value among the argument's annotated values is
                    // examined for the XMLParser utilization annotation.
                    var xmlParserAnnotatedValue = VirtualValuesUtils
                        .GetAnnotatedValuesFromArgument(
                            model,
                            thisContainer, 
                            invocation,
                            argument, 
                            visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                        .OfType<ReferenceVirtualValue>()
                        .FirstOrDefault();
    
                    xmlParserAnnotation = xmlParserAnnotatedValue?.FindAnnotation(UtilizationEventType.XMLParser);
                    if (xmlParserAnnotation != null)
                    {
                        xmlParserArg = argument;
                        xmlParserArgIndex = i;
                    }
                }

                // If we haven't got suitable taint info yet
                if (taintSourceNode == null)
                {
                    var utilizationType = UtilizationEventType.XMLSourceToParse;

                    // Reference comparison of syntax nodes. It is true only when this same
                    // argument was just identified as the parser, so its taint is then looked up
                    // under the parser utilization rather than the source-to-parse utilization.
                    if (argument == xmlParserArg)
                    {
                        utilizationType = UtilizationEventType.XMLParser;
                    }

                    if (TaintRoom.TrySubstituteInterproceduralTaintInfo(
                        invocation,
                        argument,
                        utilizationType,
                        model,
                        visitInfo,
                        thisContainer,
                        out var sourceInfo))
                    {
                        // taintedData is overwritten even when the annotation turns out
                        // unsuitable. It only matters once taintSourceNode is set, after which
                        // this block no longer runs.
                        taintedData = argument;
                        var possibleTaintAnnot = sourceInfo.ArgValue?.GetTaintAnnotation();

                        if (IsTaintAnnotationSuitable(possibleTaintAnnot))
                        {
                            taintSourceNode = possibleTaintAnnot.Site;
                            taintedAccessNode = sourceInfo.ArgTaintAnnotation.Site;

                            taintedDataArgIndex = i;
                            // The result of this call is not used in this pass, unlike in the
                            // second loop.
                            TaintRoom.IsParamBasedWarnMayBeReduced(taintSourceNode, invocation, model, results);
                        }
                    }
                }
            }
            
            // A combined report needs a parser argument, a taint source and a vulnerable reader
            // state on the parser argument.
            if (xmlParserAnnotation != null && 
                taintSourceNode != null && 
                IsXmlReaderStateVulnerable(xmlParserArg, model, visitInfo, out var xmlReaderStateAnnotationInfo))
            {
                // This argument doesn't need to be processed.
                processedArgs.Add(taintedDataArgIndex);
                
                ReportErrorInterproc(results, model, visitInfo, 
                    xmlReaderStateAnnotationInfo, invocation, 
                    xmlParserArg, xmlParserArgIndex, 
                    taintedData, taintedDataArgIndex, taintSourceNode, taintedAccessNode); 
            }

            // Second pass: every argument not already covered is checked against the subclass's
            // utilization type. Each qualifying one gets its own report unless the parameter-based
            // warning may be reduced.
            for (int i = 0; i < arguments.Count; ++i)
            {
                // Ignore arguments that were processed before
                if (!processedArgs.Contains(i))
                {
                    var argument = arguments[i];

                    if (TaintRoom.TrySubstituteInterproceduralTaintInfo(
                        invocation,
                        argument,
                        VulnerableXMLParserType,
                        model,
                        visitInfo,
                        thisContainer,
                        out var sourceInfo))
                    {
                        taintedData = argument;
                        var possibleTaintAnnot = sourceInfo.ArgValue?.GetTaintAnnotation();

                        if (IsTaintAnnotationSuitable(possibleTaintAnnot))
                        {
                            taintSourceNode = possibleTaintAnnot.Site;
                            taintedAccessNode = sourceInfo.ArgTaintAnnotation.Site;

                            taintedDataArgIndex = i;
                            var isMayBeReduced = TaintRoom.IsParamBasedWarnMayBeReduced(
                                taintSourceNode, invocation, model, results);

                            if (!isMayBeReduced && taintSourceNode != null)
                            {
                                ReportErrorInterproc(results, model, invocation, taintedData, taintedDataArgIndex,
                                    taintSourceNode, taintedAccessNode, visitInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the reader-state annotations of the expression's reference value into an array.
        /// The array is returned so that reporting can navigate to explicitly set states, and the
        /// verdict is left to the subclass overload.
        /// </summary>
        private bool IsXmlReaderStateVulnerable(ExpressionSyntax exprToCheck, 
            SemanticModelAdapter model, VisitInfo visitInfo,
            out XmlReaderStateAnnotation[] xmlReaderStateAnnotations)
        {
            var valueForChecking = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer,
                exprToCheck, true);
            xmlReaderStateAnnotations = valueForChecking.GetXmlReaderStateAnnotations().ToArray();
            return IsXmlReaderStateVulnerable(model, xmlReaderStateAnnotations);
        }
        
        /// <summary>
        /// Subclass decision on whether the given reader-state annotations make the parser
        /// vulnerable.
        /// </summary>
        protected abstract bool IsXmlReaderStateVulnerable(
            SemanticModelAdapter model, 
            IEnumerable<XmlReaderStateAnnotation> xmlReaderStateInfo);

        /// <summary>
        /// Resolves the expression to its reference virtual value and reports whether it carries a
        /// suitable taint annotation.
        /// </summary>
        private static bool TryGetTaintAnnotation(ExpressionSyntax exprToCheck,
            SemanticModelAdapter model,
            VisitInfo visitInfo, 
            out TaintAnnotation taintAnnotation)
        {
            var valueForChecking = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer,
                exprToCheck, true);
            return IsValueInfected(valueForChecking, out taintAnnotation);
        }

        /// <summary>
        /// Suitability is only non-nullness here. Every taint check in this class routes through
        /// it.
        /// </summary>
        private static bool IsTaintAnnotationSuitable(
            TaintAnnotation taintAnnotation)
        {
            return taintAnnotation != null;
        }

        private static bool IsValueInfected(
            ReferenceVirtualValue value,
            out TaintAnnotation taintAnnotation)
        {
            taintAnnotation = value.GetTaintAnnotation();
            return IsTaintAnnotationSuitable(taintAnnotation);
        }

        /// <summary>
        /// Maps each enclosing function node to the reader symbols already reported inside it. It
        /// lives as long as the rule instance and is only filled by
        /// CheckReaderAlreadyReportedInFunction.
        /// </summary>
        private readonly IDictionary<SyntaxNode, HashSet<ISymbol>> _methodNodeToReadersSymbols = new Dictionary<SyntaxNode, HashSet<ISymbol>>();

        /// <summary>
        /// Reports taint flowing into a callee through one argument, without a parser argument.
        /// This path does not consult the per-function deduplication.
        /// </summary>
        private void ReportErrorInterproc(
            AnalysisResults results,
            SemanticModelAdapter model,
            ExpressionSyntax invocation,
            ExpressionSyntax taintedDataArg,
            int taintedDataArgIndex,
            SyntaxNode infectionSource,
            SyntaxNode utilizationSite,
            VisitInfo visitInfo)
        {
            uint warningLevel = TaintRoom.GetWarningLevel(model, infectionSource, Level, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

            // Navigation order is the call node, the utilization site inside the callee, then the
            // taint origin.
            var sourceLines = new[] { invocation, utilizationSite, infectionSource }
                .Select(p => p.GetPosition());

            MessageInfo info =
                GetMessagesInterproc(invocation, model, taintedDataArg, taintedDataArgIndex);
            
            results
                .AppendError(this, sourceLines, info.Message, info.VerboseMessage, warningLevel, CWEId, info.VerboseMessageFormat);
        }

        /// <summary>
        /// Reports the combined case, where a parser argument and tainted data both reach the
        /// callee. The reader symbol is deduplicated per enclosing function.
        /// </summary>
        private void ReportErrorInterproc(
            AnalysisResults results,
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            XmlReaderStateAnnotation[] xmlReaderStateAnnotations,
            ExpressionSyntax invocation,
            ExpressionSyntax xmlParserArg,
            int xmlParserArgIndex,
            ExpressionSyntax taintedDataArg,
            int taintedDataArgIndex,
            SyntaxNode infectionSource,
            SyntaxNode utilizationSite)
        {
            // Both true (already reported) and null (no symbol or no enclosing function) end the
            // method, so only a first-time, resolvable reader is reported.
            if (CheckReaderAlreadyReportedInFunction(model, xmlParserArg) != false)
            {
                return;
            }

            uint warningLevel = TaintRoom.GetWarningLevel(model, infectionSource, Level, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

            // The result is ignored; xmlReaderInfector simply stays null when no infector is
            // found, and the navigation and message builders handle that.
            TryGetXmlReaderInfector(xmlParserArg, model, visitInfo, out var xmlReaderInfector);

            var sourceLines = GetNodesToNavigate(
                invocation,
                infectionSource,
                xmlReaderInfector,
                xmlReaderStateAnnotations,
                utilizationSite);

            var info =
                GetMessagesInterproc(invocation, model,
                    xmlParserArg, xmlParserArgIndex, taintedDataArg,
                    taintedDataArgIndex, xmlReaderInfector);

            results.AppendError(this, sourceLines, info.Message, info.VerboseMessage, warningLevel, CWEId, info.VerboseMessageFormat);
        }
        
        /// <summary>
        /// Reports the directly annotated invocation case with the same deduplication and infector
        /// lookup as the combined interprocedural report, but with no utilization site.
        /// </summary>
        private void ReportError(
            AnalysisResults results,
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax mainNode,
            ExpressionSyntax xmlParserNode,
            ExpressionSyntax taintedExpr,
            SyntaxNode infectionSource,
            XmlReaderStateAnnotation[] xmlReaderStateAnnotations)
        {
            if (CheckReaderAlreadyReportedInFunction(model, xmlParserNode) != false)
            {
                return;
            }

            uint warningLevel = TaintRoom.GetWarningLevel(model, infectionSource, Level, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

            // Looks for the tainted expression that produced the reader, so it can be named in the
            // verbose message.
            TryGetXmlReaderInfector(xmlParserNode, model, visitInfo, out var xmlReaderInfector);

            var sourceLines = GetNodesToNavigate(
                mainNode, infectionSource,
                xmlReaderInfector,
                xmlReaderStateAnnotations);

            var (message, verboseMessage, verboseFormat) = GetMessages(xmlParserNode, taintedExpr, xmlReaderInfector);

            results.AppendError(this, sourceLines, message, verboseMessage, warningLevel, CWEId, verboseFormat);
        }

        /// <summary>
        /// Builds the navigation list in a fixed order: main node, optional utilization site,
        /// originating nodes of explicitly set reader states, optional reader infector, and the
        /// infection source last.
        /// </summary>
        private static IEnumerable<SyntaxNode> GetNodesToNavigate(
            SyntaxNode mainNode,
            SyntaxNode infectionSource,
            SyntaxNode xmlReaderInfector,
            XmlReaderStateAnnotation[] xmlReaderStateAnnotations,
            SyntaxNode utilizationSite = null)
        {
            var sourceLines = new List<SyntaxNode>
            {
                mainNode,
            };

            if (utilizationSite != null)
            {
                sourceLines.Add(utilizationSite);
            }

            // Reader states that were not explicitly set contribute no navigation nodes.
            sourceLines.AddRange(xmlReaderStateAnnotations.Where(ann => ann.IsExplicitlySet).Select(ann => ann.OriginatingNode));

            if (xmlReaderInfector != null)
            {
                sourceLines.Add(xmlReaderInfector);
            }

            sourceLines.Add(infectionSource);
            return sourceLines;
        }

        /// <summary>
        /// Returns false the first time a reader symbol is seen in its enclosing function, and true
        /// on any later sighting. It returns null when the expression has no symbol or no enclosing
        /// function-like node is found.
        /// </summary>
        private bool? CheckReaderAlreadyReportedInFunction(
            SemanticModelAdapter model,
            ExpressionSyntax xmlReaderNode)
        {
            var readerSymbol = model.GetSymbol(xmlReaderNode);

            if (readerSymbol == null)
            {
                return null;
            }

            SyntaxNode methodNode;

            // Climbs parents to the nearest lambda, member, local function, anonymous function or
            // accessor. Readers in a lambda are tracked apart from those in the surrounding
            // method.
            for (methodNode = xmlReaderNode.Parent;
                 methodNode != null &&
                 !(methodNode is LambdaExpressionSyntax ||
                   methodNode is MemberDeclarationSyntax ||
                   methodNode is LocalFunctionStatementSyntax ||
                   methodNode is AnonymousFunctionExpressionSyntax ||
                   methodNode is AccessorDeclarationSyntax);
                 methodNode = methodNode.Parent)
            {
            }

            if (methodNode == null)
            {
                return null;
            }

            // The first reader in a function creates its set with symbol equality. For later
            // readers, HashSet.Add returning false signals a duplicate.
            if (!_methodNodeToReadersSymbols.TryGetValue(methodNode, out var xmlReaders))
            {
                _methodNodeToReadersSymbols.Add(methodNode,
                    new HashSet<ISymbol>(SymbolEqualityComparer.Default) { readerSymbol });
                return false;
            }

            return !xmlReaders.Add(readerSymbol);
        }

        /// <summary>
        /// Finds the expression that assigned or initialized the reader variable, then asks
        /// TaintRoom for an infected value inside it. For example, in a declaration `var r =
        /// Create(input)` the initializer `Create(input)` is searched, with infection judged by
        /// IsValueInfected.
        /// </summary>
        private static bool TryGetXmlReaderInfector(
            ExpressionSyntax xmlReader,
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            out ExpressionSyntax xmlReaderInfector)
        {
            xmlReaderInfector = null;

            var xmlReaderValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, xmlReader, true);

            // Climbs the chain of parent virtual values until one records the expression that set
            // it. When none does, the value becomes null and no infector is found.
            while (xmlReaderValue != null && xmlReaderValue.ContractExpression == null)
            {
                xmlReaderValue = xmlReaderValue.Parent as ReferenceVirtualValue;
            }

            SyntaxNode tmp = xmlReaderValue?.ContractExpression;

            // Only assignments and variable declarators are recognized. Any other setting
            // expression yields no infector.
            ExpressionSyntax xmlReaderGeneratorNode =
                (tmp as AssignmentExpressionSyntax)?.Right ??
                (tmp as VariableDeclaratorSyntax)?.Initializer.Value;

            if (xmlReaderGeneratorNode == null)
            {
                return false;
            }

            bool tryResult = TaintRoom.TryGetInfectorFromExpression(
                model,
                visitInfo.ParentContainer,
                xmlReaderGeneratorNode,
                value => IsValueInfected(value, out _),
                out xmlReaderInfector);

            return tryResult;
        }

        /// <summary>
        /// The short message always names the acronym. A verbose message and its format are
        /// produced only when the parser node is a variable; otherwise both stay empty. The format
        /// string is returned as the third tuple element.
        /// </summary>
        private (string message,
            string verboseMessage,
            string verboseFormat) GetMessages(
            ExpressionSyntax xmlParserNode,
            SyntaxNode taintedExpr,
            ExpressionSyntax xmlReaderInfector)
        {
            string verboseMessage = string.Empty;
            string filter = string.Empty;

            var message = string.Format(AnalyzerResources.VulnerableXMLParsersMsg,
                VulnerabilityAcronymForMessage);

            if (xmlParserNode.IsNodeAVariable())
            {
                // When the parser node is itself the tainted expression, the verbose text names
                // the reader infector if one exists. The infector's own kind selects the variable
                // or expression format.
                if (xmlParserNode == taintedExpr)
                {
                    if (xmlReaderInfector != null)
                    {
                        filter = xmlReaderInfector.IsNodeAVariable()
                            ? AnalyzerResources.VulnerableXMLParsersMsgVerboseSeparateTaintVar
                            : AnalyzerResources.VulnerableXMLParsersMsgVerboseSeparateTaintExpr;
                        verboseMessage = string.Format(filter,
                            VulnerabilityAcronymForMessage,
                            xmlParserNode.GetNormalizedText(),
                            xmlReaderInfector.GetNormalizedText());
                    }
                    else
                    {
                        filter = AnalyzerResources.VulnerableXMLParsersMsgVerbose;
                        verboseMessage = string.Format(filter,
                            VulnerabilityAcronymForMessage,
                            xmlParserNode.GetNormalizedText()
                            );
                    }
                }
                else
                {
                    // Parser and tainted data are separate nodes here, so the tainted expression's
                    // kind selects the format.
                    filter = taintedExpr.IsNodeAVariable()
                        ? AnalyzerResources.VulnerableXMLParsersMsgVerboseSeparateTaintVar
                        : AnalyzerResources.VulnerableXMLParsersMsgVerboseSeparateTaintExpr;
                    verboseMessage = string.Format(filter,
                        VulnerabilityAcronymForMessage,
                        xmlParserNode.GetNormalizedText(),
                        taintedExpr.GetNormalizedText());
                }
            }

            return (message, verboseMessage, filter);
        }
        
        /// <summary>
        /// Builds messages for the single-argument interprocedural report. Assignment to a property
        /// gets its own wording; everything else names the caller kind and the argument position.
        /// </summary>
        private MessageInfo GetMessagesInterproc(
            ExpressionSyntax interprocInvocation, SemanticModelAdapter model, 
            ExpressionSyntax taintedData, int taintedDataIndex)
        {
            var verboseMessage =string.Empty;
            var message = string.Empty;
            string filter = string.Empty;

            // An assignment whose left side resolves to a property is described as a tainted
            // property. Any other assignment falls through to the positional wording.
            if (interprocInvocation is AssignmentExpressionSyntax assignment)
            {
                var symbol = model.GetSymbol(assignment.Left);
                var symbolKind = symbol?.Kind;

                if (symbolKind == SymbolKind.Property)
                {
                    message = string.Format(AnalyzerResources.VulnerableXMLParsersMsgInterprocOnlyTaintProp, VulnerabilityAcronymForMessage);

                    filter = assignment.Right.IsNodeAVariable()
                        ? AnalyzerResources.VulnerableXMLParsersMsgInterprocOnlyTaintPropVerbVar
                        : AnalyzerResources.VulnerableXMLParsersMsgInterprocOnlyTaintPropVerb;

                    verboseMessage = string.Format(filter,
                        VulnerabilityAcronymForMessage,
                        taintedData.GetNormalizedText());

                    return new MessageInfo(message, verboseMessage, filter);
                }
            }

            string caller;

            if (interprocInvocation is ObjectCreationExpressionSyntax)
            {
                // For example, XDocument xDoc = new XDocument(ExpressionNode);
                // ExpressionNode can be tainted.
                caller = "constructor";
            }
            else if (interprocInvocation is InvocationExpressionSyntax)
            {
                //For example, XElement.Parse(TaintedParameter);
                caller = "method";
            }
            else
            {
                // Assignments to non-properties, and any other node kind, are worded as a method
                // call.
                caller = "method";
            }
            
            // The zero-based index is shifted to one-based before formatting, so argument 0 is
            // rendered from the number 1.
            var indexString = (taintedDataIndex + 1).GetIndexNumberAsString();
            
            message = string.Format(AnalyzerResources.VulnerableXMLParsersMsgInterprocOnlyTaint, 
                VulnerabilityAcronymForMessage, caller, indexString);

            filter = AnalyzerResources.VulnerableXMLParsersMsgInterprocOnlyTaintVerb;
                
            verboseMessage =
                string.Format(filter,
                    VulnerabilityAcronymForMessage,
                    caller, indexString,
                    taintedData.GetNormalizedText());
            
            return new MessageInfo(message, verboseMessage, filter);
        }
        
        /// <summary>
        /// Builds messages for the combined report where a parser argument and the data it parses
        /// reach a callee. Property assignments, a shared argument and separate arguments each get
        /// their own wording.
        /// </summary>
        private MessageInfo GetMessagesInterproc(
            ExpressionSyntax interproceduralInvocation,
            SemanticModelAdapter model, ExpressionSyntax xmlParserExpr,
            int xmlParserArgIndex, ExpressionSyntax exprToParse,
            int xmlToProcessArgIndex, ExpressionSyntax xmlReaderInfector)
        {
            var verboseMessage = string.Empty;
            var message = string.Empty;
            string filter = string.Empty;

            if (interproceduralInvocation is AssignmentExpressionSyntax assignment)
            {
                var symbol = model.GetSymbol(assignment.Left);
                var symbolKind = symbol?.Kind;

                if (symbolKind == SymbolKind.Property)
                {
                    message = string.Format(AnalyzerResources.VulnerableXMLParsersMsgInterprocProp,
                        VulnerabilityAcronymForMessage);

                    // In the property case, the verbose text is only produced when the parser
                    // expression is a variable; otherwise only the short message is returned.
                    if (xmlParserExpr.IsNodeAVariable())
                    {
                        if (xmlReaderInfector != null)
                        {
                            filter = xmlReaderInfector.IsNodeAVariable() ? AnalyzerResources.VulnerableXMLParsersMsgInterprocPropVerbTaintVar : AnalyzerResources.VulnerableXMLParsersMsgInterprocPropVerbTaint;
                            verboseMessage =
                                string.Format(filter,
                                    VulnerabilityAcronymForMessage,
                                    xmlParserExpr.GetNormalizedText(),
                                    xmlReaderInfector.GetNormalizedText());
                        }
                        else
                        {
                            filter = AnalyzerResources.VulnerableXMLParsersMsgInterprocPropVerb;
                            verboseMessage =
                                string.Format(filter,
                                    VulnerabilityAcronymForMessage,
                                    xmlParserExpr.GetNormalizedText());
                            
                        }
                    }

                    return new MessageInfo(message, verboseMessage, filter);
                }
            }

            // Both positions are converted to one-based numbers. For example, parser index 0 and
            // data index 2 pass 1 and 3 to GetIndexNumberAsString.
            var xmlParserArgString = (xmlParserArgIndex + 1).GetIndexNumberAsString();
            var targetParamString = (xmlToProcessArgIndex + 1).GetIndexNumberAsString();
            
            string caller;
            
            if (interproceduralInvocation is ObjectCreationExpressionSyntax)
            {
                caller = "constructor";
            }
            else if (interproceduralInvocation is InvocationExpressionSyntax)
            {
                caller = "method";
            }
            else
            {
                caller = "method";
            }

            // The same index means the parser argument itself carries the tainted data. A known
            // reader infector is preferred in the verbose text over the bare variable form.
            if (xmlParserArgIndex == xmlToProcessArgIndex)
            {
                if (xmlReaderInfector != null)
                {
                    filter = xmlReaderInfector.IsNodeAVariable() ? AnalyzerResources.VulnerableXMLParsersMsgInterprocVerbTaintVar : AnalyzerResources.VulnerableXMLParsersMsgInterprocVerbTaint;
                    verboseMessage =
                        string.Format(filter,
                            VulnerabilityAcronymForMessage,
                            caller,
                            xmlParserExpr.GetNormalizedText(),
                            xmlParserArgString,
                            xmlReaderInfector.GetNormalizedText());
                }
                else if (xmlParserExpr.IsNodeAVariable())
                {
                    filter = AnalyzerResources.VulnerableXMLParsersMsgInterprocVerb;
                    verboseMessage =
                        string.Format(filter,
                            VulnerabilityAcronymForMessage,
                            caller,
                            xmlParserExpr.GetNormalizedText(),
                            xmlParserArgString);
                }

                message = string.Format(AnalyzerResources.VulnerableXMLParsersMsgInterproc,
                    VulnerabilityAcronymForMessage, caller, xmlParserArgString);
            }
            else
            {
                // Separate parser and data arguments are both named with their positions. The
                // verbose text again requires the parser expression to be a variable.
                if (xmlParserExpr.IsNodeAVariable())
                {
                    filter = AnalyzerResources.VulnerableXMLParsersMsgInterprocSeparateArgsVerb;
                    verboseMessage =
                        string.Format(filter,
                            VulnerabilityAcronymForMessage,
                            caller,
                            xmlParserExpr.GetNormalizedText(),
                            xmlParserArgString,
                            targetParamString,
                            exprToParse.GetNormalizedText());
                }

                message =
                    string.Format(AnalyzerResources.VulnerableXMLParsersMsgInterprocSeparateArgs,
                        VulnerabilityAcronymForMessage, caller,
                        xmlParserArgString, targetParamString);
            }

            return new MessageInfo(message, verboseMessage, filter);
        }
    }
}
