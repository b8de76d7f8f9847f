/*
 * Finds local variables and method parameters that are assigned a value that is never read before
 * the enclosing block ends. Each visited block pushes a list of tracked names onto a stack and
 * subscribes a handler that pops and checks that list after the block is visited. Each entry holds
 * a node, a name token and a flag. Local declarations add entries flagged true. Assignments
 * replace an entry with the assigned identifier and flag it true, and any identifier use sets the
 * flag back to false. Entries are matched by identifier text across every list on the stack, so
 * same-named variables in nested blocks share state. Names that pass an exception are kept in a
 * list that excepts later entries with the same name too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3137CSharpRule : ISingleErrorCodeRule, IVisitBlockRule, IVisitLocalDeclarationStatementRule,
        IVisitAssignmentExpressionRule, IVisitIdentifierNameRule
    {
        public const string errorCode = "V3137";
        public const uint DefaultLevel = 2U;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public uint Level { get; private set; } = DefaultLevel;

        public string ErrorCode => errorCode;

        /// <summary>
        /// Names found to be excepted in earlier blocks, compared by token text only. The list
        /// persists across blocks for the lifetime of this rule instance.
        /// </summary>
        private List<SyntaxToken> _secureVariables = new List<SyntaxToken>();

        /// <summary>
        /// One list per open block, innermost on top. Item1 is the node to report, Item2 the
        /// variable name, and Item3 is true when the last recorded event is a write with no read
        /// after it.
        /// </summary>
        private Stack<List<Tuple<SyntaxNode, SyntaxToken, bool>>> _unusedVars =
            new Stack<List<Tuple<SyntaxNode, SyntaxToken, bool>>>();

        private VisitInfo _visitInfo;
        private SemanticModelAdapter _model;

        public uint CWEId => 563U;

        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            _model = model;
            _visitInfo = visitInfo;
            // The after-visit handler pops the list pushed on the next lines, so every push is
            // matched by one pop when the block is done.
            visitInfo.AfterNodeVisit += VisitBlock_AfterBlockVisit;
            List<Tuple<SyntaxNode, SyntaxToken, bool>> temp = new List<Tuple<SyntaxNode, SyntaxToken, bool>>();
            _unusedVars.Push(temp);
            if (node.Parent != null && node.Parent.Kind() == SyntaxKind.MethodDeclaration)
            {
                MethodDeclarationSyntax mds = (MethodDeclarationSyntax)node.Parent;
                var methodSymbol = model.GetSymbol(mds) as IMethodSymbol;
                // Abstract, virtual and override methods are skipped, since their parameter lists
                // follow a signature they cannot change.
                if (methodSymbol != null && !methodSymbol.IsAbstract && !methodSymbol.IsVirtual && !methodSymbol.IsOverride)
                {
                    foreach (ParameterSyntax parameter in mds.ParameterList.Parameters)
                    {
                        var parameterSymbol = model.GetSymbol(parameter) as IParameterSymbol;
                        // Only by-value, non-optional parameters are tracked, and they start
                        // flagged false. A parameter is reported only if an assignment to it later
                        // sets the flag.
                        if (parameterSymbol != null && !parameterSymbol.IsOptional && parameterSymbol.RefKind == RefKind.None)
                        {
                            temp.Add(Tuple.Create<SyntaxNode, SyntaxToken, bool>(parameter, parameter.Identifier, false));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Excepts entries whose node is still the declaration statement. A local that is declared
        /// but only ever read, or never used, is therefore not reported here; only a later
        /// assignment that is never read is.
        /// </summary>
        private bool Exception1(SyntaxNode lineNode)
        {
            if (lineNode is LocalDeclarationStatementSyntax)
                return true;
            return false;
        }

        private bool Exception2(SyntaxNode lineNode)
        {
            // The line node is normally the assigned identifier, so its parent is the assignment
            // itself.
            var nodeb = lineNode.Parent as AssignmentExpressionSyntax;
            if (nodeb != null)
            {
                // Excepts resets such as `p = IntPtr.Zero;`, recognised by the member name `Zero`
                // on an identifier `IntPtr` on the right side.
                if (nodeb.Right.Kind() != SyntaxKind.SimpleAssignmentExpression &&
                ((nodeb.Right as MemberAccessExpressionSyntax)?.Name.GetNormalizedText() == "Zero") &&
                (((nodeb.Right as MemberAccessExpressionSyntax)?.Expression as IdentifierNameSyntax)?.Identifier.ValueText == "IntPtr"))
                {
                    return true;
                }

                if (nodeb.Right.Kind() == SyntaxKind.NullLiteralExpression)
                {
                    // A `null` assignment is excepted when the symbol's containing type is a
                    // reference type.
                    var type = _visitInfo.Model.GetSymbol(lineNode)?.ContainingType;
                    if (type?.IsReferenceType == true)
                        return true;
                }
            }

            return false;
        }

        private bool conteinInList(SyntaxToken lineToken)
        {
            return _secureVariables.Any(x => x.Text == lineToken.Text);
        }

        /// <summary>
        /// Returns true when an unread entry must not be reported. The checks run in order:
        /// declaration, reset value, inside a return, self-referencing right side, use in an unsafe
        /// statement, a name already excepted, lambda scope, and a backward goto.
        /// </summary>
        private bool Exceptions(SyntaxNode lineNode, SyntaxToken token)
        {
            if (Exception1(lineNode))
                return true;
            if (Exception2(lineNode))
                return true;
            lineNode = lineNode.SkipParenthesize();
            if (lineNode.UpToKind(SyntaxKind.ReturnStatement).SkipParenthesize() is ReturnStatementSyntax)
                return true;
            // A right side that names the same variable, as in `x = x + 1`, excepts the entry.
            AssignmentExpressionSyntax assig = lineNode.Parent.SkipParenthesize() as AssignmentExpressionSyntax;
            if(assig != null)
            {
                foreach (IdentifierNameSyntax ident in ((SyntaxNode)assig.Right).DescendantNodes(
                    node => !(node is IdentifierNameSyntax)).OfType<IdentifierNameSyntax>())
                {
                    if (SyntaxNodeUtils.AreNodesTheSameVariable(_model, ident, lineNode,
                        SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true))
                        return true;
                }
            }
            SyntaxNode parent = SyntaxNodeUtils.UpToDeclaration(lineNode);
            // An unsafe statement anywhere in the enclosing declaration that mentions the variable
            // excepts it, because pointer access there can read it without a visible identifier
            // use.
            IEnumerable<UnsafeStatementSyntax> unsafeStatement = parent?.DescendantNodes(node => !(node is UnsafeStatementSyntax)).OfType<UnsafeStatementSyntax>();
            if (unsafeStatement != null)
            {
                foreach (UnsafeStatementSyntax unsafeState in unsafeStatement)
                {
                    foreach (IdentifierNameSyntax ident in((SyntaxNode)unsafeState).DescendantNodes(
                        node => !(node is IdentifierNameSyntax)).OfType<IdentifierNameSyntax>())

                    {
                        if (SyntaxNodeUtils.AreNodesTheSameVariable(_model, ident, lineNode,
                            SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true))
                            return true;
                    }
                }
            }

            if (conteinInList(token))
                return true;
            // Local declarations are gathered from the nearest block, or else from the nearest
            // parenthesized lambda. If neither exists, only parameter nodes are excepted.
            var blockSynt = lineNode.UpToKind(SyntaxKind.Block).SkipParenthesize() as BlockSyntax;
            IEnumerable<LocalDeclarationStatementSyntax> localDeclaration = blockSynt?.DescendantNodes(n => !(n is LocalDeclarationStatementSyntax)).OfType<LocalDeclarationStatementSyntax>();
            if (localDeclaration == null)
            {
                ParenthesizedLambdaExpressionSyntax expression = lineNode.UpToKind(SyntaxKind.ParenthesizedLambdaExpression).SkipParenthesize() as ParenthesizedLambdaExpressionSyntax;
                localDeclaration =expression?.DescendantNodes(n => !(n is LocalDeclarationStatementSyntax)).OfType<LocalDeclarationStatementSyntax>();
            }
            if (localDeclaration == null)
            {
                return lineNode.Kind() == SyntaxKind.Parameter;
            }
            // Inside a lambda the entry is excepted unless a local declared within a lambda in
            // that block has the same name.
            if (lineNode.IsInLambda())
            {
                foreach (LocalDeclarationStatementSyntax local in localDeclaration)
                {
                    if (local.IsInLambda())
                    {
                        if (local.Declaration.Variables.Any(s => s.Identifier.Text == token.Text))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            else
            {
                // Looks for the nearest method or property without crossing a class or anonymous
                // function. A label above the line that is targeted by a goto below it forms a
                // loop, so the value may be read on a later pass.
                SyntaxNode mainParent = lineNode.FirstAncestorOrSelf(x => x is MethodDeclarationSyntax || x is PropertyDeclarationSyntax, x => !(x is ClassDeclarationSyntax) && !(x is AnonymousFunctionExpressionSyntax));
                if (mainParent != null && mainParent != lineNode)
                {
                    IEnumerable<GotoStatementSyntax> allGotoBelow = mainParent.DescendantNodes().Where(x => x is GotoStatementSyntax && x.GetLineNumber() > lineNode.GetLineNumber()).OfType<GotoStatementSyntax>();
                    if (mainParent.DescendantNodes().Any(x =>
                    {
                        LabeledStatementSyntax label = x as LabeledStatementSyntax;
                        return label != null && (x.GetLineNumber() < lineNode.GetLineNumber() && allGotoBelow.Any(y => (y.Expression as IdentifierNameSyntax)?.Identifier.Text == label.Identifier.Text));
                    }))
                        return true;
                }
            }
            return false;
        }

        private void VisitBlock_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            // Pops the list that the matching `VisitBlock` pushed.
            var nn = _unusedVars.Pop();
            foreach (var v in nn)
            {
                if (Exceptions(v.Item1, v.Item2))
                {
                    // Remembers the excepted name so that entries with the same text in later
                    // blocks are also excepted.
                    if (!conteinInList(v.Item2))
                        _secureVariables.Add(v.Item2);
                    continue;
                }
                else if (v.Item3 && !v.Item1.IsInsideUnitTestMarked(_model))
                {
                    e.Results.AppendError(this, new List<SyntaxNode>() { v.Item1 }, AnalyzerResources.V3137Message,
                        string.Format(AnalyzerResources.V3137VerboseMessage, v.Item2.ToString()), null, null, "");
                }
            }
        }


        public void VisitLocalDeclarationStatement(SemanticModelAdapter model, VisitInfo visitInfo, LocalDeclarationStatementSyntax node, AnalysisResults results)
        {
            // A declaration visited before any block has been pushed has no list to join and is
            // ignored.
            if (_unusedVars.Count == 0)
                return;
            foreach (VariableDeclaratorSyntax variable in node.Declaration.Variables)
            {
                var symbol = model.GetSymbol(variable) as ILocalSymbol;
                // Ref locals are skipped, since writing to them changes the referenced storage.
                if (symbol?.IsRef == true)
                    continue;
                // Each declarator becomes its own entry, so `int a = 1, b = 2;` adds two entries
                // that are both flagged true.
                _unusedVars.Peek().Add(Tuple.Create <SyntaxNode, SyntaxToken, bool>(node, variable.Identifier, true));
            }
      }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // The check is deferred to after the assignment node is visited, where the handler
            // receives the node in the event arguments.
            visitInfo.AfterNodeVisit += VisitAssignmentExpression_AfterBlockVisit;
        }


        private void VisitAssignmentExpression_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            var node = (AssignmentExpressionSyntax)e.Node;
            // Writes inside a loop are not tracked, since a later iteration may read the value.
            if (IsInsideLoop(node))
                return;
            
            ISymbol symb = e.Model.GetSymbol(node.Left);
            if (symb != null)
            {
                if (symb.Kind == SymbolKind.Local || symb.Kind == SymbolKind.Parameter)
                {
                    // Only a plain name on the left is tracked. Member or element targets such as
                    // `a.b = 1` leave the entries unchanged.
                    IdentifierNameSyntax ins = node.Left as IdentifierNameSyntax;
                    if (ins != null)
                    {
                        foreach (List<Tuple<SyntaxNode, SyntaxToken, bool>> list in _unusedVars)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Every entry with the same text in every open block is replaced.
                                // The replacement points the report at this assignment and marks
                                // it as an unread write.
                                if (list[i].Item2.Text == ins.Identifier.Text)
                                {
                                    list[i] = Tuple.Create<SyntaxNode, SyntaxToken, bool>(ins, ins.Identifier, true);
                                }
                            }
                        }
                    }
                }
            }
        }


        public void VisitIdentifierName(SemanticModelAdapter model, VisitInfo visitInfo, IdentifierNameSyntax node, AnalysisResults results)
        {
            // Any identifier that binds to a local or a parameter counts as a read of every
            // tracked entry with the same text.
            ISymbol symb = model.GetSymbol(node);
            if (symb != null)
            {
                if (symb.Kind == SymbolKind.Local || symb.Kind == SymbolKind.Parameter)
                {
                    foreach (List<Tuple<SyntaxNode, SyntaxToken, bool>> list in _unusedVars)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].Item2.Text == node.Identifier.Text)
                            {
                                // The original node is kept and only the flag is cleared, so a
                                // later assignment is needed before the entry can be reported
                                // again.
                                list[i] = Tuple.Create(list[i].Item1, list[i].Item2, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the parents, stopping at the first method or property declaration. For example,
        /// an assignment in a `foreach` body inside a method returns true, while one in a lambda
        /// inside a loop in the same method also returns true, because lambdas do not stop the
        /// walk.
        /// </summary>
        public static bool IsInsideLoop(SyntaxNode node)
        {
            for (var searchNode = node.Parent; searchNode != null; searchNode = searchNode.Parent)
            {
                if (searchNode.Kind() == SyntaxKind.MethodDeclaration || searchNode.Kind() == SyntaxKind.PropertyDeclaration)
                    break;
                if (searchNode.Kind() == SyntaxKind.ForStatement ||
                    searchNode.Kind() == SyntaxKind.ForEachStatement ||
                    searchNode.Kind() == SyntaxKind.ForEachVariableStatement ||
                    searchNode.Kind() == SyntaxKind.WhileStatement ||
                    searchNode.Kind() == SyntaxKind.DoStatement)
                    return true;
            }

            return false;
        }
    }
}
