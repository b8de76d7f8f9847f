using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        #region поля констант в Analyze...

        /// <summary>
        /// Defaults for the public methods below; they must be const so they can serve as
        /// optional-parameter default values.
        /// </summary>
        public const UsageAnalysisOptions DefaultEqualValuesOptions = UsageAnalysisOptions.ReadWriteValue;
        public const NodesComparrisonOptions DefaultNodesEqualsOptions = NodesComparrisonOptions.CompareByValueAlways;
        /// <summary>
        /// The flag values are combined with |, so option checks in this class test bit membership
        /// rather than plain equality.
        /// </summary>
        private const NodesComparrisonOptions DefaultArgEqualsOptions = NodesComparrisonOptions.CompareByExpressionValue | NodesComparrisonOptions.CompareLiteralByValue | NodesComparrisonOptions.CompareByValueRest;

        #endregion поля констант в Analyze...
        #region AnalyzeUsageBetween

        /// <summary>
        /// True only when every bit of param is also set in usageAnalysisOptions. For example, with
        /// options = WriteValue alone and param = WriteValue | IncludingLastLine, the AND gives
        /// WriteValue, which differs from param, so the result is false.
        /// </summary>
        private static bool AreEqualUsageAnalysisOptions(UsageAnalysisOptions usageAnalysisOptions, UsageAnalysisOptions param)
        {
            return (usageAnalysisOptions & param) == param;
        }

        /// <summary>
        /// Decides whether the value at first still holds when control reaches second. It returns
        /// false when a walker sees a change, true when second is reached and every walker so far
        /// reported MaybeTrue, and null when the climb leaves the method without reaching second.
        /// </summary>
        public static bool? AnalyzeUsageBetween(this SemanticModelAdapter model,
                                                SyntaxNode first, SyntaxNode second,
                                                UsageAnalysisOptions usageAnalysisOptions = DefaultEqualValuesOptions,
                                                NodesComparrisonOptions comparrisonOptions = DefaultNodesEqualsOptions,
                                                bool ignoreLoop = false)
        {
            // The two nodes must denote the same thing under comparrisonOptions; a mismatch is
            // raised as an exception instead of being returned as a result.
            if (!CheckNodesSimilarity(model, first, second, comparrisonOptions))
            {
                throw new Exception(AnalyzerResources.ErrorMessageSimilarNodes);
            }
            
            #region если нужно проверить возможность записи в узел, то игнорируем присваивание второго узла

            // When writes are checked including the last line, a second that is itself being
            // assigned ends the check at once. For example, if second is x in (x) = 5, the parent
            // found after skipping parentheses is that assignment, and its Left with parentheses
            // stripped is x, so the result is false without any walking.
            if (AreEqualUsageAnalysisOptions(usageAnalysisOptions, UsageAnalysisOptions.WriteValue | UsageAnalysisOptions.IncludingLastLine))
            {
                var parent = second.ParentSkippingParenthesized() as AssignmentExpressionSyntax;
                if (parent?.Left.SkipParenthesize() == second.SkipParenthesize())
                {
                    return false;
                }
            }

            #endregion

            // A variable declarator does not provide an expression to break into key nodes, so in
            // that case the key nodes are taken from second instead.
            var value = first is VariableDeclaratorSyntax ? second : first;
            var keyNodes = GetKeyNodes(model, value, usageAnalysisOptions);

            // Climb state: parentNode is the ancestor being scanned, prev is its child that was
            // already covered, currentPass says whether scanning has moved past prev, and
            // continueCheck accumulates every walker's MaybeTrue.
            var parentNode = first;
            SyntaxNode prev = null;
            var currentPass = true;
            IEnumerable<SyntaxNode> siblingNodes = new List<SyntaxNode> { first };
            var continueCheck = true;

            // The first pass visits only first itself; each later pass visits the children of the
            // next ancestor up.
            while (true)
            {
                foreach (var childNode in siblingNodes)
                {
                    // оставшаяся часть родительского узла после условия, которое окружает second (например)
                    if (!currentPass)
                    {
                        // Siblings up to and including prev are skipped. Once prev is met,
                        // currentPass turns true and scanning resumes with the sibling after it.
                        if (prev == childNode)
                        {
                            currentPass = true;
                        }
                        continue;
                    }

                    // узел внутри цикла анализируем без проверки веток
                    if (ignoreLoop || !childNode.IsInsideLoop())
                    {
                        // Если это ветка else, но не первый Statement в ветке
                        // то мы зайдем в ветку else первым же оператором, не дойдя до второго
                        if (childNode is ElseClauseSyntax && (prev.Parent as IfStatementSyntax).Condition != prev)
                        {
                            // The branch rules are applied only outside loops, unless ignoreLoop
                            // is set, because a loop can enter the other branch on a later
                            // iteration. prev equals the if condition only when the path came from
                            // the condition itself; coming from the then-statement, the else
                            // clause cannot run on the same pass.
                            continue;
                        }

                        // Switch sections follow the same rule: only a path coming from the switch
                        // expression can enter a section, so leaving one section skips the others.
                        if (childNode is SwitchSectionSyntax && (prev.Parent as SwitchStatementSyntax).Expression != prev)
                        {
                            continue;
                        }
                    }

                    // анализируем common-предка, чтобы узнать можно ли довести value до second
                    var nextNode = new UsageAnalysisWalker(model, value,
                                                           parentNode, second,
                                                           keyNodes, usageAnalysisOptions);
                    // A new walker is created for each sibling, with the current ancestor as
                    // context and second as the node that ends the search.
                    nextNode.Visit(childNode);

                    // корректно только полностью исчерпавший себя путь или значение только записывающее
                    continueCheck &= nextNode.MaybeTrue;
                    // The sibling neither contained second nor changed the value, so scanning goes
                    // on to the next sibling.
                    if (!nextNode.IsFindLastNode && !nextNode.IsChangedValue)
                    {
                        continue;
                    }

                    // A change seen before second is reached settles the answer as false, whatever
                    // continueCheck holds.
                    if (nextNode.IsChangedValue)
                    {
                        return false;
                    }

                    // second was found. For example, walkers reporting MaybeTrue as true, false,
                    // true leave continueCheck false, so the result is null rather than true.
                    return continueCheck ? (bool?)true : null; 
                }

                // The whole ancestor has been scanned, so the climb moves up one level and prev
                // remembers where the path came from.
                prev = parentNode; //оставшийся путь
                parentNode = parentNode.Parent;
                // Reaching the method boundary or the root without a conclusion gives null.
                if (parentNode == null || parentNode is MethodDeclarationSyntax)
                {
                    return null;
                }

                // On the new level, currentPass is false so that children before and including
                // prev are skipped.
                siblingNodes = parentNode.ChildNodes();
                currentPass = false;
            }
        }
        #endregion AnalyzeUsageBetween

        #region AnalyzeUsageInBlockBeforeValue

        /// <summary>
        /// Checks a value against a block that contains it, using a single walker over the whole
        /// block that stops at value itself. It returns false when value is not reached or a change
        /// comes first, true when value is reached with MaybeTrue, and null otherwise.
        /// </summary>
        public static bool? AnalyzeUsageInBlockBeforeValue(SemanticModelAdapter model, SyntaxNode block, SyntaxNode value,
                                                           UsageAnalysisOptions usageAnalysisOptions = DefaultEqualValuesOptions,
                                                           NodesComparrisonOptions comparrisonOptions = DefaultNodesEqualsOptions)
        {
            #region если нужно проверить возможность записи в узел, то игнорируем присваивание второго узла

            // This is the same early exit as in AnalyzeUsageBetween: a value that is the target of
            // an assignment gives false when writes including the last line are checked.
            if (AreEqualUsageAnalysisOptions(usageAnalysisOptions, UsageAnalysisOptions.WriteValue | UsageAnalysisOptions.IncludingLastLine))
            {
                var parent = value.ParentSkippingParenthesized() as AssignmentExpressionSyntax;
                if (parent?.Left.SkipParenthesize() == value.SkipParenthesize())
                {
                    return false;
                }
            }

            #endregion

            var keyNodes = GetKeyNodes(model, value, usageAnalysisOptions);

            // value is passed both as the tracked value and as the node that ends the walk, and no
            // parent context is given because the whole block is visited.
            var walker = new UsageAnalysisWalker(model, value, null, value, keyNodes, usageAnalysisOptions);
            walker.Visit(block);

            // Unlike the climbing methods, failing to reach value here gives false instead of
            // moving on.
            if (!walker.IsFindLastNode && !walker.IsChangedValue)
            {
                return false;
            }

            if (walker.IsChangedValue)
            {
                return false;
            }

            if (walker.MaybeTrue)
            {
                return true;
            }

            return null;
        }
        #endregion AnalyzeUsageInBlockBeforeValue

        #region AnalyzeUsageInBlockAfterValue

        /// <summary>
        /// Checks whether the value stays unchanged from its own position to the end of block,
        /// climbing from value through its ancestors the same way AnalyzeUsageBetween does, but
        /// treating block as the end of the search.
        /// </summary>
        public static bool? AnalyzeUsageInBlockAfterValue(SemanticModelAdapter model,
                                                          SyntaxNode value, SyntaxNode block,
                                                          UsageAnalysisOptions usageAnalysisOptions = DefaultEqualValuesOptions,
                                                          bool ignoreLoop = false)
        {
            #region если нужно проверить возможность записи в узел, то игнорируем присваивание второго узла

            // This is the same early exit for an assigned value under WriteValue |
            // IncludingLastLine.
            if (AreEqualUsageAnalysisOptions(usageAnalysisOptions, UsageAnalysisOptions.WriteValue | UsageAnalysisOptions.IncludingLastLine))
            {
                var parent = value.ParentSkippingParenthesized() as AssignmentExpressionSyntax;
                if (parent?.Left.SkipParenthesize() == value.SkipParenthesize())
                {
                    return false;
                }
            }

            #endregion

            var keyNodes = GetKeyNodes(model, value, usageAnalysisOptions);

            // The climb state has the same meaning as in AnalyzeUsageBetween, with value as the
            // starting node.
            var parentNode = value;
            SyntaxNode prev = null;
            var currentPass = true;
            IEnumerable<SyntaxNode> siblingNodes = new List<SyntaxNode> { value };
            var continueCheck = true;

            while (true)
            {
                foreach (var childNode in siblingNodes)
                {
                    // оставшаяся часть родительского узла после условия, которое окружает second (например)
                    if (!currentPass)
                    {
                        if (prev == childNode)
                        {
                            currentPass = true;
                        }
                        continue;
                    }

                    // узел внутри цикла анализируем без проверки веток
                    if (ignoreLoop || !childNode.IsInsideLoop())
                    {
                        // Если это ветка else, но не первый Statement в ветке
                        // то мы зайдем в ветку else первым же оператором, не дойдя до второго
                        if (childNode is ElseClauseSyntax && (prev.Parent as IfStatementSyntax).Condition != prev)
                        {
                            continue;
                        }

                        if (childNode is SwitchSectionSyntax && (prev.Parent as SwitchStatementSyntax).Expression != prev)
                        {
                            continue;
                        }
                    }

                    // анализируем common-предка, чтобы узнать можно ли довести value до second
                    var nextNode = new UsageAnalysisWalker(model, value, parentNode, block, keyNodes, usageAnalysisOptions);
                    nextNode.Visit(childNode);

                    // корректно только полностью исчерпавший себя путь или значение только записывающее (завершающее)
                    continueCheck &= nextNode.MaybeTrue;
                    // If no change was seen and the end was not met, the next sibling is tried.
                    if (!nextNode.IsFindLastNode && !nextNode.IsChangedValue)
                    {
                        continue;
                    }

                    // A change after value settles the answer as false.
                    if (nextNode.IsChangedValue)
                    {
                        return false;
                    }

                    // The end was found, so the result is true only if every walker so far
                    // reported MaybeTrue.
                    return continueCheck ? (bool?)true : null;
                }

                // After block itself has been fully scanned with no change, the end was reached;
                // the result is true if all walkers reported MaybeTrue, else null.
                if (parentNode == block)
                {
                    if (continueCheck)
                    {
                        return true;
                    }

                    return null;
                }

                prev = parentNode; //оставшийся путь
                // The climb moves up only while it is still inside block.
                parentNode = parentNode.Parent;
                // Leaving the method or the root before reaching block gives null.
                if (parentNode == null || parentNode is MethodDeclarationSyntax)
                {
                    return null;
                }

                siblingNodes = parentNode.ChildNodes();
                currentPass = false;
            }
        }
        #endregion AnalyzeUsageInBlockAfterValue

        #region AnalyzeUsageValueInBlock

        /// <summary>
        /// Checks a whole block with no target node: the walker gets neither a parent context nor a
        /// last node, so only IsChangedValue and MaybeTrue decide. The result is false on a change,
        /// true if MaybeTrue, and null otherwise.
        /// </summary>
        public static bool? AnalyzeUsageValueInBlock(this SemanticModelAdapter model, SyntaxNode value, SyntaxNode block,
                                                     UsageAnalysisOptions usageAnalysisOptions = DefaultEqualValuesOptions,
                                                     NodesComparrisonOptions comparrisonOptions = DefaultNodesEqualsOptions)
        {
            #region если нужно проверить возможность записи в узел, то игнорируем присваивание второго узла

            // This is the same early exit for a value that is the left side of an assignment.
            if (AreEqualUsageAnalysisOptions(usageAnalysisOptions, UsageAnalysisOptions.WriteValue | UsageAnalysisOptions.IncludingLastLine))
            {
                var parent = value.ParentSkippingParenthesized() as AssignmentExpressionSyntax;
                if (parent?.Left.SkipParenthesize() == value.SkipParenthesize())
                {
                    return false;
                }
            }

            #endregion

            var keyNodes = GetKeyNodes(model, value, usageAnalysisOptions);

            var walker = new UsageAnalysisWalker(model, value, null, null, keyNodes, usageAnalysisOptions);
            walker.Visit(block);

            if (walker.IsChangedValue)
            {
                return false;
            }

            if (walker.MaybeTrue)
            {
                return true;
            }

            return null;
        }
        #endregion AnalyzeUsageValueInBlock

        #region GetKeyNodes

        /// <summary>
        /// Возвращает ключевые узлы, к изменению которых ведет указанное в узле value выражение
        /// </summary>
        /// <param name="model">Semantic model</param>
        /// <param name="value">node to analyze</param>
        /// <param name="usageAnalysisOptions">Usage analysis options</param>
        /// <returns>ключевые узлы</returns>
        private static List<SyntaxNode> GetKeyNodes(SemanticModelAdapter model, SyntaxNode value,
                                                    UsageAnalysisOptions usageAnalysisOptions)
        {
            // A parameter is its own single key node and is not walked.
            if (value is ParameterSyntax)
            {
                return new List<SyntaxNode> { value };
            }

            // The walker collects the nodes inside value whose modification would change it.
            var walker = new ExpressionWalkerForEqualValues();
            walker.Visit(value);

            // Duplicates are removed with a comparer built on the model, so repeated references to
            // the same thing count once.
            return walker.KeyNodes.Distinct(new EqualityNodeComparer(model)).ToList();
        }
        #endregion GetKeyNodes

        #region CompareExpressions

        /// <summary>
        /// Сравнение обоих выражений 
        /// </summary>
        /// <param name="model"></param>
        /// <param name="options">Опции сравнения, по умолчанию сравниваем только по значению</param>
        public static bool CompareExpressions(this SemanticModelAdapter model,
                                              ExpressionSyntax expression1,
                                              ExpressionSyntax expression2,
                                              NodesComparrisonOptions options = DefaultNodesEqualsOptions)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack, because
            // comparison recurses through nested expressions.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            // Each continue below strips one layer from one or both sides and re-runs every check,
            // instead of recursing.
            while (true)
            {
                // A null on either side never compares equal, even when both are null.
                if (expression1 == null || expression2 == null)
                {
                    return false;
                }

                if (expression1 == expression2)
                {
                    return true;
                }

                // Null-forgiving operators and parentheses are removed first, so for example (a)!
                // is compared as a.
                expression1 = expression1.SkipSuppressNullable().SkipParenthesize();
                expression2 = expression2.SkipSuppressNullable().SkipParenthesize();

                if (expression1 is ThisExpressionSyntax && expression2 is ThisExpressionSyntax)
                {
                    return true;
                }

                if (expression1 is BaseExpressionSyntax && expression2 is BaseExpressionSyntax)
                {
                    return true;
                }

                // The check is repeated because the unwrapped nodes may now be the same instance.
                if (expression1 == expression2)
                {
                    return true;
                }

                // A member access on one side and a binary expression on the other are matched by
                // IsBinaryNotEqualsNull, in either order.
                if (IsBinaryNotEqualsNull(model, expression1 as MemberAccessExpressionSyntax, expression2 as BinaryExpressionSyntax, options) ||
                    IsBinaryNotEqualsNull(model, expression2 as MemberAccessExpressionSyntax, expression1 as BinaryExpressionSyntax, options))
                {
                    return true;
                }

                // Assignments are compared by structure: the same operator token and, recursively,
                // equal left and right sides. If only one side is an assignment, the result is
                // false.
                if (AreEqual(options, NodesComparrisonOptions.CompareStructAssignment))
                {
                    var assignment1 = expression1 as AssignmentExpressionSyntax;
                    var assignment2 = expression2 as AssignmentExpressionSyntax;

                    if (assignment1 != null && assignment2 != null)
                    {
                        return assignment1.OperatorToken.IsOperatorEqual(assignment2.OperatorToken) &&
                               CompareExpressions(model, assignment1.Left, assignment2.Left, options) &&
                               CompareExpressions(model, assignment1.Right, assignment2.Right, options);
                    }
                    if (assignment1 != null || assignment2 != null)
                    {
                        return false;
                    }
                }

                // A logical not is removed from whichever side has one, and the loop restarts, so
                // !a and a are then compared as a and a.
                if (AreEqual(options, NodesComparrisonOptions.IgnoreLogicalNot))
                {
                    var notLeft = (expression1 as PrefixUnaryExpressionSyntax)?.IsKind(SyntaxKind.LogicalNotExpression) == true ? (PrefixUnaryExpressionSyntax)expression1 : null;
                    var notRight = (expression2 as PrefixUnaryExpressionSyntax)?.IsKind(SyntaxKind.LogicalNotExpression) == true ? (PrefixUnaryExpressionSyntax)expression2 : null;

                    if (notLeft != null || notRight != null)
                    {
                        expression1 = notLeft?.Operand ?? expression1;
                        expression2 = notRight?.Operand ?? expression2;
                        continue;
                    }
                }

                // With IgnorePrefix, the operand of a prefix operation, as IsPrefixOperation
                // judges it, replaces that side.
                if (AreEqual(options, NodesComparrisonOptions.IgnorePrefix))
                {
                    var prefLeft = expression1 != null && expression1.IsPrefixOperation() ? (expression1 as PrefixUnaryExpressionSyntax)?.Operand : null;
                    var prefRight = expression2 != null && expression2.IsPrefixOperation() ? (expression2 as PrefixUnaryExpressionSyntax)?.Operand : null;
                    if (prefLeft != null || prefRight != null)
                    {
                        expression1 = prefLeft ?? expression1;
                        expression2 = prefRight ?? expression2;
                        continue;
                    }
                }

                // IgnorePostfix works the same way for postfix operations.
                if (AreEqual(options, NodesComparrisonOptions.IgnorePostfix))
                {
                    var postLeft = expression1 != null && expression1.IsPostfixOperation() ? (expression1 as PostfixUnaryExpressionSyntax)?.Operand : null;
                    var postRight = expression2 != null && expression2.IsPostfixOperation() ? (expression2 as PostfixUnaryExpressionSyntax)?.Operand : null;
                    if (postLeft != null || postRight != null)
                    {
                        expression1 = postLeft ?? expression1;
                        expression2 = postRight ?? expression2;
                        continue;
                    }
                }

                // With IgnoreCast, a cast is dropped from either side, so (int)x and x are then
                // compared as x and x.
                if (AreEqual(options, NodesComparrisonOptions.IgnoreCast))
                {
                    var castLeft = expression1 as CastExpressionSyntax;
                    var castRight = expression2 as CastExpressionSyntax;

                    if (castLeft != null || castRight != null)
                    {
                        expression1 = castLeft?.Expression ?? expression1;
                        expression2 = castRight?.Expression ?? expression2;
                        continue;
                    }
                }

                // Constant comparison runs when IgnoreCircularShift is set, or when neither side
                // contains a << or >> binary expression. Otherwise, shifts skip the constant path
                // and are compared by structure below.
                if (AreEqual(options, NodesComparrisonOptions.IgnoreCircularShift) ||
                    (!expression1.DescendantNodesAndSelf().Any(n => n is BinaryExpressionSyntax && n.IsKindEqual(SyntaxKind.LeftShiftExpression, SyntaxKind.RightShiftExpression))
                     && !expression2.DescendantNodesAndSelf().Any(n => n is BinaryExpressionSyntax && n.IsKindEqual(SyntaxKind.LeftShiftExpression, SyntaxKind.RightShiftExpression))))
                {
                    if (AreConstantNodesEqual(model, expression1, expression2, options))
                    {
                        return true;
                    }
                }

                var binLeft = expression1 as BinaryExpressionSyntax;
                var binRight = expression2 as BinaryExpressionSyntax;

                // анализ бинарных узлов, с возможностью транспозиции
                if (binLeft != null && binRight != null)
                {
                    // Both sides are binary, so the comparison is delegated to
                    // TranspositionBinaryExpression, which can also accept swapped operands.
                    return TranspositionBinaryExpression(model, binLeft, binRight, options);
                }

                // A binary expression never equals a non-binary one at this point.
                if (binLeft != null || binRight != null)
                {
                    return false;
                }

                var conditionalLeft = expression1 as ConditionalExpressionSyntax;
                var conditionalRight = expression2 as ConditionalExpressionSyntax;

                if (conditionalLeft != null && conditionalRight != null)
                {
                    // Both sides are conditional expressions, so CompareConditionalExpressions
                    // decides.
                    return CompareConditionalExpressions(model, conditionalLeft, conditionalRight, options);
                }

                if (conditionalLeft != null || conditionalRight != null)
                {
                    return false;
                }

                // Подчищаем операции постфиксного или префиксного инкремента или декремента
                if (AreEqual(options, NodesComparrisonOptions.CompareStructPrefixOperation) &&
                    (expression1.IsPrefixOperation() || expression2.IsPrefixOperation()) &&
                    expression1.Kind() == expression2.Kind())
                {
                    // The kinds are equal here, so both sides are the same prefix operation, for
                    // example ++i and ++j, and the loop goes on with i and j.
                    expression1 = (expression1 as PrefixUnaryExpressionSyntax).Operand;
                    expression2 = (expression2 as PrefixUnaryExpressionSyntax).Operand;
                    continue;
                }

                if (AreEqual(options, NodesComparrisonOptions.CompareStructPostfixOperation) &&
                    (expression1.IsPostfixOperation() || expression2.IsPostfixOperation()) &&
                    expression1.Kind() == expression2.Kind())
                {
                    // The same holds for matching postfix operations, for example i-- and j--.
                    expression1 = (expression1 as PostfixUnaryExpressionSyntax).Operand;
                    expression2 = (expression2 as PostfixUnaryExpressionSyntax).Operand;
                    continue;
                }

                // определили, что левая часть выражения это unary выражение
                var unaryLeft = expression1 as PrefixUnaryExpressionSyntax;
                // определили, что правая часть выражения это unary выражение
                var unaryRight = expression2 as PrefixUnaryExpressionSyntax;

                // Prefix unaries that are not prefix operations, such as -a or ~a, are equal when
                // their operator tokens match and their operands compare equal recursively.
                if (unaryLeft != null && unaryRight != null
                   && !unaryLeft.IsPrefixOperation() && !unaryRight.IsPrefixOperation())
                {
                    return SyntaxTokenExtensions.IsOperatorEqual(unaryLeft.OperatorToken, unaryRight.OperatorToken)
                    && CompareExpressions(model, unaryLeft.Operand, unaryRight.Operand, options);
                }

                // Both sides are prefix unaries but at least one is a prefix operation that was
                // not peeled above, so they differ.
                if (unaryLeft != null && unaryRight != null)
                {
                    return false;
                }

                // With CompareStructCast, two casts are equal when their target type symbols match
                // and their inner expressions compare equal. If only one side is a cast, the
                // comparison falls through.
                if (AreEqual(options, NodesComparrisonOptions.CompareStructCast))
                {
                    var castLeft = expression1 as CastExpressionSyntax;
                    var castRight = expression2 as CastExpressionSyntax;

                    if (castLeft != null && castRight != null)
                    {
                        return model.GetTypeSymbol(castLeft.Type).EqualsSymbol(model.GetTypeSymbol(castRight.Type), false)
                        && CompareExpressions(model, castLeft.Expression, castRight.Expression, options);
                    }
                }

                // Any remaining shape is compared as variable identity, without comparison caches.
                return AreNodesTheSameVariable_Internal(model, expression1, expression2, options, null, null);
            }
        }
        #endregion CompareExpressions

        #region AreNodesTheSameVariable

        /// <summary>
        /// Проверка на то, что оба значения одно и то же по <paramref name="options"/>
        /// </summary>
        /// <param name="model">Модель</param>
        /// <param name="val1">Первое значение</param>
        /// <param name="val2">Второе значение</param>
        /// <param name="options">Опции сравнения</param>
        /// <param name="val1Annotations">Кэш равных значений из первой ветви</param>
        /// <param name="val2Annotations">Кэш равных значений из второй ветви</param>
        /// <param name="appendResultToCache">Добавлять ли результат сравнения в кэши</param>
        /// <returns>Одно и тоже или нет</returns>
        public static bool AreNodesTheSameVariable(this SemanticModelAdapter model,
                                                   SyntaxNode val1,
                                                   SyntaxNode val2,
                                                   NodesComparrisonOptions options = DefaultNodesEqualsOptions,
                                                   Dictionary<SyntaxNode, NodeComparisonAnnotation> val1Annotations = null,
                                                   Dictionary<SyntaxNode, NodeComparisonAnnotation> val2Annotations = null,
                                                   bool appendResultToCache = true)
        {
            // The result written to the out parameter is discarded. The caches and the
            // appendResultToCache flag are passed on unchanged, so a caller can share one pair of
            // caches across many comparisons.
            return AreNodesTheSameVariable(model, val1, val2, out _, options, val1Annotations, val2Annotations, appendResultToCache);
        }
        #endregion AreNodesTheSameVariable
    }
}
