using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    /// <summary>
    /// The visit infos of the nodes the walker is inside, enumerated from the innermost node (the
    /// one being visited) out to the root.
    /// </summary>
    public class VisitInfoContainer : IVisitInfoContainer
    {
        private readonly List<VisitInfo> _visitInfos = new List<VisitInfo>();

        public CSharpRulesWalker Walker { get; }

        public VisitInfoContainer(CSharpRulesWalker walker)
        {
            Walker = walker;
        }

        /// <summary>
        /// Enters a node: its visit info becomes the innermost one.
        /// </summary>
        public void Add(VisitInfo visitInfo)
        {
            _visitInfos.Add(visitInfo);
        }

        /// <summary>
        /// Leaves the innermost node.
        /// </summary>
        public void RemoveLast()
        {
            _visitInfos.RemoveAt(_visitInfos.Count - 1);
        }

        /// <summary>
        /// The tag the rule left on the innermost node that has one for it; null when none has,
        /// or when that node set it to null.
        /// </summary>
        public object GetLastTag(IRule rule)
        {
            return GetLastTag<object>(rule);
        }

        public TType GetLastTag<TType>(IRule rule) where TType : class
        {
            var visitInfo = this.FirstOrDefault(info => info.Tag.Contains(rule));
            return visitInfo?.Tag.Get<TType>(rule);
        }

        public IEnumerator<VisitInfo> GetEnumerator()
        {
            for (var i = _visitInfos.Count - 1; i >= 0; i--)
                yield return _visitInfos[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
