/*
 * Binds a syntax node to a BooleanVirtualValue, with an owner expression, a constant flag and a
 * hash. The short constructors chain into the full one and draw a fresh hash from
 * VirtualValueHashEvaluator. Every clone passes the existing hash on, so copies made for different
 * analysis paths keep one identity. The value is read through the IVirtualVariable methods and
 * swapped only through the explicit ReplaceValue.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class BooleanVariable : IVirtualVariable
    {
        public SyntaxNode Node {
            get;
            private set;
        }
        public ExpressionSyntax Owner {
            get;
            private set;
        }
        public BooleanVirtualValue Value {
            get;
            private set;
        }
        public bool IsConstant {
            get;
            private set;
        }
        public long Hash {
            get;
            private set;
        }

        public BooleanVariable(SyntaxNode node, ExpressionSyntax owner, BooleanVirtualValue value)
            : this(node, owner, value, false)
        {

        }

        /// <summary>
        /// Each call draws a new hash, so two variables built from the same node through this
        /// constructor still get different hashes.
        /// </summary>
        public BooleanVariable(SyntaxNode node, ExpressionSyntax owner, BooleanVirtualValue value, bool isConstant)
            : this(node, owner, value, isConstant, VirtualValueHashEvaluator.GetNextHash())
        {

        }

        public BooleanVariable(SyntaxNode node, ExpressionSyntax owner, BooleanVirtualValue value, bool isConstant, long hash)
        {
            // The node is stored only after SkipParenthesizeAndCast, so code comparing against
            // Node sees that result, not the node as passed.
            this.Node = node.SkipParenthesizeAndCast();
            this.Owner = owner;
            this.Value = value;
            this.IsConstant = isConstant;
            this.Hash = hash;
        }

        public SyntaxNode GetNode()
        {
            return Node;
        }

        public ExpressionSyntax GetOwner()
        {
            return Owner;
        }

        public IVirtualValue GetValue()
        {
            return Value;
        }

        public bool GetIsConstant()
        {
            return IsConstant;
        }

        public long GetHash()
        {
            return Hash;
        }

        /// <summary>
        /// Only the value is cloned; Node, Owner, IsConstant and Hash are shared with the original.
        /// </summary>
        public IVirtualVariable Clone()
        {
            return new BooleanVariable(Node, Owner, Value.Clone(), IsConstant, Hash);
        }

        public IVirtualVariable Clone(bool preserveAssignments)
        {
            return new BooleanVariable(Node, Owner, Value.Clone(preserveAssignments), IsConstant, Hash);
        }

        public IVirtualVariable CloneWithDefaultValue()
        {
            return new BooleanVariable(Node, Owner, Value.CopyAsDefault(), IsConstant, Hash);
        }

        public override string ToString()
        {
            // Each string ends with a semicolon and three spaces so that several variables can be
            // joined on one line.
            return $"{Node.ToString()}: {Value.ToString()};   ";
        }

        void IVirtualVariable.ReplaceValue(IVirtualValue newValue)
        {
            // The cast throws InvalidCastException if newValue is not a BooleanVirtualValue.
            Value = (BooleanVirtualValue)newValue;
        }
    }
}
