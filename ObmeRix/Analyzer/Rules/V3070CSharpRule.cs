/*
 * Reports static fields and auto-properties of a class or struct whose initializer reads a static
 * field or auto-property declared later. Static initializers run in textual order, so the later
 * member still holds its default value at that point. ApplyRuleV3070_Impl builds the ordered list
 * of static members and collects pairs of a member and the later members its initializer reads.
 * FindPrematureInitializedMembers takes the identifier names from one initializer, and
 * IsPrematureMemberInitialize scans forward from that member's index to match each name. Each pair
 * becomes one error at the line of the member being initialized.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V3070CSharpRule : ISingleErrorCodeRule, IVisitClassDeclarationRule, IVisitStructDeclarationRule
    {
        public const string errorCode = "V3070";
        private const uint defaultLevel = 1;
        private uint level = defaultLevel;

        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => level;
        public uint CWEId => 457;

        public void VisitClassDeclaration(SemanticModelAdapter model, 
            Core.Walkers.VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRuleV3070(model, node, results);          
        }
        
        public void VisitStructDeclaration(SemanticModelAdapter model, 
            Core.Walkers.VisitInfo visitInfo, StructDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRuleV3070(model, node, results);
        }

        private void ApplyRuleV3070(SemanticModelAdapter model, TypeDeclarationSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3070_Impl(model, node, out var errMembers))
            {
                foreach (var errMemPair in errMembers)
                {
                    CreateMessages(errMemPair, out var message, out var verboseMessage);

                    // Each pair yields one error whose only line is that of the member being
                    // initialized, not of the later members it reads.
                    results.AppendError(this, new List<int> { errMemPair.Key.GetLineNumber() }, 
                        message, verboseMessage);
                }
            }
        }

        private bool ApplyRuleV3070_Impl(SemanticModelAdapter model, TypeDeclarationSyntax node, 
            out List<KeyValuePair<SyntaxToken, List<SyntaxToken>>> errMembers)
        {
            errMembers = new List<KeyValuePair<SyntaxToken, List<SyntaxToken>>>();
            // Partial types return with no findings, because the order of members split across
            // several declarations is not fixed, so index order within this one declaration would
            // not give the run order.
            if (node.Modifiers.Any(p => p.IsKind(SyntaxKind.PartialKeyword)))
            {
                return false;
            }

            // Only static members are kept, because instance initializers cannot refer to other
            // instance members; a member's index in this list is treated as its initialization
            // order.
            var members = node.Members
                .Where(p => p.IsKind(SyntaxKind.FieldDeclaration) || 
                    p.IsKind(SyntaxKind.PropertyDeclaration))
                .Where(IsStaticMember)
                .ToList();

            for (var i = 0; i < members.Count; i++)
            {
                if (members[i].IsKind(SyntaxKind.FieldDeclaration))
                {
                    // One field declaration can hold several declarators, as in static int X = Y,
                    // Y = 2; each declarator is checked on its own, and all of them share the
                    // index i.
                    foreach (var variabledDecl in ((members[i] as FieldDeclarationSyntax).Declaration.Variables).ToList())
                    {
                        FindPrematureInitializedMembers(model, variabledDecl, 
                            variabledDecl.Initializer, i, members, ref errMembers);
                    }
                }
                else
                {
                    var propDecl = (PropertyDeclarationSyntax)members[i];
                    FindPrematureInitializedMembers(model, propDecl, propDecl.Initializer, i, members, ref errMembers);
                }
            }

            return errMembers.Count != 0;
        }

        private void FindPrematureInitializedMembers(SemanticModelAdapter model, SyntaxNode currNode,
            EqualsValueClauseSyntax initializer, int currMemPos, List<MemberDeclarationSyntax> memDecls,
            ref List<KeyValuePair<SyntaxToken, List<SyntaxToken>>> errMembers)
        {
            if (initializer == null)
            {
                return;
            }

            var erroneMembers = new List<SyntaxToken>();

            var valList = GetInitializersObjects(initializer);
            // A name inside nameof reads no value, and a name inside a lambda is not read until
            // the lambda runs, so neither counts.
            foreach (var valObj in valList.Where(val => !IsNameofArgument(val) && !val.IsInLambda()))
            {
                if (IsPrematureMemberInitialize(model, valObj, currMemPos, memDecls, out var foundMem))
                {
                    erroneMembers.Add(GetMemberIdentifierToken(foundMem));
                }
            }

            if (erroneMembers.Count > 0)
            {
                // Example: for static int A = B + 1; static int B = 5; the pair is A with [B]. A
                // ends up as 1 because B is still 0 when A is set.
                errMembers.Add(new KeyValuePair<SyntaxToken, List<SyntaxToken>>(
                    GetMemberIdentifierToken(currNode),
                    erroneMembers));
            }
        }

        private bool IsPrematureMemberInitialize(SemanticModelAdapter model, SyntaxNode initializer, int startPos, 
            List<MemberDeclarationSyntax> memDecls, out SyntaxNode foundMem)
        {
            foundMem = null;
            // The scan starts at the current member's own index, so earlier members are never
            // matched. It returns on the first member that is the same variable, whether or not
            // that match is premature.
            for (var i = startPos; i < memDecls.Count; i++)
            {
                if (memDecls[i].IsKind(SyntaxKind.FieldDeclaration))
                {
                    var variables = ((memDecls[i] as FieldDeclarationSyntax).Declaration.Variables)
                        .Cast<SyntaxNode>()
                        .ToList();

                    foreach (var variable in variables)
                    {
                        if (CheckForEquality(model, initializer, variable, i, out foundMem))
                        {
                            // A match in a different declaration lies later and is premature.
                            // Within the same declaration it counts only when the matched
                            // declarator comes after the one being initialized. In static int X =
                            // Y, Y = 2; X is index 0 and Y is 1, so 0 < 1 reports it, while X = X
                            // + 1 compares 0 < 0 and is not reported.
                            return 
                                (initializer.UpToKind(SyntaxKind.FieldDeclaration) !=         
                                 variable.UpToKind(SyntaxKind.FieldDeclaration)) 
                                ||
                                (variables.IndexOf(initializer.UpToKind(SyntaxKind.VariableDeclarator)) <
                                 variables.IndexOf(variable));
                        }
                    }
                }
                else if (CheckForEquality(model, initializer, memDecls[i], i, out foundMem))
                {
                    var comparedProp = (memDecls[i] as PropertyDeclarationSyntax);
                    var getter = (comparedProp
                        ?.AccessorList
                        ?.Accessors.SingleOrDefault(p => p.IsKind(SyntaxKind.GetAccessorDeclaration)));

                    // A matched property counts only when its get accessor has neither a block nor
                    // an expression body, as in an auto-property. Expression-bodied properties
                    // have no AccessorList, so their getter is null and they are not reported.
                    return getter != null && getter.Body == null && getter.ExpressionBody == null;
                }
            }

            return false;
        }

        private List<ExpressionSyntax> GetInitializersObjects(EqualsValueClauseSyntax initializer)
        {
            // Every IdentifierName in the value, including the value itself, counts as a read,
            // except names under a ref or out argument.
            var objList = initializer.Value.DescendantNodesAndSelf().Where(
                p => p.IsKind(SyntaxKind.IdentifierName) && !IsRefOutArg(p));
            return objList.Select(p => p as ExpressionSyntax).ToList();
        }

        private static bool IsRefOutArg(SyntaxNode node)
        {
            var argNode = node.UpToKind(SyntaxKind.Argument) as ArgumentSyntax;

            if (argNode == null)
            {
                return false;
            }

            // SyntaxKind.None on RefOrOutKeyword marks a plain argument, which still counts as a
            // read.
            return !argNode.RefOrOutKeyword.IsKind(SyntaxKind.None);
        }

        private static SyntaxToken GetMemberIdentifierToken(SyntaxNode node)
        {
            if (node.IsKind(SyntaxKind.VariableDeclarator))
            {
                return (node as VariableDeclaratorSyntax).Identifier;
            }
            else
            {
                return (node as PropertyDeclarationSyntax).Identifier;
            }
        }

        private bool CheckForEquality(SemanticModelAdapter model, SyntaxNode comparedVal, SyntaxNode analyzedVal,
            int analyzedNodePos, out SyntaxNode foundMember)
        {
            // foundMember is set before the comparison, so callers rely on it only after a true
            // result.
            foundMember = analyzedVal;
            return SyntaxNodeUtils.AreNodesTheSameVariable(model, comparedVal, analyzedVal,
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true);
        }

        private bool IsStaticMember(MemberDeclarationSyntax memDecl)
        {
            var modifiers = memDecl.IsKind(SyntaxKind.FieldDeclaration) ?
                ((memDecl as FieldDeclarationSyntax)).Modifiers :
                ((memDecl as PropertyDeclarationSyntax)).Modifiers;

            return modifiers.Any(p => p.IsKind(SyntaxKind.StaticKeyword));
        }

        private bool IsNameofArgument(ExpressionSyntax expr)
        {
            var invExpr = expr.UpToKind(SyntaxKind.InvocationExpression) as InvocationExpressionSyntax;
            return
                invExpr?.Expression?.GetTokenName()?.ValueText.Equals("nameof") ?? false;
        }

        private static void CreateMessages(KeyValuePair<SyntaxToken, List<SyntaxToken>> errMemPair,
           out string message, out string verboseMessage)
        {
            // Each name is quoted. A single name uses the one-variable resources, while several
            // names are joined as 'B', 'C' into the plural ones; both forms also take the name of
            // the member being initialized.
            var errMembers = errMemPair.Value.Select(p => $"'{p}'").ToList();
            if (errMembers.Count == 1)
            {
                message = string.Format(AnalyzerResources.V3070OneVarMessage,
                    errMemPair.Key.ValueText);
                verboseMessage = string.Format(AnalyzerResources.V3070OneVarVerboseMessage,
                    errMembers.Single(), errMemPair.Key.ValueText);
            }
            else
            {
                message = string.Format(AnalyzerResources.V3070Message,
                    errMemPair.Key.ValueText);
                verboseMessage = string.Format(AnalyzerResources.V3070VerboseMessage,
                    string.Join(", ", errMembers), errMemPair.Key.ValueText);
            }
        }
    }
}
