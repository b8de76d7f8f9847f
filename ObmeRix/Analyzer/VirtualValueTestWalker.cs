/*
 * Checks the results of virtual-value analysis against expectations written in source comments.
 * While walking a syntax tree down to trivia, each single-line comment that carries the vv marker
 * is split into annotations of the form name>kind:value. Each name is matched against the virtual
 * variables of the node that the comment's token belongs to. The kind then selects a contract-type
 * check, an annotation check or no check. Mismatches are added as messages to the per-thread
 * Asserts list instead of being thrown, so a caller reads that list after the walk; an
 * unrecognised kind throws.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.ComponentModel;

namespace BelraVex.ObmeRix.Analyzer
{
    public class VirtualValueTestWalker :CSharpRulesWalker
    {
        /// <summary>
        /// Passing SyntaxWalkerDepth.Trivia makes the base walker descend into trivia; without it
        /// VisitTrivia would never see the comments that hold the expectations.
        /// </summary>
        public VirtualValueTestWalker(SemanticModelAdapter model, SyntaxTree fullTree, AnalyzerOptions analyzerOptions,
            RulesContainer rulesContainer, AnalysisResults analysisResult, CancellationToken cancellationToken, bool calculateReachability = true)
            : base(model, fullTree, analyzerOptions, rulesContainer, analysisResult, cancellationToken, SyntaxWalkerDepth.Trivia, calculateReachability)
        {}

        /// <summary>
        /// Each thread gets its own list, created empty on first access, and messages pile up
        /// across walks on that thread because nothing here clears it.
        /// </summary>
        public static ThreadLocal<List<string>> Asserts { get; } = new ThreadLocal<List<string>>(() => new List<string>());

        /// <summary>
        /// These separators define the comment grammar, so 'x&gt;ctr:Foo;y&gt;ant:Bar' yields two
        /// annotations for variables x and y, and a TypeAnnotation value lists type names separated
        /// by commas.
        /// </summary>
        private const char vvAnnotationSeparator = ';';
        private const char vvVariableSeparator = '>';
        private const char vvAnnotationSegmentSeparator = ':';
        private const char typeAnnotationSeparator = ',';

        private string vvMarkerMain = "//vv:";
        
        private string vvMarkerInterproc = "//ipvv:";
        
        /// <summary>
        /// Only the main marker is searched for.
        /// </summary>
        private string vvMarker => this.vvMarkerMain;
        
        [DebuggerStepThrough]
        public override void VisitTrivia(SyntaxTrivia trivia)
        {
            base.VisitTrivia(trivia);

            if (trivia.IsKind(SyntaxKind.SingleLineCommentTrivia))
            {
                // Trivia whose token has no parent has no node to look up variables from, so it is
                // skipped.
                if (trivia.Token.Parent != null)
                {
                    var triviaStr = trivia.ToFullString();
                    var markerIndex = triviaStr.IndexOf(this.vvMarker);

                    if (markerIndex == -1)
                        return;

                    // Everything after the marker is treated as annotation text, and any text
                    // before the marker in the same comment is ignored.
                    var annotations = triviaStr
                        .Substring(markerIndex + this.vvMarker.Length)
                        .Split(vvAnnotationSeparator);

                    if (!annotations.Any())
                        return;

                    var node = trivia.Token.Parent;
                    // Names are resolved only among the variables that this node's container
                    // reports.
                    var c = VirtualValuesProcessor.VirtualValuesFinder.GetVirtualValuesContainer(node);
                    foreach (var annotation in annotations)
                    {
                        var annoWithVar = annotation.Split(vvVariableSeparator);
                        var nodeStr = annoWithVar[0];
                        var virtuals = c.AllVariables.Where(variable =>
                        {
                            // A variable's node is reduced to the part that spells its name: the
                            // left side of an assignment, or the identifier of a declarator or
                            // parameter. Other nodes are compared by their whole text, and every
                            // variable that matches the name is checked.
                            object name = variable.GetNode();

                            if (name is AssignmentExpressionSyntax e)
                                name = e.Left;
                            else if (name is VariableDeclaratorSyntax v)
                                name = v.Identifier;
                            else if (name is ParameterSyntax p)
                                name = p.Identifier;

                            return name.ToString() == nodeStr;
                        });

                        if (!virtuals.Any())
                        {
                            // A missing variable is recorded with the node's line number, and the
                            // walk moves on to the next annotation.
                            Asserts.Value.Add($"Variable not found: {nodeStr}({node.GetLineNumber()})");
                            continue;
                        }

                        var markup = annoWithVar[1].Split(vvAnnotationSegmentSeparator);
                        // The tag before ':' is matched against the Description text of
                        // MarkupType, so 'ant' selects Annotation, while 'asg' only requires that
                        // the variable exists.
                        var markupType = ReflectionUtils.GetValueFromDescription<MarkupType>(markup[0]);
                        switch (markupType)
                        {
                            case MarkupType.Assigned:
                                break;
                            case MarkupType.ContractType:
                                ProcessContractMarkup(markup[1], virtuals, node.GetLineNumber());
                                break;
                            case MarkupType.Annotation:
                                ProcessAnnotationMarkup(markup[1], virtuals, node.GetLineNumber());
                                break;
                            default:
                                throw new Exception("Annotation type not supported: " + markup[0]);
                        }
                    }
                }
            }
        }
        
        private void ProcessAnnotationMarkup(string annotation, IEnumerable<IVirtualVariable> variables, int lineNumber)
        {
            foreach (var variable in variables)
            {
                var annotations = variable.GetValue().Annotations.Select(annotationStr => annotationStr.TypeString);
                
                // A Dereference expectation applies only to ReferenceVariable instances, and other
                // matches are skipped without a message.
                if (annotation == UtilizationEventType.Dereference.ToString() &&
                    variable is ReferenceVariable == false)
                    continue;

                // An expectation naming TypeAnnotation compares type lists. Any other text must
                // equal the TypeString of one of the variable's annotations, and an empty
                // expectation also passes when the variable has no annotations.
                if (annotation.Contains("TypeAnnotation"))
                {
                    var typeAnnotation = variable.GetValue().Annotations.OfType<TypeAnnotation>().SingleOrDefault();

                    // The code drops the TypeAnnotation prefix plus one following character, and
                    // also the last character. For example, 'TypeAnnotation(A,B)' has length 19,
                    // so Substring(15, 3) gives 'A,B'.
                    var typeInfo = annotation.Trim().Substring("TypeAnnotation".Length + 1, annotation.Trim().Length - "TypeAnnotation".Length - 2);
                    if (typeAnnotation == null)
                    {
                        Asserts.Value.Add("Expected: " + typeInfo + $"; but annotation not found" + $" ({lineNumber})");
                        continue;
                    }

                    var expectedInfo = typeInfo.Split(typeAnnotationSeparator);
                    var actualInfo = typeAnnotation.AllTypeInfo.Split(typeAnnotationSeparator);

                    // The comparison ignores order: expected 'A,B' matches actual 'B,A', but it
                    // fails if the counts differ.
                    if (expectedInfo.Length != actualInfo.Length || expectedInfo.Any(x => !actualInfo.Contains(x)))
                        Asserts.Value.Add("Expected: " + typeInfo + "; Received: " + typeAnnotation.AllTypeInfo + $" ({lineNumber})");
                }
                else if ((annotations.Any() || annotation != string.Empty) && annotations.Any(annotationStr => annotationStr == annotation) == false)
                    Asserts.Value.Add("Expected: " + annotation + "; Received: " + string.Join(",", annotations) + $" ({lineNumber})");

            }
        }
        
        private void ProcessContractMarkup(string annotation, IEnumerable<IVirtualVariable> variables, int lineNumber)
        {
            // The value must be a ContractType member name as Enum.TryParse reads it. An unknown
            // name is reported once, and then no variable is checked.
            if (!Enum.TryParse(annotation, out ContractType res))
            {
                Asserts.Value.Add("Unknown contract type: " + annotation);
                return;
            }

            foreach (var variable in variables)
            {
                // Every matching variable must carry the expected contract type, and each one that
                // differs adds its own message.
                if (variable.GetValue().ContractType != res)
                    Asserts.Value.Add($"Expected: {annotation}; Received: {variable.GetValue().ContractType} ({lineNumber})");
            }
        }

        /// <summary>
        /// The markup kinds are keyed by the short tags written in comments.
        /// </summary>
        private enum MarkupType
        {
            [Description("ctr")]
            ContractType,
            
            [Description("asg")]
            Assigned,
            
            [Description("ant")]
            Annotation
        }
    }
}
