/*
 * Checks calls whose method annotation marks some arguments as file paths and others as not. It
 * reports when a file-path argument does not look like a path while a non-file-path argument does.
 * IsPath classifies each argument into PathFlags from string and reference virtual values, the
 * identifier's name and the invalid-character checks at the end of the class. The severity comes
 * from both arguments' flags and is stored in _level right before AppendError reads it, and each
 * call gets at most one report.
 */
using JetBrains.Annotations;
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
using System;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <inheritdoc />
    [RuleType(RuleType.Rule)]
    [RuleDiagnostic(
        type: EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.GeneralAnalysis,
        messageFormat: "V3185_Message_CSharp",
        messageFormatVerbose: "V3185_MessageVerbose_CSharp",
        shortDescription: "V3185_ShortDescription_CSharp",
        longDescription: "V3185_LongDescription_CSharp",
        diagnosticType: EvbenorReportsLibrary.AnalyzerReport.Enums.RuleType.ProblemMajor,
        level: 1,
        warningLevel: AnalysisMode.Off
    )]
    public class V3185CSharpRule
        : ISingleErrorCodeRule
        , IVisitInvocationExpressionRule
    {
        /// <summary>
        /// Flags describing one argument. GetPathCheckResult can combine several bits, and Unknown
        /// survives only when no other bit is set.
        /// </summary>
        [Flags]
        private enum PathFlags
        {
            Unknown = 1,
            ContainsPathAnnotation = 2,
            IsSuitablePathName = 4,
            СontainsInvalidCharacters = 16,
            IsSuitableStringLiteral = 32,
        }

        /// <summary>
        /// Severity of the current report. It is set just before AppendError, so Level reflects the
        /// most recent report.
        /// </summary>
        private uint _level;

        /// <summary>
        /// Lowercase fragments matched as substrings of an identifier's name.
        /// </summary>
        private string[] _suitableWordInStringName = { "path", "directory", "dir" };

        public string ErrorCode => "V3185";

        public uint Level => _level;

        public uint CWEId => 628;

        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.GeneralAnalysis;

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var token = visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken;
            // Both groups must be non-empty. A call with only one kind of annotated argument is
            // skipped.
            var pathFileMethod = model.GetMethodAnnotation(node)?.Arguments?.Where(arg => arg.FilePath)
                .ToArray();
            var pathNotFileMethod = model.GetMethodAnnotation(node)?.Arguments?.Where(arg => !arg.FilePath)
                .ToArray();
            if (pathFileMethod is null || pathNotFileMethod is null || pathFileMethod.Length == 0 || pathNotFileMethod.Length == 0)
            {
                return;
            }
            var parameters = SyntaxNodeUtils.GetArgumentExpressions(node, model);
            // A file-path argument that passes IsPath is fine. Only one that fails is paired with
            // the non-file-path arguments.
            foreach (var pathFileMeth in pathFileMethod)
            {
                if (IsPath(parameters[pathFileMeth.ArgumentIndex], model, visitInfo, out var pathArgFlags))
                {
                    continue;
                }
                foreach (var pathNotFileMeth in pathNotFileMethod)
                {
                    // A string literal in a non-file-path slot never triggers, because a result of
                    // exactly IsSuitableStringLiteral is excluded.
                    if (IsPath(parameters[pathNotFileMeth.ArgumentIndex], model, visitInfo, out var notPathArgFlags) &&
                        notPathArgFlags != PathFlags.IsSuitableStringLiteral)
                    {
                        // Level 1 applies when the path argument has invalid characters, or when
                        // it is Unknown and the other argument has both a path-like name and a
                        // file-path annotation. Level 2 applies when the other argument's name is
                        // path-like. Otherwise the level is 3, for example when the other argument
                        // only carries a file-path annotation.
                        if (CheckForFirstLevel(pathArgFlags, notPathArgFlags))
                        {
                            _level = 1;
                        }
                        else if (CheckForSecondLevel(notPathArgFlags))
                        {
                            _level = 2;
                        }
                        else
                        {
                            _level = 3;
                        }

                        AppendError(results, node, parameters[pathNotFileMeth.ArgumentIndex], model.GetMethodAnnotation(node).MethodName, pathFileMeth.ArgumentIndex, pathNotFileMeth.ArgumentIndex);
                        // Returning after the first report yields one warning per call.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// HasFlag with the combined mask requires both ContainsPathAnnotation and
        /// IsSuitablePathName to be set.
        /// </summary>
        private bool CheckForFirstLevel(PathFlags pathArgFlags, PathFlags notPathArgFlags)
        {
            return pathArgFlags.HasFlag(PathFlags.СontainsInvalidCharacters) ||
                (pathArgFlags.HasFlag(PathFlags.Unknown) && notPathArgFlags.HasFlag(PathFlags.ContainsPathAnnotation | PathFlags.IsSuitablePathName));
        }

        private bool CheckForSecondLevel(PathFlags notPathArgFlags)
        {
            return notPathArgFlags.HasFlag(PathFlags.IsSuitablePathName);
        }

        private void AppendError([NotNull] AnalysisResults results, SyntaxNode node, 
            ExpressionSyntax notPathArgExpr, string methodName, int pathArgIndex, int notPathArgIndex)
        {
            var argMethodExp = notPathArgExpr.GetNormalizedText();
            // Indices are zero-based, so 1 is added before converting to an ordinal. For example,
            // index 0 becomes the first ordinal.
            var pathArg = EnvironmentUtils.GetOrdinal((ulong)pathArgIndex + 1);
            var notPathArg = EnvironmentUtils.GetOrdinal((ulong)notPathArgIndex + 1);
            var verboseMessage = string.Format(AnalyzerResources.V3185MessageVerbose, argMethodExp ?? "", methodName ?? "", pathArg);
            var message = string.Format(AnalyzerResources.V3185Message, notPathArg, pathArg);
            results.AppendError(
                    this,
                    node,
                    message,
                    verboseMessage,
                    level: _level,
                    verboseMessageTemplate: AnalyzerResources.V3185MessageVerbose
                );
        }

        /// <summary>
        /// Returns true and sets result in three cases: a string literal without invalid
        /// characters, a string identifier with a path-like name or file-path annotation and no
        /// invalid characters, or an invocation or simple member access whose reference value has a
        /// file-path annotation. Anything else ends as Unknown and returns false, including a
        /// literal with invalid characters or a non-string identifier.
        /// </summary>
        private bool IsPath(ExpressionSyntax arg, SemanticModelAdapter model, VisitInfo visitInfo, out PathFlags result)
        {
            var tokenAnotherMode = visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken;
            var strVirtualValue = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, arg, tokenAnotherMode);
            var refVirtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, arg, tokenAnotherMode);

            if (arg is LiteralExpressionSyntax literalExpression &&
                literalExpression.IsKind(SyntaxKind.StringLiteralExpression)
                && !IsСontainsInvalidCharacters(strVirtualValue))
            {
                result = PathFlags.IsSuitableStringLiteral;
                return true;
            }

            if (arg is IdentifierNameSyntax identifier)
            {
                var analyzedNodeType = model.GetTypeSymbol(identifier);
                if (analyzedNodeType?.SpecialType == SpecialType.System_String)
                {
                    result = GetPathCheckResult(strVirtualValue, refVirtualValue, identifier);
                    // A string identifier is decided here and never reaches the switch.
                    return !result.HasFlag(PathFlags.СontainsInvalidCharacters) && !result.HasFlag(PathFlags.Unknown);
                }
            }

            switch (arg)
            {
                case InvocationExpressionSyntax _ when IsContainsPathAnnotation(refVirtualValue):
                    result = PathFlags.ContainsPathAnnotation;
                    break;

                case MemberAccessExpressionSyntax _ when arg.IsKind(SyntaxKind.SimpleMemberAccessExpression)
                    && IsContainsPathAnnotation(refVirtualValue):
                    result = PathFlags.ContainsPathAnnotation;
                    break;

                default:
                    result = PathFlags.Unknown;
                    break;
            }

            return !result.HasFlag(PathFlags.СontainsInvalidCharacters) && !result.HasFlag(PathFlags.Unknown);
        }

        /// <summary>
        /// Starts at Unknown, ORs in each matching flag, and then clears Unknown with XOR if
        /// anything was added. For example, a name containing dir plus an annotation gives 1|4|2 =
        /// 7, then 7^1 = 6. With no match the result stays 1.
        /// </summary>
        private PathFlags GetPathCheckResult(StringVirtualValue strVirtualValue, ReferenceVirtualValue refVirtualValue, IdentifierNameSyntax identifier)
        {
            var result = PathFlags.Unknown;
            if(CheckNameForKeywords(identifier))
            {
                result |= PathFlags.IsSuitablePathName;
            }
            if (IsContainsPathAnnotation(refVirtualValue))
            {
                result |= PathFlags.ContainsPathAnnotation;
            }
            if (IsСontainsInvalidCharacters(strVirtualValue))
            {
                result |= PathFlags.СontainsInvalidCharacters;
            }

            if (result != PathFlags.Unknown)
            {
                result ^= PathFlags.Unknown;
            }
            return result;
        }

        /// <summary>
        /// An empty set of possible values counts as valid. Otherwise, one bad candidate value is
        /// enough.
        /// </summary>
        private bool IsСontainsInvalidCharacters(StringVirtualValue stringVirtualValue)
        {
            return stringVirtualValue.Values.Count > 0 &&
                   stringVirtualValue.Values.Any(PathСontainsInvalidCharacters);
        }

        private bool IsContainsPathAnnotation(ReferenceVirtualValue virtualValue)
        {
            return virtualValue.FindAnnotation(OriginType.FilePath) != null;
        }

        private bool CheckNameForKeywords(IdentifierNameSyntax argExpression)
        {
            // The name is lowercased, so outputDir matches dir.
            var nameExpressionString = argExpression.Identifier.Text.ToLower();
            foreach (var keyword in _suitableWordInStringName)
            {
                var keywordLower = keyword.ToLower();
                if (nameExpressionString.Contains(keywordLower))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null path counts as invalid.
        /// </summary>
        private bool PathСontainsInvalidCharacters(string path)
        {
            if (path == null)
            {
                return true;
            }

            // Rejects any character that System.IO.Path.GetInvalidPathChars returns.
            if (path.Any(p => System.IO.Path.GetInvalidPathChars().Any(s => Equals(s, p))))
            {
                return true;
            }

            // Splits on the platform's directory separator. Every segment must be non-blank and
            // free of invalid file-name characters. The first segment is first trimmed of ~ and :,
            // so a drive prefix C: becomes C. With a backslash separator, C:\temp\a.txt passes,
            // while a doubled or trailing separator leaves an empty segment and is rejected.
            var directoryParts = path.Split(System.IO.Path.DirectorySeparatorChar);
            directoryParts[0] = directoryParts[0].Trim('~', ':');
            foreach (var dir in directoryParts)
            {
                if(!string.IsNullOrEmpty(dir.Trim()) && 
                    !dir.Any(p => System.IO.Path.GetInvalidFileNameChars().Any(s => Equals(s, p))))
                {
                    continue;
                }
                return true;
            }
            return false;
        }
    }
}
