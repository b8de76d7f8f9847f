/*
 * Binds a syntax node to a ReferenceVirtualValue, with an owner expression, a constant flag and a
 * hash that clones inherit. Unlike the other variable kinds, it exposes typed Clone methods that
 * return ReferenceVariable, and the interface versions forward to them. The short constructors
 * take a fresh hash from VirtualValueHashEvaluator.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System.Diagnostics;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class ReferenceVariable : IVirtualVariable
    {
        public SyntaxNode Node {
            get;
            private set;
        }
        public ExpressionSyntax Owner {
            get;
            private set;
        }
        /// <summary>
        /// Hidden from the debugger so that only the Value property shows when a variable is
        /// inspected.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ReferenceVirtualValue _value;
        public ReferenceVirtualValue Value {
            get {
                return _value;
            }
            private set {
                _value = value;
            }
        }
        public bool IsConstant {
            get;
            private set;
        }
        public long Hash {
            get;
            private set;
        }

        public ReferenceVariable(SyntaxNode node, ExpressionSyntax owner, ReferenceVirtualValue value)
            : this(node, owner, value, false)
        {

        }

        public ReferenceVariable(SyntaxNode node, ExpressionSyntax owner, ReferenceVirtualValue value, bool isConstant)
            : this(node, owner, value, isConstant, VirtualValueHashEvaluator.GetNextHash())
        {

        }

        /// <summary>
        /// Node holds the result of SkipParenthesizeAndCast, not necessarily the node passed in.
        /// </summary>
        public ReferenceVariable(SyntaxNode node, ExpressionSyntax owner, ReferenceVirtualValue value, bool isConstant, long hash)
        {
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

        /// <summary>
        /// Forwards to the typed Clone below, so both paths build the same copy.
        /// </summary>
        IVirtualVariable IVirtualVariable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Returns ReferenceVariable so callers need no cast. Node, Owner, IsConstant and Hash are
        /// shared, and only the value is cloned.
        /// </summary>
        public ReferenceVariable Clone()
        {
            return new ReferenceVariable(Node, Owner, Value.Clone(), IsConstant, Hash);
        }

        IVirtualVariable IVirtualVariable.Clone(bool preserveAssignments)
        {
            return Clone(preserveAssignments);
        }

        public ReferenceVariable Clone(bool preserveAssignments)
        {
            return new ReferenceVariable(Node, Owner, Value.Clone(preserveAssignments), IsConstant, Hash);
        }

        /// <summary>
        /// The copy keeps this variable's hash and gets Value.CopyAsDefault() as its value.
        /// </summary>
        public IVirtualVariable CloneWithDefaultValue()
        {
            return new ReferenceVariable(Node, Owner, Value.CopyAsDefault(), IsConstant, Hash);
        }

        public override string ToString()
        {
            // Ends with a semicolon and three spaces so that several variables can be printed on
            // one line.
            return $"{Node.ToString()}: {Value.ToString()};   ";
        }

        void IVirtualVariable.ReplaceValue(IVirtualValue newValue)
        {
            // The cast fails with InvalidCastException for any value that is not a
            // ReferenceVirtualValue.
            Value = (ReferenceVirtualValue)newValue;
        }
    }
}
