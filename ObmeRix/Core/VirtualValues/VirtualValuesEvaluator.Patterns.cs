/*
 * Computes virtual values for interpolated strings, `is` patterns, pattern designations,
 * identifiers and member accesses while the walker traverses the syntax tree. Most visitors visit
 * their children first and then read the children's entries from Results. They then store a list
 * of IVirtualVariable under the current node, so a parent only sees what its descendants have
 * already recorded. Negation of an `is` expression is written to NegatedExpressions by the `not`
 * pattern before its subtree is visited, and the constant and declaration pattern handlers below
 * consult IsNegated. Member access also carries ThrowVariables from the receiver to the access.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator : Microsoft.CodeAnalysis.CSharp.CSharpSyntaxWalker
    {
        /// <summary>
        /// Children are visited first so every interpolation expression already has its variables.
        /// The string is built by concatenating one value per content piece. The node gets two
        /// variables: a string value and a reference value that carries any taint and
        /// sensitive-data origin found among the operands.
        /// </summary>
        public override void VisitInterpolatedStringExpression(InterpolatedStringExpressionSyntax node)
        {
            base.VisitInterpolatedStringExpression(node);

            // Only the first non-null taint among reference operands is kept; later operands
            // cannot replace it.
            TaintAnnotation interpolatedStringTaint = null;
            SyntaxNode originatingSensitiveNode = null;
            // Each candidate sensitive node is paired with a priority flag. Exception objects and
            // most exception members are prioritized, and `Message` on an exception is not.
            var sensitiveNodes = new List<(SyntaxNode node, bool prioritized)>();

            // Stays null until the first piece contributes a value, which lets the first piece be
            // cloned instead of concatenated.
            StringVirtualValue stringValue = null;
            foreach (var content in node.Contents)
            {
                StringVirtualValue stringValueLocal = null;
                if (content is InterpolatedStringTextSyntax interpolatedStringText)
                {
                    // Escape sequences are resolved and escaped braces in literal text are
                    // collapsed, so "\n" in source contributes a newline and "{{" a single "{".
                    var stringBuilder = new StringBuilder(interpolatedStringText.TextToken.ValueText)
                        .Replace("{{", "{")
                        .Replace("}}", "}");
                    stringValueLocal = new StringVirtualValue();
                    stringValueLocal.AppendConstant(stringBuilder.ToString());
                }
                else if (content is InterpolationSyntax interpolation && interpolation.AlignmentClause == null &&
                         interpolation.FormatClause == null)
                {
                    // Only interpolations without an alignment or format clause are evaluated.
                    // Something like `{x,5}` or `{x:F2}` leaves stringValueLocal null, and that
                    // makes the whole string unknown.
                    var variables = GetVirtualVariables(interpolation.Expression, true, false, true);
                    // A single expression can yield several variables, for example a string and a
                    // reference variable. Each one can overwrite stringValueLocal, so the last one
                    // that produces a value decides the piece.
                    foreach (var virtualVariable in variables)
                    {
                        string stringToAppend = null;

                        switch (virtualVariable)
                        {
                            case StringVariable stringVariable:
                                stringValueLocal = stringVariable.Value;
                                break;

                            case IntegerVariable integerVariable:
                            {
                                var integerValue = integerVariable.Value;
                                // Text is produced only when the integer range has collapsed to
                                // one value. A range [5,5] appends "5", and a range [1,3]
                                // contributes nothing.
                                if (integerValue.IsSingleValue)
                                    stringToAppend = integerValue.GetMaxBound().ToString();

                                break;
                            }

                            case BooleanVariable _:
                            {
                                // The boolean is computed by a separate evaluator that works on a
                                // clone of the first container. Text is appended only when that
                                // evaluation yields a definite value.
                                var container = Containers.First().Clone(false);
                                var booleanVirtualValuesEvaluator =
                                    new BooleanVirtualValuesEvaluator(Model, interpolation.Expression, container, false, false, _cancellationToken);
                                var result = booleanVirtualValuesEvaluator.Evaluate();
                                if (result.HasValue)
                                    stringToAppend = result.Value.ToString();

                                break;
                            }

                            case ReferenceVariable referenceVariable:
                            {
                                if (interpolatedStringTaint == null)
                                {
                                    interpolatedStringTaint = referenceVariable.Value?.GetTaintAnnotation();
                                }

                                // Exception-typed operands become prioritized sensitive nodes, and
                                // their own sensitive annotations are not examined.
                                var symbol = Model.GetTypeSymbol(referenceVariable.Node);
                                if (symbol != null && symbol.IsSubclassOf(Model, typeof(Exception)))
                                {
                                    sensitiveNodes.Add((referenceVariable.Node, true));
                                }
                                else
                                {
                                    VariableAnnotation<OriginType> sensitiveAnnotation =
                                        referenceVariable.Value?.FindAnnotation(OriginType.SensitiveData);

                                    if (sensitiveAnnotation != null)
                                    {
                                        var node1 = sensitiveAnnotation.Site;
                                        var priority = true;
                                        
                                        // Если выражение - не экзепшон, то мы можем понять приоритетный это узел или нет.
                                        // Так, если это доступ к члену выражения исключения — это не является приоритетной информацией.
                                        if (node1.SkipParenthesize() is MemberAccessExpressionSyntax memberAccess)
                                        {
                                            var memberAccessExpressionType = Model.GetTypeSymbol(memberAccess.Expression);
                                            if (memberAccessExpressionType != null && 
                                                memberAccessExpressionType.IsSubclassOf(Model, typeof(Exception))) {
                                                // For example, `ex.Message` is recorded with
                                                // priority false, while `ex.StackTrace` stays
                                                // prioritized.
                                                priority = memberAccess.Name.Identifier.ValueText != "Message";
                                            }
                                        }

                                        sensitiveNodes.Add((node1, priority));
                                    }
                                }
                                // An operand known to be null contributes an empty string, as a
                                // null interpolation does in C#.
                                if (referenceVariable.Value.IsNull == true)
                                    stringToAppend = String.Empty;

                                break;
                            }
                        }

                        // Constant text from an integer, boolean or null operand replaces any
                        // value assigned earlier in this pass.
                        if (stringToAppend != null)
                        {
                            stringValueLocal = new StringVirtualValue();
                            stringValueLocal.AppendConstant(stringToAppend);
                        }
                    }
                }

                // One unknown piece makes the whole result unknown, and the remaining contents are
                // not examined.
                if (stringValueLocal == null)
                {
                    stringValue = new StringVirtualValue(VirtualState.Unknown, StringVirtualValueCase.Unknown, node);
                    break;
                }
                else
                {
                    // The first piece is cloned so that concatenating later pieces does not change
                    // the operand's own stored value.
                    stringValue = stringValue == null ? stringValueLocal.Clone(false) : stringValue + stringValueLocal;
                }
            }

            // Reached only when there are no contents, as with `$""`. The value is then marked Set
            // but with an unknown case.
            if (stringValue == null)
                stringValue = new StringVirtualValue(VirtualState.Set, StringVirtualValueCase.Unknown, node);
            // A reference value is being created non-nullable because don't want to madify virtual values generated above.
            var referenceValue = new ReferenceVirtualValue(false, node);
            if (interpolatedStringTaint != null)
                referenceValue.AppendTaintAnnotation(interpolatedStringTaint.OriginatingNode, interpolatedStringTaint.SanitizationType);
            
            if (sensitiveNodes.Count > 0 && originatingSensitiveNode == null)
            {
                // A prioritized node wins over earlier non-prioritized ones. For `$"{e.Message}
                // {e}"` the exception `e` becomes the origin, not `e.Message`.
                originatingSensitiveNode = sensitiveNodes.FirstOrDefault(priorityPair => priorityPair.prioritized).node ?? sensitiveNodes[0].node;
                referenceValue.AppendOrigin(originatingSensitiveNode, OriginType.SensitiveData);
            }

            // The string variable comes first and the reference variable second.
            var virtualVariables = new List<IVirtualVariable>(2)
            {
                new StringVariable(node, null, stringValue),
            };
            virtualVariables.Add(new ReferenceVariable(node, null, referenceValue));
            
            // An entry already stored for this node is kept and not replaced.
            if (!Results.ContainsKey(node))
                Results.Add(node, virtualVariables);
        }

        /// <summary>
        /// Combines the pattern's recorded variables with the is-expression. For a declaration
        /// pattern, the first reference value receives an IsType constraint, or NotType when the
        /// expression is negated, for the designated type.
        /// </summary>
        public override void VisitIsPatternExpression(IsPatternExpressionSyntax node)
        {
            base.VisitIsPatternExpression(node);

            // The pattern's list is copied, so additions made for the is-expression do not alter
            // the pattern's entry.
            var patternVariableList = Results.ContainsKey(node.Pattern) ? Results[node.Pattern].ToList() : new List<IVirtualVariable>();

            ReferenceVirtualValue referenceValue = (patternVariableList.FirstOrDefault() as ReferenceVariable)?.Value;
            if (node.Pattern is DeclarationPatternSyntax declarationPattern && referenceValue != null)
                referenceValue.AppendTypeAnd(Model, declarationPattern.Designation, IsNegated(node) ? ObjectTypeInfo.NotType : ObjectTypeInfo.IsType);

            ProcessVariablesConnectedWithAs(patternVariableList, node);

            Results.Add(node, patternVariableList);
        }

        /// <summary>
        /// Runs only for a pattern directly under an is-expression that is not negated. It copies
        /// the tested expression's variables to the pattern. A type pattern such as `o is string s`
        /// cannot match null, so reference values are cloned and their constants excluded, while
        /// `var` matches anything and keeps the values as they are. Variables of the same kind as
        /// the designation are then appended with the tested values copied in.
        /// </summary>
        private void ProcessVariableDeclarationPattern(PatternSyntax node, VariableDesignationSyntax designationNode, bool isVarKeyword)
        {
            if (node.Parent is IsPatternExpressionSyntax isPatternExpression && !IsNegated(isPatternExpression))
            {
                List<IVirtualVariable> resultVariableList = null;
                List<IVirtualVariable> patternExpressionValue = Results.ContainsKey(isPatternExpression.Expression) ? Results[isPatternExpression.Expression].ToList() : null;

                if (patternExpressionValue != null)
                {
                    if (!isVarKeyword)
                    {
                        resultVariableList = new List<IVirtualVariable>();
						
                        foreach (var variable in patternExpressionValue)
                        {
                            if (variable is ReferenceVariable referenceVariable)
                            {
                                // Сonstructing a new variable to exclude all contracaly originated NULL-values for the variables
                                // with pattern type verification.
                                referenceVariable = new ReferenceVariable(referenceVariable.Node, referenceVariable.Owner, 
                                    value: referenceVariable.Value.Clone(false));
                                // This works on the clone, so the tested expression's own entry
                                // keeps its possible null.
                                referenceVariable.Value.ExcludeConstant();
                                
                                resultVariableList.Add(referenceVariable);
                            }
                            else resultVariableList.Add(variable);
                        }
                    }
                    else
                    {
                        resultVariableList = patternExpressionValue.ToList();
                    }

                    // Copying result values to a variable declared in the pattern.
                    var designationValues = Results.ContainsKey(designationNode) ? Results[designationNode] : null;
                    if (designationValues != null)
                    {
                        // The count is taken before the loop because the list grows inside it.
                        // Re-reading Count would make the loop revisit the copies it just
                        // appended.
                        var patternVariablesCount = resultVariableList.Count;
                        for (int i = 0; i < patternVariablesCount; ++i)
                        {
                            foreach (var variable in designationValues)
                            {
                                var patternVariable = resultVariableList[i];
                                // Variables are paired only by exact runtime type, for example a
                                // ReferenceVariable with a ReferenceVariable.
                                if (variable.GetType() == patternVariable.GetType())
                                {
                                    var newVariable = variable.Clone();
                                    
                                    // Copying all values from the variable to the new variable of the same type.
                                    newVariable.GetValue().CopyFrom(patternVariable.GetValue());
                                    resultVariableList.Add(newVariable);
                                }
                            }
                        }
                    }
                }

                // If the tested expression has no entry, the pattern gets no entry either.
                if (resultVariableList != null)
                    Results.Add(node, resultVariableList);
            }
        }

        public override void VisitVarPattern(VarPatternSyntax node)
        {
            base.VisitVarPattern(node);

            ProcessVariableDeclarationPattern(node, node.Designation, isVarKeyword: true);
        }

        public override void VisitDeclarationPattern(DeclarationPatternSyntax node)
        {
            base.VisitDeclarationPattern(node);
            
            // A declaration pattern whose type is written as `var` is handled like a var pattern.
            ProcessVariableDeclarationPattern(node, node.Designation, node.Type.IsVar);
        }

        public override void VisitUnaryPattern(UnaryPatternSyntax node)
        {
            // The negation flag is set before the children are visited, so the constant or
            // declaration patterns beneath already see it.
            var isNot = node.IsKind(SyntaxKind.NotPattern);
            if (isNot && node.Parent is IsPatternExpressionSyntax isPattern)
            {
                // Absent becomes true, true becomes false and false becomes true. A `not` that
                // directly follows `is` therefore flips the recorded negation of that expression.
                NegatedExpressions[isPattern] = !NegatedExpressions.TryGetValue(isPattern, out var negated) || !negated;
            }
            
            base.VisitUnaryPattern(node);

            // pattern matching is only supported in a not pattern; otherwise nothing is to be transferred
            if (isNot && Results.TryGetValue(node.Pattern, out var variableList))
                Results.Add(node, variableList);
        }

        /// <summary>
        /// Narrows the tested expression by a constant, whether it sits directly under `is` or one
        /// level below, for example under `not`. For `s is null` each matching variable of `s` is
        /// cloned and receives the constant null. For `s is not null` the null is excluded instead.
        /// Both cases attach the current contract expression.
        /// </summary>
        public override void VisitConstantPattern(ConstantPatternSyntax node)
        {
            base.VisitConstantPattern(node);

            var caseOrIsNode = node.Parent;
            // The first option covers `x is c`, and the second covers a constant nested one level
            // deeper, such as inside `x is not c`.
            var isPatternExpression = caseOrIsNode as IsPatternExpressionSyntax ?? caseOrIsNode.Parent as IsPatternExpressionSyntax;

            var expressionValue = Results.ContainsKey(node.Expression) ? Results[node.Expression].ToList() : null;
            if (isPatternExpression != null && expressionValue != null)
            {
                var resultVariableList = new List<IVirtualVariable>();

                if (Results.TryGetValue(isPatternExpression.Expression, out var value))
                {
                    var isNegated = IsNegated(isPatternExpression);
                    foreach (var val in expressionValue)
                        foreach (var val2 in value)
                        {
                            // For `a?.B is null` a null result may come from `a` or from `B`, so
                            // `a` is not forced to null there. The clone is still added, but
                            // without the constant or contract.
                            var blockConstantValue = false;
                            if (val2 is ReferenceVariable val2Reference && val is ReferenceVariable valReference)
                                blockConstantValue = !isNegated && CheckConditionalAccessMergeException(val2Reference, valReference);

                            if (val2.GetType() == val.GetType())
                            {
                                var newVariable = val2.Clone();

                                if (!blockConstantValue)
                                {
                                    if (isNegated)
                                        newVariable.GetValue().ExcludeConstant(val.GetValue());
                                    else
                                        newVariable.GetValue().CopyFrom(val.GetValue());

                                    newVariable.GetValue().SetContract(GetContractExpression(), ContractType.Expression);
                                }

                                resultVariableList.Add(newVariable);
                            }
                        }
                }

                Results.Add(node, resultVariableList);
            }
        }

        // https://github.com/dotnet/roslyn/issues/43382
        private bool CheckConditionalAccessMergeException(ReferenceVariable curReferenceVar,
            ReferenceVariable variableToMerge)
        {
            // Only null constants can be blocked.
            if (variableToMerge.Value.IsNull != true)
                return false;

            var root = curReferenceVar.Node;
            var parent = root.Parent;
            // Climbs through simple member accesses, so for `x.y?.Z` the check starts from `x.y`
            // as a whole.
            while (parent.IsKind(SyntaxKind.SimpleMemberAccessExpression))
            {
                root = parent;
                parent = parent.Parent;
            }

            return parent is ConditionalAccessExpressionSyntax parentCond &&
                   root == parentCond.Expression && Model.GetTypeSymbol(parentCond.WhenNotNull).IsReferenceTypeOrNullable();
        }

        public override void VisitSingleVariableDesignation(SingleVariableDesignationSyntax node)
        {
            base.VisitSingleVariableDesignation(node);

            // Fresh variables are created for the designated variable's type. The declaration
            // pattern handlers later clone these and fill them with values.
            var variableList = VirtualValuesUtils.CreateVariablesForNode(node, Model);

            Results.Add(node, variableList);
        }

        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            // A constant handled by GetConstant ends processing here, and no other entry is made.
            if (GetConstant(node))
                return;

            var symbol = Model.GetSymbol(node);
            // A property with source declarations is analyzed through its implementation before
            // the identifier's variables are read.
            if (symbol != null && symbol.Kind == SymbolKind.Property && symbol.DeclaringSyntaxReferences.Any())
            {
                ProcessInterproceduralNode(node, node, null);
            }

            CheckStopNode(node, true);

            // Any entry stored earlier, for example by the interprocedural step, is kept.
            if (!Results.ContainsKey(node))
                Results.Add(node, GetVirtualVariables(node, true, true, false));
        }

        /// <summary>
        /// `String.Empty` and `string.Empty` become a known empty string and a reference value
        /// holding the integer constant 0. Nullable `.Value` and `.HasValue` take their variables
        /// from the receiver. Other member accesses are computed from the receiver with
        /// interprocedural, member-value, taint and sensitive-data handling. The method never calls
        /// the base visitor, so the Name part is not visited as an identifier.
        /// </summary>
        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            // Есть константа - её не может быть в таких случаях, как `s.Length`, поэтому
            // в память её не надо добавлять.
            if (GetConstant(node))
                return;
            
            // The match is purely on syntax text, so an identifier named `String` that refers to
            // another type takes this path too.
            if (node.Expression is IdentifierNameSyntax {Identifier: {Text: "String"}}
                && node.Name.Identifier.Text == "Empty")
            {
                StringVirtualValue stringValue = new StringVirtualValue();
                stringValue.AppendConstant(String.Empty);
                IntegerVirtualValue intValue = new IntegerVirtualValue(SpecialType.System_Int32);
                intValue.AppendConstant(0);
                ReferenceVirtualValue refValue = new ReferenceVirtualValue(false, GetContractExpression(), intValue);
            
                Results.Add(node, new List<IVirtualVariable> {
                    new StringVariable(node, null, stringValue, true),
                    new ReferenceVariable(node, null, refValue, true),
                });    
                return;
            }

            if (node.Expression is PredefinedTypeSyntax {Keyword: {Text: "string"}}
                && node.Name.Identifier.Text == "Empty")
            {
                StringVirtualValue stringValue = new StringVirtualValue();
                stringValue.AppendConstant(String.Empty);
                IntegerVirtualValue intValue = new IntegerVirtualValue(SpecialType.System_Int32);
                intValue.AppendConstant(0);
                ReferenceVirtualValue refValue = new ReferenceVirtualValue(false, GetContractExpression(), intValue);
            
                Results.Add(node, new List<IVirtualVariable> {
                    new StringVariable(node, null, stringValue, true),
                    new ReferenceVariable(node, null, refValue, true),
                });    
                return;
            }

            var isValueMemberAccess =
                TypeUtils.IsNullableMember(Model, node, "Value");
            var isHasValueMemberAccess =
                TypeUtils.IsNullableMember(Model, node, "HasValue");

            // `.Value` keeps the receiver's non-reference variables, which are the values of the
            // underlying type. `.HasValue` replaces each reference variable with a new reference
            // value built from IsNegated and the current contract expression.
            if (isValueMemberAccess || isHasValueMemberAccess)
            {
                node.Expression.Accept(this);
                List<IVirtualVariable> resultList = new List<IVirtualVariable>();
                if (Results.ContainsKey(node.Expression))
                {
                    foreach (var vv in Results[node.Expression])
                    {
                        ReferenceVariable referenceVariable = vv as ReferenceVariable;
                        if (isValueMemberAccess && referenceVariable == null)
                            resultList.Add(vv);
                        if (isHasValueMemberAccess && referenceVariable != null)
                            resultList.Add(new ReferenceVariable(referenceVariable.Node, referenceVariable.Owner,
                                new ReferenceVirtualValue(IsNegated(node), GetContractExpression()), referenceVariable.IsConstant));
                    }
                }

                // A dummy variable ensures the node always gets an entry even when the receiver
                // had nothing usable.
                if (resultList.Count == 0)
                    resultList.Add(new DummyVariable(node, null, new DummyVirtualValue()));

                Results.Add(node, resultList);
                return;
            }

            // The receiver is visited explicitly because no base call visits it for this node.
            node.Expression.Accept(this);

            var memberSymbol = Model.GetSymbol(node.Name);
            if (memberSymbol != null && memberSymbol.Kind == SymbolKind.Property && memberSymbol.DeclaringSyntaxReferences.Any())
            {
                ProcessInterproceduralNode(node, node, null);
            }

            var variableList = GetVirtualVariables(node, out var constantExists, true, true, false);
            // A member value is looked up only when exactly one receiver variable holds a
            // MemberContainingValue. If two do, the choice is ambiguous and memberValue is reset
            // to null.
            if (!constantExists && TypeUtils.GetTypeSymbol(Model.GetSymbol(node.Expression)).IsReferenceTypeOrNullable())
            {
                MemberContainingValue memberValue = null;
                bool found = false;
                foreach (var origin in GetVirtualVariables(node.Expression, true, true, false))
                {
                    if (origin.GetValue() is MemberContainingValue val)
                    {
                        if (found)
                        {
                            memberValue = null;
                            break;
                        }
                        else
                        {
                            found = true;
                            memberValue = val;
                        }
                    }
                }
                if (memberValue != null)
                {
                    var memberValueList = memberValue.GetMemberValue(node, Model);
                    if (memberValueList != null)
                    {
                        List<IVirtualVariable> virtImplList = new List<IVirtualVariable>();
                        foreach (var val in memberValueList)
                        {
                            virtImplList.Add(VirtualValuesFactory.CreateVirtualVariable<IVirtualVariable, IVirtualValue>(val, node, node.Expression));
                        }
                        // Values stored here win over variableList, because the later Add only
                        // runs when the node has no entry.
                        if (!Results.ContainsKey(node))
                            Results.Add(node, virtImplList);
                    }
                }
            }

            // These steps work on variableList even when member values were stored for the node
            // above.
            CheckWeakReference(node, variableList);
            TransferTaintAnnotationIfNecessary(node, variableList);
            HandleSensitiveDataAnnotationOnMemberAccess(node, variableList);
            CheckStopNode(node, true);

            if (!Results.ContainsKey(node))
                Results.Add(node, variableList);

            // Throw variables of the receiver also apply to the member access. An existing list
            // for the node is extended rather than replaced.
            if (ThrowVariables.ContainsKey(node.Expression))
            {
                ThrowVariables.AddOrUpdate(node, ThrowVariables[node.Expression],
                    (oldVal, newVal) =>
                    {
                        oldVal.AddRange(newVal);
                    });
            }
        }
    }
}
