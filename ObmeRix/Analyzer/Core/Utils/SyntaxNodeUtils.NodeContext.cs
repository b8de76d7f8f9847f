/*
 * Roslyn syntax and semantic helpers for a C# analyzer. They collect value infos for the returned
 * expressions and referenced fields of a block, and classify where a node sits: inside an assert
 * call, an argument, an assignment, a comparison, a query body or nameof. Most of these checks
 * walk up the Parent chain and stop at the nearest declaration found by IsDeclaration. Other
 * helpers flatten chains of one binary operator into operands while gathering the variables those
 * operands change, and collect for-loop control variables. The rest step warning levels, name
 * ordinals and split text into sub-words; semantic lookups all go through SemanticModelAdapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// An accessor with no block body (auto or expression-bodied) has a null Body, which the
        /// block overload turns into an empty list.
        /// </summary>
        public static IEnumerable<VariableValueInfo> GetVariableValueInfosFromReturns(
            SemanticModelAdapter model,
            AccessorDeclarationSyntax accessorDeclaration)
        {
            return GetVariableValueInfosFromReturns(model, accessorDeclaration.Body);
        }

        public static IEnumerable<VariableValueInfo> GetVariableValueInfosFromReturns(
            SemanticModelAdapter model,
            BlockSyntax block)
        {
            var returnValueInfos = new List<VariableValueInfo>();
            if (block == null)
            {
                return returnValueInfos;
            }

            // The descent predicate does not enter lambdas, anonymous methods or local functions,
            // because their returns leave the nested function rather than this block.
            var returnStatements = block.DescendantNodes(dn =>
                !(dn is AnonymousFunctionExpressionSyntax)
                && !(dn is LocalFunctionStatementSyntax))
                .OfType<ReturnStatementSyntax>();

            foreach (var returnStatement in returnStatements)
            {
                var exprSyntax = returnStatement.Expression;
                // For `return list.Count;` the value info is taken for the receiver `list`, not
                // for the member. Only one level is stripped, so `a.b.c` yields `a.b`.
                var memberAccessSyntax = exprSyntax as MemberAccessExpressionSyntax;
                if (memberAccessSyntax != null)
                {
                    exprSyntax = memberAccessSyntax.Expression;
                }

                // A bare `return;` has a null Expression and is skipped, so the result can be
                // shorter than the number of return statements.
                if (exprSyntax == null)
                    continue;

                returnValueInfos.Add(model.GetVariableValueInfo(exprSyntax, true));
            }


            return returnValueInfos;
        }

        public static IEnumerable<VariableValueInfo> GetVariableValueInfosForFields(
            SemanticModelAdapter model,
            BlockSyntax block)
        {
            var fieldsInfos = new List<VariableValueInfo>();
            if (block == null)
            {
                return fieldsInfos;
            }

           
            // Visits every identifier in the block except those inside nested lambdas and local
            // functions, which are pruned by the same predicate as for returns.
            foreach (var field in block.DescendantNodes(dn =>
                !(dn is AnonymousFunctionExpressionSyntax)
                && !(dn is LocalFunctionStatementSyntax))
                .OfType<IdentifierNameSyntax>())
            {
                // Identifiers that resolve to no symbol (null Kind) or to a non-field symbol are
                // ignored.
                if (model.GetSymbol(field)?.Kind != SymbolKind.Field)
                {
                    continue;
                }
                // The first predicate picks a member access that is not itself inside a larger
                // member access, i.e. the outermost link of a dotted chain. It is rejected when
                // the field is only the accessed name on some other receiver, unless that receiver
                // is `this` or `base`. So `field.Length` and `this.field` qualify, while
                // `obj.field` does not.
                var expr = field
                    .FirstAncestorOrSelf(x =>
                        x is MemberAccessExpressionSyntax memberAccess
                        && !(x.Parent is MemberAccessExpressionSyntax)
                        && (memberAccess.Name != field
                        || memberAccess.Expression.Kind() == SyntaxKind.ThisExpression
                        || memberAccess.Expression.Kind() == SyntaxKind.BaseExpression),
                    x => x != block);
                // Whatever the ancestor search yields is passed on as is, so one value info is
                // added per field identifier.
                var fieldsInfo = model.GetVariableValueInfo(expr, true);
                fieldsInfos.Add(fieldsInfo);
            }

            return fieldsInfos;
        }
        
        /// <summary>
        /// Serves as the stopping boundary for the upward walks below. Only type, namespace,
        /// member, accessor, enum-member and delegate declarations are listed, so walks pass
        /// through lambdas, local functions and local declarations.
        /// </summary>
        public static bool IsDeclaration(this SyntaxKind kind)
        {
            return kind == SyntaxKind.ClassDeclaration
                || kind == SyntaxKind.InterfaceDeclaration
                || kind == SyntaxKind.StructDeclaration
                || kind == SyntaxKind.EnumDeclaration
                || kind == SyntaxKind.NamespaceDeclaration
                || kind == SyntaxKind.MethodDeclaration
                || kind == SyntaxKind.ConstructorDeclaration
                || kind == SyntaxKind.DestructorDeclaration
                || kind == SyntaxKind.ConversionOperatorDeclaration
                || kind == SyntaxKind.IndexerDeclaration
                || kind == SyntaxKind.OperatorDeclaration
                || kind == SyntaxKind.PropertyDeclaration
                || kind == SyntaxKind.FieldDeclaration
                || kind == SyntaxKind.EventDeclaration
                || kind == SyntaxKind.EventFieldDeclaration
                || kind == SyntaxKind.AddAccessorDeclaration
                || kind == SyntaxKind.SetAccessorDeclaration
                || kind == SyntaxKind.RemoveAccessorDeclaration
                || kind == SyntaxKind.GetAccessorDeclaration
                || kind == SyntaxKind.EnumMemberDeclaration
                || kind == SyntaxKind.DelegateDeclaration;
        }

        /// <summary>
        /// Returns the node itself when it is already a declaration, and null when the root is
        /// reached without finding one.
        /// </summary>
        public static SyntaxNode UpToDeclaration(this SyntaxNode node)
        {
            while (node != null)
            {
                if (IsDeclaration(node.Kind()))
                {
                    return node;
                }
                node = node.Parent;
            }
            return null;
        }

        /// <summary>
        /// The node itself is tested first; a null node or no matching ancestor gives null.
        /// </summary>
        public static T UpTo<T>(SyntaxNode node) where T : SyntaxNode
        {
            while (node != null)
            {
                if (node is T result)
                {
                    return result;
                }

                node = node.Parent;
            }
            return null;
        }

        public static bool IsInsideAssertMethod(this SyntaxNode node, SemanticModelAdapter model)
        {
            // The walk starts at the parent, so an invocation passed in as the node is not itself
            // tested.
            node = node.Parent;
            while (node != null)
            {
                SyntaxKind kind = node.Kind();
                if (IsDeclaration(kind))
                {
                    return false;
                }

                if (kind == SyntaxKind.InvocationExpression)
                {
                    var methodSymbol = model.GetSymbol(node) as IMethodSymbol;
                    // An invocation whose symbol cannot be resolved counts as an assert. Otherwise
                    // the method name is checked for a sub-word from the assert method list, or
                    // the receiver type name for one from the assert class list; for example
                    // `Assert.AreEqual(x, y)` matches when "Assert" is in the class list.
                    if (methodSymbol == null ||
                        _assertMethodNames.Any(mname => SearchSubWord(methodSymbol.Name, mname)) ||
                        _assertClassNames.Any(cname => SearchSubWord(methodSymbol.ReceiverType.Name, cname)))
                    {
                        return true;
                    }
                }
                node = node.Parent;
            }

            return false;
        }

        public static bool IsInsideAssertArguments(this SyntaxNode node, SemanticModelAdapter model)
        {
            // Ancestors excludes the node itself, and only the nearest enclosing invocation is
            // examined. In `Assert.IsTrue(Foo(x))` the check for `x` looks at `Foo` only and
            // returns false.
            var invocation = node.Ancestors(true).OfType<InvocationExpressionSyntax>().FirstOrDefault();
            if (invocation != null)
            {
                var methodSymbol = model.GetSymbol(invocation) as IMethodSymbol;
                var typeName = methodSymbol?.ReceiverType?.Name;
                if (typeName != null)
                {
                    // Unlike IsInsideAssertMethod, this requires an exact match of the receiver
                    // type name, not a sub-word match.
                    if (_assertClassNames.Any(assertName => string.Equals(assertName, typeName)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool IsInsideFunctionArgument(SyntaxNode node)
        {
            // The node itself is included. Reaching an Argument before any declaration gives true;
            // attribute arguments have a different kind and do not match.
            while (node != null)
            {
                var kind = node.Kind();
                if (kind == SyntaxKind.Argument)
                    return true;
                if (IsDeclaration(kind))
                    return false;
                node = node.Parent;
            }
            return false;
        }

        public static bool IsInsideDeclarationOrAssignment(this SyntaxNode node)
        {
            // Only the node itself is tested for `??`; a coalesce expression higher up does not
            // stop the walk.
            if (node.Kind() == SyntaxKind.CoalesceExpression)
                return false;

            while (node != null)
            {
                var kind = node.Kind();
                // Simple and compound assignments and variable initializers all count, and a node
                // on the target side matches as well. For `x = a + b`, both `x` and `a` give true.
                // `??=` and increment or decrement are not in the list.
                if (
                    kind == SyntaxKind.VariableDeclarator
                    || kind == SyntaxKind.SimpleAssignmentExpression
                    || kind == SyntaxKind.AddAssignmentExpression
                    || kind == SyntaxKind.SubtractAssignmentExpression
                    || kind == SyntaxKind.MultiplyAssignmentExpression
                    || kind == SyntaxKind.DivideAssignmentExpression
                    || kind == SyntaxKind.ModuloAssignmentExpression
                    || kind == SyntaxKind.AndAssignmentExpression
                    || kind == SyntaxKind.ExclusiveOrAssignmentExpression
                    || kind == SyntaxKind.OrAssignmentExpression
                    || kind == SyntaxKind.LeftShiftAssignmentExpression
                    || kind == SyntaxKind.RightShiftAssignmentExpression
                    )
                    return true;
                if (IsDeclaration(kind))
                    return false;
                node = node.Parent;
            }
            return false;
        }

        public static bool IsInsideComplexExpression(this SyntaxNode node)
        {
            // Starts from the parent, so a node that is itself a comparison does not count. Only
            // ==, != and ^ ancestors match; `&&` and `||` are walked through.
            SyntaxNode parent = node.Parent;
            while (parent != null)
            {
                var kind = parent.Kind();

                if (kind == SyntaxKind.EqualsExpression
                    || kind == SyntaxKind.NotEqualsExpression
                    || kind == SyntaxKind.ExclusiveOrExpression)
                    return true;
                if (IsDeclaration(kind))
                    return false;
                parent = parent.Parent;
            }
            return false;
        }

        public static bool IsInsideQueryBody(this SyntaxNode node)
        {
            while (node != null)
            {
                var kind = node.Kind();
                // QueryBody covers the clauses after the first `from`. The source of that first
                // from clause sits outside the body, so nodes there give false.
                if (kind == SyntaxKind.QueryBody)
                    return true;
                if (IsDeclaration(kind))
                    return false;
                node = node.Parent;
            }
            return false;
        }

        public static bool IsInsideNameof(this SyntaxNode node)
        {
            while (node != null)
            {
                var kind = node.Kind();
                // Matched by the identifier text alone, not by symbol, so any invocation spelled
                // `nameof(...)` is treated as such.
                if (kind == SyntaxKind.InvocationExpression
                        && node is InvocationExpressionSyntax ies
                        && ies.Expression is IdentifierNameSyntax ins
                        && ins.Identifier.Text == "nameof")
                    return true;
                if (IsDeclaration(kind))
                    return false;
                node = node.Parent;
            }
            return false;
        }

        public static bool IsCaptured(SemanticModelAdapter model, IdentifierNameSyntax identifierName, ISymbol expressionSymbol)
        {
            var dataFlowAnalysis = model.AnalyzeDataFlow(identifierName);
            // False only when data-flow analysis succeeds and the symbol is absent from its
            // Captured set; a null analysis result is treated as captured.
            if (!(dataFlowAnalysis?.Captured.Contains(expressionSymbol, SymbolEqualityComparer.Default) ?? true))
            {
                return false;
            }

            return true;
        }

        // Reference to object (with equality check) checking:
        // there may be objects that are not declared in the variables, but we consider
        // identifier always as changed variable
        public static bool ExpressionContainsIdentifiers(
            SemanticModelAdapter model,
            ExpressionSyntax expr,
            IEnumerable<SyntaxNode> vars)
        {
            // DescendantNodes excludes expr itself, and every descendant expression is compared
            // with every candidate, so the cost grows with descendants times vars. For `i + 1`
            // with vars {i}, the descendant `i` matches.
            return expr.DescendantNodes()
                .Where(subNode => subNode is ExpressionSyntax)
                .Any(identifier => vars.Any(changedVar => 
                    CheckNodesSimilarity(model, changedVar, identifier, compareOptionsChangedVars)));
        }

        public static List<ExpressionSyntax> GetChangedVars(BinaryExpressionSyntax node)
        {
            var changedVars = new List<ExpressionSyntax>();
            // Collects assignment targets and unary operands with parentheses stripped; for `(x =
            // 5) > y` the result is [x]. Unary nodes are added only when IsPrefixOperation or
            // IsPostfixOperation accepts them.
            foreach (var expr in node.DescendantNodes())
            {
                if (expr is AssignmentExpressionSyntax ae)
                {
                    changedVars.Add(ae.Left.SkipParenthesize());
                }
                else if (expr is PrefixUnaryExpressionSyntax pue)
                {
                    if (!pue.IsPrefixOperation())
                        continue;
                    changedVars.Add(pue.Operand.SkipParenthesize());
                }
                else if (expr is PostfixUnaryExpressionSyntax postue)
                {
                    if (postue.IsPostfixOperation())
                        changedVars.Add(postue.Operand.SkipParenthesize());
                }
            }

            return changedVars;
        }

        public static void ParseBooleanBinaryExpression(
            SemanticModelAdapter model,
            List<ExpressionSyntax> subExprsList,
            List<ExpressionSyntax> changedVars,
            BinaryExpressionSyntax node,
            SyntaxToken operatorToken)
        {
            // Precedence makes this `(not bool and not bitwise) or operator differs`. Any node
            // failing it becomes one operand and contributes its changed variables. This is how a
            // nested `a || b` under an `&&` chain stays whole.
            if (!operatorToken.IsBoolOperation() && !operatorToken.IsBitwiseOperation() || !node.OperatorToken.IsOperatorEqual(operatorToken))
            {
                subExprsList.Add(node);
                changedVars.AddRange(GetChangedVars(node));
                return;
            }

            var left = node.Left.SkipParenthesize();
            var leftType = model.GetTypeSymbol(left);
            // A binary operand is split further only when it is bool-typed with a bool left
            // operand, or when the operator is bitwise. With `&&`, `a && b && c` gives [a, b, c],
            // while `x > 0 && y` gives [x > 0, y] because `x` is not bool.
            if (left is BinaryExpressionSyntax berLeft
                && (leftType?.Name == typeof(bool).Name
                && model.GetTypeSymbol(berLeft.Left)?.Name == typeof(bool).Name
                || operatorToken.IsBitwiseOperation()))
            {
                ParseBooleanBinaryExpression(model, subExprsList, changedVars, left as BinaryExpressionSyntax, operatorToken);
            }
            else
            {
                // Leaf operands added here do not add to changedVars; only whole nodes stopped by
                // the first check do.
                subExprsList.Add(left);
            }

            var right = node.Right.SkipParenthesize();
            var rightType = model.GetTypeSymbol(right);
            if (right is BinaryExpressionSyntax berRight
                && (rightType?.Name == typeof(bool).Name
                && model.GetTypeSymbol(berRight.Left)?.Name == typeof(bool).Name
                || operatorToken.IsBitwiseOperation()))
            {
                ParseBooleanBinaryExpression(model, subExprsList, changedVars, right as BinaryExpressionSyntax, operatorToken);
            }
            else
            {
                subExprsList.Add(right);
            }
        }

        public static List<SyntaxNode> CollectControlVariables(
            SemanticModelAdapter model,
            ForStatementSyntax node)
        {
            var controlVariables = new List<SyntaxNode>();
            foreach (var init in node.Initializers)
            {
                // Initializer expressions such as `for (i = 0, j = n; ...)` contribute whatever
                // ChangedVariablesCollector reports for them.
                var innerControlVars = ChangedVariablesCollector.Collect(model, init, true, true);
                controlVariables.AddRange(innerControlVars);
            }
            if (node.Declaration != null)
            {
                // Declared loop variables are added as VariableDeclaratorSyntax nodes, so the list
                // mixes declarators with expressions from the initializers.
                foreach (var var in node.Declaration.Variables)
                {
                    controlVariables.Add(var);
                }
            }

            return controlVariables;
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        public static SyntaxNode GetTopOwner(SyntaxNode node)
        {
            // Strips member and conditional access down to the root receiver: `a.b?.c.d` gives
            // `a`. An invocation is not stripped, so `a.b().c` gives `a.b()`.
            if (node is ConditionalAccessExpressionSyntax cae)
            {
                return GetTopOwner(cae.Expression);
            }
            if (node is MemberAccessExpressionSyntax mae)
            {
                return GetTopOwner(mae.Expression);
            }

            return node;
        }

        public static void DecreaseWarningLevel(ref uint lvl)
        {
            // Levels run 1 to 3. Decreasing raises the number, 1→2 and 2→3, and stays at 3; any
            // other value throws.
            switch (lvl)
            {
                case 1:
                case 2:
                    lvl++;
                    return;
                case 3:
                    return;
                default:
                    throw new NotSupportedException("Unknown warning level.");
            }
        }

        public static void IncreaseWarningLevel(ref uint lvl)
        {
            // Increasing lowers the number, 3→2 and 2→1, and stays at 1; values outside 1..3
            // throw.
            switch (lvl)
            {
                case 1:
                    return;
                case 2:
                case 3:
                    lvl--;
                    return;
                default:
                    throw new NotSupportedException("Unknown warning level.");
            }
        }
       
        public static string GetIndexNumberAsString(this int index)
        {
            // Only 1 to 10 become words and 0 throws. Negative numbers and numbers above 10 fall
            // to the default and return digits, e.g. 11 gives "11".
            switch(index)
            {
                case 0:
                    throw new Exception("Index should be greater than 0.");
                case 1:
                    return "first";
                case 2:
                    return "second";
                case 3:
                    return "third";
                case 4:
                    return "fourth";
                case 5:
                    return "fifth";
                case 6:
                    return "sixth";
                case 7:
                    return "seventh";
                case 8:
                    return "eighth";
                case 9:
                    return "ninth";
                case 10:
                    return "tenth";
                default:
                    return index.ToString();
            }
        }

        private static void ParseBinaryExpression(
            SemanticModelAdapter model,
            List<ExpressionSyntax> subExprsList,
            List<ExpressionSyntax> changedVars,
            BinaryExpressionSyntax node,
            SyntaxToken operatorToken)
        {
            // A looser variant of ParseBooleanBinaryExpression. It accepts more operators and
            // recurses into any binary operand without type checks.
            if (!(
                    operatorToken.IsBitwiseOperation()
                    || operatorToken.Kind() == SyntaxKind.AmpersandAmpersandToken
                    || operatorToken.Kind() == SyntaxKind.BarBarToken
                    || operatorToken.Kind() == SyntaxKind.EqualsEqualsToken
                    || operatorToken.Kind() == SyntaxKind.ExclamationEqualsToken
                    || operatorToken.Kind() == SyntaxKind.PlusToken
                    || operatorToken.Kind() == SyntaxKind.AsteriskToken
                ) || !node.OperatorToken.IsOperatorEqual(operatorToken))
            {
                subExprsList.Add(node);
                changedVars.AddRange(GetChangedVars(node));
                return;
            }

            // Recursion follows the parse tree. Left-associative `a + b + c` is `(a + b) + c` and
            // yields [a, b, c]. In `a + b * c` the recursive call on `b * c` meets a different
            // operator and adds it whole.
            var left = node.Left.SkipParenthesize();
            if (left is BinaryExpressionSyntax)
            {
                ParseBinaryExpression(model, subExprsList, changedVars, left as BinaryExpressionSyntax, operatorToken);
            }
            else
            {
                subExprsList.Add(left);
            }
            var right = node.Right.SkipParenthesize();
            if (right is BinaryExpressionSyntax)
            {
                ParseBinaryExpression(model, subExprsList, changedVars, right as BinaryExpressionSyntax, operatorToken);
                return;
            }

            subExprsList.Add(right);
        }

        /// <param name="fixUppercaseParts">Replace uppercase part by word.</param>
        public static bool SearchSubWord(this string sourceText, string subText, bool fixUppercaseParts = true) => SplitSubWord_internal(fixUppercaseParts ? FixUppercaseParts(sourceText) : sourceText, subText) != null;

        /// <summary>
        /// Unlike SearchSubWord, no uppercase fixing is applied here, and blank pieces from the
        /// internal split are dropped.
        /// </summary>
        public static string[] SplitSubWord(this string sourceText, string subText)
        {
            var list = new List<string>();
            var r = SplitSubWord_internal(sourceText, subText)?.Where(s => !string.IsNullOrWhiteSpace(s));
            // No match gives an empty array, and a single piece is returned on its own.
            if (r != null)
            {
                if (r.Count() == 1)
                    return new[] { r.First() };

                var list2 = new List<string>();
                list2.AddRange(r);
                // All pieces but the last go straight to the result. The last piece is used as the
                // delimiter for a fresh split of sourceText. If that split gives at most one
                // non-blank part, the piece is added and the loop ends. Otherwise the new parts
                // are appended to list2 and processed in turn, and the piece itself is not added.
                for (int i = 0; i < list2.Count; i++)
                {
                    if (list2.Count - 1 == i)
                    {
                        var l = SplitSubWord_internal(sourceText, list2[i])?.Where(s => !string.IsNullOrWhiteSpace(s));
                        if (l == null || l.Count() <= 1)
                        {
                            list.Add(list2[i]);
                            break;
                        }
                        list2.AddRange(l);
                    }
                    else
                        list.Add(list2[i]);
                }
            }
            return list.ToArray();
        }
    }
}
