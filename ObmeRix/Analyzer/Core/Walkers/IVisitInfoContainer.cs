/*
 * Declares an enumerable of VisitInfo that also yields an untyped or class-typed tag per IRule,
 * plus a CSharpRulesWalker.
 */
using System.Collections.Generic;

using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    public interface IVisitInfoContainer : IEnumerable<VisitInfo>
    {
        object GetLastTag(IRule rule);

        TType GetLastTag<TType>(IRule rule) where TType: class;

        CSharpRulesWalker Walker { get; }
    }
}
