/*
 * Walks one declaration and records which variables it reads and where their values may change.
 * Collect resets all state and walks the declaration given to it. Name visits fill
 * Result.Dependencies with access chains for fields (except enum members), locals, parameters and
 * properties. Assignments, declarators, arguments, member accesses, conditional accesses and
 * increments append tagged change positions through AddChangePositionOfDependence. Calls, object
 * creations and source property accesses are mapped to their declaring syntax in
 * DeclarationsOfRecursionNodes. Library calls are grouped by containing type and, after the walk,
 * turned into CallingLibraryAPI changes for matching dependencies.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Core.Utils
{
    /// <summary>
    /// Класс для сборки информации о возможной зависимости нод синтаксического дерева между собой.
    /// </summary>
    class DeclarationInfoCollector : CSharpSyntaxWalker
    {
        /// <summary>
        /// Node passed to the latest Collect. The lambda and local function overrides compare
        /// against it, so only the root itself of those kinds is walked.
        /// </summary>
        private SyntaxNode _rootDeclaration;
        private SemanticModelAdapter _model;
        /// <summary>
        /// Replaced by a new instance on each Collect, so an instance read after an earlier run is
        /// not changed by later runs.
        /// </summary>
        public DeclarationInfo Result;
        // Словарь для ноды - для её объявления и всех мест её вызова.
        public Dictionary<SyntaxNode, List<ExpressionSyntax>> 
            DeclarationsOfRecursionNodes;

        // Словарь для используемых типов, методов которых не объявлены внутри отслеживаемого синтаксического дерева.
        private Dictionary<INamedTypeSymbol, List<ExpressionSyntax>> _notDeclaredAPICallings =
            new Dictionary<INamedTypeSymbol, List<ExpressionSyntax>>();

        /// <summary>
        /// Неймспейс, который будем рассматривать как внешние библиотеки, влияющие на многопоточность.
        /// </summary>
        const string _threadingNamespace = "System.Threading";

        /// <summary>
        /// SyntaxWalkerDepth.Node visits nodes only, not tokens or trivia, which is enough because
        /// every override works on nodes.
        /// </summary>
        public DeclarationInfoCollector(SemanticModelAdapter model)
            : base(SyntaxWalkerDepth.Node)
        {
            this._model = model;
        }

        /// <summary>
        /// Must run before Result or DeclarationsOfRecursionNodes are read. All state is reset at
        /// the start, so one collector can be reused for several declarations in turn.
        /// </summary>
        public void Collect(SyntaxNode declaration)
        {
            _rootDeclaration = declaration;
            Result = new DeclarationInfo();
            DeclarationsOfRecursionNodes = new Dictionary<SyntaxNode, List<ExpressionSyntax>>();
            _notDeclaredAPICallings.Clear();
            Visit(declaration);

            // Post-pass that runs only when the walk met library members. Each dependency whose
            // containing type matches a recorded library type through IsEqualOrBaseType gets one
            // CallingLibraryAPI change per recorded call on that type. The call node serves as
            // both position and chain. For example, two recorded calls on a matching type give
            // every such dependency two entries.
            if (_notDeclaredAPICallings.Any())
            {
                foreach (var symbol in Result.Dependencies.Keys)
                {
                    // Symbols without a containing type cannot be matched against a type key, so
                    // they are skipped.
                    if (symbol.ContainingType == null)
                        continue;

                    // Если попадается вызов API к неопределённой внутри исследуемого класса.
                    foreach (var declCallPair in _notDeclaredAPICallings)
                    {
                        if (symbol.ContainingType.IsEqualOrBaseType(declCallPair.Key))
                        {
                            foreach (var call in declCallPair.Value)
                            {
                                AddChangePositionOfDependence(symbol, call, call, ValueChangeFlags.CallingLibraryAPI);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nested local functions are not descended into, so their names, calls and assignments add
        /// nothing to this result. Only a local function that is the root is walked.
        /// </summary>
        public override void VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
        {
            if (_rootDeclaration == node)
                base.VisitLocalFunctionStatement(node);
        }

        /// <summary>
        /// Same rule as for local functions: a nested parenthesized lambda is skipped unless it is
        /// the root.
        /// </summary>
        public override void VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
        {
            if (_rootDeclaration == node)
                base.VisitParenthesizedLambdaExpression(node);
        }

        /// <summary>
        /// Same rule for single-parameter lambdas such as x =&gt; x + 1.
        /// </summary>
        public override void VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
        {
            if (_rootDeclaration == node)
                base.VisitSimpleLambdaExpression(node);
        }
        
        /// <summary>
        /// Base is not called, so the type argument list of a generic name is not walked here. Only
        /// the name itself is handled.
        /// </summary>
        public override void VisitGenericName(GenericNameSyntax node)
        {
            VisitSimpleNameSyntax(node);
        }
        
        /// <summary>
        /// Identifier names and generic names share one handler, so both kinds of reference are
        /// recorded the same way.
        /// </summary>
        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            VisitSimpleNameSyntax(node);
        }
        
        /// <summary>
        /// Turns a resolved name into a dependency entry. Names that do not resolve and discards
        /// named "_" are ignored. Enum members are fields but are excluded as constants. Each
        /// distinct access chain is stored once per symbol, and the list is created on first sight.
        /// Properties are also tracked for the post-pass or mapped to their accessor.
        /// </summary>
        private void VisitSimpleNameSyntax(SimpleNameSyntax node)
        {
            if (!_model.TryGetSymbol(node, out ISymbol symbol))
                return;

            var token = node.Identifier;
            if (token.Text == "_")
                return;

            if ((symbol.Kind == SymbolKind.Field && symbol.ContainingType?.TypeKind != TypeKind.Enum) ||
                symbol.Kind == SymbolKind.Local ||
                symbol.Kind == SymbolKind.Parameter ||
                symbol.Kind == SymbolKind.Property)
            {
                if (!Result.Dependencies.ContainsKey(symbol))
                    Result.Dependencies.Add(symbol, new List<SyntaxNodeUtils.AccessChain>());

                var identifierAccessChain = SyntaxNodeUtils.AccessChain.Parse(node, _model);

                if (!Result.Dependencies[symbol].Contains(identifierAccessChain))
                    Result.Dependencies[symbol].Add(identifierAccessChain);
                                
                if (symbol.Kind == SymbolKind.Property)
                {
                    // Если свойство было объявлено не в исходном коде, значит, оно объявлено в библиотеке. Добавляем соответствующие пометки.
                    if (!symbol.Locations.Any(l => l.IsInSource))
                    {
                        if (symbol.ContainingType != null)
                        {
                            if (!_notDeclaredAPICallings.ContainsKey(symbol.ContainingType))
                                _notDeclaredAPICallings.Add(symbol.ContainingType, new List<ExpressionSyntax>());

                            _notDeclaredAPICallings[symbol.ContainingType].Add(node);
                        }
                    }
                    else
                    {
                        // Определяем, не в lhs ли данного выражения находимся.
                        bool isLhsAssign = node.Ancestors(true).FirstOrDefault(n => n is AssignmentExpressionSyntax)
                            is AssignmentExpressionSyntax assign && (assign.Left == node || assign.Left == node.Parent);

                        // Only the first declaring reference is used, so for a partial property
                        // only one declaration is considered.
                        var decl = symbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();

                        if (decl != null)
                        {
                            // Если нашли lhs, ищем set-аксессор, иначе - get-аксессор.
                            if (isLhsAssign)
                                decl = decl.DescendantNodes().FirstOrDefault(n => n.IsKind(SyntaxKind.SetAccessorDeclaration)) ?? decl;
                            else
                                decl = decl.DescendantNodes().FirstOrDefault(n => n.IsKind(SyntaxKind.GetAccessorDeclaration)) ?? decl;


                            AddRecursionNode(node, decl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles `obj?.Member` forms after the children are walked, so inner names and calls are
        /// recorded first. expr is the object being null-checked, with parentheses, casts and `as`
        /// stripped; `this?.` is ignored. Results go to the object's symbol, not the member's.
        /// </summary>
        public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
        {
            base.VisitConditionalAccessExpression(node);

            var expr = node.Expression.SkipParenthesizeCastAndAs();

            if (expr is ThisExpressionSyntax)
                return;

            // Находим самый левый член в WhenNotNull, в котором производится разыменование.
            var left = GetMostLeftExpression(node.WhenNotNull);

            if (!_model.TryGetSymbol(left, out ISymbol symbol) ||
                !_model.TryGetSymbol(expr, out ISymbol objectSymbol))
            {
                return;
            }

            // If the checked expression resolves to a method, there is no object symbol to mark,
            // so the access is ignored.
            if (objectSymbol.Kind == SymbolKind.Method)
                return;

            // Enumerable and Type members are excluded, so LINQ operators and reflection queries
            // are not counted as changes of the object.
            if (symbol.ContainingType?.FullName() == "System.Linq.Enumerable"
                || symbol.ContainingType?.FullName() == "System.Type")
            {
                return;
            }

            // Если вызывается виртуальный/абстрактный метод, интерфейсный или библиотечный метод -
            // считаем, что это обращение может изменить состояние.
            bool isNonObviousInvocation =
                symbol.IsAbstract || symbol.IsVirtual || symbol.ContainingType?.TypeKind == TypeKind.Interface || symbol.MetadataToken != 0;

            if (symbol is IPropertySymbol property)
            {
                // IsFieldLikeProperty returns a nullable bool, and both false and null take this
                // branch. Only a true result falls through to the invocation check below.
                var isReadOnlyProperty = SyntaxNodeUtils.IsFieldLikeProperty(left, _model);
                if (isReadOnlyProperty != true)
                {
                    if (isNonObviousInvocation)
                    {
                        var propAnotation = _model.GetPropertyAnnotation(property);

                        // An annotation whose getter is flagged gives NonImmutableDereferenced. No
                        // annotation gives UnknownDereferenced. An annotation without the flag
                        // records nothing. Each of the three cases returns afterwards.
                        if (propAnotation?.IsGetterNonImmutableState == true)
                            AddChangePositionOfDependence(objectSymbol, left, expr, ValueChangeFlags.NonImmutableDereferenced);
                        else if (propAnotation == null)
                            AddChangePositionOfDependence(objectSymbol, left, expr, ValueChangeFlags.UnknownDereferenced);
                    }
                    
                    return;
                }
            }

            if (left.Parent is InvocationExpressionSyntax invoc && invoc.Expression.GetExpression() is null)
            {
                // IsImmutableStateMethod returns a nullable bool. Only false gives
                // NonImmutableDereferenced. A true or null result is recorded as
                // UnknownDereferenced only for non-obvious members.
                var isImmutableState = SyntaxNodeUtils.IsImmutableStateMethod(_model, invoc);
                if (isImmutableState == false)
                {
                    AddChangePositionOfDependence(objectSymbol, invoc, expr, ValueChangeFlags.NonImmutableDereferenced);
                    return;
                }
                else if (isNonObviousInvocation)
                {
                    AddChangePositionOfDependence(objectSymbol, invoc, expr, ValueChangeFlags.UnknownDereferenced);
                }
            }
        }
        /// <summary>
        /// Descends through invocations, member accesses, member bindings and nested conditional
        /// accesses, stripping parentheses, casts and `as` at each step. It returns the first other
        /// expression it reaches. For a binding such as `.Items`, the result is the name `Items`.
        /// </summary>
        private ExpressionSyntax GetMostLeftExpression(ExpressionSyntax expression)
        {
            expression = expression.SkipParenthesizeCastAndAs();

            if (expression is InvocationExpressionSyntax invoc)
            {
                return GetMostLeftExpression(invoc.Expression);
            }
            else if (expression is MemberAccessExpressionSyntax memb)
            {
                return GetMostLeftExpression(memb.Expression);
            }
            else if (expression is MemberBindingExpressionSyntax bind)
            {
                return GetMostLeftExpression(bind.Name);
            }
            else if (expression is ConditionalAccessExpressionSyntax cond)
            {
                return GetMostLeftExpression(cond.Expression);
            }

            return expression;
        }
        
        /// <summary>
        /// Declarations of locals, or of fields when a field declaration is the root, register the
        /// declared symbol as a dependency even without a use. Each declarator, with or without an
        /// initializer, is one ObviousChange at the declarator.
        /// </summary>
        public override void VisitVariableDeclarator(VariableDeclaratorSyntax node)
        {
            base.VisitVariableDeclarator(node);
            if (!_model.TryGetSymbol(node, out ISymbol symbol))
                return;

            if (!Result.Dependencies.ContainsKey(symbol))
                Result.Dependencies.Add(symbol, new List<SyntaxNodeUtils.AccessChain>());

            AddChangePositionOfDependence(symbol, node, null, ValueChangeFlags.ObviousChange);
        }
        
        /// <summary>
        /// Children are walked first. Then `a[i] = v` records ChangeCollectionItem on `a`, and the
        /// resolved left side gets an ObviousChange at the whole assignment. Compound assignments
        /// take the same path.
        /// </summary>
        public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
        {
            base.VisitAssignmentExpression(node);

            // Добавляем собственно присваивание а также возможное изменение элемента коллекции.
            if (node.Left is ElementAccessExpressionSyntax arrAccess && _model.TryGetSymbol(arrAccess.Expression, out ISymbol arrSymbol))
                AddChangePositionOfDependence(arrSymbol, node, arrAccess.Expression, ValueChangeFlags.ChangeCollectionItem);

            if (!_model.TryGetSymbol(node.Left, out ISymbol symbol))
                return;

            AddChangePositionOfDependence(symbol, node, node.Left, ValueChangeFlags.ObviousChange);

            // Если значением свойства выступает ссылочный тип, присваиваемый переменной, то считаем это потенциальным изменением переменной.
            if (symbol is IPropertySymbol && _model.TryGetSymbol(node.Right, out ISymbol symbol1))
            {
                ITypeSymbol type = _model.GetTypeSymbol(node.Right);
                if (type != null && type.IsReferenceType && type.SpecialType != SpecialType.System_String)
                {
                    if (!(SyntaxNodeUtils.IsFieldLikeProperty(node.Left, _model) ?? false))
                        AddChangePositionOfDependence(symbol1, node, node.Right, ValueChangeFlags.UsageAsArgument);
                }
            }
        }

        /// <summary>
        /// Classifies how an argument's symbol may change through the call that receives it.
        /// Unresolved argument expressions are ignored. Each element of a tuple deconstruction such
        /// as `(a, b) = ...` is marked ObviousChange and then goes on through the checks below.
        /// </summary>
        public override void VisitArgument(ArgumentSyntax node)
        {
            base.VisitArgument(node);

            if (!_model.TryGetSymbol(node.Expression, out ISymbol symbol))
                return;

            // Если аргумент входит в кортеж, которому присваиваются значения.
            if (node.Parent is TupleExpressionSyntax tup)
            {
                if (tup.Parent is AssignmentExpressionSyntax assign && 
                    SyntaxNodeUtils.AreNodesTheSameVariable(_model, tup, assign.Left))
                {
                    AddChangePositionOfDependence(symbol, node, node.Expression, ValueChangeFlags.ObviousChange);
                }
            }

            // Добавляем изменение, если было ref/out вхождение.
            if (node.RefKindKeyword.IsKindEqual(SyntaxKind.OutKeyword))
            {
                AddChangePositionOfDependence(symbol, node, node.Expression, ValueChangeFlags.ObviousChange);
                return;
            }
            else if (node.RefKindKeyword.IsKindEqual(SyntaxKind.RefKeyword))
            {
                AddChangePositionOfDependence(symbol, node, node.Expression, ValueChangeFlags.UsageAsPotentialChangeArgument);
                return;
            }

            // Для ссылочных типов помечаем влияния на сам объект.
            var type = _model.GetTypeSymbol(node.Expression);

            // Value types for which IsBaseType holds, and strings, return here, so only other
            // types reach the call checks.
            if (type == null || (type.IsValueType && type.IsBaseType()))
                return;

            if (type.SpecialType == SpecialType.System_String)
                return;

            // Если метод, в который передаётся параметр - методдоступный только в этом контексте и
            // можно узнать, где объявлен метод - узнаём поведение с этим параметром.
            if (node.Parent is ArgumentListSyntax argList &&
                argList.Parent is ExpressionSyntax expr &&
                _model.TryGetSymbol<IMethodSymbol>(expr, out var method))
            {
                if (!method.IsAbstract && !method.IsVirtual && method.ContainingType?.TypeKind != TypeKind.Interface && method.MetadataToken == 0)
                {
                    if (method.ContainingType?.FullName() == "System.Linq.Enumerable")
                        return;

                    // Считаем воид-методы с обычными параметрами генерирующими потенциальное изменение параметра.
                    if (expr is InvocationExpressionSyntax && method.ReturnsVoid)
                    {
                        if (!argList.Arguments.Any(a => a.RefKindKeyword.IsKindEqual(SyntaxKind.OutKeyword, SyntaxKind.RefKeyword)))
                        {
                            AddChangePositionOfDependence(symbol, node, node.Expression, ValueChangeFlags.UsageAsPotentialChangeArgument);
                            return;
                        }
                    }

                    AddChangePositionOfDependence(symbol, node, node.Expression, ValueChangeFlags.UsageAsArgument);
                    return;
                }
                else
                    AddChangePositionOfDependence(symbol, node, node.Expression, ValueChangeFlags.UsageAsUnknownInvocArgument);
            }
        }

        /// <summary>
        /// Handles `obj.Member` after the children are walked, and marks the object symbol, not the
        /// member. `this.` access, Enumerable and Type members, and receivers that are methods or
        /// type names are skipped, so static calls such as `Math.Abs(x)` record nothing. Plain
        /// field reads fall through without a record here; the name handler has already tracked
        /// them.
        /// </summary>
        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            base.VisitMemberAccessExpression(node);

            if (!_model.TryGetSymbol(node, out ISymbol symbol))
                return;

            var expr = node.Expression.SkipParenthesizeCastAndAs();

            if (expr is ThisExpressionSyntax)
                return;

            if (symbol.ContainingType?.FullName() == "System.Linq.Enumerable")
                return;

            if (symbol.ContainingType?.FullName() == "System.Type")
                return;

            if (!_model.TryGetSymbol(expr, out ISymbol objectSymbol))
                return;

            if (objectSymbol.Kind == SymbolKind.Method || objectSymbol.Kind == SymbolKind.NamedType)
                return;

            // Если вызывается виртуальный/абстрактный метод, интерфейсный или библиотечный метод -
            // считаем, что это обращение может изменить состояние.
            bool isNonObviousInvocation = 
                symbol.IsAbstract || symbol.IsVirtual || symbol.ContainingType?.TypeKind == TypeKind.Interface || symbol.MetadataToken != 0;
                        
            if (symbol is IPropertySymbol prop)
            {
                var propAnotation = _model.GetPropertyAnnotation(prop);

                // Unlike the conditional access handler, the annotation is checked for every
                // property and there is no field-like test. A flagged getter gives
                // NonImmutableDereferenced; otherwise only non-obvious properties give
                // UnknownDereferenced.
                if (propAnotation?.IsGetterNonImmutableState == true)
                    AddChangePositionOfDependence(objectSymbol, node, expr, ValueChangeFlags.NonImmutableDereferenced);
                else if (isNonObviousInvocation)
                    AddChangePositionOfDependence(objectSymbol, node, expr, ValueChangeFlags.UnknownDereferenced);

                return;
            }
            else if (node.Parent is InvocationExpressionSyntax invoc)
            {
                // For a method call, the invocation node is the position, so it covers the
                // arguments too. A false result marks a non-immutable call, and a null or true
                // result is recorded only for non-obvious methods.
                var isImmutableState = SyntaxNodeUtils.IsImmutableStateMethod(_model, invoc);
                if (isImmutableState == false)
                {
                    AddChangePositionOfDependence(objectSymbol, invoc, expr, ValueChangeFlags.NonImmutableDereferenced);
                }
                else if (isNonObviousInvocation)
                    AddChangePositionOfDependence(objectSymbol, invoc, expr, ValueChangeFlags.UnknownDereferenced);

                // In extension method syntax the receiver is the first argument, so it is
                // classified like an argument, with expr as both position and chain. A metadata or
                // virtual extension gives UsageAsUnknownInvocArgument. A source void extension
                // with no ref/out arguments gives a potential change, and any other gives
                // UsageAsArgument.
                if (symbol is IMethodSymbol meth && meth.IsExtensionMethod)
                {
                    // Если вызывается метод расширения, возможны изменения в параметрах.
                    if (isNonObviousInvocation)
                    {
                        AddChangePositionOfDependence(objectSymbol, expr, expr, ValueChangeFlags.UsageAsUnknownInvocArgument);
                        return;
                    }
                    if (meth.ReturnsVoid)
                    {
                        if (node.Parent is InvocationExpressionSyntax invocExpr)
                        {
                            if (!invocExpr.ArgumentList.Arguments.Any(a => a.RefKindKeyword.IsKindEqual(SyntaxKind.OutKeyword, SyntaxKind.RefKeyword)))
                            {
                                AddChangePositionOfDependence(objectSymbol, expr, expr, ValueChangeFlags.UsageAsPotentialChangeArgument);
                                return;
                            }
                        }
                    }
                    AddChangePositionOfDependence(objectSymbol, expr, expr, ValueChangeFlags.UsageAsArgument);
                }
            }
        }
        
        /// <summary>
        /// `++a[i]` and `--a[i]` record ChangeCollectionItem on `a`. Only the increment and
        /// decrement kinds also record an ObviousChange on the operand's own symbol.
        /// </summary>
        public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
        {
            base.VisitPrefixUnaryExpression(node);

            var expression = node.Operand.SkipParenthesizeCastAndAs();

            // Смотрим не вызывался ли X[i]++/--.
            if (expression is ElementAccessExpressionSyntax arrAccess && _model.TryGetSymbol(arrAccess.Expression, out ISymbol arrSymbol))
                AddChangePositionOfDependence(arrSymbol, node, arrAccess.Expression, ValueChangeFlags.ChangeCollectionItem);

            if (_model.TryGetSymbol(expression, out ISymbol symbol))
            {
                if (node.IsKind(SyntaxKind.PreIncrementExpression) || node.IsKind(SyntaxKind.PreDecrementExpression))
                    AddChangePositionOfDependence(symbol, node, expression, ValueChangeFlags.ObviousChange);
            }
        }
        
        /// <summary>
        /// Same as the prefix case for `x++` and `x--`. Other postfix kinds, such as the
        /// null-forgiving `x!`, are not counted as a change of x.
        /// </summary>
        public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
        {
            base.VisitPostfixUnaryExpression(node);

            var expression = node.Operand.SkipParenthesizeCastAndAs();

            // Смотрим не вызывался ли X[i]++/--.
            if (expression is ElementAccessExpressionSyntax arrAccess && _model.TryGetSymbol(arrAccess.Expression, out ISymbol arrSymbol))
                AddChangePositionOfDependence(arrSymbol, node, arrAccess.Expression, ValueChangeFlags.ChangeCollectionItem);

            if (_model.TryGetSymbol(expression, out ISymbol symbol))
            {
                if (node.IsKind(SyntaxKind.PostIncrementExpression) || node.IsKind(SyntaxKind.PostDecrementExpression))
                    AddChangePositionOfDependence(symbol, node, expression, ValueChangeFlags.ObviousChange);
            }
        }

        /// <summary>
        /// After the children are walked, a call to a method whose annotation has IsReturnsNewValue
        /// sets HasRandomMethodInvocation. Calls that do not resolve to a method stop after that
        /// flag check.
        /// </summary>
        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            base.VisitInvocationExpression(node);

            if (_model.CheckMethodAnnotation(node, a => a.IsReturnsNewValue))
                Result.HasRandomMethodInvocation = true;

            if (!_model.TryGetSymbol(node, out IMethodSymbol method))
                return;

            // Если взаимодействуем с внешней библиотекой, то запоминаем и её вызовы.
            if (method.MetadataToken != 0 && method.ContainingType != null)
            {
                if (!_notDeclaredAPICallings.ContainsKey(method.ContainingType))
                    _notDeclaredAPICallings.Add(method.ContainingType, new List<ExpressionSyntax>());

                _notDeclaredAPICallings[method.ContainingType].Add(node);
            }

            var refer = method.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();

            // Если нашли объявление метода, попробуем учесть вызов метода как рекурсию - могут быть зависимости между нодами.
            if (refer is VariableDeclaratorSyntax variable)
            {
                if (variable.Initializer?.Value is LambdaExpressionSyntax lambdaInitializer)
                    refer = variable.Initializer?.Value;
            }

            AddRecursionNode(node, refer);

            // A match on the containing type, the receiver type or the unconstructed method's
            // containing type is enough. StartsWith also matches nested namespaces, so
            // `Task.Run(...)` from System.Threading.Tasks counts like `Monitor.Enter(o)`.
            if (method.ContainingType?.FullName().StartsWith(_threadingNamespace) == true ||
                method.ReceiverType?.FullName().StartsWith(_threadingNamespace) == true ||
                method.ConstructedFrom.ContainingType?.FullName().StartsWith(_threadingNamespace) == true)
            {
                Result.ThreadingInvocationsInsideDeclaration.Add(node.GetReference());
            }
        }
        
        public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
        {
            base.VisitObjectCreationExpression(node);
            VisitBaseObjectCreationExpressionSyntax(node);
        }

        public override void VisitImplicitObjectCreationExpression(ImplicitObjectCreationExpressionSyntax node)
        {
            base.VisitImplicitObjectCreationExpression(node);
            VisitBaseObjectCreationExpressionSyntax(node);
        }

        /// <summary>
        /// Links `new T(...)` and `new(...)` to the constructor's first declaration. Constructors
        /// with no syntax, such as metadata or implicit ones, add nothing.
        /// </summary>
        private void VisitBaseObjectCreationExpressionSyntax(BaseObjectCreationExpressionSyntax node)
        {
            if (!_model.TryGetSymbol(node, out ISymbol symbol))
                return;

            AddRecursionNode(
                node,
                symbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax());
        }

        /// <summary>
        /// Appends one change record for the symbol: a reference to the position node, a one-item
        /// list with the chain parsed from depNode, and the flag. Symbols that are null or unnamed
        /// are dropped. Repeated calls append repeated entries and are not merged, and
        /// Result.Dependencies is not updated here.
        /// </summary>
        private void AddChangePositionOfDependence(ISymbol depSymbol, SyntaxNode posNode, ExpressionSyntax depNode, ValueChangeFlags valChangeFlag)
        {
            if (string.IsNullOrEmpty(depSymbol?.Name))
                return;

            if (!Result.ChangePositionsOfDependencies.ContainsKey(depSymbol))
                Result.ChangePositionsOfDependencies.Add(depSymbol, new List<(Microsoft.CodeAnalysis.SyntaxReference, List<SyntaxNodeUtils.AccessChain>, ValueChangeFlags)>());

            var newChangePosOfDependence = (posNode.GetReference(), new List<SyntaxNodeUtils.AccessChain>(1), valChangeFlag);

            // Разнообразие выражений depNode может быть огромным. В данном случае берём корневое имя.
            var identifierAccessChain = SyntaxNodeUtils.AccessChain.Parse(depNode, _model);
            newChangePosOfDependence.Item2.Add(identifierAccessChain);

            Result.ChangePositionsOfDependencies[depSymbol].Add(newChangePosOfDependence);
        }

        /// <summary>
        /// Targets that are null, such as metadata methods with no syntax, are ignored. Usage sites
        /// are appended under their declaration in visit order, so a declaration used twice lists
        /// both sites.
        /// </summary>
        private void AddRecursionNode(ExpressionSyntax node, SyntaxNode nodeDeclaration)
        {
            if (nodeDeclaration == null)
                return;

            if (!DeclarationsOfRecursionNodes.ContainsKey(nodeDeclaration))
                DeclarationsOfRecursionNodes.Add(nodeDeclaration, new List<ExpressionSyntax>());

            DeclarationsOfRecursionNodes[nodeDeclaration].Add(node);
        }
    }
}
