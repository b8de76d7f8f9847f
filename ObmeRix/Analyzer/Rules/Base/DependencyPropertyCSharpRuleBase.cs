/*
 * Helpers for rules that inspect WPF or UWP dependency properties declared in C#. The ref overload
 * of FindDependencyPropertyMethods checks that a property is a plain wrapper whose getter returns
 * GetValue(field) and whose setter calls SetValue(field, value). The out overload then follows the
 * getter's field to its declaration and, through GetInitializerExpression, to the arguments of its
 * Register call. GetPropertyMetadataArguments and GetExpressionDefaulValue let a rule read the
 * default value passed to the metadata object. Types are accepted from both the System.Windows and
 * the Windows.UI.Xaml namespaces.
 */
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public class DependencyPropertyCSharpRuleBase
    {
        /// <summary>
        /// Matches the wrapper shape, e.g. get { return (bool)GetValue(IsOpenProperty); } and set {
        /// SetValue(IsOpenProperty, value); }, which gives IsOpenProperty in both refs. Each
        /// accessor needs a block body with exactly one statement, so expression-bodied accessors
        /// and accessors with extra statements fail.
        /// </summary>
        protected bool FindDependencyPropertyMethods(SemanticModelAdapter model,
            PropertyDeclarationSyntax currentPropertyDeclaration,
            ref ExpressionSyntax nameGetProperty,
            ref ExpressionSyntax nameSetProperty)
        {
            var accessorList = currentPropertyDeclaration.AccessorList?.Accessors;
            if (!accessorList.HasValue) { return false; }

            var getAccessor = accessorList.Value.FirstOrDefault(accessor => accessor.IsKind(SyntaxKind.GetAccessorDeclaration));
            var setAccessor = accessorList.Value.FirstOrDefault(accessor => accessor.IsKind(SyntaxKind.SetAccessorDeclaration));
            if (getAccessor?.Body == null || setAccessor?.Body == null) { return false; }
            if (getAccessor.Body.ChildNodes().Count() != 1 || setAccessor.Body.ChildNodes().Count() != 1) {return false;}

            var returnGetExpression = getAccessor.Body.ChildNodes().First().DescendantNodesAndSelf().OfType<ReturnStatementSyntax>().FirstOrDefault();
            if (returnGetExpression == null) { return false; }

            // The first invocation found in the setter's single statement, searching from the
            // statement itself downward, is taken as the SetValue call.
            var invocationSetExpression = setAccessor.Body.ChildNodes().First().DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>().FirstOrDefault();
            if (invocationSetExpression == null) { return false; }

            // The getter's result may be a cast, (T)GetValue(x), an as-expression, GetValue(x) as
            // T, or the bare call, and the name check below then requires GetValue.
            var invocationGetExpression = ((returnGetExpression.Expression as CastExpressionSyntax)?.Expression as InvocationExpressionSyntax);
            if (invocationGetExpression == null && returnGetExpression.Expression.IsKind(SyntaxKind.AsExpression))
            {
                invocationGetExpression = ((returnGetExpression.Expression as BinaryExpressionSyntax)?.Left as InvocationExpressionSyntax);
            }

            invocationGetExpression = invocationGetExpression ?? (returnGetExpression.Expression as InvocationExpressionSyntax);
            if (invocationGetExpression == null || invocationGetExpression.GetTokenName().ToString() != "GetValue") { return false; }

            var setParameterInvocationExpression = invocationSetExpression;
            if (setParameterInvocationExpression.GetTokenName().ToString() != "SetValue") { return false; }

            var getParameters = invocationGetExpression.ArgumentList.Arguments;
            // GetValue must have exactly one argument, the dependency property field, and that
            // expression must pass the DependencyProperty check, otherwise the ref is cleared.
            if (getParameters.Count != 1) {return false;}

            nameGetProperty = getParameters.First().Expression;
            if (nameGetProperty == null || !IsDependencyProperty(model, nameGetProperty, "DependencyProperty"))
            {
                nameGetProperty = null;
                return false;
            }

            var setParameters = setParameterInvocationExpression.ArgumentList.Arguments;
            // SetValue must have exactly two arguments, the field and then the value, and only the
            // first is kept.
            if (setParameters.Count != 2) { return false; }
            nameSetProperty = setParameters.First().Expression;
            if (nameSetProperty == null || !IsDependencyProperty(model, nameSetProperty, "DependencyProperty"))
            {
                nameSetProperty = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extends the match to the registration: the getter's field symbol is resolved to its
        /// declaration, and true is returned only when Register arguments for that field are found.
        /// All three outs start as null before matching.
        /// </summary>
        protected bool FindDependencyPropertyMethods(
            SemanticModelAdapter model,
            PropertyDeclarationSyntax currentPropertyDeclaration,
            out ExpressionSyntax nameGetProperty,
            out ExpressionSyntax nameSetProperty,
            out SeparatedSyntaxList<ArgumentSyntax>? registerArguments)
        {
            nameGetProperty = null;
            nameSetProperty = null;
            registerArguments = null;

            if (!FindDependencyPropertyMethods(model, currentPropertyDeclaration, ref nameGetProperty, ref nameSetProperty))
            {
                return false;
            }

            if (nameGetProperty == null || nameSetProperty == null) { return false; }

            var syntaxNodes = model.GetSymbol(nameGetProperty);
            // Only the first declaring reference is used, cast to a variable declarator, and any
            // other syntax gives null.
            var syntaxNodeDeclaring = syntaxNodes?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() as VariableDeclaratorSyntax;
            registerArguments = GetInitializerExpression(model, syntaxNodeDeclaring);
            if (!registerArguments.HasValue) { return false; }

            return true;
        }

        /// <summary>
        /// Finds the Register arguments for a field in one of two places: its own initializer, as
        /// in static readonly DependencyProperty XProperty = DependencyProperty.Register(...), or
        /// otherwise an assignment to it inside the first static constructor of its enclosing
        /// class. The call must be named Register, and its containing type must pass IsSubclassOf
        /// for DependencyProperty.
        /// </summary>
        protected SeparatedSyntaxList<ArgumentSyntax>? GetInitializerExpression(
            SemanticModelAdapter model,
            VariableDeclaratorSyntax syntaxNodeDeclaring)
        {
            var initInvocatioExpressionSyntax = syntaxNodeDeclaring?.Initializer?.Value as InvocationExpressionSyntax;
            // An initializer that is an invocation decides the result by itself, so the static
            // constructor is not searched when it is not a matching Register call.
            if (initInvocatioExpressionSyntax != null)
            {
                // The initializer path, like the static constructor path below, accepts both the
                // System.Windows and the Windows.UI.Xaml base types.
                if (initInvocatioExpressionSyntax.GetTokenName().Value.Text == "Register"
                    && (model.GetSymbol(initInvocatioExpressionSyntax)?.ContainingType?.IsSubclassOf(model, "System.Windows", "DependencyProperty") == true
                        || model.GetSymbol(initInvocatioExpressionSyntax)?.ContainingType?.IsSubclassOf(model, "Windows.UI.Xaml", "DependencyProperty") == true))
                {
                    return initInvocatioExpressionSyntax.ArgumentList.Arguments;
                }

                return null;
            }

            var rootNode = syntaxNodeDeclaring.UpToKind(SyntaxKind.ClassDeclaration) as ClassDeclarationSyntax;
            if (rootNode == null) { return null; }

            var currentClass = rootNode;
            var currentConstructorDeclaration = currentClass.Members
                .FirstOrDefault(m => m is ConstructorDeclarationSyntax a && a.Modifiers.Any(mod => mod.IsKind(SyntaxKind.StaticKeyword)))
                as ConstructorDeclarationSyntax;
            if (currentConstructorDeclaration == null) { return null; }

            // The first assignment whose left side CheckNodesSimilarity matches to the declarator
            // is used, and parentheses around its right side are skipped.
            var currentAssignment = currentConstructorDeclaration.DescendantNodes()
                .FirstOrDefault(n => SyntaxNodeUtils.CheckNodesSimilarity(model, (n as AssignmentExpressionSyntax)?.Left, syntaxNodeDeclaring)) as AssignmentExpressionSyntax;
            if (currentAssignment == null) { return null; }

            initInvocatioExpressionSyntax = currentAssignment.Right.SkipParenthesize() as InvocationExpressionSyntax;
            if (initInvocatioExpressionSyntax?.GetTokenName().Value.Text != "Register"
                || (model.GetSymbol(initInvocatioExpressionSyntax)?.ContainingType?.IsSubclassOf(model, "System.Windows", "DependencyProperty") != true
                    && model.GetSymbol(initInvocatioExpressionSyntax)?.ContainingType?.IsSubclassOf(model, "Windows.UI.Xaml", "DependencyProperty") != true))
            {
                return null;
            }

            return initInvocatioExpressionSyntax.ArgumentList.Arguments;
        }

        /// <summary>
        /// Accepts either an inline creation such as new PropertyMetadata(false), giving its
        /// arguments, or an expression whose symbol is declared by a variable initialized with an
        /// object creation, giving that creation's arguments. Any other expression, or a creation
        /// without an argument list, gives null.
        /// </summary>
        protected SeparatedSyntaxList<ArgumentSyntax>? GetPropertyMetadataArguments(
            SemanticModelAdapter model,
            ExpressionSyntax expressionSyntax)
        {
            if (expressionSyntax == null) { return null; }

            var propertyMetadataArguments = (expressionSyntax as ObjectCreationExpressionSyntax)
                ?.ArgumentList?.Arguments;

            if (!propertyMetadataArguments.HasValue)
            {
                var syntaxNodes = model.GetSymbol(expressionSyntax);
                var syntaxNodeDeclaring = syntaxNodes?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() as VariableDeclaratorSyntax;
                var declaratorExpression = syntaxNodeDeclaring?.Initializer?.Value as ObjectCreationExpressionSyntax;
                propertyMetadataArguments = declaratorExpression?.ArgumentList?.Arguments;
            }
            return propertyMetadataArguments;
        }

        /// <summary>
        /// Requires propertyMetadataArguments to have a value and at least one argument, since the
        /// first is read unchecked. A positional first argument is the default; if it is named, the
        /// last argument named defaultValue is used. E.g. new PropertyMetadata(false, OnChanged)
        /// gives false, while new PropertyMetadata(OnChanged) gives null, because a method group
        /// has no type and resolves to a method.
        /// </summary>
        protected ExpressionSyntax GetExpressionDefaulValue(
            SemanticModelAdapter model,
            SeparatedSyntaxList<ArgumentSyntax>? propertyMetadataArguments)
        {
            ExpressionSyntax defaultValueParameter = null;
            if (propertyMetadataArguments.Value[0].NameColon == null)
            {
                defaultValueParameter = propertyMetadataArguments.Value[0].Expression;
            }
            if (defaultValueParameter == null)
            {
                foreach (var parameter in propertyMetadataArguments.Value)
                {
                    if (parameter.NameColon?.Name?.ToString() == "defaultValue")
                    {
                        defaultValueParameter = parameter.Expression;
                    }
                }
            }

            if (defaultValueParameter == null) { return null; }

            var type = model.GetTypeSymbol(defaultValueParameter);
            if (type == null
                && model.GetSymbol(defaultValueParameter)?.Kind == SymbolKind.Method)
            {
                return null; // пропускаем делегаты
            }

            // A value whose type passes the PropertyChangedCallback check in either namespace is a
            // callback, not a default value.
            if (type?.IsSubclassOf(model, "System.Windows", "PropertyChangedCallback") == true
                || type?.IsSubclassOf(model, "Windows.UI.Xaml", "PropertyChangedCallback") == true)
            {
                return null; // пропускаем делегаты
            }
            return defaultValueParameter;
        }

        /// <summary>
        /// True when IsSubclassOf holds for the named class in either the System.Windows or the
        /// Windows.UI.Xaml namespace.
        /// </summary>
        protected static bool IsDependencyProperty(SemanticModelAdapter model, SyntaxNode node, string nameClass)
        {
            return node.IsSubclassOf(model, "System.Windows", nameClass) || node.IsSubclassOf(model, "Windows.UI.Xaml", nameClass);
        }
    }
}
