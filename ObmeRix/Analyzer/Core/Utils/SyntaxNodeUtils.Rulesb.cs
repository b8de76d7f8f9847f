using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Whether each call of the method gives a new value (its annotation says so): null when
        /// the call resolves to no method or the method has no annotation, so nothing is known.
        /// </summary>
        public static bool? IsReturnsNewValueMethod(this SemanticModelAdapter model, InvocationExpressionSyntax invocation)
        {
            if (!(model.GetSymbol(invocation) is IMethodSymbol))
                return null;

            var annotation = model.GetMethodAnnotation(invocation);
            if (annotation == null)
                return null;

            return annotation.IsReturnsNewValue && !annotation.IsReturnsInternal;
        }

        /// <summary>
        /// Whether the called method changes what lies outside the object it is called on (its
        /// annotation says so); null when the call resolves to no method.
        /// </summary>
        public static bool? IsExternalModificationMethod(this SemanticModelAdapter model, InvocationExpressionSyntax invocation)
        {
            if (!(model.GetSymbol(invocation) is IMethodSymbol))
                return null;

            return model.CheckMethodAnnotation(invocation, annotation => annotation.IsExternalModification);
        }

        /// <summary>
        /// The line breaks between the node and the token before it: the one ending that token's
        /// line and the blank lines before the node. 0 when the node starts on the same line.
        /// </summary>
        public static int GetEndOfLineTriviaCount(this SyntaxNode node)
        {
            var firstToken = node.GetFirstToken();
            return firstToken.GetPreviousToken().TrailingTrivia.Concat(firstToken.LeadingTrivia)
                             .Count(trivia => trivia.IsKind(SyntaxKind.EndOfLineTrivia));
        }

        /// <summary>
        /// The words of an identifier: split at underscores and where the case turns upward
        /// ("fooBar" gives foo, Bar; "HTTPServer" gives HTTP, Server); digits form their own
        /// parts, or are dropped when ignoreNumbers is set.
        /// </summary>
        public static List<string> GetNameParts(this string name, bool ignoreNumbers)
        {
            var parts = new List<string>();
            var current = new StringBuilder();

            void Flush()
            {
                if (current.Length > 0)
                    parts.Add(current.ToString());
                current.Clear();
            }

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (!char.IsLetterOrDigit(c))
                {
                    Flush();
                    continue;
                }

                if (char.IsDigit(c))
                {
                    if (current.Length > 0 && !char.IsDigit(current[current.Length - 1]))
                        Flush();
                    if (!ignoreNumbers)
                        current.Append(c);
                    continue;
                }

                if (current.Length > 0)
                {
                    char previous = current[current.Length - 1];
                    bool nextIsLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                    if (char.IsDigit(previous)
                        || char.IsUpper(c) && (char.IsLower(previous) || char.IsUpper(previous) && nextIsLower))
                        Flush();
                }
                current.Append(c);
            }
            Flush();

            return parts;
        }
    
        /// <summary>
        /// Each argument of the call with the parameter it is passed to, in the order written:
        /// by its name when it names one, else by its position (the rest of the arguments go to a
        /// params parameter). False when the call resolves to no method.
        /// </summary>
        public static bool TryGetArgumentParametersMapping(this SemanticModelAdapter model, SyntaxNode call,
                                                           BaseArgumentListSyntax argumentList,
                                                           out List<(IParameterSymbol parameter, ExpressionSyntax expression)> mapping,
                                                           out IMethodSymbol method)
        {
            mapping = new List<(IParameterSymbol parameter, ExpressionSyntax expression)>();
            method = model.GetSymbol(call) as IMethodSymbol;
            if (method == null || argumentList == null)
                return false;

            var parameters = method.Parameters;
            for (int i = 0; i < argumentList.Arguments.Count; i++)
            {
                var argument = argumentList.Arguments[i];
                IParameterSymbol parameter;
                if (argument.NameColon != null)
                    parameter = parameters.FirstOrDefault(p => p.Name == argument.NameColon.Name.Identifier.ValueText);
                else if (i < parameters.Length)
                    parameter = parameters[i];
                else
                    parameter = parameters.LastOrDefault(p => p.IsParams);

                if (parameter == null)
                    return false;
                mapping.Add((parameter, argument.Expression));
            }

            return true;
        }
    
        /// <summary>
        /// The type, its base types and every interface it implements.
        /// </summary>
        public static IEnumerable<ITypeSymbol> GetAllBaseTypesInterfacesAndSelf(this ITypeSymbol typeSymbol)
        {
            return typeSymbol.GetAllBaseTypesAndSelf().Concat(typeSymbol.AllInterfaces);
        }

        private static readonly HashSet<string> CollectionModifyingMethods = new HashSet<string>
        {
            "Add", "AddRange", "AddFirst", "AddLast", "Clear", "Insert", "InsertRange", "Remove", "RemoveAll",
            "RemoveAt", "RemoveRange", "RemoveFirst", "RemoveLast", "Reverse", "Sort", "Push", "Pop", "Enqueue",
            "Dequeue", "UnionWith", "IntersectWith", "ExceptWith", "SymmetricExceptWith"
        };

        /// <summary>
        /// Whether the call changes the collection it is made on (an Add, Remove, Clear, Insert,
        /// Sort, … of a type that implements ICollection or ICollection&lt;T&gt;), so that an
        /// enumeration running over that collection breaks.
        /// </summary>
        public static bool IsMethodModifyingCollection(this SemanticModelAdapter model, InvocationExpressionSyntax invocation)
        {
            if (!(model.GetSymbol(invocation) is IMethodSymbol method) || method.IsStatic
                || !CollectionModifyingMethods.Contains(method.Name))
                return false;

            var type = method.ReceiverType ?? method.ContainingType;
            return type != null && type.GetAllBaseTypesInterfacesAndSelf().Any(t =>
                t.ToDisplayString() == "System.Collections.ICollection"
                || t.OriginalDefinition.ToDisplayString() == "System.Collections.Generic.ICollection<T>");
        }
    }
}
