/*
 * Reports a call or object creation where a char argument (a literal or a char-typed expression)
 * binds to a parameter that is not char, but only when another accessible overload or constructor
 * would accept the same arguments with that char matched to a char or string parameter. Both
 * visitor entry points feed the same ApplyRule3165 pipeline. It wraps each argument in an
 * ArgumentInfo that classifies it once, collects the offending char arguments, and then searches
 * for suitable alternative methods. The finding points at the call and at the source declarations
 * of those alternatives. Its level comes from GetLevel.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3165CSharpRule :
            IRuleInfo,
            IVisitObjectCreationExpressionRule,
            IRule,
            IVisitInvocationExpressionRule
    {
        public const string errorCode = "V3165";

        public string ErrorCode
        {
            get { return errorCode; }
        }

        /// <summary>
        /// The fixed level exposed through IRuleInfo; each reported finding instead carries the
        /// level computed by GetLevel, which is 1, 2 or 3.
        /// </summary>
        public uint Level
        {
            get { return 2; }
        }

        /// <summary>
        /// CWE identifier attached to this rule's findings.
        /// </summary>
        public uint CWEId
        {
            get { return 628; }
        }

        public AnalyzerType AnalyzerType
        {
            get { return AnalyzerType.General; }
        }

        /// <summary>
        /// Invocations and object creations share one check; only the way arguments are read
        /// differs, inside GetInvocationArguments.
        /// </summary>
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            ApplyRule3165(model, node, results);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            ApplyRule3165(model, node, results);
        }

        /// <summary>
        /// Runs a chain of early exits, cheapest first, so the overload search only happens for
        /// calls that pass a char to a non-char parameter.
        /// </summary>
        private void ApplyRule3165(SemanticModelAdapter model, ExpressionSyntax invocation, AnalysisResults results)
        {
            var invocationArguments = GetInvocationArguments(invocation);
            // Also covers object creations written with only an initializer and no argument list,
            // which come back as the shared empty list.
            if (invocationArguments.Count is 0)
            {
                return;
            }

            if (!(model.GetSymbol(invocation) is IMethodSymbol calleeMethodSmb))
            {
                return;
            }

            // Besides skipping parameterless callees, this guard keeps GetParameterForArgument
            // from indexing Parameters[Length - 1] on an empty array.
            if (calleeMethodSmb.Parameters.Length is 0)
            {
                return;
            }

            // Calls whose caller type IsCallerTypeAnyOf finds in _exceptionalClasses (here only
            // string) are never reported.
            if (
                    invocation is InvocationExpressionSyntax invExSyntax &&
                    invExSyntax.IsCallerTypeAnyOf(model, _exceptionalClasses) is true
            )
            {
                return;
            }

            var methodType = calleeMethodSmb.ContainingType.FullName();
            if (methodType is null)
            {
                return;
            }

            // Every method of System.Diagnostics.Debug is exempt, whatever its arguments.
            if (methodType.Equals(typeof(System.Diagnostics.Debug).FullName))
            {
                return;
            }

            // Exempts a single-parameter void Match declared on Antlr.Runtime.Lexer or any type
            // derived from it.
            if (
                    calleeMethodSmb.Parameters.Length == 1 &&
                    calleeMethodSmb.Name.Equals("Match") &&
                    TypeUtils.AreTypesEqual(calleeMethodSmb.ReturnType, typeof(void)) &&
                    calleeMethodSmb.ContainingType.GetAllBaseTypesAndSelf().Any((type) =>
                    {
                        return "Antlr.Runtime.Lexer".Equals(type.FullName());
                    })
            )
            {
                return;
            }

            // The positional index is kept so that unnamed arguments can later be bound to
            // parameters by position.
            var wrappedArguments = invocationArguments.Select(
                    (arg, index) =>
                    {
                        return new ArgumentInfo(model, arg, index);
                    }).ToList();

            if (wrappedArguments.All((argInfo) => argInfo.CharArgumentKind is CharArgumentKind.NonCharExpr))
            {
                return;
            }

            // An empty result here also arises when some char argument names a parameter the
            // callee doesn't have; see GetCharArgumentsWhereParameterNotChar.
            var charArgumentsWhereParameterNotChar = GetCharArgumentsWhereParameterNotChar(
                    calleeMethodSmb,
                    wrappedArguments
            );
            if (charArgumentsWhereParameterNotChar.Count is 0)
            {
                return;
            }

            // A finding needs at least one alternative method that accepts every argument, so a
            // char passed to an int parameter with no char or string overload stays silent.
            var suitableMethodsSymbols = GetSuitableMethodsSymbols(model, calleeMethodSmb, invocation, wrappedArguments);
            if (suitableMethodsSymbols.Count is 0)
            {
                return;
            }

            // Only the first offending argument shapes the message text, even when several are
            // collected.
            var firstArgWithWrongChar = charArgumentsWhereParameterNotChar.First();
            // Falls back to an empty type name when no parameter can be found for the argument.
            var parameterTypeName =
                    GetParameterType(
                        GetParameterForArgument(calleeMethodSmb, firstArgWithWrongChar)
                    )?.Name ?? string.Empty;

            var message = string.Empty;
            var messageWithUselessInfo = string.Empty;
            var uselessInfoForDocs = string.Empty;

            if (firstArgWithWrongChar.CharArgumentKind is CharArgumentKind.CharLiteral)
            {
                var charLetter = (firstArgWithWrongChar.Argument.Expression as LiteralExpressionSyntax)?.Token.ValueText ?? string.Empty;
                message = string.Format(AnalyzerResources.V3165MessageCharLiteral, charLetter, parameterTypeName);

                messageWithUselessInfo = message;
            }
            else
            {
                // Compares the exact node type: a bare name such as c reads "variable", while s[0]
                // or this.c reads "expression".
                var varName = firstArgWithWrongChar.Argument.Expression.GetType() == typeof(IdentifierNameSyntax)
                    ? "variable"
                    : "expression";
                message = string.Format(AnalyzerResources.V3165MessageCharExpression, varName, parameterTypeName);
                uselessInfoForDocs = AnalyzerResources.V3165MessageCharExpressionVerbose;

                // The verbose message adds the argument's normalized source text to the
                // variable/expression word and the parameter type name.
                messageWithUselessInfo = string.Format(
                        uselessInfoForDocs,
                        varName,
                        firstArgWithWrongChar.Argument.Expression.GetNormalizedText(),
                        parameterTypeName
                );
            }

            // Alternatives declared only in metadata have no syntax references, so they drop out
            // here and only the call itself is marked for them.
            var overridesNodes = suitableMethodsSymbols
                .Select(m => m.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax())
                .Where(syntax => syntax != null);

            // The call's position comes first, followed by the declarations of the suitable
            // alternatives.
            results.AppendError(
                    this,
                    AnalysisResults.GetPositionsOfNodes(
                        new[] { invocation }.Concat(overridesNodes).ToArray()
                    ),
                    message,
                    messageWithUselessInfo,
                    GetLevel(calleeMethodSmb, charArgumentsWhereParameterNotChar));
        }

        /// <summary>
        /// An InvocationExpressionSyntax always has an argument list, but an object creation may
        /// not, hence the extra null-conditional and the fallback to _emptyArguments.
        /// </summary>
        private SeparatedSyntaxList<ArgumentSyntax> GetInvocationArguments(ExpressionSyntax node)
        {
            var invExp = node as InvocationExpressionSyntax;
            var objCrExp = node as ObjectCreationExpressionSyntax;

            return invExp?.ArgumentList.Arguments
                   ?? objCrExp?.ArgumentList?.Arguments
                   ?? _emptyArguments;
        }

        /// <summary>
        /// Binds each char argument to its parameter and keeps those whose parameter type, or
        /// element type for params arrays, is not char. If any char argument can't be bound, the
        /// whole list is discarded. For example, M(x: 'a') against M(int y) yields no findings at
        /// all.
        /// </summary>
        private IList<ArgumentInfo> GetCharArgumentsWhereParameterNotChar(IMethodSymbol methodSmb, IList<ArgumentInfo> arguments)
        {
            var wrongArguments = new List<ArgumentInfo>();
            foreach (var argument in arguments)
            {
                if (argument.CharArgumentKind is CharArgumentKind.NonCharExpr)
                {
                    continue;
                }

                var parameterSmb = GetParameterForArgument(methodSmb, argument);
                if (parameterSmb is null)
                {
                    wrongArguments.Clear();
                    return wrongArguments;
                }

                if (!TypeUtils.AreTypesEqual(GetParameterType(parameterSmb), CharType))
                {
                    wrongArguments.Add(argument);
                }
            }
            return wrongArguments;
        }

        /// <summary>
        /// For a params array the element type is what a single argument is compared against, so
        /// passing 'a' to params char[] counts as char. A null parameter yields null.
        /// </summary>
        private ITypeSymbol GetParameterType(IParameterSymbol parameter)
        {
            if (parameter?.IsParams is true && parameter.Type is IArrayTypeSymbol arrayType)
            {
                return arrayType.ElementType;
            }
            return parameter?.Type;
        }

        /// <summary>
        /// Unnamed arguments beyond the parameter count map to the last parameter, which models
        /// params expansion. For example, with M(int a, params object[] rest), the call M(1, 'x',
        /// 'y') binds index 2 to rest. Named arguments match by name, or yield null. The method
        /// must have at least one parameter.
        /// </summary>
        private IParameterSymbol GetParameterForArgument(IMethodSymbol methodSmb, ArgumentInfo argument)
        {
            if (string.IsNullOrEmpty(argument.Name))
            {
                return argument.Index < methodSmb.Parameters.Length
                    ? methodSmb.Parameters[argument.Index]
                    : methodSmb.Parameters[methodSmb.Parameters.Length - 1];
            }

            return methodSmb.Parameters
                .Where((p) => p.Name.Equals(argument.Name))
                .FirstOrDefault();
        }

        private IEnumerable<IMethodSymbol> GetFilteredInvocationsDeclarations(
                SemanticModelAdapter model,
                IMethodSymbol methodSmb,
                ExpressionSyntax invocationNode
        )
        {
            // Candidates must have parameters, which later makes Parameters[Length - 1] safe. They
            // must differ from the callee and be accessible from the call's position.
            return ApplyMethodKindFilter(methodSmb)
                    .Where(decl => !decl.Parameters.IsEmpty)
                    .Where(decl => !decl.EqualsSymbol(methodSmb))
                    .Where(decl => model.IsAccessible(invocationNode.FullSpan.Start, decl));
        }

        /// <summary>
        /// Ordinary methods yield same-named methods of the containing type with the same
        /// staticness and a return type that passes TypeUtils.IsEqualOrBaseType against the
        /// callee's. Constructors yield every instance constructor. Any other method kind yields
        /// nothing, so it is never reported.
        /// </summary>
        private IEnumerable<IMethodSymbol> ApplyMethodKindFilter(IMethodSymbol methodSmb)
        {
            switch (methodSmb.MethodKind)
            {
                case MethodKind.Ordinary:
                {
                    return methodSmb.ContainingType.GetAllMethods()
                            .Where((decl) => decl.IsStatic == methodSmb.IsStatic)
                            .Where((decl) => decl.Name.Equals(methodSmb.Name))
                            .Where((decl) => TypeUtils.IsEqualOrBaseType(methodSmb.ReturnType, decl.ReturnType));
                }

                case MethodKind.Constructor:
                {
                    return methodSmb.ContainingType.InstanceConstructors;
                }

                default:
                {
                    return Enumerable.Empty<IMethodSymbol>();
                }
            }
        }

        /// <summary>
        /// A candidate survives three steps: it must have no more required parameters than there
        /// are arguments, and no fewer parameters than arguments unless its last one is params;
        /// every argument must bind to a suitable parameter; and every required parameter must be
        /// consumed. For example, M('a') against M(string s, int n = 0) binds 'a' to s, removes s,
        /// and leaves nothing, so it is suitable.
        /// </summary>
        private IList<IMethodSymbol> GetSuitableMethodsSymbols(
            SemanticModelAdapter model,
            IMethodSymbol calleeMethodSmb,
            ExpressionSyntax invocationNode,
            IList<ArgumentInfo> arguments
        )
        {
            var suitableMethods = new List<IMethodSymbol>();

            var allDeclarations = GetFilteredInvocationsDeclarations(model, calleeMethodSmb, invocationNode);
            foreach (var methodSmb in allDeclarations)
            {
                // Holds the required parameters still waiting for an argument; despite its name
                // this is a list that shrinks as arguments bind.
                var recruitedArgsCount = methodSmb.Parameters.Where((p) => !p.IsOptional && !p.IsParams).ToList();
                if (!(recruitedArgsCount.Count <= arguments.Count))
                {
                    continue;
                }

                var lastParam = methodSmb.Parameters[methodSmb.Parameters.Length - 1];
                if (!(arguments.Count <= methodSmb.Parameters.Length || lastParam.IsParams))
                {
                    continue;
                }

                var isSuitable = true;

                foreach (var arg in arguments)
                {
                    if (!isSuitable)
                    {
                        break;
                    }

                    var parameterSmb = GetParameterForArgument(methodSmb, arg);
                    if (parameterSmb == null)
                    {
                        isSuitable = false;
                        break;
                    }

                    isSuitable &= IsSuitableParameter(arg, parameterSmb);

                    if (isSuitable)
                    {
                        // Removing an optional or params parameter does nothing because it was
                        // never in the list; several arguments expanded into the same params slot
                        // are harmless for the same reason.
                        recruitedArgsCount.Remove(parameterSmb);
                    }
                }

                if (isSuitable && recruitedArgsCount.Count is 0)
                {
                    suitableMethods.Add(methodSmb);
                }
            }
            return suitableMethods;
        }

        /// <summary>
        /// A non-char argument needs a parameter type that TypeUtils.IsEqualOrBaseType accepts for
        /// its own type. A char argument accepts a char or string parameter, so a string overload
        /// counts as a fitting alternative. In both cases the ref/out/in modifiers must agree.
        /// </summary>
        private bool IsSuitableParameter(ArgumentInfo argument, IParameterSymbol parameterSmb)
        {
            var parameterType = GetParameterType(parameterSmb);

            bool result
                    = argument.CharArgumentKind is CharArgumentKind.NonCharExpr
                    ? TypeUtils.IsEqualOrBaseType(parameterType, argument.Type)
                    : TypeUtils.AreTypesEqual(parameterType, StringType) ||
                      TypeUtils.AreTypesEqual(parameterType, CharType);

            return result && ModifiersAreSame(argument.Argument, parameterSmb);
        }

        /// <summary>
        /// Requires an exact pairing of argument keyword and parameter RefKind. For example, ref x
        /// passed to an in parameter, or a plain argument passed to an in parameter, counts as
        /// unsuitable.
        /// </summary>
        private bool ModifiersAreSame(ArgumentSyntax argument, IParameterSymbol parameter)
        {
            var refKindKeyword = argument.RefKindKeyword.Kind();
            return (
                (
                    refKindKeyword is SyntaxKind.RefKeyword &&
                    parameter.RefKind is RefKind.Ref
                )
                ||
                (
                    refKindKeyword is SyntaxKind.OutKeyword &&
                    parameter.RefKind is RefKind.Out
                )
                ||
                (
                    refKindKeyword is SyntaxKind.InKeyword &&
                    parameter.RefKind is RefKind.In
                )
                ||
                (
                    refKindKeyword is SyntaxKind.None &&
                    parameter.RefKind is RefKind.None
                )
            );
        }

        /// <summary>
        /// A lone offending argument bound to object or dynamic gets 3, since such parameters take
        /// anything. Otherwise a lone literal gets 1 and a lone char expression gets 2. Two or more
        /// offending arguments fall through to 3. The list must not be empty, which ApplyRule3165
        /// ensures before calling.
        /// </summary>
        private uint GetLevel(IMethodSymbol methodSmb, IList<ArgumentInfo> charArgumentsWhereParameterNotChar)
        {
            var firstArgument = charArgumentsWhereParameterNotChar.First();
            if (charArgumentsWhereParameterNotChar.Count == 1)
            {
                var parameterSymbol = GetParameterType(GetParameterForArgument(methodSmb, firstArgument));
                if (
                        parameterSymbol?.Name.Equals("dynamic") is true ||
                        TypeUtils.AreTypesEqual(parameterSymbol, ObjectType)
                )
                {
                    return 3;
                }

                if (firstArgument.CharArgumentKind is CharArgumentKind.CharLiteral)
                {
                    return 1;
                }

                if (firstArgument.CharArgumentKind is CharArgumentKind.CharExpression)
                {
                    return 2;
                }
            }

            return 3;
        }

        private static readonly Type CharType = typeof(char);
        private static readonly Type StringType = typeof(string);
        private static readonly Type ObjectType = typeof(object);

        /// <summary>
        /// A call is exempt when IsCallerTypeAnyOf finds its caller type among these types.
        /// </summary>
        private static readonly Type[] _exceptionalClasses = new Type[]
        {
            typeof(String),
        };

        /// <summary>
        /// Returned for object creations without an argument list so callers can count arguments
        /// without a null check.
        /// </summary>
        private static readonly SeparatedSyntaxList<ArgumentSyntax> _emptyArguments
            = new SeparatedSyntaxList<ArgumentSyntax>();

        private enum CharArgumentKind
        {
            NonCharExpr = 0,
            CharLiteral = 1,
            CharExpression = 2
        }

        /// <summary>
        /// Resolves an argument's type, name and char classification once at construction.
        /// ApplyRule3165 and the overload search then reuse it for every candidate method.
        /// </summary>
        private class ArgumentInfo
        {
            public ArgumentSyntax Argument { get; private set; }
            public ITypeSymbol Type { get; private set; }
            public string Name { get; private set; }
            public int Index { get; private set; }

            public CharArgumentKind CharArgumentKind
            {
                get { return _charArgumentKind; }
            }

            private CharArgumentKind _charArgumentKind;

            /// <summary>
            /// A character literal is classified by syntax alone. A char-typed expression becomes
            /// CharExpression, except when its symbol is a method and the expression itself is not
            /// an invocation. Every other argument is NonCharExpr.
            /// </summary>
            private void SetCharArgumentKind(SemanticModelAdapter model)
            {
                if (Argument.Expression.IsKind(SyntaxKind.CharacterLiteralExpression))
                {
                    _charArgumentKind = CharArgumentKind.CharLiteral;
                    return;
                }

                if (TypeUtils.AreTypesEqual(Type, CharType))
                {
                    var symbl = model.GetSymbol(Argument.Expression);
                    if (
                           symbl?.Kind is SymbolKind.Method && !Argument.Expression.IsKind(SyntaxKind.InvocationExpression)
                    )
                    {
                        _charArgumentKind = CharArgumentKind.NonCharExpr;
                        return;
                    }

                    _charArgumentKind = CharArgumentKind.CharExpression;
                    return;
                }

                _charArgumentKind = CharArgumentKind.NonCharExpr;
            }

            /// <summary>
            /// Type and Name must be set before SetCharArgumentKind runs, because the
            /// classification reads Type.
            /// </summary>
            public ArgumentInfo(SemanticModelAdapter model, ArgumentSyntax argument, int index)
            {
                Argument = argument;
                Index = index;
                Type = model.GetTypeSymbol(Argument.Expression);
                // Null for positional arguments, which GetParameterForArgument treats as binding
                // by Index.
                Name = Argument.NameColon?.Name?.Identifier.ValueText;
                SetCharArgumentKind(model);
            }
        }
    }
}
