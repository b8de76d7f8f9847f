/*
 * Flags the creation of algorithms from a fixed list of System.Security.Cryptography types, either
 * through a constructor or through a static method named Create declared on such a type. Both
 * visitors skip code that IsInsideUnitTestMarked reports as test code, resolve a type symbol and
 * pass it to IsUnrecommendedType. That method scans the static _unrecommendedTypes table and
 * returns the first entry matched by exact full name or by inheritance. Each finding carries that
 * entry's message and CWE number, 327 for the cipher and signature types and 328 for the hash
 * types, with empty verbose texts.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <inheritdoc/>
    public class V5613CSharpRule : ISingleErrorCodeRule,
                                   IVisitObjectCreationExpressionRule,
                                   IVisitInvocationExpressionRule
    {
        /// <inheritdoc/>
        public string ErrorCode => "V5613";
        /// <inheritdoc/>
        public uint Level => 2;

        /// <summary>
        /// CWEGeneralCryptographicWeakness is also the rule-level CWEId, while each finding passes
        /// its own entry's CWE.
        /// </summary>
        private const uint CWEGeneralCryptographicWeakness = 327U;
        private const uint CWEHashAlgorithmWeakness = 328U;

        private const string SystemCryptographyNamespace = "System.Security.Cryptography";

        /// <summary>
        /// Order matters, because IsUnrecommendedType returns the first entry that matches. The
        /// RIPEMD160 pair is given as namespace and class name strings instead of Type objects, and
        /// HMACRIPEMD160 reuses the "RIPEMD160" wording.
        /// </summary>
        private static UnrecommendedTypeInfo[] _unrecommendedTypes = new[]
        {
            new UnrecommendedTypeInfo(typeof(DES),      string.Format(AnalyzerResources.V5613Message, "DES"),       CWEGeneralCryptographicWeakness),
            new UnrecommendedTypeInfo(typeof(RC2),      string.Format(AnalyzerResources.V5613Message, "RC2"),       CWEGeneralCryptographicWeakness),
            new UnrecommendedTypeInfo(typeof(Rijndael), string.Format(AnalyzerResources.V5613Message, "Rijndael"),  CWEGeneralCryptographicWeakness),
            new UnrecommendedTypeInfo(typeof(TripleDES),string.Format(AnalyzerResources.V5613Message, "3DES"),      CWEGeneralCryptographicWeakness),
            new UnrecommendedTypeInfo(typeof(DSA),      string.Format(AnalyzerResources.V5613Message, "DSA"),       CWEGeneralCryptographicWeakness),

            new UnrecommendedTypeInfo(SystemCryptographyNamespace, "RIPEMD160",  string.Format(AnalyzerResources.V5613MessageHashAlgorithm, "RIPEMD160"),CWEHashAlgorithmWeakness),
            new UnrecommendedTypeInfo(SystemCryptographyNamespace, "HMACRIPEMD160",  string.Format(AnalyzerResources.V5613MessageHashAlgorithm, "RIPEMD160"),CWEHashAlgorithmWeakness),

            new UnrecommendedTypeInfo(typeof(HMACMD5),  string.Format(AnalyzerResources.V5613MessageHashAlgorithm, "HMACMD5"),  CWEHashAlgorithmWeakness),
            new UnrecommendedTypeInfo(typeof(HMACSHA1), string.Format(AnalyzerResources.V5613MessageHashAlgorithm, "HMACSHA1"), CWEHashAlgorithmWeakness),
            new UnrecommendedTypeInfo(typeof(MD5),      string.Format(AnalyzerResources.V5613MessageHashAlgorithm, "MD5"),     CWEHashAlgorithmWeakness),
            new UnrecommendedTypeInfo(typeof(SHA1),     string.Format(AnalyzerResources.V5613MessageHashAlgorithm, "SHA1"),    CWEHashAlgorithmWeakness)
        };

        /// <inheritdoc/>
        public uint CWEId => CWEGeneralCryptographicWeakness;
        /// <inheritdoc/>
        public AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <inheritdoc/>
        public void VisitObjectCreationExpression(SemanticModelAdapter model,
                                                  VisitInfo visitInfo,
                                                  ObjectCreationExpressionSyntax node,
                                                  AnalysisResults results)
        {
            if (node.IsInsideUnitTestMarked(model)) //Skipping inside test method
                return;

            // A null type symbol ends the check without a report.
            var objectType = model.GetTypeSymbol(node);

            if (objectType == null)
                return;

            // A derived type such as MD5CryptoServiceProvider is caught by the subclass test and
            // reported with the MD5 entry.
            if (IsUnrecommendedType(model, objectType, out var unrecommendedTypeInfo))
            {
                results.AppendError(ruleInfo: this,
                                    node: node,
                                    message: unrecommendedTypeInfo.ErrorMessage,
                                    verboseMessage: "",
                                    cwe: unrecommendedTypeInfo.CWE,
                                    verboseMessageTemplate: "");
            }
        }

        /// <inheritdoc/>
        public void VisitInvocationExpression(SemanticModelAdapter model,
                                              VisitInfo visitInfo,
                                              InvocationExpressionSyntax node,
                                              AnalysisResults results)
        {
            if (node.IsInsideUnitTestMarked(model)) //Skipping inside test method
                return;

            // Calls whose symbol is not a method symbol are ignored.
            if (!model.TryGetSymbol<IMethodSymbol>(node, out var methodInvocationSymbol))
                return;

            //Look for method calls like DES.Create() or DES.Create("DES")
            if (methodInvocationSymbol.IsStatic && methodInvocationSymbol.Name == "Create" &&
                IsUnrecommendedType(model, methodInvocationSymbol.ContainingType, out var unrecommendedTypeInfo))
            {
                // The type checked is the method's containing type, so SHA1.Create() is reported
                // through the SHA1 entry, and a Create declared outside the namespace fails the
                // prefix check.
                results.AppendError(ruleInfo: this,
                                    node: node,
                                    message: unrecommendedTypeInfo.ErrorMessage,
                                    verboseMessage: "",
                                    cwe: unrecommendedTypeInfo.CWE,
                                    verboseMessageTemplate: "");
            }
        }

        /// <summary>
        /// Returns true with the first matching table entry, or false with a default entry whose
        /// strings are null and whose CWE is 0; callers read the out value only when it returns
        /// true.
        /// </summary>
        private bool IsUnrecommendedType(SemanticModelAdapter model,
                                         ITypeSymbol constructedObjectType,
                                         out UnrecommendedTypeInfo unrecommendedTypeInfo)
        {
            // The same dotted name is compared against the namespace prefix and against each
            // entry's FullName.
            var constructedObjectTypeName = constructedObjectType.FullName();

            //If constructed object type does not start from "System.Security.Cryptography"
            //then it can not be subclass of System.Security.Cryptography.XXX
            if (!constructedObjectTypeName.StartsWith(SystemCryptographyNamespace))
            {
                unrecommendedTypeInfo = default(UnrecommendedTypeInfo);

                return false;
            }

            foreach (var type in _unrecommendedTypes)
            {
                // The exact-name test matches the listed type itself, and IsSubclassOf matches
                // types derived from it by namespace and class name.
                if (constructedObjectTypeName == type.FullName ||
                    constructedObjectType.IsSubclassOf(model, type.NamespaceName, type.ClassName))
                {
                    unrecommendedTypeInfo = type;

                    return true;
                }
            }

            unrecommendedTypeInfo = default(UnrecommendedTypeInfo);

            return false;
        }

        /// <summary>
        /// Describes one table entry; FullName is computed once in the constructor for the
        /// exact-match test.
        /// </summary>
        private struct UnrecommendedTypeInfo
        {
            public string NamespaceName { get; }
            public string ClassName { get; }
            public string ErrorMessage { get; }

            public string FullName { get; }
            public uint CWE { get; }

            /// <summary>
            /// Namespace and Name come from the Type, so typeof(TripleDES) gives the FullName
            /// System.Security.Cryptography.TripleDES while its message says 3DES.
            /// </summary>
            public UnrecommendedTypeInfo(Type type, string errorMessage, uint cwe)
                : this(type.Namespace, type.Name, errorMessage, cwe)
            {
            }

            public UnrecommendedTypeInfo(string namespaceName, string className, string errorMessage, uint cwe)
            {
                NamespaceName = namespaceName;
                ClassName = className;
                ErrorMessage = errorMessage;

                FullName = namespaceName + "." + className;
                CWE = cwe;
            }
        }
    }
}
