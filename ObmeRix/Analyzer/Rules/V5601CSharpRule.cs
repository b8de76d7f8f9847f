/*
 * Flags non-empty string literals that are tied to names containing a password-like key part. It
 * covers local variable initializers, simple assignments, call and constructor arguments matched
 * to their parameter names, == / != / Equals comparisons, switch case labels and constant arms,
 * and returns of string methods with such names. Every visitor pulls a literal through
 * IsNonEmptyStringLiteral (or a const field through TryGetCredentialsErrorPositions), takes a name
 * from GetIdentifierStringOrNull, the method identifier or the parameter, and tests it with
 * DoesIdentifierContainKeypart. Reports go through AppendError into the shared AnalysisResults.
 * Comparison and switch findings use level 2, the rest use Level. The only other state is the
 * static readonly arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5601CSharpRule: Base.ISingleErrorCodeRule, Base.ISASTRuleInfo,
                                  Base.IVisitVariableDeclarationRule,
                                  Base.IVisitAssignmentExpressionRule,
                                  Base.IVisitInvocationExpressionRule,
                                  Base.IVisitObjectCreationExpressionRule,
                                  Base.IVisitBinaryExpressionRule,
                                  Base.IVisitSwitchStatementRule,
                                  Base.IVisitSwitchExpressionRule,
                                  Base.IVisitMethodDeclarationRule
    {
        public string ErrorCode => "V5601";
        /// <summary>
        /// Default severity that AppendError falls back to whenever a caller passes no explicit
        /// level.
        /// </summary>
        public uint Level => 3;
        public uint CWEId => 798;
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.OWASP;
        /// <summary>
        /// Built once per rule instance by the initializer, so every read returns the same array.
        /// </summary>
        public IEnumerable<string> SASTIds { get; } =
            new[] { AnalysisResults.GetOWASPId(2, 10, 4) };

        /// <summary>
        /// An identifier is flagged as soon as any one of these parts matches through SearchSubWord
        /// after FixUppercaseParts, so the order of entries does not change results.
        /// </summary>
        private static readonly string[] _passwordIdentifiersKeyparts =
        {
            "Password",
            "Pass",
            "Paswd",
            "Pswrd",
            "Pswd",
            "Pwrd",
            "Pwd",
            "Passwordhash",
        };
        /// <summary>
        /// Compared with StringComparer.OrdinalIgnoreCase in VisitInvocationExpression, so a call
        /// to a method written as "equals" also takes the comparison path.
        /// </summary>
        private static readonly string[] _equalityCheckMethodNames = { nameof(object.Equals) };

        public void VisitVariableDeclaration(
                                            SemanticModelAdapter model,
                                            VisitInfo visitInfo,
                                            VariableDeclarationSyntax declarationNode,
                                            AnalysisResults results)
        {
            // Skip field declarations
            if (declarationNode.Parent.IsKind(SyntaxKind.FieldDeclaration))
                return;

            // Declarations inside code that IsInsideUnitTestMarked reports are skipped, so test
            // fixtures with sample passwords produce no findings.
            if (declarationNode.IsInsideUnitTestMarked(model))
                return;

            foreach (var declaredVariable in declarationNode.Variables)
            {
                // For a declaration without an initializer, such as string pwd;, this is null, and
                // the type pattern in IsNonEmptyStringLiteral then fails.
                var assignedValue = declaredVariable.Initializer?.Value;

                // Example: var userPwd = "abc" reports the literal node when the name matches a
                // key part, while var userPwd = "" reports nothing because the value is empty.
                if (IsNonEmptyStringLiteral(assignedValue, out string literalValue))
                {
                    AppendErrorIfHardCodedCredentialsFound(results,
                                                           declaredVariable.Identifier.Text,
                                                           literalValue,
                                                           assignedValue);
                }
            }
        }

        public void VisitAssignmentExpression(
                                              SemanticModelAdapter model,
                                              VisitInfo visitInfo,
                                              AssignmentExpressionSyntax assignmentExpression,
                                              AnalysisResults results)
        {
            // Compound forms such as += are ignored, so appending to a password string is not
            // treated as a hard-coded value.
            if (!assignmentExpression.IsKind(SyntaxKind.SimpleAssignmentExpression))
                return;

            if (assignmentExpression.IsInsideUnitTestMarked(model))
                return;

            // Takes the name from a plain identifier, a member access (this.Password gives
            // "Password") or an invocation; element access and other forms give null and stop
            // here.
            var assignedVariableName = GetIdentifierStringOrNull(assignmentExpression.Left);

            if (assignedVariableName != null &&
                IsNonEmptyStringLiteral(assignmentExpression.Right, out string literalValue))
            {
                AppendErrorIfHardCodedCredentialsFound(results,
                                                       assignedVariableName,
                                                       literalValue,
                                                       assignmentExpression.Right);
            }
        }

        public void VisitInvocationExpression(
            SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax invocationExpression, AnalysisResults results)
        {
            if (invocationExpression.IsInsideUnitTestMarked(model))
                return;

            // Equals calls are checked as comparisons between two expressions, and every other
            // call has its literal arguments checked against parameter names; a single call never
            // takes both paths.
            if (_equalityCheckMethodNames.Contains(invocationExpression.GetMethodName(), StringComparer.OrdinalIgnoreCase))
                ApplyToEqualsInvocation(model, invocationExpression, results);
            else
                ApplyToMethodOrCtorInvocationArguments(
                    model,
                    invocationExpression.ArgumentList.Arguments,
                    invocationExpression,
                    results
                );
        }

        public void VisitObjectCreationExpression(
            SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax objectCreationExpression, AnalysisResults results)
        {
            if (objectCreationExpression.IsInsideUnitTestMarked(model))
                return;

            // ArgumentList is null for an object creation written with only an initializer (new
            // Foo { }), and the callee then returns at once.
            ApplyToMethodOrCtorInvocationArguments(
                model,
                objectCreationExpression.ArgumentList?.Arguments,
                objectCreationExpression,
                results
            );
        }

        public void VisitBinaryExpression(
            SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax binaryExpression, AnalysisResults results)
        {
            if (binaryExpression.IsInsideUnitTestMarked(model))
                return;

            // Only equality and inequality are checked; other binary operators cannot compare a
            // credential with a literal in a way this rule recognises.
            if (binaryExpression.IsKind(SyntaxKind.EqualsExpression) ||
                binaryExpression.IsKind(SyntaxKind.NotEqualsExpression))
            {
                ApplyToExpressionsComparison(
                    model,
                    binaryExpression.Left, binaryExpression.Right,
                    results
                );
            }
        }

        public void VisitSwitchStatement(
            SemanticModelAdapter model, VisitInfo visitInfo, SwitchStatementSyntax switchStatementSyntax, AnalysisResults results)
        {
            // The switched-on expression supplies the name. Each case label is then checked for a
            // literal or a const field, and each match is reported at level 2; pattern labels do
            // not match the type test and are ignored.
            if (!DoesExpressionIdentifierContainKeypart(switchStatementSyntax.Expression))
                return;

            foreach (var switchSection in switchStatementSyntax.Sections)
                foreach (var switchLabel in switchSection.Labels)
                    if (switchLabel is CaseSwitchLabelSyntax caseSwitchLabelSyntax &&
                        TryGetCredentialsErrorPositions(model,
                                                        caseSwitchLabelSyntax.Value,
                                                        out var credentialsErrorNodes,
                                                        out var literalValue))
                        AppendError(results,
                                    literalValue,
                                    credentialsErrorNodes,
                                    2);
        }

        public void VisitSwitchExpression(
            SemanticModelAdapter model, VisitInfo visitInfo, SwitchExpressionSyntax switchExpression, AnalysisResults results)
        {
            if (!DoesExpressionIdentifierContainKeypart(switchExpression.GoverningExpression))
                return;

            // Only arms whose pattern is a constant are checked; discards, relational and other
            // patterns fall through silently.
            foreach (var arm in switchExpression.Arms)
                if (arm.Pattern is ConstantPatternSyntax constantPatternSyntax &&
                    TryGetCredentialsErrorPositions(model,
                                                    constantPatternSyntax.Expression,
                                                    out var credentialsErrorNodes,
                                                    out var literalValue))
                    AppendError(results,
                                literalValue,
                                credentialsErrorNodes,
                                2);
        }

        public void VisitMethodDeclaration(
            SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax methodDeclaration, AnalysisResults results)
        {
            // Predefined return types other than string (int, bool, void) end the check. Types not
            // written as a keyword, such as System.String or Task<string>, are not
            // PredefinedTypeSyntax and continue.
            if (methodDeclaration.ReturnType is PredefinedTypeSyntax returnTypeSyntax &&
                !returnTypeSyntax.Keyword.IsKind(SyntaxKind.StringKeyword))
                return;

            if (!DoesIdentifierContainKeypart(methodDeclaration.Identifier.Text))
                return;

            IEnumerable<ExpressionSyntax> returnedExpressions = Enumerable.Empty<ExpressionSyntax>();

            if (methodDeclaration.Body != null)
            {
                // The descent predicate stops at lambdas, anonymous methods and local functions,
                // so their return statements do not count as returns of this method. A bare
                // return; yields a null expression, which IsNonEmptyStringLiteral rejects.
                returnedExpressions = methodDeclaration.Body.DescendantNodes(
                                                            node => node is not AnonymousFunctionExpressionSyntax and
                                                                           not LocalFunctionStatementSyntax)
                                                        .OfType<ReturnStatementSyntax>()
                                                        .Select(node => node.Expression);
            }
            else if (methodDeclaration.ExpressionBody != null)
            {
                // An expression-bodied method has exactly one returned expression.
                returnedExpressions = new List<ExpressionSyntax>() { methodDeclaration.ExpressionBody.Expression };
            }

            foreach (var expr in returnedExpressions)
                if (IsNonEmptyStringLiteral(expr, out string literalValue))
                {
                    // The method name already passed the key-part test, so each literal return is
                    // reported at the default Level without a further name check.
                    AppendError(results,
                                literalValue,
                                expr);
                }
        }

        private void ApplyToEqualsInvocation(
            SemanticModelAdapter model, InvocationExpressionSyntax invocationExpression, AnalysisResults results)
        {
            var arguments = invocationExpression.ArgumentList.Arguments;

            // A call with no arguments, such as pwd.Equals(), has nothing to compare.
            if (arguments.Count == 0)
                return;

            ExpressionSyntax firstExpression, secondExpression;

            // For an instance string.Equals, as in pwd.Equals("x"), the receiver pwd is compared
            // with the first argument. A static form such as string.Equals(a, b) has IsStatic set,
            // so it uses the two arguments. Any other single-argument Equals is dropped.
            if (invocationExpression.Expression is MemberAccessExpressionSyntax memberAccess &&
                IsNonStaticStringEquals(model, memberAccess))
                secondExpression = memberAccess.Expression;
            else if (arguments.Count >= 2)
                secondExpression = arguments[1].Expression;
            else
                return;

            firstExpression = arguments[0].Expression;

            ApplyToExpressionsComparison(model, firstExpression, secondExpression, results);
        }

        private bool IsNonStaticStringEquals(SemanticModelAdapter model, MemberAccessExpressionSyntax expression)
        {
            // A null symbol means the member could not be resolved, and the call is then handled
            // as a non-instance form.
            var symbol = model.GetSymbol(expression);

            return symbol != null && !symbol.IsStatic && symbol.ContainingType.AreTypesEqual(typeof(string));
        }

        private void ApplyToMethodOrCtorInvocationArguments(
            // ReSharper disable once SuggestBaseTypeForParameter
            SemanticModelAdapter model,
            SeparatedSyntaxList<ArgumentSyntax>? arguments,
            ExpressionSyntax invocationOrObjectCreationExpression,
            AnalysisResults results)
        {
            if (arguments == null)
                return;

            // The positional index is kept with each literal so that an unnamed argument can later
            // be matched to the parameter at the same position.
            var literalArgs = new List<(int Index, ArgumentSyntax Syntax, string StringValue)>();
            var idx = 0;

            foreach (var currentArg in arguments.Value)
            {
                if (IsNonEmptyStringLiteral(currentArg.Expression, out string literalValue))
                    literalArgs.Add((idx, currentArg, literalValue));
                idx++;
            }

            if (literalArgs.Count == 0)
                return;

            // The symbol is looked up only after a literal argument has been found, so calls
            // without literals never need semantic lookup.
            var sizeOfMethodDecl = model.GetSymbol(invocationOrObjectCreationExpression) as IMethodSymbol;

            if (sizeOfMethodDecl == null)
                return;

            var sizeOfMethodDeclParams = sizeOfMethodDecl.Parameters;

            // Guards the index into Parameters: when a call passes more arguments than there are
            // parameters, as with an expanded params array (one parameter, three arguments), the
            // whole call is skipped.
            if (sizeOfMethodDeclParams.Length < arguments.Value.Count)
                return;

            foreach (var (itemIdx, syntax, stringValue) in literalArgs)
            {
                // A named argument such as Connect(password: "x") may sit at any position, so the
                // name written at the call site is used before the positional parameter name.
                var parameterName = syntax.NameColon?.Name?.Identifier.Text;

                if (string.IsNullOrEmpty(parameterName))
                    parameterName = sizeOfMethodDeclParams[itemIdx].Name;

                // Each literal argument is checked and reported on its own, at the default Level.
                AppendErrorIfHardCodedCredentialsFound(results,
                                                       parameterName,
                                                       stringValue,
                                                       new[] { syntax });
            }
        }

        private void ApplyToExpressionsComparison(
            // ReSharper disable once SuggestBaseTypeForParameter
            SemanticModelAdapter model,
            ExpressionSyntax firstExpression, ExpressionSyntax secondExpression,
            AnalysisResults results)
        {
            ExpressionSyntax opposite;

            // The first side is tried first. Example: "secret" == pwd matches the literal on the
            // left, and pwd becomes the opposite whose name is tested. If both sides are literals,
            // the opposite is a literal, its name is null and nothing is reported.
            if (TryGetCredentialsErrorPositions(model, firstExpression, out var credentialsErrorNodes, out var literalValue))
                opposite = secondExpression;
            else if (TryGetCredentialsErrorPositions(model, secondExpression, out credentialsErrorNodes, out literalValue))
                opposite = firstExpression;
            else
                return;

            // The non-literal side provides the name that decides whether the comparison involves
            // a credential.
            var identifierString = GetIdentifierStringOrNull(opposite);

            if (identifierString != null)
                AppendErrorIfHardCodedCredentialsFound(results,
                                                       identifierString,
                                                       literalValue,
                                                       credentialsErrorNodes,
                                                       2);
        }

        /// <summary>
        /// Member access gives only the rightmost name (user.Password gives "Password").
        /// Invocations give the name from GetMethodName, and every other expression gives null.
        /// </summary>
        private static string GetIdentifierStringOrNull(
            ExpressionSyntax expression) =>
            expression switch
            {
                IdentifierNameSyntax ide => ide.Identifier.Text,
                InvocationExpressionSyntax ine => ine.GetMethodName(),
                MemberAccessExpressionSyntax mae => mae.Name.Identifier.Text,
                _ => null
            };

        private static bool TryGetCredentialsErrorPositions(
            SemanticModelAdapter model,
            ExpressionSyntax potentiallyCredentialExpression,
            out List<SyntaxNode> credentialsErrorPositions,
            out string literalValue)
        {
            // Both outputs are set before any return, so callers always receive a non-null list
            // even when the result is false.
            credentialsErrorPositions = new List<SyntaxNode>();
            literalValue = null;

            if (IsNonEmptyStringLiteral(potentiallyCredentialExpression, out literalValue))
            {
                credentialsErrorPositions.Add(potentiallyCredentialExpression);

                return true;
            }

            // Handles a const field used by simple name. Example: after const string Secret =
            // "abc";, the comparison pwd == Secret resolves to a field whose ConstantValue is the
            // string. A qualified use such as Consts.Secret is a member access and does not match
            // here.
            if (potentiallyCredentialExpression is IdentifierNameSyntax &&
                // ReSharper disable once SuggestVarOrType_Elsewhere
                model.GetSymbol(potentiallyCredentialExpression) is IFieldSymbol fieldSymbol &&
                fieldSymbol.ConstantValue is string fieldSymbolLiteralValue)
            {
                literalValue = fieldSymbolLiteralValue;

                // Fields from referenced assemblies have no declaring syntax, so false is returned
                // for them even though literalValue has already been set.
                var syntaxNode = fieldSymbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();

                if (syntaxNode == null)
                    return false;

                // The declaration node is added before the usage, so one report points at both
                // where the value is defined and where it is compared.
                credentialsErrorPositions.Add(syntaxNode);

                credentialsErrorPositions.Add(potentiallyCredentialExpression);

                return true;
            }

            return false;
        }

        private static bool IsNonEmptyStringLiteral(ExpressionSyntax expression, out string literalValue)
        {
            literalValue = null;

            if (expression is LiteralExpressionSyntax stringLiteral &&
                stringLiteral.IsKind(SyntaxKind.StringLiteralExpression))
            {
                // ValueText is the unescaped value, so "\t" in source yields one tab character and
                // has length 1. Interpolated strings are a different syntax kind and never reach
                // this line.
                literalValue = stringLiteral.Token.ValueText;

                return literalValue.Length > 0;
            }

            return false;
        }

        /// <summary>
        /// Wraps the single node in an array so both overloads share one reporting path.
        /// </summary>
        private void AppendErrorIfHardCodedCredentialsFound(AnalysisResults results,
                                                            string identifierString, string literalValue,
                                                            SyntaxNode node,
                                                            uint? level = null) =>
            AppendErrorIfHardCodedCredentialsFound(results, identifierString, literalValue, new[] { node }, level);

        private void AppendErrorIfHardCodedCredentialsFound(AnalysisResults results,
                                                            string identifierString, string literalValue,
                                                            IEnumerable<SyntaxNode> nodes,
                                                            uint? level = null)
        {
            // The name test is what gates reporting; the literal alone never produces a finding
            // through this path.
            if (DoesIdentifierContainKeypart(identifierString))
                AppendError(results, literalValue, nodes, level);
        }

        private static bool DoesExpressionIdentifierContainKeypart(ExpressionSyntax expression) =>
            DoesIdentifierContainKeypart(GetIdentifierStringOrNull(expression));

        private static bool DoesIdentifierContainKeypart(string identifierString)
        {
            // A null name comes from expressions GetIdentifierStringOrNull cannot name, and such
            // expressions never count as credentials.
            if (identifierString == null)
                return false;

            // The name is normalised by FixUppercaseParts before any key part is searched for.
            identifierString = identifierString.FixUppercaseParts();

            // Returns on the first key part that SearchSubWord finds, so the remaining parts are
            // not tried.
            foreach (var keypart in _passwordIdentifiersKeyparts)
                if (identifierString.SearchSubWord(keypart))
                    return true;

            return false;
        }

        private void AppendError(AnalysisResults results,
                                 string literalValue,
                                 SyntaxNode node,
                                 uint? level = null) =>
            AppendError(results, literalValue, new[] { node }, level);

        /// <summary>
        /// With no level given, Level (3) is used, while comparison and switch callers pass 2. The
        /// verbose text is the V5601MessageVerbose template filled with the literal value, and the
        /// raw template is passed along as well.
        /// </summary>
        private void AppendError(AnalysisResults results,
                                 string literalValue,
                                 IEnumerable<SyntaxNode> nodes,
                                 uint? level = null) =>
            results.AppendError(this,
                                nodes,
                                AnalyzerResources.V5601Message,
                                string.Format(AnalyzerResources.V5601MessageVerbose,
                                              literalValue),
                                level ?? Level,
                                verboseMessageTemplate: AnalyzerResources.V5601MessageVerbose);
    }
}
