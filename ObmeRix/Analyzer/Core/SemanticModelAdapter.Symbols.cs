using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public sealed partial class SemanticModelAdapter
    {
        /// <summary>
        /// The type of an expression; for a declaration (a variable, parameter, field or property,
        /// or a type), the type it declares. A node of another tree is answered by that tree's
        /// adapter. Results are cached per node, null included.
        /// </summary>
        public ITypeSymbol GetTypeSymbol(SyntaxNode node)
        {
            if (node == null)
            {
                return null;
            }

            if (!CheckModel(node, out SemanticModelAdapter model))
            {
                return model?.GetTypeSymbol(node);
            }

            if (_cacheTypeSymbols.TryGetValue(node, out var cachedTypeSymbol))
            {
                return cachedTypeSymbol;
            }

            ITypeSymbol typeSymbol;
            try
            {
                typeSymbol = _model.GetTypeInfo(node, _cancellationToken).Type
                             ?? GetSymbol(node).GetTypeSymbol();
            }
            catch (System.ArgumentException)
            {
                // The node does not belong to the model's tree (e.g. a speculative node).
                return null;
            }

            _ = _cacheTypeSymbols.TryAdd(node, typeSymbol);
            return typeSymbol;
        }

        /// <summary>
        /// Adds the type and each of its base types, nearest first, then all the interfaces it
        /// implements (its callers look for IDisposable, IList, IDictionary among them).
        /// </summary>
        private static void GetAllTypeSymbols(List<ITypeSymbol> result, ITypeSymbol typeSymbol)
        {
            for (var current = typeSymbol; current != null; current = current.BaseType)
                result.Add(current);
            result.AddRange(typeSymbol.AllInterfaces);
        }

        /// <summary>
        /// The definition of the symbol (for a generic instance, its original definition), also when
        /// it is declared only in metadata: the callers key every use of List&lt;T&gt;.Add by it.
        /// </summary>
        public ISymbol GetSourceDefinitionSymbol(ISymbol symbol) => symbol?.OriginalDefinition;

        /// <summary>
        /// Whether the declaration gives no value (a local without initializer, a parameter without
        /// default): the variable made for it then knows nothing and counts as not assigned.
        /// </summary>
        public bool IsDeclarationWithoutInitialization(SyntaxNode declaration, out IVirtualVariable newVar)
        {
            var withoutValue = declaration switch
            {
                Microsoft.CodeAnalysis.CSharp.Syntax.VariableDeclaratorSyntax declarator => declarator.Initializer == null,
                Microsoft.CodeAnalysis.CSharp.Syntax.ParameterSyntax parameter => parameter.Default == null,
                _ => false
            };
            newVar = VirtualValuesUtils.CreateVariablesForNode(declaration, this).FirstOrDefault();
            if (newVar != null)
                newVar.GetValue().Assigned = !withoutValue;
            return withoutValue;
        }

        /// <summary>
        /// A value that knows nothing of its own takes what the container knows of the expression
        /// it was made by (its contract expression).
        /// </summary>
        public void FillContractExpressionVirtualValue(ReferenceVirtualValue value, VirtualValuesContainer container)
        {
            if (value.State != VirtualState.Unknown
                || !(value.ContractExpression is Microsoft.CodeAnalysis.CSharp.Syntax.ExpressionSyntax expression))
                return;
            var known = VirtualValuesUtils.GetReferenceVirtualValue(this, container, expression, false);
            if (known != null && known.State != VirtualState.Unknown)
                value.CopyFrom(known, preserveAssignments: false, preserveAnnotations: true);
        }
    }
}
