using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    /// <summary>
    /// The common part of the rules on the disposable members of a class: the members holding an
    /// IDisposable, the calls that release them, and one report per class listing them all.
    /// </summary>
    public abstract class DisposeFunctionCSharpRuleBase : DisposableCSharpRuleBase, ISingleErrorCodeRule
    {
        /// <summary>
        /// The level a member is reported at: Default when the class gives it a value, Exp when
        /// nothing in the class does.
        /// </summary>
        protected enum HelpLevel : uint
        {
            Default = (uint)WarningLevel.Medium,
            Exp = (uint)WarningLevel.Low
        }

        private static readonly string[] releasingMethods = { "Dispose", "DisposeAsync", "Close" };

        public abstract AnalyzerType AnalyzerType { get; }

        public abstract string ErrorCode { get; }

        public abstract uint Level { get; }

        public abstract uint CWEId { get; }

        protected BoxDisposableCSharp GetInfoClass(SemanticModelAdapter model, ClassDeclarationSyntax node, ITypeSymbol symbol)
        {
            return new BoxDisposableCSharp(model, node, symbol, () => model
                .GetMemberNodes(node, SyntaxNodeUtils.FindMemberOptions.Method | SyntaxNodeUtils.FindMemberOptions.AlwaysParseArguments)
                .Cast<SyntaxNode>()
                .Concat(node.DescendantNodes().OfType<UsingStatementSyntax>().SelectMany(us => GetUsingValues(us)))
                .ToList());
        }

        /// <summary>
        /// The instance fields and auto-properties of the class whose type is disposable, each
        /// with the values the class gives it (initializer and assignments).
        /// </summary>
        protected List<VariableDeclaratorInfo> GetAllVariableDeclarators(BoxDisposableCSharp box)
        {
            var result = new List<VariableDeclaratorInfo>();

            foreach (var member in box.Node.Members)
            {
                if (member is FieldDeclarationSyntax field)
                {
                    foreach (var declarator in field.Declaration.Variables)
                    {
                        if (box.Model.GetSymbol(declarator) is IFieldSymbol fieldSymbol && !fieldSymbol.IsStatic && !fieldSymbol.IsConst
                            && IsDisposable(box.Model, fieldSymbol.Type))
                            result.Add(new VariableDeclaratorInfo(declarator, null, fieldSymbol, GetValues(box, fieldSymbol, declarator.Initializer)));
                    }
                }
                else if (member is PropertyDeclarationSyntax property
                         && property.ExpressionBody == null
                         && property.AccessorList != null
                         && property.AccessorList.Accessors.All(a => a.Body == null && a.ExpressionBody == null)
                         && box.Model.GetSymbol(property) is IPropertySymbol propertySymbol && !propertySymbol.IsStatic
                         && IsDisposable(box.Model, propertySymbol.Type))
                {
                    result.Add(new VariableDeclaratorInfo(null, property, propertySymbol, GetValues(box, propertySymbol, property.Initializer)));
                }
            }

            return result;
        }

        /// <summary>
        /// Whether the node (a call or a value of a using statement) releases the member: a
        /// Dispose/Close call on it, or the member named by a using statement.
        /// </summary>
        protected bool CheckInvocationAndUsing(BoxDisposableCSharp box, VariableDeclaratorInfo variableDeclaratorInfo, SyntaxNode node)
        {
            ExpressionSyntax target;

            switch (node)
            {
                case InvocationExpressionSyntax invocation when invocation.Expression is MemberAccessExpressionSyntax memberAccess:
                    if (!releasingMethods.Contains(memberAccess.Name.Identifier.ValueText))
                        return false;
                    target = memberAccess.Expression;
                    break;
                case ConditionalAccessExpressionSyntax conditionalAccess:
                    if (!(conditionalAccess.WhenNotNull is InvocationExpressionSyntax bound
                          && bound.Expression is MemberBindingExpressionSyntax binding
                          && releasingMethods.Contains(binding.Name.Identifier.ValueText)))
                        return false;
                    target = conditionalAccess.Expression;
                    break;
                case InvocationExpressionSyntax _:
                    return false;
                case ExpressionSyntax usingValue:
                    target = usingValue;
                    break;
                default:
                    return false;
            }

            var symbol = box.Model.GetSymbol(target.SkipParenthesize());
            return symbol != null && SymbolEqualityComparer.Default.Equals(symbol.OriginalDefinition, variableDeclaratorInfo.Symbol.OriginalDefinition);
        }

        /// <summary>
        /// Whether the call goes to a method of this class that has a body; gives its declaration.
        /// </summary>
        protected bool CheckDescendantMethod(BoxDisposableCSharp box, InvocationExpressionSyntax invocation, out MethodDeclarationSyntax methodDeclaration)
        {
            methodDeclaration = null;

            if (box.Model.GetSymbol(invocation) is IMethodSymbol method
                && box.AllMethods.Value.Any(m => SymbolEqualityComparer.Default.Equals(m, method.OriginalDefinition)))
            {
                methodDeclaration = method.OriginalDefinition.DeclaringSyntaxReferences
                    .Select(r => r.GetSyntax())
                    .OfType<MethodDeclarationSyntax>()
                    .FirstOrDefault(d => d.Body != null || d.ExpressionBody != null);
            }

            return methodDeclaration != null;
        }

        protected void RemoveVariableDeclarators(BoxDisposableCSharp box, List<VariableDeclaratorInfo> variableDeclarators, SyntaxNode node)
        {
            variableDeclarators.RemoveAll(vd => CheckInvocationAndUsing(box, vd, node));
        }

        /// <summary>
        /// One report for the class, at the class name and at every member gathered, with the
        /// lowest level among them; nothing when no member was gathered.
        /// </summary>
        protected void AppendError(BoxDisposableCSharp box, string message, AnalysisResults results)
        {
            if (box.Accumulate.Count == 0)
                return;

            var lines = new[] { box.Node.Identifier.GetLineNumber() }
                .Concat(box.Accumulate.Select(token => token.GetLineNumber()));

            results.AppendError(this, lines, message, level: box.ResultLevel);
        }

        private static bool IsDisposable(SemanticModelAdapter model, ITypeSymbol type)
        {
            return type != null && type.TypeKind != TypeKind.TypeParameter && type.IsSubclassOf(model, "System", "IDisposable");
        }

        private static List<ExpressionSyntax> GetValues(BoxDisposableCSharp box, ISymbol member, EqualsValueClauseSyntax initializer)
        {
            var values = new List<ExpressionSyntax>();

            if (initializer?.Value != null)
                values.Add(initializer.Value);

            values.AddRange(box.Node.DescendantNodes()
                .OfType<AssignmentExpressionSyntax>()
                .Where(a => SymbolEqualityComparer.Default.Equals(box.Model.GetSymbol(a.Left)?.OriginalDefinition, member))
                .Select(a => a.Right));

            return values;
        }
    }

    /// <summary>
    /// What the dispose rules know of one class: its declaration and symbol, its methods, the
    /// calls and using values in it, and the members gathered for its report.
    /// </summary>
    public class BoxDisposableCSharp
    {
        public SemanticModelAdapter Model { get; }

        public ClassDeclarationSyntax Node { get; }

        public ITypeSymbol Symbol { get; }

        public Lazy<List<IMethodSymbol>> AllMethods { get; }

        public Lazy<List<SyntaxNode>> AllInvocations { get; }

        public List<SyntaxToken> Accumulate { get; } = new List<SyntaxToken>();

        public uint ResultLevel { get; set; } = uint.MaxValue;

        public BoxDisposableCSharp(SemanticModelAdapter model, ClassDeclarationSyntax node, ITypeSymbol symbol, Func<List<SyntaxNode>> allInvocations)
        {
            Model = model;
            Node = node;
            Symbol = symbol;
            AllMethods = new Lazy<List<IMethodSymbol>>(() => symbol.GetMembers().OfType<IMethodSymbol>().ToList());
            AllInvocations = new Lazy<List<SyntaxNode>>(allInvocations);
        }
    }

    /// <summary>
    /// A disposable member of a class (a field's declarator or an auto-property) with the values
    /// the class gives it.
    /// </summary>
    public class VariableDeclaratorInfo
    {
        public VariableDeclaratorSyntax VariableDeclarator { get; }

        public PropertyDeclarationSyntax PropertyDeclaration { get; }

        public ISymbol Symbol { get; }

        public IReadOnlyList<ExpressionSyntax> Values { get; }

        public bool IsInitialized => Values.Count > 0;

        public VariableDeclaratorInfo(VariableDeclaratorSyntax variableDeclarator, PropertyDeclarationSyntax propertyDeclaration, ISymbol symbol, IReadOnlyList<ExpressionSyntax> values)
        {
            VariableDeclarator = variableDeclarator;
            PropertyDeclaration = propertyDeclaration;
            Symbol = symbol;
            Values = values;
        }

        /// <summary>
        /// Whether the check holds for any of the member's values.
        /// </summary>
        public bool ForeachValue(Func<ExpressionSyntax, bool> check) => Values.Any(check);
    }
}
