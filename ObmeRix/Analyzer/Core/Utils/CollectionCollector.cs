/*
 * Walks a C# expression and gathers the sub-expressions that may denote a collection, keeping each
 * one only when the type of its symbol passes VirtualValuesCountHelper.IsIList. Collect starts the
 * walk at the root given to the constructor and returns the list that the walk fills; a second
 * call walks the root again and appends to the same list. Visitors fall into two groups.
 * Pass-through ones recurse into the operands that can become the value: parentheses, await,
 * checked, ?:, ??, ?. and initializers. Leaf ones hand the whole node to AddCollection without
 * looking inside it. Node kinds with no override fall back to the base walker, which visits their
 * children.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public class CollectionCollector : CSharpSyntaxWalker
    {
        private ExpressionSyntax _root;
        private SemanticModelAdapter _model;
        /// <summary>
        /// Matches accumulate here in visiting order over the whole walk and over repeated Collect
        /// calls.
        /// </summary>
        private List<ExpressionSyntax> _collections = new List<ExpressionSyntax>();

        public CollectionCollector(ExpressionSyntax root, SemanticModelAdapter model)
        {
            this._root = root;
            this._model = model;
        }

        /// <summary>
        /// Although declared nullable, the value returned is the field list, which is created at
        /// construction and never replaced in this class.
        /// </summary>
        public IEnumerable<ExpressionSyntax>? Collect()
        {
            Visit(_root);
            return _collections;
        }

        /// <summary>
        /// All filtering happens here. Every visitor that ends in this call keeps the expression
        /// only if the type of its symbol passes IsIList, and any other expression is dropped
        /// without a trace.
        /// </summary>
        void AddCollection(ExpressionSyntax collectionExoression)
        {
            var symbol = _model.GetSymbol(collectionExoression);
            var type = symbol.GetTypeSymbol();

            if (VirtualValuesCountHelper.IsIList(_model, type))
                _collections.Add(collectionExoression);
        }

        /// <summary>
        /// Defers to the base walker, which visits each tuple element, so a tuple is never added
        /// whole and its elements are judged one by one.
        /// </summary>
        public override void VisitTupleExpression(TupleExpressionSyntax node)
        {
            base.VisitTupleExpression(node);
        }

        /// <summary>
        /// Lambdas and anonymous methods go to the type check as whole expressions, and their
        /// bodies are not walked, so collections used inside them are not gathered.
        /// </summary>
        public override void VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// Only the value of each member initializer is walked and the anonymous object itself is
        /// never added; for example new { A = list } can yield list.
        /// </summary>
        public override void VisitAnonymousObjectCreationExpression(AnonymousObjectCreationExpressionSyntax node)
        {
            if (node != null)
            {
                var initializers = node.Initializers;
                foreach (var initializer in initializers)
                {
                    initializer?.Expression?.Accept(this);
                }
            }
        }

        /// <summary>
        /// An explicit array creation is added whole and its initializer elements are not walked,
        /// unlike the implicit new[] form handled below.
        /// </summary>
        public override void VisitArrayCreationExpression(ArrayCreationExpressionSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// The right side is walked only inside an object initializer. There, new X { Items = list
        /// } checks both list and Items. A plain a = b, outside an initializer, checks only a.
        /// </summary>
        public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
        {
            if (node.ParentSkippingParenthesized() is InitializerExpressionSyntax)
                node.Right.Accept(this);
            node.Left.Accept(this);
        }

        public override void VisitAwaitExpression(AwaitExpressionSyntax node)
        {
            node.Expression.Accept(this);
        }

        /// <summary>
        /// For x ?? y either operand can be the result, so both are walked. Any other binary
        /// expression is checked as one whole expression.
        /// </summary>
        public override void VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            if (node.Kind() == SyntaxKind.CoalesceExpression)
            {
                node.Left.Accept(this);
                node.Right.Accept(this);
            }
            else
            {
                AddCollection(node);
            }
        }

        public override void VisitCastExpression(CastExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitCheckedExpression(CheckedExpressionSyntax node)
        {
            node.Expression.Accept(this);
        }

        /// <summary>
        /// For a?.B the receiver a is walked first and then the binding .B, which
        /// VisitMemberBindingExpression adds, so both parts can be collected.
        /// </summary>
        public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
        {
            node.Expression.Accept(this);
            node.WhenNotNull.Accept(this);
        }

        /// <summary>
        /// The condition is skipped because only the two branches can supply the value.
        /// </summary>
        public override void VisitConditionalExpression(ConditionalExpressionSyntax node)
        {
            node.WhenTrue.Accept(this);
            node.WhenFalse.Accept(this);
        }

        public override void VisitDefaultExpression(DefaultExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitElementBindingExpression(ElementBindingExpressionSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// With an initializer each element is walked instead of the array itself: new[] { l1, l2 }
        /// yields l1 and l2 if their types pass. Only without element expressions is the node
        /// checked whole.
        /// </summary>
        public override void VisitImplicitArrayCreationExpression(ImplicitArrayCreationExpressionSyntax node)
        {
            if (node == null || node.Initializer?.Expressions == null)
            {
                AddCollection(node);
            }
            else
            {
                var expressions = node.Initializer.Expressions;
                foreach (var expression in expressions)
                {
                    expression.Accept(this);
                }
            }
        }

        public override void VisitImplicitElementAccess(ImplicitElementAccessSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// Reached for nested initializers such as Items = { a, b }, where the base walker sends
        /// each element to its own visitor.
        /// </summary>
        public override void VisitInitializerExpression(InitializerExpressionSyntax node)
        {
            base.VisitInitializerExpression(node);

        }

        public override void VisitBaseExpression(BaseExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitThisExpression(ThisExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitInterpolatedStringExpression(InterpolatedStringExpressionSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// A call is added whole and its receiver and arguments are not walked, so in Get(list)
        /// only the call itself is checked.
        /// </summary>
        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitLiteralExpression(LiteralExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitMakeRefExpression(MakeRefExpressionSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// Children are walked first, then only the outermost access that is not invoked is
        /// checked. For items.Count, VisitIdentifierName returns early for items and Count because
        /// the member they belong to is not a method. The parent of items.Count is neither an
        /// access nor a call, so items.Count is checked as a whole. In a.b.c the same rule leaves
        /// only a.b.c.
        /// </summary>
        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            base.VisitMemberAccessExpression(node);

            var parent = node.ParentSkippingParenthesized();
            if (parent is not MemberAccessExpressionSyntax && parent is not InvocationExpressionSyntax)
            {
                AddCollection(node);
            }
        }

        public override void VisitMemberBindingExpression(MemberBindingExpressionSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// Without an initializer, new List&lt;int&gt;() is checked whole. With one, new
        /// List&lt;int&gt; { a, b } checks only a and b and never the created object.
        /// </summary>
        public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
        {
            bool initializationExists = node?.Initializer != null;

            if (!initializationExists)
            {
                AddCollection(node);
                return;
            }


            var initializers = node.Initializer.Expressions;
            foreach (var expression in initializers)
            {                
                expression.Accept(this);
            }

        }

        /// <summary>
        /// Target-typed new() follows the same rule as the explicit form above.
        /// </summary>
        public override void VisitImplicitObjectCreationExpression(ImplicitObjectCreationExpressionSyntax node)
        {
            bool initializationExists = node?.Initializer != null;

            if (!initializationExists)
            {
                AddCollection(node);
                return;
            }

            var initializers = node.Initializer.Expressions;
            foreach (var expression in initializers)
            {                
                expression.Accept(this);
            }
        }

        public override void VisitOmittedArraySizeExpression(OmittedArraySizeExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            node.Expression.Accept(this);
        }

        public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitQueryExpression(QueryExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitRefTypeExpression(RefTypeExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitRefValueExpression(RefValueExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitSizeOfExpression(SizeOfExpressionSyntax node)
        {
            AddCollection(node);
        }
        public override void VisitStackAllocArrayCreationExpression(StackAllocArrayCreationExpressionSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitTypeOfExpression(TypeOfExpressionSyntax node)
        {
            AddCollection(node);
        }


        /// <summary>
        /// Name and type nodes are leaves too. They are reached through the base walker for node
        /// kinds that have no override here.
        /// </summary>
        public override void VisitGenericName(GenericNameSyntax node)
        {
            AddCollection(node);
        }

        /// <summary>
        /// An identifier inside a member access is skipped unless that access is a method group
        /// that is not invoked. For example, in items.Add passed as a delegate, items and Add are
        /// each checked, while in items.Count neither is.
        /// </summary>
        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            var parent = node.ParentSkippingParenthesized();
            if (parent is MemberAccessExpressionSyntax)
            {
                var symbol = _model.GetSymbol(parent);
                if (symbol?.Kind != SymbolKind.Method ||
                    parent.ParentSkippingParenthesized() is InvocationExpressionSyntax)
                    return;
            }

            AddCollection(node);
        }

        public override void VisitAliasQualifiedName(AliasQualifiedNameSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitQualifiedName(QualifiedNameSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitArrayType(ArrayTypeSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitNullableType(NullableTypeSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitOmittedTypeArgument(OmittedTypeArgumentSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitPointerType(PointerTypeSyntax node)
        {
            AddCollection(node);
        }

        public override void VisitPredefinedType(PredefinedTypeSyntax node)
        {
            AddCollection(node);
        }
    }
}
