/*
 * Reports V3039 when an absolute file path reaches a place that expects a file path. Each
 * invocation is first checked against library method annotations whose arguments are marked as
 * file paths. If that check does not report, an interprocedural check on the arguments' annotated
 * virtual values is subscribed to AfterNodeVisit. Property assignments get the same deferred check
 * on their right side. Both paths share IsAbsolutePathLiteral to decide whether a value is an
 * absolute path, and AddError to report. TargetNodes holds arguments already reported and is
 * cleared at each method declaration, so repeated reports are suppressed within one method.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Core.VirtualValues;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using CommonSourceFilePosition = BelraVex.ObmeRix.CommonTypes.SourceFilePosition;
using AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType;

namespace BelraVex.ObmeRix.Analyzer.Rules {
  /// <summary>
  /// Possible access to invalid file path.
  /// </summary>
  public class V3039CSharpRule :
    ISingleErrorCodeRule,
    IVisitInvocationExpressionRule,
    IVisitAssignmentExpressionRule,
    IVisitMethodDeclarationRule {
    public const string errorCode = "V3039";

    private enum MessageType {
      libAnnCheck,
      interProcMethod,
      interProcProperty
    }

    private const uint defaultLevel = 3u;

    /// <summary>
    /// Computed once and used to skip candidate strings that contain any character the platform
    /// rejects in a path.
    /// </summary>
    private static readonly char[] invalidPathSymbols = Path.GetInvalidPathChars();

    /// <summary>
    /// Arguments already reported in the current method; AddError consults it to avoid reporting
    /// the same value twice, and VisitMethodDeclaration empties it.
    /// </summary>
    private List<SyntaxNode> TargetNodes { get; } = new List<SyntaxNode>();

    private uint level = defaultLevel;

    public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

    public string ErrorCode => errorCode;

    public uint Level => level;

    public uint CWEId { get; } = 39u;

    public void VisitInvocationExpression(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      InvocationExpressionSyntax node,
      AnalysisResults results
    ) {
      if (node.IsInsideUnitTestMarked(model)) {
        return;
      }

      // When the library-annotation check reports, the deferred interprocedural check is not
      // scheduled for this call; name is the called method's simple name used in the message.
      if (ApplyRuleV3039(model, visitInfo, node, out string name, out ExpressionSyntax invalidPathNode)) {
        AddError(model, node, results, MessageType.libAnnCheck, invalidPathNode, name);
      } else {
        // Runs only after the walker has finished visiting this invocation node.
        visitInfo.AfterNodeVisit += (x, y) => {
          CheckMethodAnnotations(model, visitInfo, node, results);
        };
      }
    }

    public void VisitAssignmentExpression(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      AssignmentExpressionSyntax node,
      AnalysisResults results
    ) {
      if (node.IsInsideUnitTestMarked(model)) {
        return;
      }

      // Only property targets are checked; assignments to fields or locals resolve to other symbol
      // kinds and are ignored.
      if (model.GetSymbol(node.Left)?.Kind == SymbolKind.Property) {
        visitInfo.AfterNodeVisit += (x, y) => {
          CheckPropertyAnnotations(model, visitInfo, node, results);
        };
      }
    }

    public void VisitMethodDeclaration(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      MethodDeclarationSyntax node,
      AnalysisResults results
    ) {
      // Clearing at each method start scopes the suppression of repeated reports to one method
      // body.
      TargetNodes.Clear();
    }

    /// <summary>
    /// An argument is reported when its annotated virtual value expects a file path and also
    /// resolves to an absolute path. The error is placed at the call and at the positions tied to
    /// the expecting annotation. The argument's position is passed as a one-based number, e.g. the
    /// first argument (i = 0) passes 1.
    /// </summary>
    private void CheckMethodAnnotations(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node,
                                        AnalysisResults results) {
      var args = node.ArgumentList.Arguments;
      VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node,
        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

      for (var i = 0; i < args.Count; i++) {
        var argExpr = args[i].Expression;
        var filePathIsExpected = CheckInterprocedual(model, visitInfo, node, argExpr, out var expectedAnnotation);
        var isInvalid = filePathIsExpected && IsAbsolutePathLiteral(model, visitInfo, argExpr);
        if (filePathIsExpected && isInvalid) {
          AddError(model, AnalysisResults.GetPositionsOfNodes(node, expectedAnnotation), results, MessageType.interProcMethod,
            argExpr, EnvironmentUtils.GetOrdinal((ulong)i + 1ul));
        }
      }
    }

    private void CheckPropertyAnnotations(SemanticModelAdapter model, VisitInfo visitInfo,
                                          AssignmentExpressionSyntax node, AnalysisResults results) {
      var filePathIsExpected = CheckInterprocedual(model, visitInfo, node, node.Right,
        out var expectedAnnotation);
      // As in the method case, the annotated value must also be an absolute path to trigger the
      // warning.
      if (filePathIsExpected && IsAbsolutePathLiteral(model, visitInfo, node.Right)) {
        AddError(model, AnalysisResults.GetPositionsOfNodes(node, expectedAnnotation), results,
          MessageType.interProcProperty, node.Right);
      }
    }

    /// <summary>
    /// Builds a virtual value finder for the enclosing call or assignment, collects the annotated
    /// values the argument carries, and keeps the first string value among them. The result is true
    /// only when that value has a FilePathExpected annotation for this argument, which is handed
    /// out for error positions. A missing string value gives false and a null annotation.
    /// </summary>
    private bool CheckInterprocedual(SemanticModelAdapter model, VisitInfo visitInfo,
      ExpressionSyntax invocation, ExpressionSyntax argument,
      out VariableAnnotation<UtilizationEventType> filePathExpectedAnnotation) {
      var finder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocation,
        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
      var value = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, finder.GetVirtualValuesContainer(invocation),
          invocation, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
        .OfType<StringVirtualValue>().FirstOrDefault();
      filePathExpectedAnnotation = value?.FindAnnotation(UtilizationEventType.FilePathExpected, argument);
      return filePathExpectedAnnotation != null;
    }

    /// <summary>
    /// Returns true with the first argument whose annotated parameter is marked as a file path and
    /// whose value is absolute. Calls without arguments or without an annotation return false
    /// early.
    /// </summary>
    private bool ApplyRuleV3039(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node,
      out string methodName, out ExpressionSyntax nodeToAddError) {
        methodName = string.Empty;
        var args = node.ArgumentList.Arguments;
        nodeToAddError = null;
        if (args.Count == 0) {
          return false;
        }

        var annotation = (CSharpMethodAnnotation)model.GetMethodAnnotation(node);
        if (annotation == null) {
          return false;
        }

        // The method name comes from a bare identifier, the member name of an a.b access, or a
        // generic name's identifier; any other callee shape stops the check.
        if (node.Expression.IsKind(SyntaxKind.IdentifierName)) {
          methodName = node.Expression.GetNormalizedText();
        } else if (node.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression)) {
          methodName = (node.Expression as MemberAccessExpressionSyntax).Name.GetNormalizedText();
        } else if (node.Expression.IsKind(SyntaxKind.GenericName)) {
          methodName = (node.Expression as GenericNameSyntax).Identifier.ValueText;
        } else {
          return false;
        }

        for (var i = 0; i < annotation.Arguments.Count; i++) {
          // Annotation entries are matched to arguments by position, and the bound check skips
          // entries past the supplied arguments, e.g. a file-path parameter left out of the call.
          if (annotation.Arguments[i].FilePath && i < args.Count) {
            if (IsAbsolutePathLiteral(model, visitInfo, args[i].Expression)) {
              nodeToAddError = args[i].Expression;
              return true;
            }
          }
        }

        return false;
      }

      /// <summary>
      /// Returns true when any possible string value of the expression is a rooted path; values are
      /// considered only when the virtual value state is Set.
      /// </summary>
      private bool IsAbsolutePathLiteral(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expr) {
        var abVal = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, expr,
          default(System.Threading.CancellationToken), true);
        if (abVal.State == VirtualState.Set) {
          foreach (var strValue in abVal.Values) {
            // Null, empty and one-character strings, and strings with invalid path characters, are
            // skipped rather than passed to Path.IsPathRooted.
            if (string.IsNullOrEmpty(strValue) || strValue.Length < 2 || strValue.Any(p => invalidPathSymbols.Any(s => s.Equals(p)))) {
              continue;
            }

            // A value starting with one backslash but not two, such as \data, is skipped; a start
            // of two backslashes still goes on to the rooted check.
            if (strValue[0].Equals('\\') && !strValue[1].Equals('\\')) {
              continue;
            }

            // Exceptions from the rooted check are swallowed so the next candidate value is still
            // tried.
            try {
              if (Path.IsPathRooted(strValue)) {
                return true;
              }
            } catch (System.Exception) {}
          }
        }
        return false;
      }

      /// <summary>
      /// Wraps a single node's position in a list for the overload below.
      /// </summary>
      private void AddError(
        SemanticModelAdapter model,
        SyntaxNode nodeToAddError,
        AnalysisResults results,
        MessageType type,
        ExpressionSyntax argumentToSave,
        params string[] args
      ) {
        var positions = new List<CommonSourceFilePosition> { nodeToAddError.GetPosition() };
        AddError(model, positions, results, type, argumentToSave, args);
      }

      private void AddError(
        SemanticModelAdapter model,
        IEnumerable<CommonSourceFilePosition> positions,
        AnalysisResults results,
        MessageType type,
        ExpressionSyntax argumentToSave,
        params string[] args
      ) {
        // Skips reporting when an already reported argument is the same variable or value as this
        // one, compared by value.
        if (TargetNodes.Any(target => SyntaxNodeUtils.AreNodesTheSameVariable(model, target, argumentToSave,
              SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))) {
          return;
        }
        string message;
        string verboseMessage;
        // The library message takes the method name and the method message takes the ordinal; the
        // property message takes none. Both interprocedural kinds add a verbose text with the
        // argument's source text.
        switch (type) {
        case MessageType.libAnnCheck:
          message = string.Format(AnalyzerResources.V3039Message, args[0]);
          verboseMessage = string.Empty;
          break;
        case MessageType.interProcMethod:
          message = string.Format(AnalyzerResources.V3039MessageMethod, args[0]);
          verboseMessage = string.Format(AnalyzerResources.V3039MessageMethodVerbose, args[0],
            argumentToSave.GetNormalizedText());
          break;
        case MessageType.interProcProperty:
          message = AnalyzerResources.V3039MessageProperty;
          verboseMessage = string.Format(AnalyzerResources.V3039MessagePropertyVerbose,
            argumentToSave.GetNormalizedText());
          break;
        default:
          throw new System.ArgumentException("unknown type");
        }
        // The argument is recorded only after the message is built, so an unknown type throws
        // before the list changes.
        if (argumentToSave != null) {
          TargetNodes.Add(argumentToSave);
        }
        results.AppendError(this, positions, message, verboseMessage);
      }
    }
}
