/*
 * Walks the syntax tree under Root in document order and gathers ref and out arguments met before
 * TargetNode; once the walk reaches TargetNode nothing more is added, including arguments inside
 * it. Collect resets state, runs the walk and returns the walker's own list.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public class RefParametersCollector : CSharpSyntaxWalker
    {
        private SyntaxNode TargetNode { get; }
        private SyntaxNode Root { get; }
        private List<ArgumentSyntax> RefOrOutArguments { get; }

        private bool _stopCollection;

        public RefParametersCollector(SyntaxNode root, SyntaxNode targetNode) : base(SyntaxWalkerDepth.Node)
        {
            TargetNode = targetNode;
            Root = root;
            RefOrOutArguments = new List<ArgumentSyntax>();
        }

        public override void DefaultVisit(SyntaxNode node)
        {
            if (node == TargetNode)
            {
                _stopCollection = true;
            }
            
            base.DefaultVisit(node);
        }

        public override void VisitArgument(ArgumentSyntax node)
        {
            // The test runs before base.VisitArgument reaches DefaultVisit, so a TargetNode that
            // is itself an argument is still collected.
            if (!_stopCollection && node.RefOrOutKeyword.IsKindEqual(SyntaxKind.RefKeyword, SyntaxKind.OutKeyword))
            {
                RefOrOutArguments.Add(node);
            }
            
            base.VisitArgument(node);
        }

        public IEnumerable<ArgumentSyntax> Collect()
        {
            // Clearing also empties the sequence a previous Collect returned.
            RefOrOutArguments.Clear();
            _stopCollection = false;
            Visit(Root);
            return RefOrOutArguments;
        }
    }
}
