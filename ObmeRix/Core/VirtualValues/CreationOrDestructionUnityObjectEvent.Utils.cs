/*
 * Decides whether a syntax site creates or destroys a Unity object and reports this to a callback:
 * true for creation, false for destruction. A call counts when its method is declared on
 * UnityEngine.Object, its name ends with Destroy, DestroyImmediate, DestroyObject or Instantiate,
 * and its first argument is typed MonoBehaviour or GameObject or a subclass. An object creation
 * counts when the constructed class is GameObject or derives from it.
 */
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class CreationOrDestructionUnityObjectEvent
    {
        public static void AppendIfNecessary(SyntaxNode site, SemanticModelAdapter model, System.Action<bool> appendEventFunc)
        {
            ISymbol symbol;
            // A site with no resolved symbol, or a symbol with no containing type, adds nothing.
            if (!model.TryGetSymbol(site, out symbol) || symbol.ContainingType == null)
            {
                return;
            }

            var invocation = site as InvocationExpressionSyntax;

            if (invocation != null)
            {
                // Each suffix is tested because DestroyImmediate and DestroyObject do not end with
                // Destroy. A destroy-named method that fails the inner checks adds nothing and
                // never reaches the Instantiate test.
                if (symbol.Name.EndsWith("Destroy") ||
                    symbol.Name.EndsWith("DestroyImmediate") ||
                    symbol.Name.EndsWith("DestroyObject"))
                {
                    // The first argument must be MonoBehaviour or GameObject by static type, or
                    // derive from one; subclasses such as a user MonoBehaviour also match.
                    if (symbol.ContainingType.FullName() == "UnityEngine.Object" && FirstArgIsMonoBehaviourOrGameObject(invocation))
                    {
                        appendEventFunc(false);
                    }
                }
                else
                {
                    if (symbol.Name.EndsWith("Instantiate") && symbol.ContainingType.FullName() == "UnityEngine.Object" && FirstArgIsMonoBehaviourOrGameObject(invocation))
                    {
                        appendEventFunc(true);
                    }
                }
            }
            else if (site is BaseObjectCreationExpressionSyntax)
            {
                // If type is GameObject or derives from it
                if (symbol.ContainingType.TypeKind == TypeKind.Class
                    && symbol.ContainingType.GetAllBaseTypesAndSelf()
                                            .Any(type => type.FullName() == "UnityEngine.GameObject"))
                {
                    appendEventFunc(true);
                }
            }

            // Walks the first argument's static type and each of its base types; a call with no
            // arguments, or a first argument with no type, gives false.
            bool FirstArgIsMonoBehaviourOrGameObject(InvocationExpressionSyntax invocation)
            {
                var firstArg = invocation.ArgumentList.Arguments.FirstOrDefault();
                if (firstArg == null)
                {
                    return false;
                }

                var firstArgType = model.GetTypeSymbol(firstArg.Expression);
                if (firstArgType == null)
                {
                    return false;
                }

                for (var type = firstArgType; type != null; type = type.BaseType)
                {
                    var fullName = type.FullName();

                    if (fullName == "UnityEngine.MonoBehaviour" ||
                        fullName == "UnityEngine.GameObject")
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
