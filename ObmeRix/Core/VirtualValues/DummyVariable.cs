/*
 * Binds a syntax node to a DummyVirtualValue with an owner, a constant flag and a hash, in the
 * same pattern as the other variable kinds. The short constructors draw a fresh hash. Clones reuse
 * it, so every copy keeps the identity of the variable it came from.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class DummyVariable : IVirtualVariable
    {
        public SyntaxNode Node {
            get;
            private set;
        }
        public ExpressionSyntax Owner {
            get;
            private set;
        }
        public DummyVirtualValue Value {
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

        /// <summary>
        /// The variable is not constant unless the four- or five-argument constructor says
        /// otherwise.
        /// </summary>
        public DummyVariable(SyntaxNode node, ExpressionSyntax owner, DummyVirtualValue value)
            : this(node, owner, value, false)
        {

        }

        public DummyVariable(SyntaxNode node, ExpressionSyntax owner, DummyVirtualValue value, bool isConstant)
            : this(node, owner, value, isConstant, VirtualValueHashEvaluator.GetNextHash())
        {

        }

        public DummyVariable(SyntaxNode node, ExpressionSyntax owner, DummyVirtualValue value, bool isConstant, long hash)
        {
            // Stored after SkipParenthesizeAndCast, so Node may differ from the node passed in.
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

        /// <summary>
        /// Implemented explicitly, so outside the interface the value is read through the typed
        /// Value property.
        /// </summary>
        IVirtualValue IVirtualVariable.GetValue()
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

        public IVirtualVariable Clone()
        {
            // Shares Node, Owner, IsConstant and Hash with this instance; only the value is
            // cloned.
            return new DummyVariable(Node, Owner, Value.Clone(), IsConstant, Hash);
        }

        /// <summary>
        /// копирует объект.
        /// </summary>
        public IVirtualVariable Clone(bool preserveAssignments)
        {
            return new DummyVariable(Node, Owner, Value.Clone(), IsConstant, Hash);
        }

        public IVirtualVariable CloneWithDefaultValue()
        {
            // The copy keeps this variable's hash while its value becomes Value.CopyAsDefault().
            return new DummyVariable(Node, Owner, Value.CopyAsDefault(), IsConstant, Hash);
        }

        public override string ToString()
        {
            // Each string ends with a semicolon and three spaces so that many can be concatenated
            // into one line.
            return $"{Node.ToString()}: {Value.ToString()};   ";
        }

        void IVirtualVariable.ReplaceValue(IVirtualValue newValue)
        {

        }
    }
}
