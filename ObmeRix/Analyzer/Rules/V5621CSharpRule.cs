/*
 * Reports sensitive data that reaches a sink annotated as exposing it. It checks three kinds of
 * sink: a property assignment, an annotated library call or constructor argument, and the
 * arguments of unannotated calls and property assignments, which go through value-flow tracking.
 * Each visitor first skips code inside marked unit tests and then dispatches to one of these
 * paths. ExtractSourceExpression digs into an argument to find the piece that carries the same
 * sensitive-origin annotation, and that piece's text goes into the verbose message. GetLevel and
 * GetCweId then adjust the reported level and CWE from the source and sink shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
  public class V5621CSharpRule : ISASTRuleInfo, IVisitAssignmentExpressionRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule
  {
    /// <summary>
    /// CWE reported instead of CWEId when the sink is a Console Write or WriteLine invocation (see
    /// GetCweId).
    /// </summary>
    private const uint ConsoleExposureCwe = 535;

    public string ErrorCode => "V5621";

    public uint Level => 2;

    /// <summary>
    /// Level used instead of Level when the sensitive source is an exception's Message member (see
    /// GetLevel).
    /// </summary>
    private uint SourceIsMessageLevel => 3;

    public uint CWEId => 209;

    public AnalyzerType AnalyzerType => AnalyzerType.OWASP;

    public IEnumerable<string> SASTIds => new [] {AnalysisResults.GetOWASPId(8, 3, 5)};

    public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
    {
      // Assignments inside unit-test-marked code are never reported.
      if (CheckExceptionsBeforeVisit(node, model))
        return;
      if (model.TryGetSymbol<IPropertySymbol>(node.Left, out IPropertySymbol symbol))
      {
        CSharpPropertyAnnotation propertyAnnotation = model.GetPropertyAnnotation(symbol);
        // Only a property whose annotation says it exposes sensitive data is checked directly
        // against the right-hand side.
        if (propertyAnnotation != null && propertyAnnotation.ExposesSensitiveData)
        {
          ExpressionSyntax sourceExpression = node.Right;
          VariableAnnotation<OriginType> sensitiveDataAnnotation = GetSensitiveDataOriginAnnotation(model, visitInfo, sourceExpression);
          // An exposing property whose right side has no sensitive origin ends the visit here, so
          // the interprocedural check below is not tried for it.
          if (sensitiveDataAnnotation == null)
            return;
          string sourceText = sourceExpression.GetNormalizedText();
          string arg5 = string.Format(AnalyzerResources.V5621MessageInterproceduralPropertyVerbose, sourceText);
          // Positions are the whole assignment plus the origin site; the CWE argument is null
          // here, unlike the other report paths.
          results.AppendError(this, AnalysisResults.GetPositionsOfNodes(new SyntaxNode[2]
          {
            node,
            sensitiveDataAnnotation.Site
          }), AnalyzerResources.V5621MessageInterproceduralProperty, arg5, GetLevel(model, sensitiveDataAnnotation.Site), null, AnalyzerResources.V5621MessageInterproceduralPropertyVerbose);
          return;
        }
      }
      // Reached when the left side is not a property with an exposing annotation; any property
      // left side still gets value-flow analysis.
      ISymbol symbol2 = model.GetSymbol(node.Left);
      if (symbol2 is IPropertySymbol)
        ApplyRuleInterprocedural(model, visitInfo, node, results);
    }

    public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
    {
      if (CheckExceptionsBeforeVisit(node, model))
        return;
      // Annotated library methods are judged by their per-argument annotations; unannotated ones
      // by tracked virtual values.
      CSharpMethodAnnotation methodAnnotation = model.GetMethodAnnotation(node);
      if (methodAnnotation != null)
        ApplyRuleLibMethodInvocation(model, visitInfo, node, methodAnnotation.Arguments, results);
      else
        ApplyRuleInterprocedural(model, visitInfo, node, results);
    }

    public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
    {
      if (CheckExceptionsBeforeVisit(node, model))
        return;
      CSharpObjectCreationAnnotation objectCreationAnnotation = model.GetObjectCreationAnnotation(node);
      if (objectCreationAnnotation != null)
        ApplyRuleLibMethodInvocation(model, visitInfo, node, objectCreationAnnotation.Arguments, results);
      else
        ApplyRuleInterprocedural(model, visitInfo, node, results);
    }

    /// <summary>
    /// Checks each argument annotated as exposing sensitive data and reports it if it has a
    /// sensitive origin or is exception-typed. The loop stops once a reported argument's index
    /// reaches minExposedArgIndex. For example, if minExposedArgIndex is 1 and arguments 0 and 1
    /// both match, both are reported and the loop returns after 1. A null minExposedArgIndex never
    /// stops it.
    /// </summary>
    private void ApplyRuleLibMethodInvocation(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node, List<CSharpMethodArgumentAnnotation> argAnnotations, AnalysisResults results)
    {
      // Annotations without argument entries give nothing to check.
      if (argAnnotations == null)
        return;
      List<ExpressionSyntax> args = node.GetArgumentExpressions(model);
      foreach (int annotatedArgIndex in args.GetAnnotatedArgsIndices(
        argAnnotations, argAnnotation => argAnnotation.ExposesSensitiveData, out int? minExposedArgIndex))
      {
        ExpressionSyntax complexArg = args[annotatedArgIndex];
        VariableAnnotation<OriginType> sensitiveDataAnnotation = GetSensitiveDataOriginAnnotation(model, visitInfo, complexArg);
        if (sensitiveDataAnnotation != null)
        {
          ExpressionSyntax sourceExpression = ExtractSourceExpression(model, visitInfo, complexArg, sensitiveDataAnnotation);
          // Stays empty when no sub-expression of the argument can be matched to the origin.
          string messageVerbose = string.Empty;
          if (sourceExpression != null)
          {
            string sourceText = sourceExpression.GetNormalizedText();
            messageVerbose = string.Format(AnalyzerResources.V5621MessageVerbose, sourceText);
          }
          results.AppendError(this, AnalysisResults.GetPositionsOfNodes(new SyntaxNode[2]
          {
            node,
            sensitiveDataAnnotation.Site ?? sourceExpression
          }), AnalyzerResources.V5621Message, messageVerbose, GetLevel(model, sensitiveDataAnnotation.Site), GetCweId(model, node), AnalyzerResources.V5621MessageVerbose);
          if (!minExposedArgIndex.HasValue || minExposedArgIndex > annotatedArgIndex)
            continue;
          return;
        }
        // An exception-typed argument with no tracked sensitive origin is still reported, at the
        // default Level, because the exception itself is treated as exposed.
        if (model.GetTypeSymbol(complexArg).IsSubclassOf(model, typeof(Exception)))
        {
          string exceptionVerbose = string.Format(AnalyzerResources.V5621MessageVerbose, complexArg.GetNormalizedText());
          results.AppendError(this, AnalysisResults.GetPositionsOfNodes(node, complexArg), AnalyzerResources.V5621Message, exceptionVerbose, Level, GetCweId(model, node), AnalyzerResources.V5621MessageVerbose);
          // A null minExposedArgIndex makes this comparison false, so checking continues, matching
          // the sensitive branch above.
          if (minExposedArgIndex <= annotatedArgIndex)
            return;
        }
      }
    }

    /// <summary>
    /// For unannotated calls, constructors and property assignments, reports an argument when its
    /// first tracked reference value has both a SensitiveDataExposed event tied to that argument
    /// and a SensitiveData origin. Each finding marks the node, the exposure site and the origin
    /// site.
    /// </summary>
    private void ApplyRuleInterprocedural(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node, AnalysisResults results)
    {
      List<ExpressionSyntax> argumentExpressions = node.GetArgumentExpressions(model, true);
      // Nothing to track when the node has no argument expressions.
      if (argumentExpressions.Count == 0)
        return;
      // Built once per node and shared by all arguments; honours the walker's timeout and global
      // cancellation token.
      VirtualValuesContainer virtualValuesForNode = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).GetVirtualValuesContainer(node);
      for (int index = 0; index < argumentExpressions.Count; ++index)
      {
        ExpressionSyntax argument = argumentExpressions[index];
        // Only the first reference value is examined; any further annotated values for the
        // argument are ignored.
        ReferenceVirtualValue referenceVirtualValue = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, virtualValuesForNode, node, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).OfType<ReferenceVirtualValue>().FirstOrDefault();
        if (!(referenceVirtualValue == null))
        {
          VariableAnnotation<UtilizationEventType> exposureAnnotation = referenceVirtualValue.FindAnnotation(UtilizationEventType.SensitiveDataExposed, argument);
          if (exposureAnnotation != null)
          {
            var originAnnotation = referenceVirtualValue.FindAnnotation(OriginType.SensitiveData);
            if (originAnnotation != null)
            {
              string message;
              string messageVerbose;
              string verboseTemplate;
              if (node is AssignmentExpressionSyntax assignment && model.GetSymbol(assignment.Left) is IPropertySymbol)
              {
                // Falls back to the whole argument so the property message always has source text.
                ExpressionSyntax sourceExpression = ExtractSourceExpression(model, visitInfo, argument, originAnnotation) ?? argument;
                message = AnalyzerResources.V5621MessageInterproceduralProperty;
                messageVerbose = string.Format(AnalyzerResources.V5621MessageInterproceduralPropertyVerbose, sourceExpression.GetNormalizedText());
                verboseTemplate = AnalyzerResources.V5621MessageInterproceduralPropertyVerbose;
              }
              else
              {
                // The word inserted into the message depends only on whether the node is an object
                // creation.
                string callKind = node.IsKind(SyntaxKind.ObjectCreationExpression) ? "constructor" : "method";
                // The index is zero-based, so index 0 is passed as 1 to produce the first ordinal.
                message = string.Format(AnalyzerResources.V5621MessageInterprocedural, callKind, (index + 1).GetIndexNumberAsString());
                ExpressionSyntax sourceExpression = ExtractSourceExpression(model, visitInfo, argument, originAnnotation);
                if (sourceExpression != null)
                {
                  // Reference equality tells whether the whole argument is the source or only a
                  // piece of it, which picks the template.
                  if (sourceExpression == argument)
                  {
                    messageVerbose = string.Format(AnalyzerResources.V5621MessageInterproceduralVerbose, callKind, (index + 1).GetIndexNumberAsString(), sourceExpression.GetNormalizedText());
                    verboseTemplate = AnalyzerResources.V5621MessageInterproceduralVerbose;
                  }
                  else
                  {
                    messageVerbose = string.Format(AnalyzerResources.V5621MessageInterproceduralVerboseArgPiece, callKind, sourceExpression.GetNormalizedText(), (index + 1).GetIndexNumberAsString());
                    verboseTemplate = AnalyzerResources.V5621MessageInterproceduralVerboseArgPiece;
                  }
                }
                else
                {
                  // With no identified source there is no verbose text, and the short message
                  // serves as the template.
                  messageVerbose = string.Empty;
                  verboseTemplate = AnalyzerResources.V5621MessageInterprocedural;
                }
              }
              // The CWE is derived from the exposure site, so it becomes 535 only when that site
              // is a Console Write or WriteLine invocation.
              results.AppendError(this, AnalysisResults.GetPositionsOfNodes(node, exposureAnnotation.Site, originAnnotation.Site), message, messageVerbose, GetLevel(model, originAnnotation.Site), GetCweId(model, exposureAnnotation.Site), verboseTemplate);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the SensitiveData origin annotation from the expression's reference virtual value,
    /// or null when none is recorded.
    /// </summary>
    private VariableAnnotation<OriginType> GetSensitiveDataOriginAnnotation(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax exprToCheck)
    {
      IVirtualValue exprToCheckVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, exprToCheck, true);
      return exprToCheckVirtualValue.FindAnnotation(OriginType.SensitiveData);
    }

    /// <summary>
    /// Finds the sub-expression whose sensitive origin equals annotationToCompareWith, or returns
    /// null. Plain references are checked directly and interpolated strings scan their holes in
    /// order. A + expression searches left before right. For "Error: " + ex.Message, the literal
    /// yields null, so ex.Message is then checked as a member access.
    /// </summary>
    private ExpressionSyntax ExtractSourceExpression(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax complexArg, VariableAnnotation<OriginType> annotationToCompareWith)
    {
      complexArg = complexArg.SkipParenthesize();
      if (complexArg.IsKind(SyntaxKind.IdentifierName) || complexArg.IsKind(SyntaxKind.SimpleMemberAccessExpression) || complexArg.IsKind(SyntaxKind.ConditionalAccessExpression) || complexArg.IsKind(SyntaxKind.ElementAccessExpression))
      {
        var complexArgOriginAnnotation = GetSensitiveDataOriginAnnotation(model, visitInfo, complexArg);
        if (complexArgOriginAnnotation != null && complexArgOriginAnnotation.Equals(annotationToCompareWith))
          return complexArg;
        // An exception-typed reference that is itself the origin site counts as the source even
        // when the annotations differ.
        if (annotationToCompareWith.Site == complexArg && model.GetTypeSymbol(complexArg).IsSubclassOf(model, typeof(Exception)))
          return complexArg;
      }
      else
      {
        if (complexArg is InterpolatedStringExpressionSyntax msgInterpolated)
        {
          foreach (ExpressionSyntax expressionSyntax in msgInterpolated.Contents.OfType<InterpolationSyntax>().Select(interpolationSyntax => interpolationSyntax.Expression))
          {
            var exprArgOriginAnnotation = GetSensitiveDataOriginAnnotation(model, visitInfo, expressionSyntax);
            if (exprArgOriginAnnotation != null && exprArgOriginAnnotation.Equals(annotationToCompareWith))
              return expressionSyntax;
            // Same exception rule as for plain references, applied to each interpolation hole.
            if (annotationToCompareWith.Site == expressionSyntax && model.GetTypeSymbol(expressionSyntax).IsSubclassOf(model, typeof(Exception)))
              return expressionSyntax;
          }
        }
        else
        {
          if (complexArg is BinaryExpressionSyntax msgAdd && msgAdd.IsKind(SyntaxKind.AddExpression))
            return ExtractSourceExpression(model, visitInfo, msgAdd.Left, annotationToCompareWith) ?? ExtractSourceExpression(model, visitInfo, msgAdd.Right, annotationToCompareWith);
          // An invocation is examined only when it is exactly the origin site.
          if (complexArg is InvocationExpressionSyntax subExpression && annotationToCompareWith.Site == subExpression)
          {
            CSharpMethodAnnotation methodAnnotation = model.GetMethodAnnotation(subExpression);
            if (methodAnnotation != null)
            {
              // When the call's return value may hold sensitive data, the call itself is the
              // source.
              if (methodAnnotation.ReturnValue.MayContainSensitiveData)
                return subExpression;
              List<ExpressionSyntax> args = subExpression.GetArgumentExpressions(model);
              // Otherwise the search looks for an exposing argument of that call whose origin
              // matches.
              foreach (int index in args.GetAnnotatedArgsIndices(
                methodAnnotation.Arguments, argAnnotation => argAnnotation.ExposesSensitiveData, out int? _))
              {
                ExpressionSyntax parameterExpression = args[index];
                var parameterOriginAnnotation = GetSensitiveDataOriginAnnotation(model, visitInfo, parameterExpression);
                if (parameterOriginAnnotation != null && parameterOriginAnnotation.Equals(annotationToCompareWith))
                  return parameterExpression;
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns true for nodes inside unit-test-marked code, and every visitor then returns without
    /// reporting.
    /// </summary>
    private bool CheckExceptionsBeforeVisit(ExpressionSyntax node, SemanticModelAdapter model)
    {
      return node.IsInsideUnitTestMarked(model);
    }

    /// <summary>
    /// Returns 535 only for invocations whose owner type is Console and whose method is named Write
    /// or WriteLine. Every other node, including non-invocations, gets CWEId (209).
    /// </summary>
    private uint GetCweId(SemanticModelAdapter model, SyntaxNode node)
    {
      if (node is InvocationExpressionSyntax invocation)
      {
        ITypeSymbol ownerTypeSymbol = invocation.GetOwnerTypeSymbol(model);
        if (ownerTypeSymbol != null && ownerTypeSymbol.AreTypesEqual(typeof (Console)))
        {
          string methodName = invocation.GetMethodName();
          if (methodName == "Write" || methodName == "WriteLine")
            return ConsoleExposureCwe;
        }
      }
      return CWEId;
    }

    /// <summary>
    /// Returns 3 when the source, after removing parentheses, is a member access named Message on
    /// an exception-typed expression. For example, ex.Message or (ex.Message) gives 3, and any
    /// other source gives Level (2).
    /// </summary>
    private uint GetLevel(SemanticModelAdapter model, SyntaxNode source)
    {
      if (source.SkipParenthesize() is MemberAccessExpressionSyntax node && model.GetTypeSymbol(node.Expression) is ITypeSymbol typeSymbol && typeSymbol.IsSubclassOf(model, typeof(Exception)) && node.Name.Identifier.ValueText == "Message")
        return SourceIsMessageLevel;
      return Level;
    }
  }
}
