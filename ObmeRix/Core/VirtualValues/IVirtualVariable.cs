/*
 * Contract for a tracked variable. It exposes its syntax node, owner expression, current value,
 * constant flag and a long hash, and it can be cloned, cloned with a default value, or have its
 * value replaced.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public interface IVirtualVariable
    {
        SyntaxNode GetNode();

        ExpressionSyntax GetOwner();
        IVirtualValue GetValue();
        bool GetIsConstant();

        long GetHash();

        IVirtualVariable Clone();
        IVirtualVariable Clone(bool preserveAssignments);
        IVirtualVariable CloneWithDefaultValue();

        void ReplaceValue(IVirtualValue newValue);
    }
}
